/*
 * Loads stored surface item values into the form's field controls and runs the edit, clone and
 * aggregation flows of a surface form. EditSurface and CloneSurface look up one surface item and
 * set the shared IsClone flag. They fill the form and show its panel, as a modal dialog when the
 * surface is modal. The two SetSurfaceControlState overloads resolve a field's module to a control
 * ID, pick the field's active stored value from an ArrayList or from DataTable rows, and push it
 * into the control, or into client script for body maps. UpdateSurfaceActionFields recomputes
 * summed grid fields, saves them and refreshes their text boxes, and failures are logged before
 * redirecting to the error page.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Reflection;
using System.Collections;
using framework_business;
using framework_library;
using System.Web.Hosting;
using System.Linq.Expressions;
using Microsoft.CSharp.RuntimeBinder;
using System.Web.UI.WebControls.WebParts;
using System.Data;
using System.Data.SqlClient;

public partial class controls_surface_surface_form : ISurfaceBase
{

    #region Methods
    /// <summary>
    /// Fills one field's control from stored data held in an ArrayList. When relatedField is given,
    /// its controlledValue and recId replace the field's for both the module lookup and the data
    /// match, while the control ID is still built from the field's own surfaceFieldName.
    /// </summary>
    private void SetSurfaceControlState(oSurfaceItem _surfaceItem, ArrayList surfaceFieldData, oSurfaceField field, oSurfaceField relatedField = null)
    {
        int fieldRecId = field.recId;
        string surfaceFieldName = field.surfaceFieldName;
        string controlledValue = field.controlledValue;
        bool alternateView = field.alternateView;

        if (relatedField != null)
        {
            controlledValue = relatedField.controlledValue;
            fieldRecId = relatedField.recId;
        }

        string moduleName = string.Empty;
        string controlName = string.Empty;
        string controlID = string.Empty;

        // Each matching module overwrites the previous values, so the last one returned decides
        // the control; if none match, moduleName and controlID stay empty.
        foreach (oModule _module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", controlledValue))
        {
            moduleName = _module.module;
            controlName = _module.control;
            controlID = _module.objectName + surfaceFieldName;
        }

        oSurfaceFieldData _fieldData = new oSurfaceFieldData();
        // While cloning, stored values are skipped entirely, so the control receives a blank
        // record. Only active entries are scanned, and the last active one with a matching
        // surfaceFieldID wins.
        if (surfaceFieldData != null && surfaceFieldData.Count > 0 && !IsClone)
        {
            foreach (oSurfaceFieldData _data in new ArrayList(surfaceFieldData.Cast<oSurfaceFieldData>().Where(w => w.isActive == true).ToList()))
            {
                if (fieldRecId == _data.surfaceFieldID)
                {
                    _fieldData = _data;
                }
            }
        }

        // A surfaceFieldID of zero means no stored entry matched. For example, with no match for
        // field 42 on item 7 of surface 3, the record gets surfaceFieldID 42, surfaceItemId 7 and
        // surfaceId 3, and default values for the rest.
        if (_fieldData.surfaceFieldID == 0 || IsClone)
        {
            _fieldData.surfaceFieldID = fieldRecId;
            _fieldData.surfaceItemId = _surfaceItem.recId;
            _fieldData.surfaceId = _surfaceItem.surfaceId;
        }

        // Body maps are filled in the browser: the stored character value is JavaScript-encoded
        // and passed to SetupBodyParts at page startup. The script key is fixed, so ScriptManager
        // ignores a second registration with that key in the same request.
        if (moduleName == "BodyMap")
        {
            string _values = _fieldData.surfaceFieldValueChar;
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "SetupBodyParts", "SetupBodyParts('" + HttpUtility.JavaScriptStringEncode(_values) + "','1');", true);
        }
        else
        {
            // The control is called through dynamic, so it must expose a ReloadControl that takes
            // the data record and the alternate view flag, or a RuntimeBinderException is thrown
            // at run time.
            dynamic _ctrl = this.FindControl(controlID);

            if (_ctrl != null)
            {
                _ctrl.ReloadControl(_fieldData, alternateView);
            }
        }
    }

    /// <summary>
    /// DataTable counterpart of the overload above, reading the field definition from a DataRow.
    /// Unlike that overload, it reads stored rows even when cloning; a clone then keeps the last
    /// matched values and only has its three IDs reset below.
    /// </summary>
    private void SetSurfaceControlState(oSurfaceItem _surfaceItem, EnumerableRowCollection<DataRow> fieldDataTableEnum, DataRow fieldRow, oSurfaceField relatedField = null)
    {
        string surfaceFieldName = fieldRow["surfaceFieldName"].ToString();
        string controlledValue = fieldRow["controlledValue"].ToString();
        bool alternateView = false;
        // alternateView stays false when the column text is not a valid boolean.
        bool.TryParse(fieldRow["alternateView"].ToString(), out alternateView);
        // recId must hold an integer; an empty or DBNull column throws here and the exception goes
        // to the caller.
        int fieldRecId = int.Parse(fieldRow["recId"].ToString());

        if (relatedField != null)
        {
            controlledValue = relatedField.controlledValue;
            fieldRecId = relatedField.recId;
        }

        string moduleName = string.Empty;
        string controlName = string.Empty;
        string controlID = string.Empty;

        foreach (oModule _module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", controlledValue))
        {
            moduleName = _module.module;
            controlName = _module.control;
            controlID = _module.objectName + surfaceFieldName;
        }

        oSurfaceFieldData _fieldData = new oSurfaceFieldData();
        // Field<string> requires isActive to be a string column, and the match is against the
        // exact text "True". Only the rows of this field are read.
        EnumerableRowCollection<DataRow> _data = fieldDataTableEnum.Where(w => w.Field<string>("isActive") == "True" && w["surfaceFieldID"].ToString() == fieldRecId.ToString());
        if (_data.Count() > 0)
        {
            // Every active row of the field is copied in turn, so the values of the last one are
            // kept. Each column must hold a parsable value, because an empty or DBNull column
            // makes Parse throw.
            foreach (DataRow _dataRow in _data.ToList())
            {
                _fieldData.surfaceFieldID = int.Parse(_dataRow["surfaceFieldID"].ToString());
                _fieldData.surfaceItemId = int.Parse(_dataRow["surfaceItemId"].ToString());
                _fieldData.surfaceId = int.Parse(_dataRow["surfaceId"].ToString());
                _fieldData.surfaceFieldValueDate = DateTime.Parse(_dataRow["surfaceFieldValueDate"].ToString());
                _fieldData.surfaceFieldValueDecimal = decimal.Parse(_dataRow["surfaceFieldValueDecimal"].ToString());
                _fieldData.surfaceFieldValueChar = _dataRow["surfaceFieldValueChar"].ToString();
                _fieldData.surfaceFieldValueNum = int.Parse(_dataRow["surfaceFieldValueNum"].ToString());
                _fieldData.surfaceFieldValueBool = bool.Parse(_dataRow["surfaceFieldValueBool"].ToString());
                _fieldData.surfaceFieldValueTime = DateTime.Parse(_dataRow["surfaceFieldValueTime"].ToString());
                _fieldData.surfaceFieldLookupID = int.Parse(_dataRow["surfaceFieldLookupID"].ToString());
            }

        }

        // Reached with surfaceFieldID zero when no active row matched; in clone mode it also
        // replaces the IDs copied from a row with this field's ID and the current item's IDs.
        if (_fieldData.surfaceFieldID == 0 || IsClone)
        {
            _fieldData.surfaceFieldID = fieldRecId;
            _fieldData.surfaceItemId = _surfaceItem.recId;
            _fieldData.surfaceId = _surfaceItem.surfaceId;
        }

        if (moduleName == "BodyMap")
        {
            string _values = _fieldData.surfaceFieldValueChar;
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "SetupBodyParts", "SetupBodyParts('" + HttpUtility.JavaScriptStringEncode(_values) + "','1');", true);
        }
        else
        {
            dynamic _ctrl = this.FindControl(controlID);

            if (_ctrl != null)
            {
                _ctrl.ReloadControl(_fieldData, alternateView);
            }
        }
    }

    /// <summary>
    /// Fills the user link drop-down with active users whose userType is 1 and whose customerCode
    /// matches the current setup, showing their e-mail and posting their recId.
    /// </summary>
    private void BindUsersToLink()
    {
        try
        {
            // The comma-separated values line up by position with the column list: isActive 1,
            // userType 1, then the setup code.
            DataTable _users = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUser), "isActive,userType,customerCode", "1," + 1.ToString() + "," + handler.ReturnSetup().code.ToString() ?? "", "name");
            ddUserLink.DataSource = _users;
            ddUserLink.DataTextField = "email";
            ddUserLink.DataValueField = "recId";
            ddUserLink.DataBind();
            // Added after DataBind, so the entry sits ahead of the bound users with the value 0.
            ddUserLink.Items.Insert(0, new ListItem("none", "0"));


        }
        catch(Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Passing false keeps Response.Redirect from ending the response with a thread abort,
            // so the catch block returns normally.
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens one surface item in the mode given by SurfaceAppGridEditTypeId, after storing it as
    /// the current item and clearing clone mode.
    /// </summary>
    private void EditSurface(int itemId, RepeaterItem rptItem)
    {
        try
        {
            // The break at the end of the loop body means only the first returned item is used;
            // when nothing matches, the page is left as it was.
            foreach (oSurfaceItem si in xData.GetTypedByCriteriaSpecific("rcId", typeof(oSurfaceItem), "recId", itemId.ToString()))
            {
                SurfaceAppItem = si;
                SurfaceAppItemId = si.recId;
                ActiveTabPanel = string.Empty;
                IsClone = false;

                // The stored integer is converted to the enum without a range check, so a value
                // outside the defined members takes the default case.
                switch ((pNums.SurfaceGridEditType)(Enum.ToObject(typeof(pNums.SurfaceGridEditType), SurfaceAppGridEditTypeId)))
                {

                    case pNums.SurfaceGridEditType.edit:
                        // Only this mode keeps the item in session state; the default case runs
                        // the same form steps without it.
                        Session["surfaceAppItem"] = SurfaceAppItem;
                        PopulateSurfaceForm(si, false);

                        SetPatientType("PatientType_PatientType_PatientType");
                        CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
                        CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
                        TogglePanels("pnlSurfaceForm");

                        if (SurfaceApp.isModal)
                        {
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + SurfaceApp.name + "').modal();", true);
                        }
                        break;
                    case pNums.SurfaceGridEditType.tabEdit:
                        if (rptItem != null)
                        {
                            ToggleRowEdit(itemId, si, true, rptItem);
                            // An exact type check, so a parent of a type derived from Repeater
                            // does not keep its selected tab.
                            if (rptItem.Parent.GetType() == typeof(Repeater))
                            {
                                KeepSelectedGridTab((Repeater)rptItem.Parent);
                            }
                        }
                        break;
                    case pNums.SurfaceGridEditType.gridEdit:

                        if (rptItem != null)
                        {
                            // The parent is cast without a check; if it is not a Repeater, the
                            // InvalidCastException is caught below and leads to the error page.
                            ToggleGridEdit(true, (Repeater)rptItem.Parent, itemId, si.surfaceId);
                        }
                        break;
                    default:
                        PopulateSurfaceForm(si, false);
                        CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
                        CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
                        SetPatientType("PatientType_PatientType_PatientType");
                        TogglePanels("pnlSurfaceForm");

                        if (SurfaceApp.isModal)
                        {
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + SurfaceApp.name + "').modal();", true);
                        }
                        break;
                }

                break;
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the form from an existing item with IsClone set, which SetSurfaceControlState reads.
    /// Unlike EditSurface, it leaves SurfaceAppItem, SurfaceAppItemId and ActiveTabPanel as they
    /// were.
    /// </summary>
    private void CloneSurface(int itemId)
    {
        try
        {
            foreach (oSurfaceItem si in xData.GetTypedByCriteriaSpecific("rcId", typeof(oSurfaceItem), "recId", itemId.ToString()))
            {
                IsClone = true;

                // The switch has only a default branch, so every edit type takes the full form
                // path.
                switch ((pNums.SurfaceGridEditType)(Enum.ToObject(typeof(pNums.SurfaceGridEditType), SurfaceAppGridEditTypeId)))
                {
                    default:
                        PopulateSurfaceForm(si, false);
                        CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
                        CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
                        SetPatientType("PatientType_PatientType_PatientType");
                        TogglePanels("pnlSurfaceForm");

                        if (SurfaceApp.isModal)
                        {
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + SurfaceApp.name + "').modal();", true);
                        }
                        break;
                }

                break;
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Recomputes the summed fields of an item, saves each affected data record and shows the new
    /// totals in the form.
    /// </summary>
    private void UpdateSurfaceActionFields(oSurfaceItem _surfaceItem)
    {
        try
        {
            // Selects active grid fields of the item's surface whose actionType is Sum;
            // GetHashCode on this enum value yields its integer value for the criteria string.
            foreach (oSurfaceField _field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,isGrid,actionType", _surfaceItem.surfaceId + ",1,1," + (pNums.ActionType.Sum).GetHashCode() + ""))
            {
                foreach (oSurfaceFieldData _data in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", _surfaceItem.surfaceId + "," + _field.recId + "," + _surfaceItem.recId))
                {
                    switch ((pNums.FieldType)(Enum.ToObject(typeof(pNums.FieldType), _field.surfaceFieldTypeId)))
                    {
                        case pNums.FieldType.numeric:
                            int gridChildTableRecord = 0;

                            // actionValue must hold the integer ID of the grid child table to sum;
                            // otherwise the record is left unchanged but is still written back
                            // below.
                            if (int.TryParse(_field.actionValue, out gridChildTableRecord))
                            {
                                decimal dd = xData.GetSurfaceAggregationSum(gridChildTableRecord, _field.actionSource, _surfaceItem.recId);
                                int _value = 0;

                                // The sum is truncated toward zero: 12.9 becomes 12 and -3.7
                                // becomes -3. A sum outside the int range fails to parse and is
                                // stored as 0.
                                if (!int.TryParse(Math.Truncate(dd).ToString(), out _value))
                                    _value = 0;
                                _data.surfaceFieldValueNum = _value;

                                // The found control is cast to TextBox, so a control of another
                                // type under that name throws, while a missing one is skipped.
                                TextBox txt = (TextBox)this.pnlSurfaceForm.FindControl(_field.surfaceFieldName);

                                if (txt != null)
                                {
                                    txt.Text = _value.ToString();
                                }
                            }

                            break;
                        case pNums.FieldType.price:
                        case pNums.FieldType.currencyAction:
                            int decimalGridChildTableRecord = 0;

                            if (int.TryParse(_field.actionValue, out decimalGridChildTableRecord))
                            {
                                // Price and currency fields keep the full decimal sum; only the
                                // text shown is formatted.
                                _data.surfaceFieldValueDecimal = xData.GetSurfaceAggregationSum(decimalGridChildTableRecord, _field.actionSource, _surfaceItem.recId);

                                TextBox txt = (TextBox)this.pnlSurfaceForm.FindControl(_field.surfaceFieldName);

                                if (txt != null)
                                {
                                    txt.Text = utils.returnFormattedDecimal(_data.surfaceFieldValueDecimal.ToString(), false);
                                }
                            }
                            break;
                    }
                    // Every matched record is saved, including those of other field types, whose
                    // values are unchanged.
                    xData.UpdateTyped("recId", _data.recId.ToString(), typeof(oSurfaceFieldData), _data);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

}
