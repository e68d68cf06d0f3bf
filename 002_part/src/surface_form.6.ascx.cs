/*
 * Reads edited values for a surface item out of bulk-update controls into field-data records,
 * checks a field value for uniqueness across other items, sends a templated registration notice by
 * email, and switches a repeater grid and the page heading between view and edit layout. Most of
 * these visibility changes add or remove the "noShow" CSS class rather than setting Visible, so
 * hidden controls are still rendered. lblResult and pnlResult form a shared message area:
 * IsDuplicate fills and shows them, and TogglePanels hides them again. Methods that catch errors
 * log them through exception.HandleException and then redirect to "/error" without ending the
 * response, so the caller keeps running after the method returns.
 */
using System; 
using System.Data; 
using System.Configuration; 
using System.Linq; 
using System.Web; 
using System.Collections; 
using System.Web.Security; 
using System.Web.UI; 
using System.Web.UI.WebControls; 
using System.Web.UI.WebControls.WebParts; 
using System.Web.UI.HtmlControls; 
using System.Web.Configuration; 
using System.Data.SqlClient; 
using framework_business; 
using framework_library; 
using System.IO; 
using System.Net.Sockets; 
using System.Drawing; 
using System.Reflection; 
using Telerik.Web.UI; 

public partial class controls_surface_surface_form : ISurfaceBase
{
    /// <summary>
    /// Control fields used below. btnNew is shown or hidden through its CSS class, upHeading is
    /// refreshed by TogglePanels, and pnlBulkUpdate is the container searched for the "bulk_"
    /// inputs.
    /// </summary>
    protected System.Web.UI.WebControls.LinkButton btnNew;
    protected System.Web.UI.UpdatePanel upHeading;
    protected System.Web.UI.WebControls.Label lblResult;
    protected System.Web.UI.WebControls.Panel pnlResult;
    protected System.Web.UI.WebControls.Panel pnlSurfaceForm;
    protected System.Web.UI.WebControls.Panel pnlBulkUpdate;

    #region Functions
    /// <summary>
    /// Builds one oSurfaceFieldData per bulk field, skipping Child and Repeat fields, and appends
    /// each to surfaceData, so the caller's list grows rather than being replaced. Returns true
    /// when the loop finishes. On any exception it logs, redirects and returns false, and
    /// surfaceData may already hold some entries by then.
    /// </summary>
    private bool SaveBulkUpdate(oSurfaceItem _surfaceItem, ArrayList bulkFields, ref ArrayList surfaceData)
    {
        try
        {
            // Loads every stored value row of this item in one query. Criteria names and values
            // are comma-joined pairs, so surfaceId 5 and recId 12 give the value string "5,12".
            DataTable allData = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "recId", "pal_", false);
            DataTable subsetData = new DataTable();
            // Clone copies only the schema, which gives an empty table with the same columns to
            // reuse as a per-field buffer.
            subsetData = allData.Clone();

            foreach (oSurfaceField bulkField in bulkFields)
            {
                // Child and Repeat fields produce no record here at all.
                if (bulkField.surfaceFieldTypeId != pNums.FieldType.Child.GetHashCode() && bulkField.surfaceFieldTypeId != pNums.FieldType.Repeat.GetHashCode())
                {
                    oSurfaceFieldData data = new oSurfaceFieldData();
                    // The buffer is cleared for each field so that rows from the previous field
                    // cannot end up in this field's lookup.
                    subsetData.Clear();
                    // Copies only the rows whose surfaceFieldId equals this field's recId into the
                    // buffer.
                    allData.AsEnumerable().Where(r => r.Field<int>("surfaceFieldId") == bulkField.recId).CopyToDataTable(subsetData, LoadOption.OverwriteChanges);
                    ArrayList temp = utils.ConvertDataTableToList(subsetData, typeof(oSurfaceFieldData));
                    // When a row exists, the stored record is reused, so values not set below
                    // carry over. When there is no row, the fresh empty object is used instead.
                    if (temp.Count > 0)
                        data = (oSurfaceFieldData)temp[0];
                    // The ids are set in both cases, so a newly created record is still tied to
                    // this field, surface and item.
                    data.surfaceFieldID = bulkField.recId;
                    data.surfaceId = _surfaceItem.surfaceId;
                    data.surfaceItemId = _surfaceItem.recId;
                    // A field whose type has no case here still gets a record, with its loaded
                    // values left as they were.
                    switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), bulkField.surfaceFieldTypeId))
                    {
                        case pNums.FieldType.Integer:
                            // Each input is found by the "bulk_" prefix plus the field name. If
                            // the control is missing, the loaded value is kept.
                            TextBox txtInt = (TextBox)pnlBulkUpdate.FindControl("bulk_" + bulkField.surfaceFieldName);
                            if (txtInt != null)
                            {
                                // ParentSurfaceItemId is never overwritten from the bulk form,
                                // even when a textbox for it exists.
                                if (bulkField.surfaceFieldName != "ParentSurfaceItemId")
                                {
                                    int numVal = 0;
                                    // TryParse leaves numVal at 0 on failure, so blank or
                                    // non-numeric text such as "12a" stores 0 instead of keeping
                                    // the old number.
                                    Int32.TryParse(txtInt.Text, out numVal);
                                    data.surfaceFieldValueNum = numVal;
                                }
                            }
                            break;
                        case pNums.FieldType.Decimal:
                            TextBox txtDec = (TextBox)pnlBulkUpdate.FindControl("bulk_" + bulkField.surfaceFieldName);
                            if (txtDec != null)
                            {
                                decimal numVal = 0;
                                // The integer rule applies here too: an empty box or "abc" stores
                                // 0.
                                Decimal.TryParse(txtDec.Text, out numVal);
                                data.surfaceFieldValueDecimal = numVal;
                            }
                            break;
                        case pNums.FieldType.Lookup:
                            DropDownList ddlLook = (DropDownList)pnlBulkUpdate.FindControl("bulk_" + bulkField.surfaceFieldName);
                            if (ddlLook != null)
                            {
                                // When relationalObject is non-empty and not "0", the selected
                                // value is stored as text. Otherwise the selected value is parsed
                                // into the lookup id, which becomes 0 when it is not a number.
                                if (bulkField.relationalObject.Length > 0 && bulkField.relationalObject != "0")
                                    data.surfaceFieldValueChar = ddlLook.SelectedValue.ToString();
                                else
                                {
                                    Int32 numVal = 0; 
                                    Int32.TryParse(ddlLook.SelectedValue, out numVal);
                                    data.surfaceFieldLookupID = numVal;
                                }
                            }
                            break;
                        case pNums.FieldType.Dynamic:
                            TextBox txtDyn = (TextBox)pnlBulkUpdate.FindControl("bulk_" + bulkField.surfaceFieldName);
                            if (txtDyn != null)
                                data.surfaceFieldValueChar = txtDyn.Text;
                            break;
                    }
                    // The record is added after the switch, so every non-Child, non-Repeat field
                    // yields exactly one entry, whether or not its control was found.
                    surfaceData.Add(data);
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Passing false for endResponse leaves the request running, so the method still
            // reaches the return false below.
            Response.Redirect(string.Format("/error"), false);
            return false;
        }
    }

    /// <summary>
    /// Returns true as soon as one stored value of this field matches, and shows "&lt;display
    /// name&gt; is not unique." in the result panel. Returns false when nothing matches.
    /// </summary>
    private bool IsDuplicate(int surfaceItemId, oSurfaceField field, string textToCheck, bool isNum = false)
    {
        // The item id is passed with a "~<>" prefix rather than as a plain equality value. This is
        // how the query compares against items other than surfaceItemId.
        foreach (oSurfaceFieldData data in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceFieldId,surfaceItemId", field.recId.ToString() + "," + "~<>" + surfaceItemId.ToString(), "", "pal_", false))
        {
            if (isNum)
            {
                // Numbers are compared as strings, so a stored 7 matches "7" but not "07" or
                // "7.0".
                if (data.surfaceFieldValueNum.ToString() == textToCheck)
                {
                    lblResult.Text = field.surfaceFieldDisplay + " is not unique.";
                    pnlResult.Visible = true;
                    return true;
                }
            }
            else
            {
                // Text is compared after lowering both sides, so a stored "Smith" matches "SMITH".
                if (data.surfaceFieldValueChar.ToLower() == textToCheck.ToLower())
                {
                    lblResult.Text = field.surfaceFieldDisplay + " is not unique.";
                    pnlResult.Visible = true;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Fills the first Email template whose name is "patient registration notification", in any
    /// letter case, with the given values and sends it. Returns whatever communication.SendAnEmail
    /// returns.
    /// </summary>
    private bool SendRegistrationEmail(string firstName, string surname, string email, string patientNumber, string contactNumber, string registrationDate)
    {
        string emailBody = string.Empty;
        string emailSubject = string.Empty;
        oEmail emailObj = new oEmail();
        foreach (oTemplate template in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateTypeId", ((int)pNums.templateType.Email).ToString(), "", "pal_", false))
        {
            // Only the first matching template is used. If none matches, body and subject stay
            // empty and that empty message is still passed to SendAnEmail.
            if (template.templateName.ToLower() == "patient registration notification")
            {
                emailBody = template.templateContent;
                // The template's name is also used as the email subject.
                emailSubject = template.templateName;
                break;
            }
        }
        //replace tokens
        emailBody = emailBody.Replace("{FirstName}", firstName);
        // Each {Token} is replaced wherever it appears in the body. A value whose placeholder is
        // not in the template is simply dropped.
        emailBody = emailBody.Replace("{Surname}", surname);
        emailBody = emailBody.Replace("{Email}", email);
        emailBody = emailBody.Replace("{PatientNumber}", patientNumber);
        emailBody = emailBody.Replace("{ContactNumber}", contactNumber);
        emailBody = emailBody.Replace("{RegistrationDate}", registrationDate);
        // The {WebAddress} value comes from the "WebAddy" app setting, not from a parameter.
        emailBody = emailBody.Replace("{WebAddress}", System.Configuration.ConfigurationManager.AppSettings["WebAddy"]);
        //setup email details
        handler.ReturnSetup(false);
        emailObj.fromAddress = System.Configuration.ConfigurationManager.AppSettings["from"];
        emailObj.bccAddress = System.Configuration.ConfigurationManager.AppSettings["bcc"];
        // The recipient is the "admin" setting. The email parameter only appears inside the body
        // text.
        emailObj.toAddress = System.Configuration.ConfigurationManager.AppSettings["admin"];
        emailObj.Body = emailBody;
        return communication.SendAnEmail(emailObj, emailSubject);
    }

    /// <summary>
    /// Shows or hides btn by removing or appending the "noShowSurfaceAdd" class, keeping its other
    /// classes.
    /// </summary>
    private void ToggleHeadingButtonVisibility(bool show, LinkButton btn)
    {
        // Any exception, such as a null button, is swallowed, and the button's class is then left
        // as it was.
        try
        {
            String display = "noShowSurfaceAdd";
            // Except drops the empty entries caused by double spaces and also removes duplicates.
            // For example, "btn  btn noShowSurfaceAdd" becomes "btn" when shown and "btn
            // noShowSurfaceAdd" when hidden.
            if (show)
                btn.CssClass = string.Join(" ", btn.CssClass.Split(' ').Except(new String[] { "", display }).ToArray());
            else
                btn.CssClass = string.Join(" ", btn.CssClass.Split(' ').Except(new String[] { "", display }).Concat(new String[] { display }).ToArray());

        }
        catch { }
    }

    /// <summary>
    /// Only "pnlSurfaceForm" changes a panel: it hides the New button and shows the form. Any other
    /// name just refreshes the heading and hides the result message.
    /// </summary>
    protected void TogglePanels(string panelName)
    {
        if (panelName == "pnlSurfaceForm")
        {
            ToggleHeadingButtonVisibility(false, btnNew);
            pnlSurfaceForm.Visible = true;
        }
        // UpdatePanel.Update throws unless upHeading's UpdateMode is Conditional. It sends the
        // heading's changed button class back on a partial postback.
        upHeading.Update();
        // Hides any message left by IsDuplicate.
        pnlResult.Visible = false;
    }

    /// <summary>
    /// Switches every row of rptEdit, and its header captions, between view and edit layout for the
    /// fields of surfaceId.
    /// </summary>
    protected void ToggleGridEdit(bool editMode, Repeater rptEdit, int itemID, int surfaceId)
    {
        try
        {           
            ArrayList surfaceFields;
            // The fields are loaded once, ordered by sequence, and reused for every row.
            surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceId.ToString(), "sequence", "pal_", false);

            // The header cells are looked up inside the first child of the repeater's first
            // control, which is expected to be the header item. A repeater with no controls throws
            // here and ends up in the catch.
            HtmlTableCell hdEl = (HtmlTableCell)rptEdit.Controls[0].Controls[0].FindControl("thEdit");
            HtmlTableCell rmEl = (HtmlTableCell)rptEdit.Controls[0].Controls[0].FindControl("thRemove");
            // The header captions become Save and Cancel in edit mode, and Edit and Delete in view
            // mode.
            if (editMode)
            {
                if (hdEl != null)
                    hdEl.InnerText = "Save";
                if (rmEl != null)
                    rmEl.InnerText = "Cancel";
            }
            else
            {
                if (hdEl != null)
                    hdEl.InnerText = "Edit";
                if (rmEl != null)
                    rmEl.InnerText = "Delete";
            }

            // Each row is switched on its own. Any button or field control a row lacks is skipped
            // by the null checks.
            foreach (RepeaterItem rptItem in rptEdit.Items)
            {
                LinkButton lnkEdit = null;
                LinkButton lnkSave = null;
                LinkButton lnkRmv = null;
                LinkButton lnkCancel = null;
                LinkButton lnkView = null;
                lnkEdit = (LinkButton)rptItem.FindControl("lnkEdit");
                lnkSave = (LinkButton)rptItem.FindControl("lnkSaveRow");
                lnkRmv = (LinkButton)rptItem.FindControl("lnkRemove");
                lnkCancel = (LinkButton)rptItem.FindControl("lnkCancel");
                lnkView = (LinkButton)rptItem.FindControl("lnkView");

                // Edit mode hides Edit, Remove and View and shows Save and Cancel. View mode does
                // the reverse.
                if (editMode)
                {
                    if (lnkEdit != null)
                        lnkEdit.AddCssClass("noShow");
                    if (lnkSave != null)
                        lnkSave.RemoveCssClass("noShow");
                    if (lnkRmv != null)
                        lnkRmv.AddCssClass("noShow");
                    if (lnkCancel != null)
                        lnkCancel.RemoveCssClass("noShow");
                    if (lnkView != null)
                        lnkView.AddCssClass("noShow");
                }
                else
                {
                    if (lnkEdit != null)
                        lnkEdit.RemoveCssClass("noShow");
                    if (lnkSave != null)
                        lnkSave.AddCssClass("noShow");
                    if (lnkRmv != null)
                        lnkRmv.RemoveCssClass("noShow");
                    if (lnkCancel != null)
                        lnkCancel.AddCssClass("noShow");
                    if (lnkView != null)
                        lnkView.RemoveCssClass("noShow");
                }

                foreach (oSurfaceField field in surfaceFields)
                {
                    // Because && binds tighter than ||, a field named ParentSurfaceItemId is
                    // always handled, even when it is inactive, outside the grid or of a listed
                    // type. Every other field must be active, shown in the grid and of a type not
                    // listed.
                    if (field.isGrid && field.isActive && (field.surfaceFieldTypeId != (int)pNums.FieldType.Child && field.surfaceFieldTypeId != (int)pNums.FieldType.Repeat
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.Spreadsheet && field.surfaceFieldTypeId != (int)pNums.FieldType.Calculated
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.File && field.surfaceFieldTypeId != (int)pNums.FieldType.Image
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.ImageNoResize && field.surfaceFieldTypeId != (int)pNums.FieldType.ImageCrop
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.ImageCropSquare && field.surfaceFieldTypeId != (int)pNums.FieldType.Time
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.Color && field.surfaceFieldTypeId != (int)pNums.FieldType.GoogleMap
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.VideoEmbed && field.surfaceFieldTypeId != (int)pNums.FieldType.OtherEmbed
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.SuperHtmlUserType && field.surfaceFieldTypeId != (int)pNums.FieldType.ColorPicker
                        && field.surfaceFieldTypeId != (int)pNums.FieldType.ImageMultiple) || field.surfaceFieldName == "ParentSurfaceItemId")
                    {
                        // Each field's read-only value is expected in a Label named "lbl" plus the
                        // field name, and the label may be absent.
                        Label lbl = (Label)rptItem.FindControl("lbl" + field.surfaceFieldName);
                        pNums.FieldType type = (pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId);

                        // For a currency label whose parent is an HtmlGenericControl, the class of
                        // that parent is replaced instead of the label's. The whole wrapper is
                        // then hidden in edit mode and shown in view mode.
                        if (lbl != null && field.isCurrency && lbl.Parent.GetType() == typeof(HtmlGenericControl))
                        {
                            HtmlGenericControl div = (HtmlGenericControl)lbl.Parent;
                            if (editMode)
                            {
                                div.Attributes.Remove("class");
                                div.Attributes.Add("class", "input-group noShow");
                            }
                            else
                            {
                                div.Attributes.Remove("class");
                                div.Attributes.Add("class", "input-group");
                            }
                        }
                        else if (lbl != null)
                            if (editMode) 
                                lbl.AddCssClass("noShow");
                            else 
                                lbl.RemoveCssClass("noShow");

                        // In edit mode the cell gets the class "noPad" and an onfocus handler.
                        // Leaving edit mode removes only the class attribute.
                        HtmlTableCell td = (HtmlTableCell)rptItem.FindControl("td" + field.surfaceFieldName);
                        if (td != null)
                            if (editMode)
                            {
                                td.Attributes.Add("class", "noPad");
                                td.Attributes.Add("onfocus", "setChildFocus(this)");
                            }
                            else
                                td.Attributes.Remove("class");

                        // For most types the editor is the inverse of the label: shown in edit
                        // mode and hidden otherwise, so label and editor swap places.
                        switch (type)
                        {
                            case pNums.FieldType.Text:
                                TextBox txt = (TextBox)rptItem.FindControl(field.surfaceFieldName);
                                if (txt != null)
                                    if (editMode) txt.RemoveCssClass("noShow");
                                    else txt.AddCssClass("noShow");
                                break;
                            case pNums.FieldType.Integer:
                                TextBox txtInt = (TextBox)rptItem.FindControl(field.surfaceFieldName);
                                if (txtInt != null)
                                    if (editMode) txtInt.RemoveCssClass("noShow");
                                    else txtInt.AddCssClass("noShow");
                                break;
                            // Static and SuperHtml types have no inline editor, so only the label
                            // changes for them.
                            case pNums.FieldType.Static:
                                break;
                            case pNums.FieldType.SuperHtmlAmdminType:
                                break;
                            case pNums.FieldType.SuperHtmlUserType:
                                break;
                            case pNums.FieldType.Dynamic:
                                TextBox txtDyn = (TextBox)rptItem.FindControl(field.surfaceFieldName);
                                if (txtDyn != null)
                                    if (editMode) txtDyn.RemoveCssClass("noShow");
                                    else txtDyn.AddCssClass("noShow");
                                break;
                            case pNums.FieldType.Decimal:
                                TextBox txtCurr = (TextBox)rptItem.FindControl(field.surfaceFieldName);
                                // For currency decimals, the parent wrapper switches between
                                // "input-group" and "input-group noShow", so the whole group
                                // appears or disappears. Other decimals toggle the textbox itself.
                                if (txtCurr != null)
                                    if (field.isCurrency && txtCurr.Parent.GetType() == typeof(HtmlGenericControl))
                                    {
                                        HtmlGenericControl div = (HtmlGenericControl)txtCurr.Parent;
                                        if (div != null)
                                            if (editMode)
                                            {
                                                div.Attributes.Remove("class");
                                                div.Attributes.Add("class", "input-group");
                                            }
                                            else
                                            {
                                                div.Attributes.Remove("class");
                                                div.Attributes.Add("class", "input-group noShow");
                                            }
                                    }
                                    else if (editMode) txtCurr.RemoveCssClass("noShow");
                                    else txtCurr.AddCssClass("noShow");
                                break;
                            case pNums.FieldType.DB1Manual:
                            case pNums.FieldType.Lookup:
                                // Dropdown lookups sit in a div named "div" plus the field name.
                                // Both the div and the dropdown must exist, or nothing changes.
                                HtmlGenericControl div1Man = (HtmlGenericControl)rptItem.FindControl("div" + field.surfaceFieldName);
                                DropDownList ddl = (DropDownList)rptItem.FindControl(field.surfaceFieldName);
                                if (ddl != null && div1Man != null)
                                    if (editMode)
                                    {
                                        // Preselects the item whose text equals the label's text;
                                        // for example, the label "Blue" selects the "Blue" entry.
                                        // With no match, the current selection is kept.
                                        if (ddl.Items.FindByText(lbl.Text) != null)
                                        {
                                            ddl.ClearSelection();
                                            ddl.Items.FindByText(lbl.Text).Selected = true;
                                        }
                                        // Removing the class attribute drops "noShow" along with
                                        // any other class on the div.
                                        div1Man.Attributes.Remove("class");
                                    }
                                    else
                                        div1Man.Attributes.Add("class", "noShow");
                                break;
                            case pNums.FieldType.LookupMulti:
                                // Multi-select lookups use Visible instead of a CSS class, so in
                                // view mode the list box is not rendered at all.
                                ListBox lstBox = (ListBox)rptItem.FindControl(field.surfaceFieldName);
                                if (lstBox != null)
                                    if (editMode)
                                    {
                                        string itemText = lbl.Text;
                                        lstBox.ClearSelection();
                                        // The label holds the selected texts joined by ';'. For
                                        // example, "Red; Blue" splits into "Red" and " Blue", and
                                        // after trimming both items "Red" and "Blue" are selected.
                                        foreach (string text in itemText.Split(';'))
                                        {
                                            foreach (ListItem listItem in lstBox.Items)
                                                if (listItem.Text.Trim() == text.Trim())
                                                    listItem.Selected = true;
                                        }
                                        lstBox.Visible = true;
                                    }
                                    else
                                        lstBox.Visible = false;
                                break;
                            case pNums.FieldType.Date:
                                TextBox txtDate = (TextBox)rptItem.FindControl(field.surfaceFieldName);
                                if (txtDate != null)
                                {
                                    // The date textbox's parent wrapper switches between
                                    // "input-group date" and "input-group date noShow".
                                    HtmlGenericControl div = (HtmlGenericControl)txtDate.Parent;
                                    if (div != null)
                                        if (editMode)
                                        {
                                            div.Attributes.Remove("class");
                                            div.Attributes.Add("class", "input-group date");
                                        }
                                        else
                                        {
                                            div.Attributes.Remove("class");
                                            div.Attributes.Add("class", "input-group date noShow");
                                        }
                                }
                                break;
                            case pNums.FieldType.Bool:
                                // The control is matched by its exact class name, so only a plain
                                // CheckBox or HtmlInputCheckBox is handled. If no control is
                                // found, GetType throws and the catch takes over.
                                if (rptItem.FindControl(field.surfaceFieldName).GetType().Name == "CheckBox")
                                {
                                    CheckBox chkBool = (CheckBox)rptItem.FindControl(field.surfaceFieldName);
                                    // The read-only value is shown by a second checkbox named
                                    // "lblchk" plus the field name.
                                    CheckBox lblBool = (CheckBox)rptItem.FindControl("lblchk" + field.surfaceFieldName);
                                    if (chkBool != null && lblBool != null)
                                    {
                                        if (editMode)
                                        {
                                            lblBool.AddCssClass("noShow");
                                            chkBool.RemoveCssClass("noShow");
                                        }
                                        else
                                        {
                                            lblBool.RemoveCssClass("noShow");
                                            chkBool.AddCssClass("noShow");
                                        }
                                    }
                                }
                                else if (rptItem.FindControl(field.surfaceFieldName).GetType().Name == "HtmlInputCheckBox")
                                {
                                    HtmlInputCheckBox chkBool = (HtmlInputCheckBox)rptItem.FindControl(field.surfaceFieldName);
                                    HtmlInputCheckBox lblBool = (HtmlInputCheckBox)rptItem.FindControl("lblchk" + field.surfaceFieldName);
                                    if (chkBool != null && lblBool != null)
                                    {
                                        if (editMode)
                                        {
                                            // On HtmlInputCheckBox the class attribute is set or
                                            // removed outright, which replaces any other classes
                                            // it had.
                                            lblBool.Attributes.Add("class", "noShow");
                                            chkBool.Attributes.Remove("class");
                                        }
                                        else
                                        {
                                            chkBool.Attributes.Add("class", "noShow");
                                            lblBool.Attributes.Remove("class");
                                        }
                                    }
                                }
                                break;
                            case pNums.FieldType.ColorPicker:
                                // Color pickers keep their label visible in both modes.
                                if (lbl != null)
                                    lbl.RemoveCssClass("noShow");
                                break;
                            default:
                                break;
                        }

                    }
                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Redirects without ending the response, so the method simply returns after logging.
            Response.Redirect(string.Format("/error"), false);
        }
    }

    /// <summary>
    /// Calls SetRowMode on rptItem only when the CommandArgument of its Edit link equals itemId.
    /// This leaves other rows untouched when the method is called for each row in turn.
    /// </summary>
    protected void ToggleRowEdit(int itemId, oSurfaceItem item, bool editMode, RepeaterItem rptItem)
    {
        try
        {
            ArrayList rowIdsToDel = new ArrayList();
            // Int32.Parse is used, so a missing lnkEdit or a non-numeric argument throws and is
            // handled by the catch.
            if (Int32.Parse(((LinkButton)rptItem.FindControl("lnkEdit")).CommandArgument) == itemId)
                SetRowMode(rptItem, item, editMode, ref rowIdsToDel);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(string.Format("/error"), false);
        }
    }

    #endregion
}
