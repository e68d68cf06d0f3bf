/*
 * Saves the rows of an editable surface grid and switches each saved row from its edit controls
 * back to read-only labels. SaveSurfaceGrid loads the surface's field definitions and stored
 * values once, picks the Divide, Lookup and Sum actions, then walks every repeater row that has an
 * edit link, reading each qualifying field's control into an oSurfaceFieldData record and
 * mirroring the value into the row's labels. Records that matched a stored value row are updated
 * and the rest are inserted, and then the row's query-table entry is refreshed. Values carry
 * between fields of the same row, so the order of the field definitions matters for the "STUD-1"
 * PrimaryCaregivers income fields, which are filled from a stored procedure instead of from their
 * controls. SaveSurfaceRow checks that a repeater row belongs to the given item before passing it
 * to SetRowMode. Both methods send failures to the shared exception handler and redirect to
 * /error.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using System.Linq;
using framework_library;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Telerik.Web.UI;
using System.Web.UI.HtmlControls;

public partial class controls_surface_surface_form : ISurfaceBase
{
    /// <summary>
    /// Saves every editable row of rptEdit for surfaceId. isChildSurface and parentSurfaceItemId
    /// control whether new surface items are created and whether the ParentSurfaceItemId field and
    /// the income calculation apply. Nothing is returned, and the repeater's controls are changed
    /// in place.
    /// </summary>
    private void SaveSurfaceGrid(Repeater rptEdit, int surfaceId, bool isChildSurface, int parentSurfaceItemId = 0)
    {
        try
        {
            // Field definitions and stored values are queried once per call and then filtered in
            // memory for each row and field, so the number of queries does not grow with the
            // number of rows or fields.
            DataTable dtFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId", surfaceId.ToString(), "sequence", "pal_");
            DataTable dtData = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId", surfaceId.ToString(), "", "pal_");

            // These sequences are re-enumerated by every Where, Count and ToList below, which is
            // why they come from DataTables held in memory and not from a one-shot reader.
            var dvFields = dtFields.AsEnumerable();
            var dvData = dtData.AsEnumerable();

            // Controls[0] is the repeater's first child, which holds the header cells here. If the
            // repeater has no children, the indexer throws and control passes to the catch block.
            HtmlTableCell thEdit = (HtmlTableCell)rptEdit.Controls[0].Controls[0].FindControl("thEdit");
            HtmlTableCell thDelete = (HtmlTableCell)rptEdit.Controls[0].Controls[0].FindControl("thDelete");
            if (thEdit != null) thEdit.InnerText = "Edit";
            if (thDelete != null) thDelete.InnerText = "Delete";
            // Set only from the first row's hidden field. While it stays 0 on a child surface,
            // every row with an edit link gets a newly created surface item.
            int surfaceItemId = 0;
            // Stays 0 when there is no "user" in the session, so new surface items are then stored
            // with createdBy 0.
            int userId = 0;
            if (utils.verifySession("user")) userId = ((oUser)Session["user"]).recId;


            // Stays an empty table unless the PrimaryCaregivers condition below holds. The later
            // Rows.Count check then sends post-interview fields to the pre-interview fallback.
            DataTable dt = new DataTable();
            // The same five-part condition is repeated inside the Text and Currency cases. A
            // change to which setups or apps take this path has to be made in all of those places.
            if (handler.ReturnSetup().code == "STUD-1" && isChildSurface && SurfaceApp != null && SurfaceApp.name.Contains("PrimaryCaregivers") && parentSurfaceItemId != 0)
            {
                List<oDynamicParam> sparms = new List<oDynamicParam>();
                oDynamicParam sparm = new oDynamicParam();
                sparm.paramDisplayName = "surfaceItemId";
                sparm.paramObject = parentSurfaceItemId;
                sparms.Add(sparm);

                // Passes the parent item id as the procedure's surfaceItemId parameter. Only the
                // first row of the result is read later, with a column chosen by the row's "Type
                // of Income" text.
                dt = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_STUD1_CalculateTotalMonthlyIncomePostInterview", sparms, "pal_");
            }

            // These placeholders stand in until a matching action is found. An action that is
            // never found keeps its placeholder, and its recId is still compared against field
            // action numbers further down.
            oSurfaceAction divideAction = new oSurfaceAction();
            oSurfaceAction lookupAction = new oSurfaceAction();
            oSurfaceAction sumAction = new oSurfaceAction();
            // A later match of the same name replaces an earlier one. The loop ends early only
            // once all three actions have a positive recId.
            foreach (oSurfaceAction action in xData.GetTypedCollection("recId", typeof(oSurfaceAction),"","pal_"))
            {
                // actionType 1 is searched for Divide and Lookup, and actionType 6 for Sum,
                // matched by exact, case-sensitive action text.
                if (action.actionType == 1)
                {
                    if (action.action == "Divide")
                        divideAction = action;
                    else if (action.action == "Lookup")
                        lookupAction = action;
                }else if(action.actionType == 6)
                {
                    if (action.action == "Sum")
                        sumAction = action;
                }
                if(divideAction.recId > 0 && lookupAction.recId > 0 && sumAction.recId > 0)
                {
                    break;
                }
            }

            foreach (RepeaterItem item in rptEdit.Items)
            {
                // These are reset for every row. type2Income and preIncome pass values from
                // earlier fields to later fields of the same row, so the Type of Income and
                // Pre-Interview fields must come before the Post Interview field in the field
                // order.
                int itemId = 0;
                string type2Income = string.Empty;
                decimal preIncome = 0;

                // Only the first row reads the parent id, and it is reused for every later row.
                // The single & evaluates both sides, which is harmless here because isChildSurface
                // is a plain bool.
                if (item.ItemIndex == 0 && item.FindControl("hfParentSurfaceItemId") != null & isChildSurface)
                {
                    HiddenField hf = (HiddenField)item.FindControl("hfParentSurfaceItemId");
                    // An empty hidden value leaves surfaceItemId at 0, which causes new items to
                    // be created. A non-numeric value makes Convert.ToInt32 throw into the catch
                    // block.
                    if (hf.Value != "")
                        surfaceItemId = Convert.ToInt32(hf.Value);
                    
                }

                LinkButton lnkEdit = null;
                LinkButton lnkSaveRow = null;
                LinkButton lnkRemove = null;
                LinkButton lnkCancelEdit = null;
                LinkButton lnkView = null;
                lnkEdit = (LinkButton)item.FindControl("lnkEdit");
                lnkSaveRow = (LinkButton)item.FindControl("lnkSaveRow");
                lnkRemove = (LinkButton)item.FindControl("lnkRemove");
                lnkCancelEdit = (LinkButton)item.FindControl("lnkCancel");
                lnkView = (LinkButton)item.FindControl("lnkView");
                
                // Rows without an edit link are not saved and are not switched to display mode.
                if (lnkEdit != null)
                {
                    // The edit link's CommandArgument carries the row's surface item id. int.Parse
                    // throws on an empty or non-numeric argument.
                    itemId = int.Parse(lnkEdit.CommandArgument);

                    // For a child surface with no parent id known, the row gets a new surface
                    // item. Its id, returned by SaveTyped, replaces the one from the edit link,
                    // and the field values below are attached to it.
                    if (surfaceItemId == 0 && isChildSurface)
                    {
                        //add surfaceItem
                        oSurfaceItem _surfaceItem = new oSurfaceItem();
                        _surfaceItem.createdBy = userId;
                        _surfaceItem.dateCreated = DateTime.Now;
                        _surfaceItem.isActive = true;
                        _surfaceItem.isDeleted = false;
                        _surfaceItem.isWizardCompleted = false;
                        _surfaceItem.lastTabCompleted = 0;
                        _surfaceItem.surfaceId = surfaceId;
                        itemId = xData.SaveTyped("recId", typeof(oSurfaceItem), _surfaceItem, "pal_");
                    }

                    // Puts the row into display mode: edit, remove and view become visible, and
                    // save and cancel are hidden with the noShow class.
                    if(lnkEdit != null) lnkEdit.RemoveCssClass("noShow");
                    if(lnkSaveRow!= null) lnkSaveRow.AddCssClass("noShow");
                    if(lnkRemove!= null) lnkRemove.RemoveCssClass("noShow");
                    if(lnkCancelEdit!= null) lnkCancelEdit.AddCssClass("noShow");
                    if(lnkView != null) lnkView.RemoveCssClass("noShow");

                    // New records (recId 0) and existing records are collected separately so they
                    // can be inserted and updated in one batch each after all fields are read.
                    ArrayList _surfaceData = new ArrayList();
                    ArrayList alUpdateItemData = new ArrayList();

                    // Takes active grid fields whose type is not in the excluded list. The field
                    // named ParentSurfaceItemId is taken regardless of isGrid, isActive or type,
                    // because the || sits outside the other conditions.
                    foreach (DataRow grdFields in dvFields.Where(grdFields => (grdFields.Field<bool>("isGrid").Equals(true) && 
                        grdFields.Field<bool>("isActive").Equals(true) &&
                        !(grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Label) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Header) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Time) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Combination) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Photo) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Captcha) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.RadioButtonList) ||
                         grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Html) ||
                         grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Email) ||
                         grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Signature) ||
                         grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Rating) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Phone) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Address) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.CheckBoxList) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Gender) ||
                        grdFields.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Section))) ||
                        grdFields.Field<string>("surfaceFieldName").Equals("ParentSurfaceItemId")))
                    {
                        
                        // Type and recId must parse, or the row fails. The TryParse calls leave 0
                        // for DBNull columns: DBNull.ToString() is empty, so, for example, a field
                        // with no actionType gets actionType 0.
                        int fieldTypeId = int.Parse(grdFields["surfaceFieldTypeId"].ToString());
                        int surfaceFieldId = int.Parse(grdFields["recId"].ToString());
                        int surfaceDateTypeId = 0;
                        int.TryParse(grdFields["surfaceDateTypeId"].ToString(), out surfaceDateTypeId);
                        string surfaceFieldName = grdFields["surfaceFieldName"].ToString();
                        string surfaceFieldDisplay = grdFields["surfaceFieldDisplay"].ToString();
                        int actionType = 0;
                        int.TryParse(grdFields["actionType"].ToString(), out actionType);
                        int action = 0;
                        int.TryParse(grdFields["action"].ToString(), out action);
                        int actionSource = 0;
                        int.TryParse(grdFields["actionSource"].ToString(), out actionSource);
                        string actionValue = grdFields["actionValue"].ToString();

                        // recId stays 0 unless a stored value row is copied in below, and that
                        // value decides between insert and update at the end of the loop.
                        oSurfaceFieldData surfaceFieldNameData = new oSurfaceFieldData();
                        // A brand-new item has no stored values, so the record starts empty and is
                        // linked to the new itemId.
                        if (surfaceItemId == 0 && isChildSurface)
                        {
                            surfaceFieldNameData = new oSurfaceFieldData();
                            surfaceFieldNameData.surfaceId = surfaceId;
                            surfaceFieldNameData.surfaceFieldID = surfaceFieldId;
                            surfaceFieldNameData.surfaceItemId = itemId;
                        }
                        else
                        {
                            // For an existing item, only stored values for this field and this
                            // item are considered.
                            var fieldDataRows = dvData.Where(dData => dData.Field<int>("surfaceFieldID").Equals(surfaceFieldId) &&
                                (dData.Field<int>("surfaceItemId").Equals(itemId)));
                            // A field with no stored value row is skipped completely. No record is
                            // inserted for it, and its control and label keep their current CSS
                            // classes.
                            if (fieldDataRows.Count() == 0)
                                continue;
                            // If several stored rows match, each one overwrites the same record,
                            // so the last row's recId and values win.
                            foreach (DataRow fieldData in fieldDataRows.ToList())
                            {
                                surfaceFieldNameData.recId = int.Parse(fieldData["recId"].ToString());
                                surfaceFieldNameData.surfaceFieldID = surfaceFieldId;
                                surfaceFieldNameData.surfaceItemId = itemId;
                                surfaceFieldNameData.surfaceId = surfaceId;
                                DateTime valueDate;
                                // A failed or empty parse leaves DateTime.MinValue, and the
                                // numbers and the bool fall back to 0 and false. Every typed slot
                                // of the record is filled, not only the one the field type uses.
                                DateTime.TryParse(fieldData["surfaceFieldValueDate"].ToString(), out valueDate);
                                surfaceFieldNameData.surfaceFieldValueDate = valueDate;
                                DateTime valueTime;
                                DateTime.TryParse(fieldData["surfaceFieldValueTime"].ToString(), out valueTime);
                                surfaceFieldNameData.surfaceFieldValueTime = valueTime;
                                surfaceFieldNameData.surfaceFieldValueChar = fieldData["surfaceFieldValueChar"].ToString();
                                decimal dec = 0;
                                decimal.TryParse(fieldData["surfaceFieldValueDecimal"].ToString(), out dec);
                                surfaceFieldNameData.surfaceFieldValueDecimal = dec;
                                int num = 0;
                                int.TryParse(fieldData["surfaceFieldValueNum"].ToString(), out num);
                                surfaceFieldNameData.surfaceFieldValueNum = num;
                                int lookId = 0;
                                int.TryParse(fieldData["surfaceFieldLookupID"].ToString(), out lookId);
                                surfaceFieldNameData.surfaceFieldLookupID = lookId;
                                bool boo = false;
                                bool.TryParse(fieldData["surfaceFieldValueBool"].ToString(), out boo);
                                surfaceFieldNameData.surfaceFieldValueBool = boo;
                            }
                        }
                       
                        // Most cases below write to both labels without a null check, so the row
                        // template must contain "lblToSort" + name and "lbl" + name for each saved
                        // field of those types.
                        Label lbl2Sort = (Label)item.FindControl("lblToSort" + surfaceFieldName);
                        Label lblNoEdit = (Label)item.FindControl("lbl" + surfaceFieldName);
                        // Enum.ToObject accepts numbers that are not defined in the enum. Such a
                        // field matches no case and is saved with its loaded values unchanged.
                        pNums.FieldType fieldType = (pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), fieldTypeId);
                        if(lblNoEdit != null) lblNoEdit.RemoveCssClass("noShow");
                        switch (fieldType)
                        {
                            #region "Text"
                            case pNums.FieldType.Text:
                                TextBox text = (TextBox)item.FindControl(surfaceFieldName);
                                if (text != null)
                                {
                                    // Hides the input, copies its text into the record, and shows
                                    // the same text in both labels.
                                    text.AddCssClass("noShow");
                                    surfaceFieldNameData.surfaceFieldValueChar = text.Text;
                                    lblNoEdit.Text = surfaceFieldNameData.surfaceFieldValueChar;
                                    lbl2Sort.Text = surfaceFieldNameData.surfaceFieldValueChar;

                                    // Remembers the income type text for this row. A later Post
                                    // Interview currency field uses it as a column name in the
                                    // stored procedure result.
                                    if (handler.ReturnSetup().code == "STUD-1" && isChildSurface && SurfaceApp != null && SurfaceApp.name.Contains("PrimaryCaregivers") && parentSurfaceItemId != 0 && surfaceFieldDisplay == "Type of Income")
                                        type2Income = surfaceFieldNameData.surfaceFieldValueChar;
                                }
                                break;
                            #endregion
                            #region "Number"
                            case pNums.FieldType.Number:
                                // ParentSurfaceItemId takes the method argument and not a control,
                                // so it is 0 when no parent id was passed.
                                if (surfaceFieldName == "ParentSurfaceItemId")
                                    surfaceFieldNameData.surfaceFieldValueNum = parentSurfaceItemId;
                                else
                                {
                                    TextBox number = (TextBox)item.FindControl(surfaceFieldName);
                                    if (number != null)
                                    {
                                        number.AddCssClass("noShow");
                                        int num2 = 0;
                                        // Non-numeric text stores 0 and displays "0", replacing
                                        // any loaded number.
                                        int.TryParse(number.Text, out num2);
                                        surfaceFieldNameData.surfaceFieldValueNum = num2;
                                        lblNoEdit.Text = surfaceFieldNameData.surfaceFieldValueNum.ToString();
                                        lbl2Sort.Text = surfaceFieldNameData.surfaceFieldValueNum.ToString();
                                    }
                                }
                                break;
                            #endregion
                            #region "Currency"
                            case pNums.FieldType.Currency:
                                TextBox money = (TextBox)item.FindControl(surfaceFieldName);
                                if (money != null)
                                {
                                    // On the PrimaryCaregivers path, a Post Interview currency
                                    // field ignores its textbox. For example, a row whose Type of
                                    // Income text names a result column takes that column's value
                                    // from the first result row. Otherwise, it repeats the row's
                                    // Pre-Interview amount, or 0 if that field has not been seen
                                    // yet.
                                    if(handler.ReturnSetup().code == "STUD-1" && isChildSurface && SurfaceApp != null && SurfaceApp.name.Contains("PrimaryCaregivers") && parentSurfaceItemId != 0 && surfaceFieldDisplay.Contains("Post Interview"))
                                    {
                                        if(type2Income != string.Empty && dt.Rows.Count > 0 && dt.Columns[type2Income] != null)
                                        {
                                            decimal postIncome = 0;
                                            decimal.TryParse(dt.Rows[0][type2Income].ToString(), out postIncome);
                                            surfaceFieldNameData.surfaceFieldValueDecimal = postIncome;
                                        }
                                        else
                                            surfaceFieldNameData.surfaceFieldValueDecimal = preIncome;
                                    }
                                    else
                                    {
                                        decimal dec = 0;
                                        // Text that does not parse as a decimal stores 0.
                                        decimal.TryParse(money.Text, out dec);
                                        surfaceFieldNameData.surfaceFieldValueDecimal = dec;
                                    }
                                    money.AddCssClass("noShow");
                                    // The label shows the value that was stored, including a
                                    // calculated post-interview amount, not the text the user
                                    // typed.
                                    lblNoEdit.Text = utils.returnFormattedDecimal(Convert.ToString(surfaceFieldNameData.surfaceFieldValueDecimal),false);
                                    lbl2Sort.Text = utils.returnFormattedDecimal(Convert.ToString(surfaceFieldNameData.surfaceFieldValueDecimal),false);

                                    // Captured after the value is stored, so it takes effect only
                                    // for Post Interview fields that come later in the field
                                    // order.
                                    if(handler.ReturnSetup().code == "STUD-1" && isChildSurface && SurfaceApp != null && SurfaceApp.name.Contains("PrimaryCaregivers") && parentSurfaceItemId != 0 && surfaceFieldDisplay.Contains("Pre-Interview"))
                                        preIncome = surfaceFieldNameData.surfaceFieldValueDecimal;
                                }
                                break;
                            #endregion
                            #region "DropDown"
                            case pNums.FieldType.DropDown:
                                DropDownList dropdown = (DropDownList)item.FindControl(surfaceFieldName);
                                if (dropdown != null)
                                {
                                    dropdown.AddCssClass("noShow");
                                    int num5 = 0;
                                    // A selected value of 0 or one that is not a number leaves the
                                    // loaded lookup id in place. The labels still show the
                                    // selected item's text, and SelectedItem is null for an empty
                                    // list.
                                    int.TryParse(dropdown.SelectedValue, out num5);
                                    if (num5 > 0)
                                        surfaceFieldNameData.surfaceFieldLookupID = num5;
                                    lblNoEdit.Text = dropdown.SelectedItem.Text;
                                    lbl2Sort.Text = dropdown.SelectedItem.Text;
                                }
                                break;
                            #endregion
                            #region "MultiSelectDropDown"
                            case pNums.FieldType.MultiSelectDropDown:
                                ListBox dropdownMulti = (ListBox)item.FindControl(surfaceFieldName);
                                if (dropdownMulti != null)
                                {
                                    // Selected values are joined with commas for storage and texts
                                    // with "; " for display. For example, items 3/"A" and 7/"B"
                                    // store "3,7" and show "A; B". No selection stores an empty
                                    // string.
                                    string recIds = string.Empty;
                                    string itemTexts = string.Empty;
                                    foreach (ListItem i in dropdownMulti.Items)
                                    {
                                        if (i.Selected)
                                        {
                                            if (recIds == string.Empty)
                                            {
                                                recIds = i.Value.ToString();
                                                itemTexts = i.Text.ToString();
                                            }
                                            else
                                            {
                                                recIds = recIds + "," + i.Value;
                                                itemTexts = itemTexts + "; " + i.Text.ToString();
                                            }
                                        }
                                    }
                                    // Hidden through Visible instead of the noShow class, so the
                                    // list box is not rendered at all after the save.
                                    dropdownMulti.Visible = false;
                                    surfaceFieldNameData.surfaceFieldValueChar = recIds;
                                    lblNoEdit.Text = itemTexts;
                                    lbl2Sort.Text = itemTexts;
                                }
                                break;
                            #endregion
                            #region "Date"
                            case pNums.FieldType.Date:
                                TextBox date = (TextBox)item.FindControl(surfaceFieldName);
                                if (date != null)
                                {
                                    date.AddCssClass("noShow");
                                    // Empty text keeps the loaded date and leaves both labels
                                    // unchanged.
                                    if (date.Text != string.Empty)
                                    {
                                        // When surfaceDateTypeId is 3, the text gets "/01/01"
                                        // appended before parsing. For example, "2020" becomes
                                        // "2020/01/01".
                                        if (surfaceDateTypeId == 3)
                                            surfaceFieldNameData.surfaceFieldValueDate = utils.formatStringToDate(date.Text + "/01/01");
                                        else
                                            surfaceFieldNameData.surfaceFieldValueDate = utils.formatStringToDate(date.Text);
                                        // Both labels show the stored date as day/month/year,
                                        // whatever the input format was.
                                        lblNoEdit.Text = surfaceFieldNameData.surfaceFieldValueDate.ToString("dd/MM/yyyy");
                                        lbl2Sort.Text = surfaceFieldNameData.surfaceFieldValueDate.ToString("dd/MM/yyyy");
                                    }
                                }
                                break;
                            #endregion
                            #region "CheckBox"
                            case pNums.FieldType.CheckBox:
                                // The concrete control type decides which checkbox API to use. If
                                // the control is missing, FindControl returns null and GetType
                                // throws into the catch block.
                                if (item.FindControl(surfaceFieldName).GetType().Name == "CheckBox")
                                {
                                    CheckBox chk = (CheckBox)item.FindControl(surfaceFieldName);
                                    CheckBox chkLabel = (CheckBox)item.FindControl("lblchk" + surfaceFieldName);
                                    if (chk != null && chkLabel != null)
                                    {
                                        chk.AddCssClass("noShow");
                                        
                                        // A second, read-only-looking checkbox named "lblchk" +
                                        // name is shown with the saved state. The sort label gets
                                        // "Yes" or "No", and the "lbl" label is not used for
                                        // checkboxes.
                                        chkLabel.RemoveCssClass("noShow");

                                        surfaceFieldNameData.surfaceFieldValueBool = chk.Checked;
                                        chkLabel.Checked = chk.Checked;

                                        if (surfaceFieldNameData.surfaceFieldValueBool)
                                            lbl2Sort.Text = "Yes";
                                        else
                                            lbl2Sort.Text = "No";
                                    }
                                }
                                else if (item.FindControl(surfaceFieldName).GetType().Name == "HtmlInputCheckBox")
                                {
                                    HtmlInputCheckBox chk = (HtmlInputCheckBox)item.FindControl(surfaceFieldName);
                                    HtmlInputCheckBox chkLabel = (HtmlInputCheckBox)item.FindControl("lblchk" + surfaceFieldName);
                                    if (chk != null && chkLabel != null)
                                    {
                                        // Attributes.Add replaces the whole class attribute. Any
                                        // other classes on the input are lost, and removing the
                                        // class from the label checkbox clears all of its classes.
                                        chk.Attributes.Add("class", "noShow");

                                        chkLabel.Attributes.Remove("class");

                                        surfaceFieldNameData.surfaceFieldValueBool = chk.Checked;
                                        chkLabel.Checked = chk.Checked;
                                        if (surfaceFieldNameData.surfaceFieldValueBool)
                                            lbl2Sort.Text = "Yes";
                                        else
                                            lbl2Sort.Text = "No";
                                    }
                                }
                                break;
                            #endregion
                            #region "Document"
                            case pNums.FieldType.Document:
                                TextBox doc = (TextBox)item.FindControl(surfaceFieldName);
                                if (doc != null)
                                {
                                    doc.AddCssClass("noShow");
                                    // The document field stores whatever text its textbox holds.
                                    surfaceFieldNameData.surfaceFieldValueChar = doc.Text;
                                    lblNoEdit.Text = surfaceFieldNameData.surfaceFieldValueChar;
                                    lbl2Sort.Text = surfaceFieldNameData.surfaceFieldValueChar;
                                }
                                break;
                            #endregion
                            #region "Tag"
                            case pNums.FieldType.Tag:
                                // The stored text is cleared first, so any calculation below that
                                // produces nothing saves an empty string. This happens even when
                                // the textbox is missing.
                                surfaceFieldNameData.surfaceFieldValueChar = "";
                                TextBox tags = (TextBox)item.FindControl(surfaceFieldName);
                                if (tags != null)
                                {
                                    
                                    // Divide takes the first operand from the field with recId
                                    // actionSource and the second from the field whose recId is
                                    // the number in actionValue. Both operand fields must
                                    // themselves have the Calculation action type.
                                    if(actionType == (int)pNums.ActionType.Calculation && action == divideAction.recId)
                                    {
                                        //divide
                                        int src2FieldId = 0;
                                        int.TryParse(actionValue, out src2FieldId);
                                        //the dividend
                                        decimal? src1Num = null;
                                        //the divisor
                                        decimal? src2Num = null;
                                        // Set when the source field is Currency. The quotient is
                                        // then formatted as a decimal instead of being rounded to
                                        // a whole number.
                                        bool isSrt1Divisor = false;
                                        
                                        decimal tempNum = 0;
                                        // tempNum is reused for both parses. Each parsed value is
                                        // copied into its own nullable operand before the next
                                        // parse.
                                        foreach (DataRow divideFields in dvFields.Where(grdField => grdField.Field<int>("actionType").Equals((int)pNums.ActionType.Calculation) &&
                                            (grdField.Field<int>("recId").Equals(actionSource) || grdField.Field<int>("recId").Equals(src2FieldId))).ToList())
                                        {
                                            int recId = int.Parse(divideFields["recId"].ToString());
                                            int fieldId = int.Parse(divideFields["surfaceFieldTypeId"].ToString());
                                            string fieldname = divideFields["surfaceFieldName"].ToString();

                                            if (recId == actionSource)
                                            {
                                                switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), fieldId))
                                                {
                                                    case pNums.FieldType.Text:
                                                        TextBox divideNum = (TextBox)item.FindControl(fieldname);
                                                        // Here continue moves on to the next operand field,
                                                        // skipping the Currency check below. A failed parse
                                                        // on a Number or Currency operand simply leaves that
                                                        // operand null.
                                                        if (divideNum != null && decimal.TryParse(divideNum.Text, out tempNum))
                                                            src1Num = tempNum;
                                                        else
                                                            continue;
                                                        break;
                                                    case pNums.FieldType.Number:
                                                    case pNums.FieldType.Currency:
                                                        TextBox divideMoney = (TextBox)item.FindControl(fieldname);
                                                        if (divideMoney != null && decimal.TryParse(divideMoney.Text, out tempNum))
                                                            src1Num = tempNum;
                                                        break;
                                                }
                                                if (fieldId == (int)pNums.FieldType.Currency)
                                                    isSrt1Divisor = true;

                                            }
                                            else if(recId == src2FieldId)
                                            {
                                                switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), fieldId))
                                                {
                                                    case pNums.FieldType.Text:
                                                        TextBox divideNum = (TextBox)item.FindControl(fieldname);
                                                        if (divideNum != null && decimal.TryParse(divideNum.Text, out tempNum))
                                                            src2Num = tempNum;
                                                        else
                                                            continue;
                                                        break;
                                                    case pNums.FieldType.Number:
                                                    case pNums.FieldType.Currency:
                                                        TextBox divideMoney = (TextBox)item.FindControl(fieldname);
                                                        if (divideMoney != null && decimal.TryParse(divideMoney.Text, out tempNum))
                                                            src2Num = tempNum;
                                                        break;
                                                }
                                            }
                                        }

                                        // Both operands must have parsed and the second must be
                                        // non-zero, or the result is an empty string. This also
                                        // prevents division by zero.
                                        if (src1Num.HasValue && src2Num.HasValue && src2Num != 0)
                                        {
                                            // decimal.Round uses banker's rounding, so, for
                                            // example, 10 / 4 = 2.5 stores "2" and 14 / 4 = 3.5
                                            // stores "4".
                                            if (isSrt1Divisor)
                                                surfaceFieldNameData.surfaceFieldValueChar = utils.returnFormattedDecimal((src1Num / src2Num).ToString(),false);
                                            else
                                                surfaceFieldNameData.surfaceFieldValueChar = decimal.Round((decimal)(src1Num / src2Num), 0).ToString();
                                        }
                                        else
                                            surfaceFieldNameData.surfaceFieldValueChar = "";
                                    }
                                    else if (actionType == (int)pNums.ActionType.Calculation && action == lookupAction.recId)
                                    {
                                        //lookup
                                        decimal tempNum = 0;
                                        bool found = false;
                                        
                                        // Only the first field with recId actionSource is read. If
                                        // its textbox is missing or holds no decimal, found stays
                                        // false and the stored text stays empty.
                                        foreach (DataRow lookupFields in dvFields.Where(grdField => grdField.Field<int>("recId").Equals(actionSource)).ToList())
                                        {
                                            string fieldname = lookupFields["surfaceFieldName"].ToString();
                                            TextBox srcNum = (TextBox)item.FindControl(fieldname);
                                            if (srcNum == null)
                                                break;
                                            found = decimal.TryParse(srcNum.Text, out tempNum);
                                            break;
                                        }
                                        if(found)
                                            surfaceFieldNameData.surfaceFieldValueChar = CalculateLookup(grdFields,tempNum);
                                    }
                                    else if (actionType == (int)pNums.ActionType.Aggregation && action == sumAction.recId)
                                    {
                                        int surfaceId2 = 0;
                                        // For Sum, actionValue holds the id of another surface.
                                        // The aggregate for actionSource is requested with this
                                        // row's itemId and stored as a decimal, while the text
                                        // slot stays empty.
                                        if (int.TryParse(actionValue, out surfaceId2))
                                        {
                                            surfaceFieldNameData.surfaceFieldValueDecimal = xData.GetSurfaceAggregationSum(surfaceId2, actionSource, itemId);
                                        }
                                    }
                                    else
                                    {
                                        // Numeric text goes to the decimal slot and leaves the
                                        // text slot empty. Any other text goes to the text slot.
                                        decimal dec = 0;
                                        if (decimal.TryParse(tags.Text, out dec))
                                            surfaceFieldNameData.surfaceFieldValueDecimal = dec;
                                        else
                                            surfaceFieldNameData.surfaceFieldValueChar = tags.Text;
                                        // Code fields also put their raw text in the session. Each
                                        // saved row overwrites the previous value.
                                        if (actionType == (int)pNums.ActionType.Code)
                                            Session["surfaceCodeUsed"] = tags.Text;
                                    }
                                }
                                break;
                            #endregion
                            #region "DropDownPlusText"
                            case pNums.FieldType.DropDownPlusText:
                                // The wrapper div, the dropdown and the reason textbox are found
                                // by name prefixes. Only the div and the dropdown are required for
                                // the save.
                                HtmlGenericControl divReason = (HtmlGenericControl)item.FindControl("div" + surfaceFieldName);

                                DropDownList dropdownPlusText = (DropDownList)item.FindControl(surfaceFieldName);
                                TextBox txtReason = (TextBox)item.FindControl("reason" + surfaceFieldName);
                                if (dropdownPlusText != null && divReason != null )
                                {
                                    // Replaces the wrapper div's whole class attribute with
                                    // noShow, hiding the dropdown and reason together.
                                    divReason.Attributes.Add("class", "noShow");
                                    int num6 = 0;
                                    int.TryParse(dropdownPlusText.SelectedValue, out num6);
                                    // As with DropDown, a value of 0 or one that is not a number
                                    // keeps the loaded lookup id.
                                    if (num6 > 0)
                                        surfaceFieldNameData.surfaceFieldLookupID = num6;
                                    // An enabled reason box wins: its text is shown and stored.
                                    // Otherwise the dropdown text is shown and the stored reason
                                    // is cleared.
                                    if(txtReason != null && txtReason.Enabled)
                                    {
                                        lblNoEdit.Text = txtReason.Text;
                                        lbl2Sort.Text = txtReason.Text;
                                        surfaceFieldNameData.surfaceFieldValueChar = txtReason.Text;
                                    }
                                    else
                                    {
                                        lblNoEdit.Text = dropdownPlusText.SelectedItem.Text;
                                        lbl2Sort.Text = dropdownPlusText.SelectedItem.Text;
                                        surfaceFieldNameData.surfaceFieldValueChar = string.Empty; 
                                    }
                                }
                                break;
                            #endregion
                            #region "Photo"
                            // Photo, Signature, Combination and Gender are in the filter's
                            // excluded types, so these cases run only for a field named
                            // ParentSurfaceItemId of such a type. They keep the record's loaded
                            // values.
                            case pNums.FieldType.Photo:
                                break;
                            #endregion
                            #region "Signature"
                            case pNums.FieldType.Signature:
                                break;
                            #endregion
                            #region "Combination"
                            case pNums.FieldType.Combination:
                                break;
                            #endregion
                            #region "Gender"
                            case pNums.FieldType.Gender:
                                break;
                                #endregion
                        }
                        // recId is non-zero only when a stored value row was copied in above.
                        if (surfaceFieldNameData.recId == 0)
                            _surfaceData.Add(surfaceFieldNameData);
                        else
                            alUpdateItemData.Add(surfaceFieldNameData);
                    }
                    // Each row is written in up to two batches: inserts for new records, then
                    // updates for existing ones.
                    if (_surfaceData.Count > 0)
                        xData.SaveTypedCollection("recId", typeof(oSurfaceFieldData), _surfaceData,"pal_");
                    if (alUpdateItemData.Count > 0)
                        xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), alUpdateItemData,"pal_");

                    // Runs once per saved row, even when neither batch had records, so the query
                    // table is refreshed for every row with an edit link.
                    xData.SaveSurfaceItemToQueryTable(surfaceId, itemId);
                }
            }
        }
        catch (System.Exception ex)
        {
            // Passing false to Redirect does not end the response, so the page lifecycle keeps
            // running after the error. Work saved for earlier rows before the exception is not
            // undone here.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Switches one repeater row to display mode through SetRowMode, but only when the row's edit
    /// link carries this item's recId. The refs let SetRowMode work directly on the caller's item
    /// and data list.
    /// </summary>
    private void SaveSurfaceRow(ref oSurfaceItem _surfaceItem, ref ArrayList surfaceData, RepeaterItem rptItem)
    {
        try
        {
            xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_");
            LinkButton lnkEdit = (LinkButton)rptItem.FindControl("lnkEdit");
            LinkButton lnkSaveRow = (LinkButton)rptItem.FindControl("lnkSaveRow");

            // lnkEdit must exist and carry a numeric argument; otherwise the lookup or int.Parse
            // throws into the catch block. A row belonging to a different item is left unchanged.
            if(int.Parse(lnkEdit.CommandArgument) == _surfaceItem.recId)
                SetRowMode(rptItem, _surfaceItem, false, ref surfaceData);

        }
        catch (Exception ex)
        {
            // Handled like SaveSurfaceGrid's errors: the exception is logged with the session
            // user, and the response redirects to /error without ending.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
