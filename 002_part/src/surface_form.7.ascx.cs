/*
 * Switches one repeater row of a surface grid between an editing state and a display state, and
 * collects that row's field data objects into a list the caller passes in. It loads the surface's
 * field definitions and all stored data rows for the item in one query each. It then updates the
 * row's action links and the header captions, and hides the action links on the other rows while
 * this one is being edited. For each field, it filters the stored rows down to that field. For
 * most gridded field types, edit mode copies the stored value into the input control, and display
 * mode reads the posted input back into the data object and shows it in the row's labels. Any
 * exception is logged and the response is redirected to the error page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using framework_business;
using framework_library;

public partial class controls_surface_surface_form : ISurfaceBase
{
    /// <summary>
    /// editMode true opens the row for editing from stored values; false reads posted inputs into
    /// data objects. Objects are appended to surfaceData and never replace it, so a caller that
    /// reuses one list across rows collects the objects for all of them.
    /// </summary>
    private void SetRowMode(RepeaterItem repeaterItem, oSurfaceItem surfaceItem, bool editMode, ref ArrayList surfaceData)
    {
        // Everything below runs inside this try, so a failed cast, a failed lookup or a bad
        // conversion anywhere ends in the catch's log and redirect rather than a partly built row.
        try
        {
            // Field definitions belonging to the item's surface, selected by surfaceId; the order
            // of this list is the order in which data objects are added to surfaceData.
            ArrayList fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceItem.surfaceId.ToString(), "sequence", "pal_", false);

            // Stored values for every field of this item are fetched at once by pairing a
            // comma-joined column list with a comma-joined value list, e.g. surfaceId 5 and recId
            // 12 give "5,12", and are split per field in memory below.
            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId",
                                                          surfaceItem.surfaceId + "," + surfaceItem.recId, "recId", "pal_", false);
            // Read once here; only its code decides whether the form-level button panel is toggled
            // together with the row.
            oSetup setup = handler.ReturnSetup(false);

            DataTable dtf = new DataTable();
            // Clone copies the column schema of dt but none of its rows, so dtf can act as an
            // empty buffer with matching columns that is refilled for each field.
            dtf = dt.Clone();
            Label lb = null;
            LinkButton lnkEdit = null;
            LinkButton lnkSave = null;
            LinkButton lnkRemove = null;
            LinkButton lnkCancel = null;
            LinkButton lnkView = null;

            // These are the row's own action links; any of them may be missing from the template,
            // so each use below is null-checked.
            lnkEdit = (LinkButton)repeaterItem.FindControl("lnkEdit");
            lnkSave = (LinkButton)repeaterItem.FindControl("lnkSaveRow");
            lnkRemove = (LinkButton)repeaterItem.FindControl("lnkRemove");
            lnkCancel = (LinkButton)repeaterItem.FindControl("lnkCancel");
            lnkView = (LinkButton)repeaterItem.FindControl("lnkView");
            // The header cells are looked up through the repeater's first child control. If the
            // repeater has no children, the indexing throws and the catch redirects.
            var thEdit = (HtmlTableCell)repeaterItem.Parent.Controls[0].Controls[0].FindControl("thEdit");
            var thDelete = (HtmlTableCell)repeaterItem.Parent.Controls[0].Controls[0].FindControl("thDelete");

            // Edit mode relabels the header columns to Save and Cancel, hides Edit, Remove and
            // View, and shows Save and Cancel; the else branch reverses each of these.
            if (editMode)
            {
                if (thEdit != null) thEdit.InnerText = "Save";
                if (thDelete != null) thDelete.InnerText = "Cancel";
                if (lb != null) lb.AddCssClass("noShow");
                if (lnkEdit != null) lnkEdit.AddCssClass("noShow");
                if (lnkSave != null) lnkSave.RemoveCssClass("noShow");
                if (lnkRemove != null) lnkRemove.AddCssClass("noShow");
                if (lnkCancel != null) lnkCancel.RemoveCssClass("noShow");
                if (lnkView != null) lnkView.AddCssClass("noShow");
                // Only when the setup code is "STUD-1" is the outer button panel hidden while a
                // row is being edited and shown again afterwards. upButtons.Update is called so
                // the change reaches the browser on a partial postback.
                if (setup.code == "STUD-1")
                {
                    pnlFormButtons.Visible = false;
                    upButtons.Update();
                }

            }
            else
            {
                if (thEdit != null) thEdit.InnerText = "Edit";
                if (thDelete != null) thDelete.InnerText = "Delete";
                if (lb != null) lb.RemoveCssClass("noShow");
                if (lnkEdit != null) lnkEdit.RemoveCssClass("noShow");
                if (lnkSave != null) lnkSave.AddCssClass("noShow");
                if (lnkRemove != null) lnkRemove.RemoveCssClass("noShow");
                if (lnkCancel != null) lnkCancel.AddCssClass("noShow");
                if (lnkView != null) lnkView.RemoveCssClass("noShow");
                if (setup.code == "STUD-1")
                {
                    pnlFormButtons.Visible = true;
                    upButtons.Update();
                }
            }

            // now set those that are not from send to edit mode
            foreach (RepeaterItem rowitem in ((Repeater)repeaterItem.Parent).Items)
            {
                // Every row except the one being toggled loses its Edit, Remove and View links
                // while this row is in edit mode, so no other row can be opened from its links
                // until this one is closed.
                if (rowitem != repeaterItem)
                {
                    lnkEdit = (LinkButton)rowitem.FindControl("lnkEdit");
                    lnkRemove = (LinkButton)rowitem.FindControl("lnkRemove");
                    lnkView = (LinkButton)rowitem.FindControl("lnkView");
                    if (editMode)
                    {
                        if (lnkEdit != null) lnkEdit.AddCssClass("noShow");
                        if (lnkRemove != null) lnkRemove.AddCssClass("noShow");
                        if (lnkView != null) lnkView.AddCssClass("noShow");
                    }
                    else
                    {
                        if (lnkEdit != null) lnkEdit.RemoveCssClass("noShow");
                        if (lnkRemove != null) lnkRemove.RemoveCssClass("noShow");
                        if (lnkView != null) lnkView.RemoveCssClass("noShow");
                    }
                }
            }

            // The rest of the method runs once per field definition and builds that field's data
            // object for this row.
            foreach (oSurfaceField field in fields)
            {
                // Clearing the buffer first stops rows copied for the previous field from being
                // read as this field's value.
                dtf.Clear();
                // Copies only the stored rows whose surfaceFieldId equals this field's recId,
                // overwriting into dtf, so dtf.Rows[0] below is this field's first stored value
                // when one exists.
                dt.AsEnumerable()
                    .Where(r => r.Field<int>("surfaceFieldId") == field.recId)
                    .CopyToDataTable(dtf, LoadOption.OverwriteChanges);

                // A field with no stored rows yields no objects, so nothing is added to
                // surfaceData for it. The break at the end of this loop means only the first
                // converted object of each field is processed and added.
                foreach (oSurfaceFieldData fd in utils.ConvertDataTableToList(dtf, typeof(oSurfaceFieldData)))
                {
                    // The keys are set from the field and item being processed, so the object
                    // points at this row whatever the conversion filled in.
                    fd.surfaceFieldID = field.recId;
                    fd.surfaceId = surfaceItem.surfaceId;
                    fd.surfaceItemId = surfaceItem.recId;

                    // lb is the field's display label, hidden while editing. The cases below write
                    // lb.Text without a null check, so any field that reaches them needs this
                    // label in the row.
                    lb = (Label)repeaterItem.FindControl("lbl" + field.surfaceFieldName);
                    if (editMode)
                    {
                        if (lb != null) lb.AddCssClass("noShow");
                    }
                    else
                    {
                        if (lb != null) lb.RemoveCssClass("noShow");
                    }


                    // Because && binds tighter than ||, a field named "ParentSurfaceItemId" is
                    // processed whatever its flags or type. Other fields must be gridded and
                    // active and must not be one of the excluded types. Fields failing the test
                    // skip the switch, but their object is still added below.
                    if (field.isGrid && field.isActive && field.surfaceFieldTypeId != (int)pNums.FieldType.File
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.Image && field.surfaceFieldTypeId !=
                        (int)pNums.FieldType.SuperSelectath && field.surfaceFieldTypeId !=
                        (int)pNums.FieldType.SuperSelectth
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.DatePickerMY
                        && field.surfaceFieldTypeId != 24 && field.surfaceFieldTypeId != 18
                        && field.surfaceFieldTypeId != 28 && field.surfaceFieldTypeId != 22
                        && field.surfaceFieldTypeId != 14 && field.surfaceFieldTypeId != 11
                        && field.surfaceFieldTypeId != 29 && field.surfaceFieldTypeId != 23
                        && field.surfaceFieldTypeId != 21 && field.surfaceFieldTypeId != 19
                        && field.surfaceFieldTypeId != 13 && field.surfaceFieldTypeId != 27
                        ||
                        field.surfaceFieldName == "ParentSurfaceItemId")
                    {

                        // lbS is the row's sort label for the field and receives the same text as
                        // lb in nearly every case; both are looked up by name prefixes on the
                        // field name.
                        Label lbS = (Label)repeaterItem.FindControl("lblToSort" + field.surfaceFieldName);
                        Label lbl = (Label)repeaterItem.FindControl("lbl" + field.surfaceFieldName);

                        // The stored type id is converted to the enum; an id with no matching
                        // member still converts and simply matches no case.
                        switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId))
                        {
                            // These types are not handled: CountryList and DatePicker fall through
                            // to the DatePickerMY break, and the cases up to SuburbList each break
                            // at once, leaving fd as it was converted.
                            case pNums.FieldType.CountryList:
                            case pNums.FieldType.DatePicker:

                            case pNums.FieldType.DatePickerMY:
                                break;
                            case pNums.FieldType.SuperSelectath:
                                break;
                            case pNums.FieldType.SuperSelectth:
                                break;
                            case pNums.FieldType.MultiSelectath:
                                break;
                            case pNums.FieldType.MultiSelectth:
                                break;
                            case pNums.FieldType.ProvinceList:
                                break;
                            case pNums.FieldType.CityList:
                                break;
                            case pNums.FieldType.TownList:
                                break;
                            case pNums.FieldType.SuburbList:
                                break;
                            // The single-line text field is bound to a TextBox whose ID is the
                            // field name.
                            case pNums.FieldType.TextBox:
                                TextBox txtSingle = (TextBox)repeaterItem.FindControl(field.surfaceFieldName);

                                // Without the text box, fd keeps its converted value and the
                                // labels are not touched.
                                if (txtSingle == null) break;

                                if (editMode)
                                {
                                    txtSingle.RemoveCssClass("noShow");

                                    string txtTextValues = string.Empty;
                                    string txtTextValue = string.Empty;

                                    // In edit mode the value comes from the first stored row; with
                                    // no stored rows it stays empty.
                                    if (dtf.Rows.Count > 0)
                                        txtTextValues = dtf.Rows[0]["surfaceFieldValueChar"].ToString();

                                    // The text is split on commas, reversed and de-duplicated, and
                                    // the first entry is taken, which is the last comma-separated
                                    // piece: "draft,final" gives "final", and "" gives "".
                                    List<string> txtValues = txtTextValues.Split(',').Reverse().Distinct().ToList();
                                    if (txtValues.Count > 0)
                                        txtTextValue = txtValues[0].Replace(",,,,", "").Replace(",,,,,", "");

                                    txtSingle.Text = txtTextValue;

                                    // The labels get the same text as the input, so the row shows
                                    // that value once it leaves edit mode.
                                    lb.Text = txtTextValue;
                                    lbS.Text = txtTextValue;
                                }
                                else
                                {
                                    txtSingle.AddCssClass("noShow");

                                    // In display mode the posted text is reduced to its last comma
                                    // piece before it is stored, so "12,Main St" is saved as "Main
                                    // St". The labels then show what was stored.
                                    List<string> txtSingleValues = txtSingle.Text.Split(',').Reverse().Distinct().ToList();
                                    if (txtSingleValues.Count > 0)
                                        fd.surfaceFieldValueChar = txtSingleValues[0].Replace(",,,,", "").Replace(",,,,,", "");
                                    else
                                        fd.surfaceFieldValueChar = string.Empty;

                                    lb.Text = fd.surfaceFieldValueChar;
                                    lbS.Text = fd.surfaceFieldValueChar;
                                }
                                break;
                            // Number fields keep their value in surfaceFieldValueNum; edit mode
                            // shows the stored number as plain text.
                            case pNums.FieldType.NumbersOnly:

                                TextBox txtNumber = (TextBox)repeaterItem.FindControl(field.surfaceFieldName);

                                if (txtNumber == null) break;

                                if (editMode)
                                {
                                    txtNumber.RemoveCssClass("noShow");
                                    string txtNumbers = string.Empty;
                                    if (dtf.Rows.Count > 0)
                                        txtNumbers = dtf.Rows[0]["surfaceFieldValueNum"].ToString();

                                    txtNumber.Text = txtNumbers;
                                    lb.Text = txtNumbers;
                                    lbS.Text = txtNumbers;
                                }
                                else
                                {
                                    txtNumber.AddCssClass("noShow");
                                    int txtNums = 0;
                                    // Only the last comma piece is parsed. "1,500" splits to "1"
                                    // and "500" and is stored as 500, and blank or non-numeric
                                    // text leaves txtNums at 0, because TryParse sets its output
                                    // to 0 on failure.
                                    List<string> txtNum = txtNumber.Text.Split(',').Reverse().Distinct().ToList();
                                    if (txtNum.Count > 0)
                                        int.TryParse(txtNum[0].Replace(",,,,", "").Replace(",,,,,", ""), out txtNums);
                                    fd.surfaceFieldValueNum = txtNums;

                                    lb.Text = fd.surfaceFieldValueNum.ToString();
                                    lbS.Text = fd.surfaceFieldValueNum.ToString();
                                }
                                break;
                            // Currency fields have two layouts. When the field is marked
                            // isCurrency and the text box sits directly in an HtmlGenericControl
                            // wrapper, the wrappers' class attributes are switched; otherwise the
                            // text box's own class is toggled.
                            case pNums.FieldType.CurrencyOnly:

                                TextBox txtCurrency = (TextBox)repeaterItem.FindControl(field.surfaceFieldName);

                                if (txtCurrency == null) break;

                                // format the as currency
                                if (field.isCurrency && (txtCurrency.Parent.GetType() == typeof(HtmlGenericControl)))
                                {
                                    var parentDivCurrencyE = (HtmlGenericControl)txtCurrency.Parent;
                                    // The label's parent is cast without a type check, so it must
                                    // also be an HtmlGenericControl or the cast throws and the
                                    // catch redirects.
                                    var parentDivCurrencyS = (HtmlGenericControl)lb.Parent;

                                    if (parentDivCurrencyE == null || parentDivCurrencyS == null) break;
                                    if (editMode)
                                    {
                                        // Removing and then re-adding the class replaces the whole
                                        // attribute. The input wrapper becomes "input-group" and
                                        // the display wrapper "input-group noShow", and the
                                        // display branch swaps the two.
                                        parentDivCurrencyE.Attributes.Remove("class");
                                        parentDivCurrencyE.Attributes.Add("class", "input-group");

                                        parentDivCurrencyS.Attributes.Remove("class");
                                        parentDivCurrencyS.Attributes.Add("class", "input-group noShow");
                                        string txtCurrencyy = string.Empty;
                                        string txtCurre = string.Empty;
                                        if (dtf.Rows.Count > 0)
                                            txtCurrencyy = dtf.Rows[0]["surfaceFieldValueDecimal"].ToString();

                                        List<string> txtCurrency2 = txtCurrencyy.Split(',').Reverse().Distinct().ToList();
                                        if (txtCurrency2.Count > 0)
                                            txtCurre = txtCurrency2[0].Replace(",,,,", "").Replace(",,,,,", "");

                                        string txtCurrencyyyy = txtCurre;
                                        txtCurrency.Text = txtCurrencyyyy;
                                        lb.Text = txtCurrencyyyy;
                                        lbS.Text = txtCurrencyyyy;
                                    }
                                    else
                                    {
                                        parentDivCurrencyE.Attributes.Remove("class");
                                        parentDivCurrencyE.Attributes.Add("class", "input-group noShow");

                                        parentDivCurrencyS.Attributes.Remove("class");
                                        parentDivCurrencyS.Attributes.Add("class", "input-group");

                                        string txtCurrencyyy;
                                        List<string> txtCurrency2 = txtCurrency.Text.Split(',').Reverse().Distinct().ToList();
                                        if (txtCurrency2.Count > 0)
                                            txtCurrencyyy = txtCurrency2[0].Replace(",,,,", "").Replace(",,,,,", "");
                                        else
                                            txtCurrencyyy = string.Empty;

                                        decimal fdSurD;
                                        // Text that does not parse leaves fdSurD at 0, and 0 is
                                        // stored. The labels show the stored value after passing
                                        // it through utils.returnFormattedDecimal.
                                        decimal.TryParse(txtCurrencyyy, out fdSurD);
                                        fd.surfaceFieldValueDecimal = fdSurD;

                                        lb.Text = utils.returnFormattedDecimal(fd.surfaceFieldValueDecimal.ToString(), false);
                                        lbS.Text = utils.returnFormattedDecimal(fd.surfaceFieldValueDecimal.ToString(), false);
                                    }
                                }
                                else
                                {
                                    // The plain layout shows the stored decimal text as it is in
                                    // edit mode. In display mode it parses the whole posted text
                                    // without the comma split used elsewhere, storing 0 when
                                    // parsing fails.
                                    if (editMode)
                                    {
                                        txtCurrency.RemoveCssClass("noShow");
                                        string txtCurrenc = string.Empty;
                                        if (dtf.Rows.Count > 0)
                                            txtCurrenc = dtf.Rows[0]["surfaceFieldValueDecimal"].ToString();

                                        txtCurrency.Text = txtCurrenc;


                                        lb.Text = txtCurrenc;
                                        lbS.Text = txtCurrenc;
                                    }
                                    else
                                    {
                                        txtCurrency.AddCssClass("noShow");
                                        decimal txtCurrenc;
                                        decimal.TryParse(txtCurrency.Text, out txtCurrenc);
                                        fd.surfaceFieldValueDecimal = txtCurrenc;

                                        lb.Text = utils.returnFormattedDecimal(fd.surfaceFieldValueDecimal.ToString(), false);
                                        lbS.Text = utils.returnFormattedDecimal(fd.surfaceFieldValueDecimal.ToString(), false);
                                    }

                                }
                                break;
                            // The single-select field uses four controls found by name: a wrapper
                            // div ("div" prefix), the dropdown, an optional reason box ("reason"
                            // prefix) and a text box ("sel" prefix) that holds a chosen id.
                            // Without the dropdown, the div or the sel box, the field is skipped.
                            case pNums.FieldType.SingleSelectath:

                                HtmlGenericControl parentDiv = (HtmlGenericControl)repeaterItem.FindControl("div" + field.surfaceFieldName);
                                DropDownList drpSelect = (DropDownList)repeaterItem.FindControl(field.surfaceFieldName);
                                TextBox txtReason = (TextBox)repeaterItem.FindControl("reason" + field.surfaceFieldName);
                                TextBox sel = (TextBox)repeaterItem.FindControl("sel" + field.surfaceFieldName);

                                if (drpSelect == null || parentDiv == null || sel == null) break;

                                if (editMode)
                                {
                                    string drpStr = string.Empty;
                                    string id = string.Empty;
                                    if (dtf.Rows.Count > 0)
                                        drpStr = dtf.Rows[0]["surfaceFieldLookupID"].ToString();

                                    // The stored lookup id is reduced to its last comma piece, the
                                    // same way text values are.
                                    List<string> ids = drpStr.Split(',').Reverse().Distinct().ToList();
                                    if (ids.Count > 0)
                                        id = ids[0].Replace(",,,,", "").Replace(",,,,,", "");



                                    // The dropdown is re-selected only when the stored id is one
                                    // of its values; otherwise it keeps its current selection, and
                                    // the reason box is left as it is.
                                    if (drpSelect.Items.FindByValue(id) != null)
                                    {
                                        drpSelect.ClearSelection();
                                        drpSelect.Items.FindByValue(id).Selected = true;

                                        if (txtReason != null)
                                        {
                                            // The reason box is enabled and filled with the last
                                            // piece of the stored text only when stored text
                                            // exists; otherwise it is disabled and emptied.
                                            if (fd.surfaceFieldValueChar != string.Empty)
                                            {
                                                string resDrp = fd.surfaceFieldValueChar;
                                                string resp = string.Empty;
                                                List<string> rdrps = resDrp.Split(',').Reverse().Distinct().ToList();
                                                if (rdrps.Count > 0)
                                                    resp = rdrps[0].Replace(",,,,", "").Replace(",,,,,", "");
                                                txtReason.Enabled = true;
                                                txtReason.Text = resp;
                                            }
                                            else
                                            {
                                                txtReason.Enabled = false;
                                                txtReason.Text = string.Empty;
                                            }
                                        }
                                    }
                                    // Removing the class shows the wrapper div while editing; the
                                    // display branch hides it again by adding "noShow".
                                    parentDiv.Attributes.Remove("class");
                                }
                                else
                                {
                                    parentDiv.Attributes.Add("class", "noShow");
                                    int iddrp = 0;
                                    // A non-numeric or empty dropdown value leaves iddrp at 0.
                                    int.TryParse(drpSelect.SelectedValue, out iddrp);
                                    // The sel box is consulted only when the dropdown gives no
                                    // positive id or repeats the stored one. A dropdown of 7
                                    // against a stored 3 keeps 7. A dropdown of 7 against a stored
                                    // 7 with sel "9" gives 9.
                                    if (iddrp <= 0 || iddrp == fd.surfaceFieldLookupID)
                                    {
                                        string tmpSel = string.Empty;
                                        List<string> rsels = sel.Text.Split(',').Reverse().Distinct().ToList();
                                        if (rsels.Count > 0)
                                            tmpSel = rsels[0].Replace(",,,,", "").Replace(",,,,,", "");
                                        else
                                            tmpSel = string.Empty;


                                        // An empty or non-numeric sel leaves the dropdown's id, so
                                        // a row saved with its stored choice keeps it.
                                        int selId;
                                        if (int.TryParse(tmpSel, out selId)) iddrp = selId;
                                    }

                                    // A positive id is stored. The reason text, when present,
                                    // becomes both the stored text and the label text; otherwise
                                    // the labels show the matching dropdown item's text, and the
                                    // stored text is cleared.
                                    if (iddrp > 0)
                                    {
                                        fd.surfaceFieldLookupID = iddrp;


                                        if (txtReason != null && txtReason.Text != string.Empty)
                                        {

                                            List<string> resxS = txtReason.Text.Split(',').Reverse().Distinct().ToList();
                                            if (resxS.Count > 0)
                                                fd.surfaceFieldValueChar = resxS[0].Replace(",,,,", "").Replace(",,,,,", "");
                                            else
                                                fd.surfaceFieldValueChar = string.Empty;

                                            // The labels show the raw reason text, while fd keeps
                                            // only its last comma piece.
                                            lb.Text = txtReason.Text;
                                            lbS.Text = txtReason.Text;
                                        }
                                        else
                                        {
                                            lb.Text = drpSelect.Items.FindByValue(iddrp.ToString()) != null ? drpSelect.Items.FindByValue(iddrp.ToString()).Text : string.Empty;
                                            lbS.Text = drpSelect.Items.FindByValue(iddrp.ToString()) != null ? drpSelect.Items.FindByValue(iddrp.ToString()).Text : string.Empty;
                                            fd.surfaceFieldValueChar = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        // With no positive id, the lookup id, the stored text and
                                        // both labels are all cleared.
                                        fd.surfaceFieldLookupID = 0;
                                        lb.Text = string.Empty;
                                        lbS.Text = string.Empty;
                                        fd.surfaceFieldValueChar = string.Empty;
                                    }
                                }

                                break;
                            // The control found by the field name must exist, because GetType is
                            // called on it directly. Its exact runtime type name then selects the
                            // web CheckBox path or the HtmlInputCheckBox path.
                            case pNums.FieldType.CheckBox:

                                if (repeaterItem.FindControl(field.surfaceFieldName).GetType().Name == "CheckBox")
                                {
                                    CheckBox chkSelector = (CheckBox)repeaterItem.FindControl(field.surfaceFieldName);
                                    // The "lblchk" checkbox is a display copy that mirrors the
                                    // value. The real input is rendered only in edit mode, while
                                    // its posted Checked state is still read in the display
                                    // branch.
                                    CheckBox chkSelectorLabel = (CheckBox)repeaterItem.FindControl("lblchk" + field.surfaceFieldName);

                                    if (chkSelector == null || chkSelectorLabel == null) break;
                                    chkSelector.Visible = editMode;
                                    if (editMode)
                                    {
                                        chkSelectorLabel.AddCssClass("noShow");
                                        chkSelector.RemoveCssClass("noShow");
                                        bool isVal = false;
                                        if (dtf.Rows.Count > 0)
                                            isVal = Convert.ToBoolean(dtf.Rows[0]["surfaceFieldValueBool"].ToString());

                                        chkSelector.Checked = isVal;

                                        chkSelectorLabel.Checked = isVal;
                                        // The sort label gets "Yes" or "No" rather than the
                                        // boolean itself.
                                        if (isVal)
                                            lbS.Text = "Yes";
                                        else
                                            lbS.Text = "No";

                                    }
                                    else
                                    {
                                        chkSelectorLabel.RemoveCssClass("noShow");
                                        chkSelector.AddCssClass("noShow");
                                        // In display mode the posted state of the input becomes
                                        // the stored value and is copied onto the display
                                        // checkbox.
                                        fd.surfaceFieldValueBool = chkSelector.Checked;
                                        chkSelectorLabel.Checked = chkSelector.Checked;
                                        if (fd.surfaceFieldValueBool)
                                        {
                                            lbS.Text = "Yes";
                                        }
                                        else
                                        {
                                            lbS.Text = "No";
                                        }
                                    }
                                }
                                else if (repeaterItem.FindControl(field.surfaceFieldName).GetType().Name == "HtmlInputCheckBox")
                                {
                                    HtmlInputCheckBox chkSelectorHTML = (HtmlInputCheckBox)repeaterItem.FindControl(field.surfaceFieldName);
                                    HtmlInputCheckBox chkSelectorLabelHTML = (HtmlInputCheckBox)repeaterItem.FindControl("lblchk" + field.surfaceFieldName);

                                    if (chkSelectorHTML == null || chkSelectorLabelHTML == null) break;

                                    chkSelectorHTML.Visible = editMode;

                                    if (editMode)
                                    {
                                        // Adding "noShow" as the class of the display copy hides
                                        // it while editing, and removing the class from the input
                                        // lets it show.
                                        chkSelectorLabelHTML.Attributes.Add("class", "noShow");
                                        chkSelectorHTML.Attributes.Remove("class");
                                        bool isVal = false;
                                        if (dtf.Rows.Count > 0)
                                            isVal = Convert.ToBoolean(dtf.Rows[0]["surfaceFieldValueBool"].ToString());

                                        chkSelectorHTML.Checked = isVal;
                                        chkSelectorLabelHTML.Checked = isVal;

                                        if (isVal)
                                            lbS.Text = "Yes";
                                        else
                                            lbS.Text = "No";
                                    }
                                    else
                                    {
                                        // Leaving edit mode swaps the classes back, and the posted
                                        // state of the input is stored and mirrored onto the
                                        // display copy.
                                        chkSelectorLabelHTML.Attributes.Remove("class");
                                        chkSelectorHTML.Attributes.Add("class", "noShow");

                                        fd.surfaceFieldValueBool = chkSelectorHTML.Checked;
                                        chkSelectorLabelHTML.Checked = chkSelectorHTML.Checked;

                                        if (fd.surfaceFieldValueBool)
                                        {
                                            lbS.Text = "Yes";
                                        }
                                        else
                                        {
                                            lbS.Text = "No";
                                        }
                                    }
                                }
                                break;
                            // The text area works like the single-line text field, except that in
                            // edit mode it is disabled when the field is marked read-only.
                            case pNums.FieldType.TextArea:
                                TextBox txtArea = (TextBox)repeaterItem.FindControl(field.surfaceFieldName);

                                if (txtArea == null) break;

                                if (editMode)
                                {
                                    txtArea.RemoveCssClass("noShow");
                                    txtArea.Enabled = !field.isReadOnly;

                                    string txtValues = string.Empty;
                                    string txtValue = string.Empty;

                                    if (dtf.Rows.Count > 0)
                                        txtValues = dtf.Rows[0]["surfaceFieldValueChar"].ToString();

                                    List<string> values = txtValues.Split(',').Reverse().Distinct().ToList();
                                    if (values.Count > 0)
                                        txtValue = values[0].Replace(",,,,", "").Replace(",,,,,", "");

                                    txtArea.Text = txtValue;
                                    lb.Text = txtValue;
                                    lbS.Text = txtValue;
                                }
                                else
                                {
                                    txtArea.AddCssClass("noShow");
                                    // Only the last comma piece of the posted text is stored, so
                                    // multi-line text that contains commas keeps just what follows
                                    // the last one.
                                    List<string> txtSingleValues = txtArea.Text.Split(',').Reverse().Distinct().ToList();
                                    if (txtSingleValues.Count > 0)
                                        fd.surfaceFieldValueChar = txtSingleValues[0].Replace(",,,,", "").Replace(",,,,,", "");
                                    else
                                        fd.surfaceFieldValueChar = string.Empty;


                                    lb.Text = fd.surfaceFieldValueChar;
                                    lbS.Text = fd.surfaceFieldValueChar;
                                }
                                break;
                            // The date field uses a wrapper div with the "dvdt" prefix and a text
                            // box; the wrapper's class carries the "input-group date" styling.
                            case pNums.FieldType.DatePick:

                                HtmlGenericControl parentDivdtP = (HtmlGenericControl)repeaterItem.FindControl("dvdt" + field.surfaceFieldName);
                                TextBox txtDataTimePick = (TextBox)repeaterItem.FindControl(field.surfaceFieldName);

                                if (txtDataTimePick == null) break;
                                if (editMode)
                                {

                                    parentDivdtP.Attributes.Remove("class");
                                    parentDivdtP.Attributes.Add("class", "input-group date ");

                                    txtDataTimePick.RemoveCssClass("noShow");

                                    // Startup scripts with the same type and key are registered
                                    // only once per page, so however many date fields open,
                                    // SetDatePicker runs a single time after the response loads.
                                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myGridDatePicker", "SetDatePicker();", true);


                                    string theformat = "";

                                    // Comparing with GetHashCode of the enum members compares with
                                    // their underlying integer values. The Year type shows only
                                    // the year, the MY type shows the month and then the year, and
                                    // every other type shows day/month/year.
                                    if (field.surfaceDateTypeId == pNums.SurfaceDateType.Year.GetHashCode())
                                        theformat = "yyyy";
                                    else if (field.surfaceDateTypeId == pNums.SurfaceDateType.MY.GetHashCode())
                                        theformat = "MM yyyy";
                                    else
                                        theformat = "dd/MM/yyyy";

                                    string txtDate = string.Empty;
                                    if (dtf.Rows.Count > 0)
                                        txtDate = Convert.ToDateTime(dtf.Rows[0]["surfaceFieldValueDate"].ToString()).ToString(theformat);

                                    txtDataTimePick.Text = txtDate;
                                    lb.Text = txtDate;
                                    lbS.Text = txtDate;
                                }
                                else
                                {
                                    // hide the date time picker
                                    parentDivdtP.Attributes.Remove("class");
                                    parentDivdtP.Attributes.Add("class", "input-group date noShow");
                                    txtDataTimePick.AddCssClass("noShow");
                                    // An empty posted date leaves fd's date and both labels
                                    // untouched. Otherwise the last comma piece is parsed through
                                    // utils.formatStringToDate, and the labels show it as
                                    // day/month/year whatever the field's date type.
                                    if (txtDataTimePick.Text != string.Empty)
                                    {
                                        List<string> dates = txtDataTimePick.Text.Split(',').Reverse().Distinct().ToList();

                                        if (dates.Count > 0)
                                            fd.surfaceFieldValueDate = utils.formatStringToDate(dates[0].Replace(",,,,", "").Replace(",,,,,", ""));
                                        lb.Text = fd.surfaceFieldValueDate.ToString("dd/MM/yyyy");
                                        lbS.Text = fd.surfaceFieldValueDate.ToString("dd/MM/yyyy");
                                    }
                                }
                                break;

                            // The month-year dropdown field repeats the single-select steps with
                            // its own controls. In edit mode it also writes the stored id into its
                            // sel box, so the display branch can fall back to it.
                            case pNums.FieldType.DatePickMY:

                                HtmlGenericControl parentDivdt = (HtmlGenericControl)repeaterItem.FindControl("div" + field.surfaceFieldName);
                                DropDownList drpSelectMY = (DropDownList)repeaterItem.FindControl(field.surfaceFieldName);
                                TextBox txtReasonMY = (TextBox)repeaterItem.FindControl("reason" + field.surfaceFieldName);
                                TextBox selMY = (TextBox)repeaterItem.FindControl("sel" + field.surfaceFieldName);

                                if (drpSelectMY == null || parentDivdt == null || selMY == null) break;

                                if (editMode)
                                {
                                    string drpStrMY = string.Empty;
                                    string idMY = string.Empty;
                                    if (dtf.Rows.Count > 0)
                                        drpStrMY = dtf.Rows[0]["surfaceFieldLookupID"].ToString();

                                    List<string> idsMY = drpStrMY.Split(',').Reverse().Distinct().ToList();
                                    if (idsMY.Count > 0)
                                        idMY = idsMY[0].Replace(",,,,", "").Replace(",,,,,", "");



                                    if (drpSelectMY.Items.FindByValue(idMY) != null)
                                    {
                                        drpSelectMY.ClearSelection();
                                        drpSelectMY.Items.FindByValue(idMY).Selected = true;

                                        if (txtReasonMY != null)
                                        {
                                            if (fd.surfaceFieldValueChar != string.Empty)
                                            {
                                                string resDrpMY = fd.surfaceFieldValueChar;
                                                string respMY = string.Empty;
                                                List<string> rdrpsMY = resDrpMY.Split(',').Reverse().Distinct().ToList();
                                                if (rdrpsMY.Count > 0)
                                                    respMY = rdrpsMY[0].Replace(",,,,", "").Replace(",,,,,", "");
                                                txtReasonMY.Enabled = true;
                                                txtReasonMY.Text = respMY;
                                            }
                                            else
                                            {
                                                txtReasonMY.Enabled = false;
                                                txtReasonMY.Text = string.Empty;
                                            }
                                        }
                                    }
                                    // Writing the stored id here gives the fallback below a value
                                    // even when the dropdown posts nothing useful.
                                    selMY.Text = idMY;
                                    parentDivdt.Attributes.Remove("class");
                                }
                                else
                                {
                                    parentDivdt.Attributes.Add("class", "noShow");
                                    int iddrpMY = 0;

                                    int.TryParse(drpSelectMY.SelectedValue, out iddrpMY);
                                    if (iddrpMY <= 0 || iddrpMY == fd.surfaceFieldLookupID)
                                    {
                                        string tmpSel = string.Empty;
                                        List<string> rsels = selMY.Text.Split(',').Reverse().Distinct().ToList();
                                        if (rsels.Count > 0)
                                            tmpSel = rsels[0].Replace(",,,,", "").Replace(",,,,,", "");
                                        else
                                            tmpSel = string.Empty;


                                        // Unlike the single-select case, a failed parse here sets
                                        // iddrpMY to 0. So a non-numeric sel clears the choice
                                        // even when the dropdown repeated the stored id: a
                                        // dropdown of 4, a stored 4 and sel "x" end with no id.
                                        int.TryParse(tmpSel, out iddrpMY);
                                    }

                                    if (iddrpMY > 0)
                                    {
                                        fd.surfaceFieldLookupID = iddrpMY;


                                        if (txtReasonMY != null && txtReasonMY.Text != string.Empty)
                                        {
                                            List<string> resxS = txtReasonMY.Text.Split(',').Reverse().Distinct().ToList();
                                            if (resxS.Count > 0)
                                                fd.surfaceFieldValueChar = resxS[0].Replace(",,,,", "").Replace(",,,,,", "");
                                            else
                                                fd.surfaceFieldValueChar = string.Empty;

                                            // Here the labels show the stored last piece of the
                                            // reason text, not the raw posted text.
                                            lb.Text = fd.surfaceFieldValueChar;
                                            lbS.Text = fd.surfaceFieldValueChar;
                                        }
                                        else
                                        {
                                            lb.Text = drpSelectMY.Items.FindByValue(iddrpMY.ToString()) != null ? drpSelectMY.Items.FindByValue(iddrpMY.ToString()).Text : string.Empty;
                                            lbS.Text = drpSelectMY.Items.FindByValue(iddrpMY.ToString()) != null ? drpSelectMY.Items.FindByValue(iddrpMY.ToString()).Text : string.Empty;
                                            fd.surfaceFieldValueChar = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        fd.surfaceFieldLookupID = 0;
                                        lb.Text = string.Empty;
                                        lbS.Text = string.Empty;
                                        fd.surfaceFieldValueChar = string.Empty;
                                    }
                                }
                                break;

                            // The multi-select field is a ListBox. In edit mode its selection is
                            // rebuilt from the label's text, not from the stored data rows.
                            case pNums.FieldType.MultiSelect:


                                ListBox ddl = (ListBox)repeaterItem.FindControl(field.surfaceFieldName);

                                if (ddl == null) break;

                                if (editMode)
                                {

                                    string rawKeys = lb.Text;
                                    ddl.ClearSelection();
                                    // The label text is split on semicolons. Each item whose
                                    // trimmed text equals a trimmed piece is selected, so "Red;
                                    // Blue" selects the items shown as "Red" and "Blue", and items
                                    // with the same text are all selected.
                                    foreach (string sKey in rawKeys.Split(';'))
                                    {
                                        foreach (ListItem lC in ddl.Items)
                                        {
                                            if (lC.Text.Trim() == sKey.Trim()) lC.Selected = true;
                                        }
                                    }



                                    ddl.Visible = true;
                                }
                                else
                                {
                                    // Display mode only hides the list; no value is read back into
                                    // fd in this case.
                                    ddl.Visible = false;
                                }
                                break;
                        }
                    }

                    // The object is added whether or not any case above changed it, carrying the
                    // keys that were set before the switch.
                    surfaceData.Add(fd);
                    // Leaving the inner loop after the first object means each field contributes
                    // at most one object to surfaceData.
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            // The failure is logged with the current method's name and the session's user object
            // before redirecting.
            framework_library.exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Passing false to Response.Redirect does not end the response immediately, so the
            // current request's processing carries on after the redirect is set.
            Response.Redirect("/error", false);
        }
    }
}
