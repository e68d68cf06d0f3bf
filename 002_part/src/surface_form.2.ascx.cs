/*
 * Fills an already-built ASP.NET form panel with the stored values of one surface item. It loads
 * the surface's active field definitions in sequence order and the item's stored values. It then
 * walks the fields, finds each field's control in pnlSurfaceForm by name, and sets its text,
 * selection, enabled state and visibility according to the field type. Calculation and aggregation
 * fields resolve against the "Divide", "Lookup" and "Sum" surface actions, which are read once
 * before the walk. Child surfaces are bound next, then attachments and notes. The parent ids of
 * fields that received a value decide which content headers expand on the client, and the button
 * panels and tabs are switched between wizard and normal layouts; any exception is logged and the
 * browser is redirected to the error page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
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
    /// Binds every control of the form for _surfaceItem. isNew, IsClone or an unfinished wizard
    /// make non-controlled fields editable even when they are marked read-only. Controls are found
    /// by ID through FindControl, so a field's surfaceFieldName must equal the ID its control was
    /// given. A field whose control is not found is passed over without error.
    /// </summary>
    void PopulateSurfaceFormBAK(oSurfaceItem _surfaceItem, bool isNew)
    {
        // Set later from the loaded item's wizard-completed flag; while it stays false, the wizard
        // button layout can be chosen for suitable users.
        bool isMedicalReport = false;

        // Any exception stops the binding partway, so controls after the failing field keep
        // whatever state they had, and the catch block logs and redirects.
        try
        {
            //Get All SurfaceFields in Surface
            DataTable dtFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_", false);
            // dtFields holds the active definitions in sequence order, and that order is the order
            // in which controls are bound and expand tokens are collected.
            DataTable dtDbFields;
            ArrayList fieldList;
            ArrayList fieldDataList;

            // Stored values for this surface and item; a value is later matched to its definition
            // by comparing surfaceFieldID with the field's recId, so a field without a row keeps
            // the cleared or default value set just before the match.
            dtDbFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "", "pal_", false);
            // Both tables are turned into typed lists: fieldList of oSurfaceField for the walk,
            // fieldDataList of oSurfaceFieldData for value lookups.
            fieldList = utils.ConvertDataTableToListParallel(dtFields, typeof(oSurfaceField));
            fieldDataList = utils.ConvertDataTableToListParallel(dtDbFields, typeof(oSurfaceFieldData));

            // linqFields is only a queryable view over fieldDataList; every per-field loop below
            // scans it from the start and stops at the first matching row, so if a field has two
            // stored rows only the first is shown.
            IQueryable<oSurfaceFieldData> linqFields = fieldDataList.OfType<oSurfaceFieldData>().AsQueryable();

            // With no session user the empty oUser is kept, and header visibility and the wizard
            // branches compare against its userType as constructed.
            oUser user = new oUser();
            if (utils.verifySession("user"))
                user = (oUser)Session["user"];

            //Get Setup information
            oSetup setup = handler.ReturnSetup(false);

            //Calculation and aggregation Surface Actions
            oSurfaceAction sumUp = new oSurfaceAction();
            // If no matching action exists, these instances stay as constructed, and the recId
            // comparisons below use whatever recId an empty oSurfaceAction carries.
            oSurfaceAction lookupUp = new oSurfaceAction();
            oSurfaceAction aggregation = new oSurfaceAction();

            // All surface actions are scanned once; when several share a name, the last one in the
            // collection is the one kept.
            foreach (oSurfaceAction sa in xData.GetTypedCollection("recId", typeof(oSurfaceAction), "", "pal_", false))
                if (sa.actionType == (int)pNums.SurfaceField_Action_Types.Calculation)
                    switch (sa.action)
                    {
                        // The Calculation action named "Divide" is held as sumUp; Calculation
                        // fields that point at it show their stored text as-is instead of
                        // computing anything.
                        case "Divide":
                            sumUp = sa;
                            break;
                        // The Calculation action named "Lookup" marks fields whose value comes
                        // from CalculateLookup applied to another field's number.
                        case "Lookup":
                            lookupUp = sa;
                            break;
                    }
                else if (sa.actionType == (int)pNums.SurfaceField_Action_Types.Aggregation && sa.action == "Sum")
                    aggregation = sa;

            // Collects "|parentId|" tokens of fields that end up with a value, each at most once;
            // the pipes keep ids apart, so with "|3||12|" a check for "|1|" or "|2|" finds
            // nothing. Content headers use it at the end to decide expansion.
            StringBuilder sbExpandField = new StringBuilder("");
            //Bind UI...
            foreach (oSurfaceField field in fieldList)
            {
                // Child fields are skipped here and bound after this loop from their own query.
                if (field.surfaceFieldTypeId != (int)pNums.FieldType.Child)
                {
                    // set visibility (headers)
                    if (field.surfaceFieldTypeId == (int)pNums.FieldType.Content_Header || field.surfaceFieldTypeId == (int)pNums.FieldType.Form_Header)
                    {
                        // Header containers use the ID "divf" + surfaceFieldName. For setup
                        // "SHOU-1", the two named sections keep their current visibility because
                        // the injury-on-duty radio button further down decides it. For "GLOB-1",
                        // form headers are hidden until the wizard is completed. Otherwise a
                        // header shows when userType is at least the field's accessLevel.
                        Control divFHeader = pnlSurfaceForm.FindControl("divf" + field.surfaceFieldName);
                        if (divFHeader != null)
                            if (setup.code == "SHOU-1" && (field.surfaceFieldName == "PatientInformation_EmployerDetailsInjuryonDuty" || field.surfaceFieldName == "PatientInformation_MedicalAidIfapplicable"))
                            {
                                //do nothing 
                            }
                            else if (setup.code == "GLOB-1" && field.surfaceFieldTypeId == (int)pNums.FieldType.Form_Header && _surfaceItem.isWizardCompleted == false)
                                divFHeader.Visible = false;
                            else
                                divFHeader.Visible = user.userType >= field.accessLevel;
                    }

                    //Determine editability
                    bool isControld = false;

                    // isControld true means the control will be enabled. Example: a read-only,
                    // uncontrolled field on a saved item with a completed wizard gets false, but
                    // the same field on a new item, a clone or an unfinished wizard gets true. A
                    // controlled field stays false on both paths, and type blocks below can still
                    // turn it false.
                    if (!field.isReadOnly && !field.isControlled)
                        isControld = true;

                    // New items, clones and unfinished wizards open uncontrolled fields for
                    // editing regardless of isReadOnly.
                    if (isNew || IsClone || _surfaceItem.isWizardCompleted == false)
                        if (!field.isControlled)
                            isControld = true;


                    //Bind known types...
                    if (field.surfaceFieldTypeId == (int)pNums.FieldType.Content_Header || field.surfaceFieldTypeId == (int)pNums.FieldType.Form_Header)
                        continue;

                    // Reference fields show a label/value pair taken from another field or from
                    // the item's audit data; a read-only Reference field instead hides its "srt"
                    // container and binds nothing.
                    if (field.surfaceFieldTypeId == (int)pNums.FieldType.Reference)
                    {
                        if (field.isReadOnly)
                        {
                            // Searched from the whole user control rather than pnlSurfaceForm, so
                            // the container can sit outside the form panel.
                            Control srtReference = this.FindControl("srt" + field.surfaceFieldName);
                            if (srtReference != null)
                                srtReference.Visible = false;
                        }
                        else
                        {
                            // isImage stops the value label from being written for image
                            // references, whose picture goes into the div background instead.
                            bool isImage = false;
                            string referenceLabel = string.Empty;
                            string referenceValue = string.Empty;

                            // relationalSurface "user" shows the user who last changed the item,
                            // and "date" shows when; any other value is read as a surface id whose
                            // field recId is in relationalFields.
                            if (field.relationalSurface == "user")
                            {
                                // updatedBy is preferred when positive; example: updatedBy 0 and
                                // createdBy 42 gives 42.
                                int referenceUserId = _surfaceItem.updatedBy > 0 ? _surfaceItem.updatedBy : _surfaceItem.createdBy;

                                // If several rows match, the last one visited sets the value; the
                                // label is the reference field's own display text.
                                foreach (ovUserShared sharedUser in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", referenceUserId.ToString(), "", "pal_", false))
                                {
                                    referenceLabel = field.surfaceFieldDisplay;
                                    referenceValue = sharedUser.userDisplay;
                                }
                            }
                            else if (field.relationalSurface == "date")
                            {
                                // Dates not later than 1901-01-01 count as unset; the updated date
                                // is preferred when set, otherwise the created date is used, and
                                // with neither set both strings stay empty.
                                if (_surfaceItem.dateCreated > new DateTime(1901, 1, 1) || _surfaceItem.dateUpdated > new DateTime(1901, 1, 1))
                                {
                                    referenceLabel = field.surfaceFieldDisplay;
                                    // "{0:g}" is the general short date and short time pattern of
                                    // the current culture.
                                    referenceValue = string.Format("{0:g}", _surfaceItem.dateUpdated > new DateTime(1901, 1, 1) ? _surfaceItem.dateUpdated : _surfaceItem.dateCreated);
                                }
                            }
                            else
                            {
                                // Values are read from this item unless the referenced surface is
                                // a different one and a parent item id is known, in which case the
                                // parent item is read.
                                string referenceItemId = _surfaceItem.recId.ToString();
                                if (field.relationalSurface != _surfaceItem.surfaceId.ToString() && ParentSurfaceItemId > 0)
                                    referenceItemId = ParentSurfaceItemId.ToString();

                                // Finds the source field definition in the referenced surface; its
                                // display text becomes the label even when no value row exists.
                                foreach (oSurfaceField sourceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,recId", field.relationalSurface + "," + field.relationalFields, "", "pal_", false))
                                {
                                    referenceLabel = sourceField.surfaceFieldDisplay;

                                    // Each stored value row of the source field is rendered by the
                                    // source field's type; with several rows the last one wins,
                                    // except in cases that break out early.
                                    foreach (oSurfaceFieldData sourceData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", field.relationalSurface + "," + field.relationalFields + "," + referenceItemId, "", "pal_", false))
                                    {
                                        switch (sourceField.surfaceFieldTypeId)
                                        {
                                            case (int)pNums.FieldType.Text:
                                            case (int)pNums.FieldType.AutoNumber:
                                            case (int)pNums.FieldType.Address:
                                            case (int)pNums.FieldType.Lookup_ListBox:
                                                referenceValue = sourceData.surfaceFieldValueChar;
                                                break;
                                            case (int)pNums.FieldType.A_Number:
                                                referenceValue = sourceData.surfaceFieldValueNum.ToString();
                                                break;
                                            case (int)pNums.FieldType.A_Decimal:
                                                referenceValue = sourceData.surfaceFieldValueDecimal.ToString();
                                                break;
                                            case (int)pNums.FieldType.Date:
                                                // The display format follows the reference field's
                                                // own surfaceDateTypeId, not the source field's:
                                                // Month gives "MMMM yyyy", Year gives "yyyy", and
                                                // anything else gives day/month/year.
                                                string referenceDateFormat = "dd/MM/yyyy";
                                                if (field.surfaceDateTypeId == (int)pNums.DateType.Month)
                                                    referenceDateFormat = "MMMM yyyy";
                                                else if (field.surfaceDateTypeId == (int)pNums.DateType.Year)
                                                    referenceDateFormat = "yyyy";

                                                referenceValue = sourceData.surfaceFieldValueDate.ToString(referenceDateFormat);
                                                break;
                                            case (int)pNums.FieldType.Lookup_Dropdown:
                                            case (int)pNums.FieldType.Radio:
                                                // Shows the display text of the lookup row whose
                                                // recId is stored in surfaceFieldLookupID, or
                                                // nothing when no such row exists.
                                                referenceValue = "";
                                                foreach (oSurfaceLookup referenceLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", sourceData.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                                {
                                                    referenceValue = referenceLookup.display;
                                                    break;
                                                }
                                                break;
                                            case (int)pNums.FieldType.Bool:
                                                referenceValue = sourceData.surfaceFieldValueBool ? "Yes" : "No";
                                                break;
                                            case (int)pNums.FieldType.Calculation:
                                                referenceValue = "";

                                                // For the Lookup action the number is taken from the
                                                // actionSource field as found in this form's
                                                // fieldList and this item's linqFields, not from the
                                                // referenced item, and then passed to
                                                // CalculateLookup with the reference field.
                                                if (sourceField.actionType == (int)pNums.SurfaceField_Action_Types.Calculation && sourceField.action == lookupUp.recId)
                                                {
                                                    decimal referenceNumber = 0;
                                                    bool referenceConverted = false;

                                                    foreach (oSurfaceField lookupSourceField in fieldList)
                                                        if (lookupSourceField.recId == sourceField.actionSource)
                                                        {
                                                            foreach (oSurfaceFieldData lookupData in linqFields)
                                                                if (lookupSourceField.recId == lookupData.surfaceFieldID)
                                                                {
                                                                    if (lookupSourceField.surfaceFieldTypeId == (int)pNums.FieldType.A_Number)
                                                                    {
                                                                        // Number values are stored as numbers and go through
                                                                        // a string round trip into a decimal.
                                                                        referenceConverted = decimal.TryParse(lookupData.surfaceFieldValueNum.ToString(), out referenceNumber);
                                                                    }
                                                                    else if (lookupSourceField.surfaceFieldTypeId == (int)pNums.FieldType.A_Decimal)
                                                                    {
                                                                        referenceConverted = true;
                                                                        referenceNumber = lookupData.surfaceFieldValueDecimal;
                                                                    }
                                                                    else
                                                                    {
                                                                        // Any other source type parses its text value; if
                                                                        // parsing fails, referenceConverted stays false and
                                                                        // the value stays empty.
                                                                        referenceConverted = decimal.TryParse(lookupData.surfaceFieldValueChar, out referenceNumber);
                                                                    }
                                                                    break;
                                                                }
                                                            break;
                                                        }

                                                    if (referenceConverted)
                                                        referenceValue = CalculateLookup(field, referenceNumber);
                                                }
                                                else if (sourceField.actionType == (int)pNums.SurfaceField_Action_Types.Calculation && sourceField.action != sumUp.recId)
                                                {
                                                    referenceValue = utils.returnFormattedDecimal(Convert.ToString(sourceData.surfaceFieldValueDecimal), false);

                                                    foreach (oSurfaceAction referenceAction in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", sourceField.action.ToString(), "", "pal_", false))
                                                    {
                                                        // A non-Age action leaves the loop and keeps the
                                                        // formatted decimal.
                                                        if (referenceAction.action != "Age")
                                                            break;

                                                        DateTime? referenceBirthday = null;
                                                        // The birthday is the actionSource field's date on
                                                        // the same item as the source value row.
                                                        foreach (oSurfaceFieldData birthdayData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID", sourceField.surfaceId + "," + sourceData.surfaceItemId + "," + sourceField.actionSource, "", "pal_", false))
                                                        {
                                                            referenceBirthday = birthdayData.surfaceFieldValueDate;
                                                            break;
                                                        }

                                                        if (!referenceBirthday.HasValue)
                                                            break;

                                                        // Only the years part of the age, computed from the
                                                        // birthday to now, is shown.
                                                        referenceValue = utils.FormatAge(Convert.ToDateTime(referenceBirthday), DateTime.Now).years.ToString();
                                                        break;
                                                    }
                                                }
                                                else if (sourceField.actionType == (int)pNums.SurfaceField_Action_Types.Aggregation && sourceField.action == aggregation.recId)
                                                {
                                                    // actionValue must parse as an integer aggregation
                                                    // id, otherwise the value stays empty; the sum is
                                                    // taken over actionSource for the source item.
                                                    int referenceAggregationId = 0;

                                                    if (Int32.TryParse(sourceField.actionValue, out referenceAggregationId))
                                                        referenceValue = utils.returnFormattedDecimal(xData.GetSurfaceAggregationSum(referenceAggregationId, sourceField.actionSource, sourceData.surfaceItemId, false).ToString(), false);
                                                }
                                                else
                                                    referenceValue = sourceData.surfaceFieldValueChar;
                                                break;
                                            case (int)pNums.FieldType.Multiple_CheckBoxes:
                                                referenceValue = "";

                                                // Stored format: options separated by "~|~", each
                                                // either "id" or "id~R~text". Only the id is used,
                                                // looked up and joined with ", ". Example:
                                                // "5~|~9~R~x" looks up ids 5 and 9 and shows both
                                                // display texts, comma-separated; ids with no lookup
                                                // row add nothing.
                                                string[] referenceOptions = sourceData.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                                for (int i = 0; i < referenceOptions.Length; i++)
                                                {
                                                    string referenceOption = referenceOptions[i];
                                                    string referenceOptionId = "";
                                                    if (referenceOption.IndexOf("~R~") >= 0)
                                                        referenceOptionId = referenceOption.Substring(0, referenceOption.IndexOf("~R~"));
                                                    else
                                                        referenceOptionId = referenceOption;

                                                    foreach (oSurfaceLookup optionLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", referenceOptionId, "", "pal_", false))
                                                    {
                                                        if (referenceValue == string.Empty)
                                                            referenceValue = optionLookup.display;
                                                        else
                                                            referenceValue = referenceValue + ", " + optionLookup.display;
                                                        break;
                                                    }
                                                }
                                                break;
                                            case (int)pNums.FieldType.Image:
                                                // The image is the background of the div named name
                                                // + "Div", pointing at the stored file name under
                                                // /upload/surface/.
                                                HtmlGenericControl referenceImage = (HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "Div");
                                                if (referenceImage != null)
                                                {
                                                    referenceImage.Style.Add("background-image", "url(/images/placeholder.png)");
                                                    referenceImage.Style.Add("background-image", "url(/upload/surface/" + sourceData.surfaceFieldValueChar + ")");
                                                }
                                                isImage = true;
                                                break;
                                            case (int)pNums.FieldType.Attachments:
                                                // Attachments and notes are bound only when
                                                // referenceItemId parses to a positive id, and only
                                                // if the target container exists.
                                                HtmlGenericControl referenceAttachments = (HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "LabelfAttachments");
                                                int attachmentsItemId = 0;
                                                Int32.TryParse(referenceItemId, out attachmentsItemId);

                                                if (referenceAttachments != null && attachmentsItemId > 0)
                                                    BindAttachments(attachmentsItemId, referenceAttachments, sourceField.surfaceFieldName);
                                                break;
                                            case (int)pNums.FieldType.Notes:
                                                HtmlGenericControl referenceNotes = (HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "LabelfNotes");
                                                int notesItemId = 0;
                                                Int32.TryParse(referenceItemId, out notesItemId);

                                                if (referenceNotes != null && notesItemId > 0)
                                                    BindNotes(notesItemId, referenceNotes, sourceField.surfaceFieldName);
                                                break;
                                        }
                                    }
                                }
                            }

                            // Labels are found as "lbl" + name + "Label" and "lbl" + name +
                            // "Value"; either may be absent.
                            Label lblReferenceLabel = (Label)pnlSurfaceForm.FindControl("lbl" + field.surfaceFieldName + "Label");
                            if (lblReferenceLabel != null)
                                lblReferenceLabel.Text = referenceLabel;

                            if (!isImage)
                            {
                                Label lblReferenceValue = (Label)pnlSurfaceForm.FindControl("lbl" + field.surfaceFieldName + "Value");
                                if (lblReferenceValue != null)
                                    lblReferenceValue.Text = referenceValue;
                            }
                        }

                        // Reference fields end here; none of the editable-control handling below
                        // applies to them.
                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Text)
                    {
                        TextBox tbx = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (tbx != null)
                        {
                            // Cleared first so a value from an earlier binding or from postback
                            // does not remain when nothing is stored.
                            tbx.Text = "";

                            foreach (oSurfaceFieldData dbField in linqFields)
                                if (field.recId == dbField.surfaceFieldID)
                                {
                                    tbx.Text = dbField.surfaceFieldValueChar;
                                    break;
                                }
                            tbx.Enabled = isControld;

                            // A non-empty text marks the field's parent group as filled, for
                            // header expansion.
                            if (tbx.Text != "" && !sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                sbExpandField.Append("|" + field.parentId + "|");
                        }

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.A_Number)
                    {
                        TextBox tbx = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (tbx != null)
                        {
                            // Controlled numbers show controlledValue + 1 and are disabled;
                            // example: "41" gives "42", and an unparsable or empty controlledValue
                            // gives "1".
                            if (field.isControlled)
                            {
                                int iTest = 0;
                                Int32.TryParse(field.controlledValue, out iTest);
                                iTest++;

                                tbx.Enabled = false;
                                tbx.Text = iTest.ToString();
                            }
                            else
                                tbx.Text = "";

                            // The stored value or aggregate is loaded unless this is a clone of a
                            // controlled field, so a clone keeps the next number computed above.
                            if (IsClone == false || (IsClone == true && field.isControlled == false))
                            {
                                // The aggregate is rounded down with Math.Floor, for example 12.7
                                // becomes "12" and -2.5 becomes "-3", and the field is locked.
                                if (field.actionType == (int)pNums.SurfaceField_Action_Types.Aggregation && field.action == aggregation.recId)
                                {
                                    int aggregationId = 0;

                                    if (Int32.TryParse(field.actionValue, out aggregationId))
                                    {
                                        decimal aggregationValue = xData.GetSurfaceAggregationSum(aggregationId, field.actionSource, _surfaceItem.recId, false);

                                        tbx.Text = Math.Floor(aggregationValue).ToString();

                                        isControld = false;
                                    }
                                }
                                else
                                {
                                    foreach (oSurfaceFieldData dbField in linqFields)
                                        if (field.recId == dbField.surfaceFieldID)
                                        {
                                            tbx.Text = dbField.surfaceFieldValueNum.ToString();
                                            break;
                                        }
                                }
                            }

                            // Controlled fields enter this point with isControld false, so the
                            // disabling above is kept.
                            tbx.Enabled = isControld;

                            if (tbx.Text != "" && !sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                sbExpandField.Append("|" + field.parentId + "|");
                        }

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.A_Decimal)
                    {
                        TextBox tbx = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (tbx != null)
                        {
                            tbx.Text = "";
                            // For setup "STUD-1" and fields whose display starts with this text,
                            // the value comes from a stored procedure given surfaceId and
                            // SurfaceAppItemId, reading the first column of the first row; the
                            // field is locked even when no row comes back.
                            if (setup.code == "STUD-1" && field.surfaceFieldDisplay.StartsWith("Portion of Total Monthly Income"))
                            {
                                List<oDynamicParam> dynamicParameters = new List<oDynamicParam>();

                                oDynamicParam surfaceId = new oDynamicParam();
                                surfaceId.paramDisplayName = "surfaceId";
                                surfaceId.paramObject = _surfaceItem.surfaceId;
                                dynamicParameters.Add(surfaceId);

                                oDynamicParam surfaceItemId = new oDynamicParam();
                                surfaceItemId.paramDisplayName = "surfaceItemId";
                                surfaceItemId.paramObject = SurfaceAppItemId;
                                dynamicParameters.Add(surfaceItemId);


                                DataTable data = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_STUD1_CalculatePortionOfTotalMonthlyIncome", dynamicParameters, "pal_", false);

                                if (data != null && data.Rows.Count > 0)
                                    tbx.Text = utils.returnFormattedDecimal(data.Rows[0][0].ToString(), false);

                                // Locked whether or not the procedure returned a value.
                                isControld = false;
                            }
                            else if (field.actionType == (int)pNums.SurfaceField_Action_Types.Aggregation && field.action == aggregation.recId)
                            {
                                int aggregationId = 0;

                                if (Int32.TryParse(field.actionValue, out aggregationId))
                                {
                                    decimal aggregationValue = xData.GetSurfaceAggregationSum(aggregationId, field.actionSource, _surfaceItem.recId, false);

                                    // Aggregated decimals are formatted through
                                    // returnFormattedDecimal rather than floored as for numbers.
                                    tbx.Text = utils.returnFormattedDecimal(Convert.ToString(aggregationValue), false);

                                    isControld = false;
                                }
                            }
                            else
                            {
                                foreach (oSurfaceFieldData dbField in linqFields)
                                    if (field.recId == dbField.surfaceFieldID)
                                    {
                                        // Plain decimal fields show the stored decimal, formatted.
                                        tbx.Text = utils.returnFormattedDecimal(Convert.ToString(dbField.surfaceFieldValueDecimal), false);
                                        break;
                                    }
                            }

                            tbx.Enabled = isControld;

                            if (tbx.Text != "" && !sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                sbExpandField.Append("|" + field.parentId + "|");
                        }

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Lookup_Dropdown)
                    {
                        // The companion reason box is "reason" + name and its validator is "req" +
                        // name; both are optional.
                        DropDownList ddlLookup = (DropDownList)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        TextBox tbxReason = (TextBox)pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName);
                        RequiredFieldValidator rfvReason = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + field.surfaceFieldName);
                        if (tbxReason != null)
                            tbxReason.Text = "";

                        if (ddlLookup != null)
                        {
                            // Selection is reset so an earlier selection does not carry over when
                            // nothing is stored.
                            ddlLookup.SelectedIndex = -1;


                            #region Fill dropdown diff

                            // relationalObject names a type in the assembly that holds oModule;
                            // the oModule row with that objectName supplies the value and text
                            // column names, and all rows of that type fill the list. An empty
                            // result shows "No available items" and disables the list; otherwise a
                            // "Select" entry with value "0" is put first.
                            if (field.relationalObject.Length > 0 && field.relationalObject != "0")
                            {

                                Type dataType = typeof(oModule).Assembly.GetType(field.relationalObject);

                                foreach (DataRow module in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", field.relationalObject, "", "pal_", false).Rows)
                                {
                                    DataTable items = xData.GetTypedByCriteriaSpecificTable("recId", dataType, "", "", "", "pal_", false);

                                    ddlLookup.DataSource = items;
                                    ddlLookup.DataValueField = module["valueField"].ToString();
                                    ddlLookup.DataTextField = module["displayField"].ToString();
                                }

                                ddlLookup.DataBind();

                                if (ddlLookup.Items.Count == 0)
                                {
                                    isControld = false;
                                    ddlLookup.Items.Insert(0, new ListItem("No available items", "0"));
                                }
                                else
                                    ddlLookup.Items.Insert(0, new ListItem("Select", "0"));
                            }
                            #endregion
                            // The check is whether the item has any stored data, not this field.
                            // Relational lists keep the chosen value in surfaceFieldValueChar, and
                            // category lookups keep the lookup recId in surfaceFieldLookupID.
                            if (fieldDataList != null && fieldDataList.Count > 0)
                            {
                                foreach (oSurfaceFieldData dbField in linqFields)
                                    if (field.recId == dbField.surfaceFieldID)
                                    {
                                        if (field.relationalObject.Length > 0 && field.relationalObject != "0")
                                        {
                                            #region Fill dropdown diff
                                            // A selection is set only when the value is among the
                                            // items, because assigning a missing value to
                                            // SelectedValue throws; a stale value leaves "Select"
                                            // or nothing chosen.
                                            if (ddlLookup.Items.FindByValue(dbField.surfaceFieldValueChar.ToString()) != null)
                                                ddlLookup.SelectedValue = dbField.surfaceFieldValueChar.ToString();
                                            #endregion
                                        }
                                        else
                                        {
                                            #region Bind Appropiate Lookups

                                            if (ddlLookup.Items.FindByValue(dbField.surfaceFieldLookupID.ToString()) != null)
                                                ddlLookup.SelectedValue = dbField.surfaceFieldLookupID.ToString();

                                            #endregion

                                            #region Reason Fields

                                            if (tbxReason != null)
                                            {
                                                // The reason text is stored in surfaceFieldValueChar
                                                // alongside the lookup id.
                                                tbxReason.Text = dbField.surfaceFieldValueChar;

                                                // The box shows when the chosen option's category
                                                // has any option that wants a reason. It is enabled,
                                                // with its validator pointed at it, only when the
                                                // chosen option itself wants one; otherwise its text
                                                // is cleared.
                                                IEnumerator enumerator = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", dbField.surfaceFieldLookupID.ToString(), "", "pal_", false).GetEnumerator();
                                                while (enumerator.MoveNext())
                                                {
                                                    oSurfaceLookup lookup = (oSurfaceLookup)enumerator.Current;

                                                    ArrayList rsArr = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", lookup.categoryId + ",1", "", "pal_", false);

                                                    if (rsArr != null && rsArr.Count > 0)
                                                    {
                                                        tbxReason.Visible = true;
                                                        if (lookup.wantsReason == true)
                                                        {
                                                            tbxReason.Enabled = true;
                                                            if (rfvReason != null)
                                                                rfvReason.ControlToValidate = tbxReason.ID;
                                                        }
                                                        else
                                                        {
                                                            tbxReason.Enabled = false;
                                                            tbxReason.Text = "";
                                                        }

                                                    }
                                                    else
                                                    {

                                                        tbxReason.Visible = false;
                                                    }
                                                }
                                            }
                                            #endregion

                                        }
                                        break;
                                    }
                            }
                            else if (tbxReason != null)
                            {
                                tbxReason.Enabled = false;
                                ArrayList rsArr = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", field.lookupCategory + ",1", "", "pal_", false);
                                if (rsArr != null && rsArr.Count > 0)
                                    tbxReason.Visible = true;                                
                                else
                                    tbxReason.Visible = false;
                            }
                            

                            // A disabled list also disables its reason box, whatever the lookup
                            // rules set above.
                            ddlLookup.Enabled = isControld;

                            if (tbxReason != null)
                            {
                                if (ddlLookup.Enabled == false)
                                    tbxReason.Enabled = false;
                            }
                            // This specific field name also triggers SetPatientType after the list
                            // has been bound.
                            if (field.surfaceFieldName== "PatientType_PatientType_PatientType")
                                this.SetPatientType("PatientType_PatientType_PatientType");


                            // A selection counts as a value only when it is not the "0"
                            // placeholder.
                            if (ddlLookup.SelectedItem != null && ddlLookup.SelectedIndex != -1 && ddlLookup.SelectedValue != "0")
                                if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                    sbExpandField.Append("|" + field.parentId + "|");


                            // Lists that post back drive the visibility of dependent sections, so
                            // the toggles are applied here to match the bound selection.
                            if (ddlLookup.AutoPostBack)
                                SetToggleViewActionVisibilityPicklist(ddlLookup);
                        }

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Lookup_ListBox)
                    {
                        // Multi-select list box; relational items are filled as for the dropdown,
                        // but without a placeholder entry.
                        System.Web.UI.WebControls.ListBox ddlLookup = (System.Web.UI.WebControls.ListBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);

                        if (ddlLookup != null)
                        {

                            #region Fill dropdown diff

                            if (field.relationalObject.Length > 0 && field.relationalObject != "0")
                            {

                                Type dataType = typeof(oModule).Assembly.GetType(field.relationalObject);


                                foreach (DataRow module in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", field.relationalObject, "", "pal_", false).Rows)
                                {
                                    DataTable items = xData.GetTypedByCriteriaSpecificTable("recId", dataType, "", "", "", "pal_", false);

                                    ddlLookup.DataSource = items;
                                    ddlLookup.DataValueField = module["valueField"].ToString();
                                    ddlLookup.DataTextField = module["displayField"].ToString();
                                }

                                ddlLookup.DataBind();


                            }


                            #endregion

                            // Cleared before applying stored values so earlier selections do not
                            // remain.
                            ddlLookup.ClearSelection();


                            if (fieldDataList != null && fieldDataList.Count > 0)
                                foreach (oSurfaceFieldData dbField in linqFields)
                                    if (field.recId == dbField.surfaceFieldID)
                                    {
                                        // Selections are stored comma-separated by item value;
                                        // example: "3,7" selects the items valued 3 and 7, and
                                        // values not in the list are ignored.
                                        string[] strLookupSelds = dbField.surfaceFieldValueChar.ToString().Split(',');
                                        for (int i = 0; i < strLookupSelds.Length; i++)
                                        {
                                            string strLookupSeld = strLookupSelds[i];
                                            foreach (System.Web.UI.WebControls.ListItem itm in ddlLookup.Items)
                                            {
                                                if (itm.Value == strLookupSeld)
                                                {
                                                    itm.Selected = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }


                            ddlLookup.Enabled = isControld;

                            // Any selected item marks the parent group as filled.
                            if (ddlLookup.GetSelectedIndices().Count() > 0)
                                if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                    sbExpandField.Append("|" + field.parentId + "|");

                        }

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Date)
                    {
                        TextBox tbx = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (tbx != null)
                        {
                            // Format by date type: Month gives "MMMM yyyy", Year gives "yyyy", and
                            // anything else gives "dd/MM/yyyy"; the same format is used for
                            // defaults, stored values and comparisons.
                            string dateFormat = "dd/MM/yyyy";
                            if (field.surfaceDateTypeId == (int)pNums.DateType.Month)
                                dateFormat = "MMMM yyyy";
                            else if (field.surfaceDateTypeId == (int)pNums.DateType.Year)
                                dateFormat = "yyyy";


                            // Default order: today when defaultToCurrent is set, else defaultValue
                            // shown as given, else empty. A stored value replaces the default
                            // unless a defaultToCurrent field is being cloned, which keeps today.
                            if (field.defaultToCurrent == true)
                                tbx.Text = DateTime.Now.ToString(dateFormat);
                            else if (field.defaultValue != "")
                                tbx.Text = field.defaultValue;
                            else
                                tbx.Text = "";

                            if (IsClone == false || (IsClone == true && field.defaultToCurrent == false))
                                foreach (oSurfaceFieldData dbField in linqFields)
                                    if (field.recId == dbField.surfaceFieldID)
                                    {
                                        // The stored date replaces any default.
                                        tbx.Text = dbField.surfaceFieldValueDate.ToString(dateFormat);

                                        //Populate Main Date Field
                                        if (tbx.Text != "")
                                            if (tbx.Text != DateTime.Now.ToString(dateFormat))
                                                if (tbx.Text != _surfaceItem.dateCreated.ToString(dateFormat))
                                                    if (dbField.surfaceFieldValueDate != DateTime.Parse("1900/01/01"))
                                                        if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                                            sbExpandField.Append("|" + field.parentId + "|");

                                        // The 1900/01/01 sentinel is shown as an empty box.
                                        if (dbField.surfaceFieldValueDate == DateTime.Parse("1900/01/01"))
                                            tbx.Text = "";

                                        break;
                                    }

                            tbx.Enabled = isControld;
                        }

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Bool)
                    {
                        CheckBox chk = (CheckBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (chk != null)
                        {
                            chk.Checked = false;

                            foreach (oSurfaceFieldData dbField in linqFields)
                                if (field.recId == dbField.surfaceFieldID)
                                {
                                    // Unchecked unless a stored row says otherwise; only a checked
                                    // box marks the group as filled.
                                    chk.Checked = dbField.surfaceFieldValueBool;
                                    break;
                                }

                            chk.Enabled = isControld;

                            if (chk.Checked)
                                if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                    sbExpandField.Append("|" + field.parentId + "|");
                        }
                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Radio)
                    {
                        // Radio lists follow the dropdown rules for reasons, except that the
                        // validator is switched on only for required fields.
                        RadioButtonList rdlLookup = (RadioButtonList)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        TextBox tbxReason = (TextBox)pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName);
                        RequiredFieldValidator rfvReason = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + field.surfaceFieldName);

                        if (rdlLookup != null)
                        {
                            // Selection and reason are reset before stored data is applied.
                            rdlLookup.SelectedIndex = -1;

                            if (tbxReason != null)
                            {
                                tbxReason.Text = "";
                                tbxReason.Enabled = false;

                                // The reason box shows when the field's lookupCategory has any
                                // option that wants a reason, and stays disabled until a stored
                                // choice that wants one enables it.
                                ArrayList rsArr = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", field.lookupCategory + ",1", "", "pal_", false);

                                if (rsArr != null && rsArr.Count > 0)
                                    tbxReason.Visible = true;
                                else
                                    tbxReason.Visible = false;
                            }

                            if (fieldDataList != null && fieldDataList.Count > 0)
                            {
                                foreach (oSurfaceFieldData dbField in linqFields)
                                    if (field.recId == dbField.surfaceFieldID)
                                    {
                                        // A stored lookup id of 0 means nothing was chosen, and
                                        // the list is left cleared.
                                        if (dbField.surfaceFieldLookupID.ToString() != "0")
                                        {
                                            if (rdlLookup.Items.FindByValue(dbField.surfaceFieldLookupID.ToString()) != null)
                                                rdlLookup.SelectedValue = dbField.surfaceFieldLookupID.ToString();

                                            // This radio list decides two sections: employer
                                            // details show when the selected text is "Yes", and
                                            // medical aid shows otherwise. The update panels are
                                            // refreshed so partial postbacks render the change;
                                            // the header step above leaves these two sections
                                            // alone for "SHOU-1".
                                            if (rdlLookup.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                                            {
                                                Control divFEmpDetails = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                                if (divFEmpDetails != null)
                                                    divFEmpDetails.Visible = rdlLookup.SelectedItem != null && rdlLookup.SelectedItem.Text == "Yes";

                                                Control divFMedAid = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                                if (divFMedAid != null)
                                                    divFMedAid.Visible = (rdlLookup.SelectedItem != null && rdlLookup.SelectedItem.Text == "Yes") ? false : true;

                                                UpdatePanel upEmpDetails = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                                if (upEmpDetails != null)
                                                    upEmpDetails.Update();

                                                UpdatePanel upMedAid = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                                if (upMedAid != null)
                                                    upMedAid.Update();
                                            }

                                            if (tbxReason != null)
                                            {
                                                tbxReason.Text = "";
                                                // The stored text is the reason entered with the
                                                // choice.
                                                tbxReason.Text = dbField.surfaceFieldValueChar;

                                                IEnumerator enumerator = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", dbField.surfaceFieldLookupID.ToString(), "", "pal_", false).GetEnumerator();
                                                while (enumerator.MoveNext())
                                                {
                                                    oSurfaceLookup lookup = (oSurfaceLookup)enumerator.Current;

                                                    // Same category test as for dropdowns: visibility
                                                    // depends on the category, enabling on the chosen
                                                    // option.
                                                    ArrayList rsArr = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", lookup.categoryId + ",1", "", "pal_", false);

                                                    if (rsArr != null && rsArr.Count > 0)
                                                    {
                                                        tbxReason.Visible = true;
                                                        if (lookup.wantsReason == true)
                                                        {
                                                            tbxReason.Enabled = true;
                                                            if (rfvReason != null)
                                                                if (field.required)
                                                                {
                                                                    rfvReason.ControlToValidate = tbxReason.ID;
                                                                    rfvReason.Enabled = true;
                                                                }
                                                                else
                                                                    rfvReason.Enabled = false;
                                                        }
                                                        else
                                                        {
                                                            tbxReason.Enabled = false;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        tbxReason.Visible = false;
                                                    }
                                                }
                                            }
                                        }
                                    }
                            }
                            else
                            {
                                // Without stored data, the employer section is hidden and medical
                                // aid is shown, matching a choice that is not "Yes".
                                if (rdlLookup.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                                {
                                    Control divFEmpDetails = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                    if (divFEmpDetails != null)
                                        divFEmpDetails.Visible = false;

                                    Control divFMedAid = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                    if (divFMedAid != null)
                                        divFMedAid.Visible = true;

                                    UpdatePanel upEmpDetails = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                    if (upEmpDetails != null)
                                        upEmpDetails.Update();

                                    UpdatePanel upMedAid = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                    if (upMedAid != null)
                                        upMedAid.Update();
                                }
                            }

                            // Toggles run before the list's enabled state is set, from the bound
                            // selection.
                            if (rdlLookup.AutoPostBack)
                                SetToggleViewActionVisibilityRadioButtonList(rdlLookup);

                            // A disabled list also disables its reason box just below.
                            rdlLookup.Enabled = isControld;

                            if (tbxReason != null)
                            {
                                if (rdlLookup.Enabled == false)
                                    tbxReason.Enabled = false;
                            }
                            if (rdlLookup.SelectedItem != null)
                                if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                    sbExpandField.Append("|" + field.parentId + "|");
                        }

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.AutoNumber)
                    {
                        TextBox tbx = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (tbx != null)
                        {
                            // Auto numbers show the stored text only; nothing is generated here.
                            tbx.Text = "";

                            foreach (oSurfaceFieldData dbField in linqFields)
                                if (field.recId == dbField.surfaceFieldID)
                                {
                                    tbx.Text = dbField.surfaceFieldValueChar;
                                    break;
                                }

                            tbx.Enabled = isControld;

                            if (tbx.Text != "")
                                if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                    sbExpandField.Append("|" + field.parentId + "|");
                        }
                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Calculation)
                    {
                        // Calculation fields show a computed, aggregated or stored value, and any
                        // computed value locks the box.
                        TextBox tbx = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (tbx != null)
                        {
                            tbx.Text = "";

                            // Same Lookup path as for references: the actionSource field's value
                            // on this item becomes a decimal and goes through CalculateLookup.
                            if (field.actionType == (int)pNums.SurfaceField_Action_Types.Calculation && field.action == lookupUp.recId)
                            {
                                decimal d = 0;
                                bool cnv = false;

                                //Find required field type to use for calculations, ensure its a number
                                foreach (oSurfaceField sourceField in fieldList)
                                    if (sourceField.recId == field.actionSource)
                                    {
                                        foreach (oSurfaceFieldData dbField in linqFields)
                                            if (sourceField.recId == dbField.surfaceFieldID)
                                            {
                                                if (sourceField.surfaceFieldTypeId == (int)pNums.FieldType.A_Number)
                                                {
                                                    // A Number source goes through a string round trip;
                                                    // a Decimal source is used directly; any other type
                                                    // parses its text and may fail.
                                                    cnv = decimal.TryParse(dbField.surfaceFieldValueNum.ToString(), out d);
                                                }
                                                else if (sourceField.surfaceFieldTypeId == (int)pNums.FieldType.A_Decimal)
                                                {
                                                    cnv = true;
                                                    d = dbField.surfaceFieldValueDecimal;
                                                }
                                                else
                                                {
                                                    cnv = decimal.TryParse(dbField.surfaceFieldValueChar, out d);
                                                }
                                                break;
                                            }
                                        break;
                                    }

                                if (cnv)
                                {
                                    // A value is shown and the box locked only when conversion
                                    // succeeded; otherwise the box stays empty and keeps its
                                    // editability.
                                    tbx.Text = CalculateLookup(field, d);
                                    isControld = false;
                                }
                            }
                            else if (field.actionType == (int)pNums.SurfaceField_Action_Types.Aggregation && field.action == aggregation.recId)
                            {
                                int aggregationId = 0;

                                if (Int32.TryParse(field.actionValue, out aggregationId))
                                {
                                    decimal aggregationValue = xData.GetSurfaceAggregationSum(aggregationId, field.actionSource, _surfaceItem.recId, false);

                                    tbx.Text = utils.returnFormattedDecimal(aggregationValue.ToString(), false);

                                    isControld = false;
                                }
                            }
                            else
                            {
                                // Without Lookup or Sum, the stored row decides: Divide shows
                                // stored text, an "Age" action shows years from the actionSource
                                // birthday on this item, and any other action type shows decimal
                                // then text.
                                foreach (oSurfaceFieldData dbField in linqFields)
                                    if (field.recId == dbField.surfaceFieldID)
                                    {
                                        // Divide results are kept precomputed in the text column
                                        // and displayed as they are.
                                        if (field.actionType == (int)pNums.SurfaceField_Action_Types.Calculation && field.action == sumUp.recId)
                                        {
                                            tbx.Text = dbField.surfaceFieldValueChar;
                                            isControld = false;
                                            break;
                                        }
                                        else if (field.actionType == (int)pNums.SurfaceField_Action_Types.Calculation && field.action != sumUp.recId)
                                        {
                                            // Every action row with this recId is visited; non-Age
                                            // rows change nothing.
                                            IEnumerator enumerator = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", field.action.ToString(), "", "pal_", false).GetEnumerator();
                                            while (enumerator.MoveNext())
                                            {
                                                oSurfaceAction actionObje = (oSurfaceAction)enumerator.Current;
                                                if (actionObje.action == "Age")
                                                {
                                                    DateTime? dtBirthday = null;
                                                    foreach (oSurfaceFieldData src in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID", field.surfaceId + "," + dbField.surfaceItemId + "," + field.actionSource, "", "pal_", false))
                                                    {
                                                        dtBirthday = src.surfaceFieldValueDate;
                                                        break;
                                                    }

                                                    // With no birthday row the inner loop is left and
                                                    // the box stays empty.
                                                    if (!dtBirthday.HasValue)
                                                        break;

                                                    oAge age = utils.FormatAge(Convert.ToDateTime(dtBirthday), DateTime.Now);

                                                    tbx.Text = age.years.ToString();

                                                    isControld = false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Text wins over decimal when both are set; example:
                                            // decimal 5 and text "" shows 5 formatted, while
                                            // decimal 0 and text "abc" shows "abc".
                                            if (dbField.surfaceFieldValueDecimal != 0)
                                                tbx.Text = utils.returnFormattedDecimal(Convert.ToString(dbField.surfaceFieldValueDecimal), false);

                                            if (dbField.surfaceFieldValueChar != string.Empty)
                                                tbx.Text = dbField.surfaceFieldValueChar;
                                        }
                                        break;
                                    }
                            }

                            // Document numbers are generated only when nothing else filled the
                            // box. The procedure gets the session user's recId, or 0 without a
                            // session user, and a result of "-1" or no rows leaves the box empty.
                            if (field.actionType == (int)pNums.SurfaceField_Action_Types.DocumentNumberGeneration && tbx.Text == "")
                            {
                                int userId = 0;

                                if (utils.verifySession("user"))
                                    userId = ((oUser)Session["user"]).recId;

                                List<oDynamicParam> dynamicParameters = new List<oDynamicParam>();

                                oDynamicParam userIdParam = new oDynamicParam();
                                userIdParam.paramDisplayName = "userId";
                                userIdParam.paramObject = userId;
                                dynamicParameters.Add(userIdParam);

                                DataTable data = xData.GetTypedTableByProc("recId", typeof(oSurfaceItemCode), "sp_GetNextSurfaceItemCodeByUserId", dynamicParameters, "pal_", false);

                                if (data.Rows.Count > 0)
                                {
                                    // The first column of the first row is read as a string.
                                    tbx.Text = data.Rows[0].Field<string>(0);

                                    if (tbx.Text == "-1")
                                        tbx.Text = "";
                                }
                                else
                                {
                                    tbx.Text = "";
                                }
                            }

                            // Enabled state is applied last, after every path above has had the
                            // chance to lock the box.
                            tbx.Enabled = isControld;

                            if (tbx.Text != "")
                                if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                    sbExpandField.Append("|" + field.parentId + "|");
                        }

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Address)
                    {
                        // Address parts are controls named name + 1, name + 2 and so on; the loop
                        // probes consecutive suffixes until one is missing or suffix 50 is
                        // reached, clearing each part found.
                        bool exists = false;

                        int iteration = 0;

                        do
                        {
                            // Reset each pass so the loop ends at the first missing part.
                            exists = false;


                            iteration++;
                            if (iteration == 2 && setup.code == "STUD-1" )
                            {

                                // For "STUD-1", part 2 is the dropdown name + "2dd", filled from
                                // SuburbTable with "display" as both value and text and headed by
                                // "Select".
                                DropDownList ddlAddress = ((DropDownList)pnlSurfaceForm.FindControl(field.surfaceFieldName + iteration + "dd"));
                                if (ddlAddress != null)
                                {
                                    exists = true;
                                    ddlAddress.DataSource = SuburbTable;
                                    ddlAddress.DataValueField = "display";
                                    ddlAddress.DataTextField = "display";
                                    ddlAddress.DataBind();
                                    ddlAddress.Items.Insert(0, new ListItem("Select", "0"));
                                    ddlAddress.SelectedIndex = 0;
                                }

                            }

                            else
                            {

                                TextBox tbx = ((TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + iteration));

                                if (tbx != null)
                                {
                                    tbx.Text = "";
                                    exists = true;

                                    // For "STUD-1", part 4 is fixed to a set text and disabled.
                                    if (iteration == 4 && setup.code=="STUD-1")
                                    {
                                        tbx.Text = "Western Cape";
                                        tbx.Enabled = false;
                                    }
                                }
                            }
                        }
                        while (exists == true && iteration < 50);

                        // Stored format: parts separated by "~|~", each starting with a
                        // three-character tag whose second character is the part number; the value
                        // starts at index 3. Example: "_3_Foo" goes to part 3 as "Foo".
                        foreach (oSurfaceFieldData dbField in linqFields)
                            if (field.recId == dbField.surfaceFieldID)
                            {
                                int ic = 0;

                                string[] strAddresses = dbField.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                for (int i = 0; i < strAddresses.Length; i++)
                                {
                                    string strAdd = strAddresses[i];

                                    ic++;
                                    // The suburb dropdown is rebuilt on every stored row; its
                                    // stored value is selected only if it is among the items, and
                                    // the tag's part number is not checked here.
                                    if (ic == 2 && setup.code == "STUD-1")

                                    {
                                        DropDownList ddlAddress = ((DropDownList)pnlSurfaceForm.FindControl(field.surfaceFieldName + ic + "dd"));
                                        if (ddlAddress != null)
                                        {
                                            // Items are cleared before rebinding so the list is
                                            // not duplicated.
                                            ddlAddress.Items.Clear();
                                            if (SuburbTable.Rows.Count > 0)
                                            {
                                                ddlAddress.DataSource = SuburbTable;
                                                ddlAddress.DataValueField = "display";
                                                ddlAddress.DataTextField = "display";
                                                ddlAddress.DataBind();

                                            }
                                            ddlAddress.Items.Insert(0, new ListItem("Select", "0"));
                                            ddlAddress.SelectedIndex = 0;
                                            if (strAdd != string.Empty)
                                                if (ddlAddress.Items.FindByValue(strAdd.Substring(3)) != null)
                                                    ddlAddress.SelectedValue = strAdd.Substring(3);
                                        }

                                    }

                                    else
                                    {
                                        // Text parts are filled only when the tag's number matches
                                        // the part's position, so a part written under another
                                        // number is ignored.
                                        TextBox tbx = ((TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + ic));
                                        if (tbx != null)
                                        {
                                            if (strAdd != string.Empty)
                                                if (strAdd.Substring(1, 1) == ic.ToString())
                                                {

                                                    // Enabled state is set only for parts that receive a
                                                    // stored value; others keep the state they already
                                                    // had.
                                                    tbx.Enabled = isControld;
                                                    tbx.Text = strAdd.Substring(3);
                                                    if (ic == 4 && setup.code == "STUD-1")
                                                    {
                                                        tbx.Text = "Western Cape";
                                                        tbx.Enabled = false;
                                                    }

                                                    if (tbx.Text != "")
                                                        if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                                            sbExpandField.Append("|" + field.parentId + "|");
                                                }
                                        }
                                    }
                                }
                                break;
                            }


                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Multiple_CheckBoxes)
                    {
                        // alternateView uses a CheckBoxList; otherwise a Panel holds one container
                        // per option, each with a CheckBox first and an optional companion TextBox
                        // named checkbox ID + "Text".
                        if (field.alternateView)
                        {
                            CheckBoxList chk = (CheckBoxList)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                            if (chk != null)
                            {
                                // Selection is cleared so only stored options end up checked.
                                chk.SelectedIndex = -1;

                                if (fieldDataList != null && fieldDataList.Count > 0)
                                    foreach (oSurfaceFieldData dbField in linqFields)
                                        if (field.recId == dbField.surfaceFieldID && dbField.surfaceFieldValueChar.ToString() != "")
                                        {
                                            // Same "~|~" and "~R~" format as references; only the
                                            // id before "~R~" selects an item, and ids with no
                                            // matching item are skipped.
                                            string[] strAddresses = dbField.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                            for (int i = 0; i < strAddresses.Length; i++)
                                            {
                                                string strAdd = strAddresses[i];
                                                string strId = "";
                                                if (strAdd.IndexOf("~R~") >= 0)
                                                    strId = strAdd.Substring(0, strAdd.IndexOf("~R~"));
                                                else
                                                    strId = strAdd;

                                                if (chk.Items.FindByValue(strId) != null)
                                                    chk.Items.FindByValue(strId).Selected = true;
                                            }
                                        }

                                chk.Enabled = isControld;

                                // Any selected item marks the parent group as filled.
                                if (chk.Items.GetSelectedItems().Count() > 0)
                                    if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                        sbExpandField.Append("|" + field.parentId + "|");
                            }

                            continue;
                        }
                        else
                        {
                            Panel pnl = (Panel)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                            if (pnl != null)
                            {
                                // Reset pass: every option container whose first child is exactly
                                // a CheckBox (compared by type, not by inheritance) is unchecked,
                                // and its text box is emptied and disabled.
                                foreach (Control ctrl in pnl.Controls)
                                    if (ctrl != null)
                                        if (ctrl.Controls.Count > 0)
                                        {
                                            Control ctrlSon = ctrl.Controls[0];
                                            if (ctrlSon.GetType() == typeof(CheckBox))
                                            {
                                                CheckBox chk = (CheckBox)ctrlSon;
                                                chk.Checked = false;

                                                TextBox tbx = (TextBox)ctrl.FindControl(chk.ID + "Text");
                                                if (tbx != null)
                                                {
                                                    tbx.Text = "";
                                                    tbx.Enabled = false;
                                                }
                                            }
                                        }

                                if (fieldDataList != null && fieldDataList.Count > 0)
                                    foreach (oSurfaceFieldData dbField in linqFields)
                                        if (field.recId == dbField.surfaceFieldID && dbField.surfaceFieldValueChar.ToString() != "")
                                        {
                                            // Each stored option checks the box named name + "_" +
                                            // id; the text after "~R~" fills its companion box,
                                            // which is enabled.
                                            string[] strAddresses = dbField.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                            for (int i = 0; i < strAddresses.Length; i++)
                                            {
                                                string strAdd = strAddresses[i];

                                                string strId = "";
                                                string strText = "";
                                                if (strAdd.IndexOf("~R~") >= 0)
                                                {
                                                    strId = strAdd.Substring(0, strAdd.IndexOf("~R~"));
                                                    strText = strAdd.Substring(strAdd.IndexOf("~R~") + 3);
                                                }
                                                else
                                                    strId = strAdd;

                                                // Every container in the panel is searched for the
                                                // checkbox ID, so the same option can be found
                                                // through more than one container.
                                                foreach (Control ctrl in pnl.Controls)
                                                {
                                                    CheckBox chk = (CheckBox)ctrl.FindControl(field.surfaceFieldName + "_" + strId);
                                                    if (chk != null)
                                                    {
                                                        chk.Checked = true;
                                                        TextBox tbx = (TextBox)chk.Parent.FindControl(chk.ID + "Text");
                                                        if (tbx != null)
                                                        {
                                                            tbx.Text = strText;
                                                            tbx.Enabled = true;
                                                        }
                                                        if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                                            sbExpandField.Append("|" + field.parentId + "|");
                                                    }
                                                }
                                            }
                                        }

                                // Only checkboxes that are direct children of the panel are
                                // checked for AutoPostBack toggles, unlike the reset pass, which
                                // looked one level deeper.
                                foreach (Control ctrl in pnl.Controls)
                                {
                                    if (ctrl.GetType() == typeof(CheckBox))
                                    {
                                        CheckBox chk = (CheckBox)ctrl;
                                        if (chk.AutoPostBack)
                                            SetToggleViewActionVisibilityCheckboxList(chk);
                                    }
                                }

                                // Disabling the panel disables every control inside it, including
                                // text boxes enabled above.
                                pnl.Enabled = isControld;
                            }

                            continue;
                        }
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Control)
                    {
                        // relationalFields is used as a single field recId; when that field is a
                        // Logging field, the control and its logging field are bound together by
                        // SetSurfaceControlState.
                        foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", field.relationalFields.ToString(), "", "pal_", false))
                            if (surfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Logging)
                                SetSurfaceControlState(_surfaceItem, fieldDataList, field, surfaceField);

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Logging)
                    {
                        // Logging fields on their own are bound with no companion control.
                        SetSurfaceControlState(_surfaceItem, fieldDataList, field, null);

                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.OTHER)
                    {

                        // Only the button for "PatientProfile_PatientStatus" is handled. The
                        // newest visit log by signInDate decides it: a sign-out year after 1900
                        // shows "Status: In Progress" styled btn-success, otherwise "Status:
                        // Pending" styled btn-warning. With no log the button is left unchanged.
                        Button btnPatientVisitId = (Button)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                        if (btnPatientVisitId != null)

                            if (field.surfaceFieldName == "PatientProfile_PatientStatus")
                            {
                                foreach (oMedicalPatientVisitLog ls in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientVisitLog), "surfaceItemId", SurfaceAppItemId.ToString(), "signInDate DESC", "pal_", false))
                                {
                                    if (ls.signOutDate.Year > 1900)
                                    {
                                        btnPatientVisitId.Text = "Status: In Progress";
                                        btnPatientVisitId.AddCssClass("btn-success");
                                        btnPatientVisitId.RemoveCssClass("btn-warning");
                                        btnPatientVisitId.RemoveCssClass("btn-danger");
                                    }
                                    else
                                    {
                                        btnPatientVisitId.Text = "Status: Pending";
                                        btnPatientVisitId.AddCssClass("btn-warning");
                                        btnPatientVisitId.RemoveCssClass("btn-success");
                                        btnPatientVisitId.RemoveCssClass("btn-danger");

                                    }
                                    break;
                                }
                            }


                        continue;
                    }
                    else if (field.surfaceFieldTypeId == (int)pNums.FieldType.Image)
                    {

                        // The image is the div's background; the placeholder image is used when no
                        // file name is stored.
                        HtmlGenericControl divImage = (HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "Div");

                        if (divImage != null)
                        {
                            string url = "/images/placeholder.png";

                            foreach (oSurfaceFieldData fi in linqFields)
                                if (field.recId == fi.surfaceFieldID)
                                {
                                    if (fi.surfaceFieldValueChar != "")
                                    {
                                        url = "/upload/surface/" + fi.surfaceFieldValueChar;

                                        if (!sbExpandField.ToString().Contains("|" + field.parentId + "|"))
                                            sbExpandField.Append("|" + field.parentId + "|");
                                    }

                                    break;
                                }

                            divImage.Style.Add("background-image", "url(" + url + ")");
                        }

                        continue;
                    }
                }
            }

            //Bind Child Surfaces
            foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _surfaceItem.surfaceId + "," + (int)pNums.FieldType.Child, "", "pal_", false))
            {
                #region Child surfaces Bind
                if (f.surfaceFieldTypeId == (int)pNums.FieldType.Child)
                {
                    // A child surface is bound only when its "div" + name container exists; the
                    // grid, compare and single-form panels are optional and are named with the
                    // surface id and field name.
                    HtmlGenericControl divFHeader = (HtmlGenericControl)pnlSurfaceForm.FindControl("div" + f.surfaceFieldName);

                    Panel pnlSurfaceGrid_Item = null;
                    if (pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + f.surfaceId + "_" + f.surfaceFieldName) != null)
                        pnlSurfaceGrid_Item = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + f.surfaceId + "_" + f.surfaceFieldName);

                    Panel pnlSurfaceCompare_Item = null;
                    if (pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + f.surfaceId + "_" + f.surfaceFieldName) != null)
                        pnlSurfaceCompare_Item = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + f.surfaceId + "_" + f.surfaceFieldName);

                    Panel pnlSurfaceForm_Item = null;
                    if (pnlSurfaceForm.FindControl("pnlSurfaceForm_" + f.surfaceId + "_" + f.surfaceFieldName) != null)
                        pnlSurfaceForm_Item = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceForm_" + f.surfaceId + "_" + f.surfaceFieldName);

                    if (divFHeader != null)
                    {

                        DataTable dtChild = new DataTable();

                        int sid = 0;
                        oSurface sFoundObje = new oSurface();
                        // relationalSurface holds the child surface's name; the first match
                        // supplies sid, and sid 0 means no such surface, so nothing is bound.
                        foreach (oSurface src in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", f.relationalSurface, "", "pal_", false))
                        {
                            sid = src.recId;
                            sFoundObje = src;
                            break;
                        }
                        if (sid > 0)
                        {
                            int rowLimit = 0;
                            // relationalValues doubles as a row limit; a non-numeric value gives
                            // 0.
                            Int32.TryParse(f.relationalValues, out rowLimit);

                            // Controlled children load summarized rows, others load detail rows;
                            // both procedures take the child surface id, SurfaceAppItemId as the
                            // parent and the row limit.
                            if (f.isControlled)
                            {
                                List<oDynamicParam> dynamicParameters = new List<oDynamicParam>();

                                oDynamicParam surfaceId = new oDynamicParam();
                                surfaceId.paramDisplayName = "SurfaceID";
                                surfaceId.paramObject = sid;
                                dynamicParameters.Add(surfaceId);

                                oDynamicParam parentSurfaceItemId = new oDynamicParam();
                                parentSurfaceItemId.paramDisplayName = "ParentSurfaceItemId";
                                parentSurfaceItemId.paramObject = SurfaceAppItemId;
                                dynamicParameters.Add(parentSurfaceItemId);

                                oDynamicParam rlimit = new oDynamicParam();
                                rlimit.paramDisplayName = "RowLimit";
                                rlimit.paramObject = rowLimit;
                                dynamicParameters.Add(rlimit);

                                dtChild = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceDataSummarized", dynamicParameters, "pal_", false);
                            }
                            else
                            {
                                List<oDynamicParam> dynamicParameters = new List<oDynamicParam>();

                                oDynamicParam surfaceId = new oDynamicParam();
                                surfaceId.paramDisplayName = "SurfaceID";
                                surfaceId.paramObject = sid;
                                dynamicParameters.Add(surfaceId);

                                oDynamicParam parentSurfaceItemId = new oDynamicParam();
                                parentSurfaceItemId.paramDisplayName = "ParentSurfaceItemId";
                                parentSurfaceItemId.paramObject = SurfaceAppItemId;
                                dynamicParameters.Add(parentSurfaceItemId);

                                oDynamicParam rlimit = new oDynamicParam();
                                rlimit.paramDisplayName = "RowLimit";
                                rlimit.paramObject = rowLimit;
                                dynamicParameters.Add(rlimit);
                                

                                dtChild = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", dynamicParameters, "pal_", false);

                                // && binds tighter than ||, so this is true for (no rows and
                                // defaultToCurrent) or (unsaved parent, defaultToCurrent and rows
                                // present); only the empty case reloads, with parent id 0 and no
                                // RowLimit parameter.
                                if (dtChild.Rows.Count == 0 && f.defaultToCurrent || (SurfaceAppItemId == 0 && f.defaultToCurrent && dtChild.Rows.Count > 0))
                                {
                                    if (dtChild.Rows.Count == 0)
                                    {
                                        List<oDynamicParam> dynamicParameters2 = new List<oDynamicParam>();

                                        oDynamicParam surfaceId2 = new oDynamicParam();
                                        surfaceId2.paramDisplayName = "SurfaceID";
                                        surfaceId2.paramObject = sid;
                                        dynamicParameters2.Add(surfaceId2);

                                        oDynamicParam parentSurfaceItemId2 = new oDynamicParam();
                                        parentSurfaceItemId2.paramDisplayName = "ParentSurfaceItemId";
                                        parentSurfaceItemId2.paramObject = 0;
                                        dynamicParameters2.Add(parentSurfaceItemId2);

                                        dtChild = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", dynamicParameters2, "pal_", false);
                                    }
                                }
                            }

                            if (pnlSurfaceGrid_Item != null)
                            {
                                Repeater rptr = null;

                                // Each Repeater directly in the grid panel gets SetAggregates for
                                // the child rows and is bound to them; rptr ends up as the last
                                // such repeater.
                                foreach (Control ctl in pnlSurfaceGrid_Item.Controls)
                                {
                                    if (ctl.GetType() == typeof(Repeater))
                                    {
                                        rptr = (Repeater)ctl;
                                        SetAggregates(dtChild, sid);
                                        rptr.DataSource = dtChild;
                                        rptr.DataBind();
                                    }
                                }

                                // Comparable children switch from the grid to the compare panel
                                // and fill its dropdowns from the child surface.
                                if (f.isComparable && pnlSurfaceCompare_Item != null)
                                {
                                    BindCompareDropdowns(sFoundObje, f.surfaceFieldName);
                                    pnlSurfaceCompare_Item.Visible = true;
                                    pnlSurfaceGrid_Item.Visible = false;
                                }
                                else if (rptr != null)
                                {
                                    if (rptr.Items.Count > 0)
                                    {
                                        if (dtChild.Rows.Count > 0)
                                        {
                                            // For an editable, uncontrolled child whose rows carry
                                            // itemId, only the first grid option row of the child
                                            // surface is checked. If it allows editing with
                                            // Populate type, the first row opens in edit mode via
                                            // EditChild in the first repeater item.
                                            if (dtChild.Columns["itemId"] != null)
                                            {
                                                if (f.isReadOnly == false && f.isControlled == false)
                                                {
                                                    foreach (oSurfaceGridOptions opt in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", sFoundObje.recId.ToString(), "", "pal_", false))
                                                    {
                                                        if (opt.allowEdit)
                                                            if (opt.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.Populate)
                                                            {
                                                                //Find only row editable 
                                                                int idEditableChild = int.Parse(dtChild.Rows[0]["itemId"].ToString());
                                                                RepeaterItem riItem = rptr.Items[0];
                                                                EditChild(idEditableChild, riItem, false);
                                                            }
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            // relationalValues "1" also shows the single-item form panel.
                            if (f.relationalValues == "1" && pnlSurfaceForm_Item != null)
                            {
                                pnlSurfaceForm_Item.Visible = true;
                            }
                        }
                    }
                }
                #endregion

            }

            //Bind file and images

            BindSurfaceAttachments(_surfaceItem.recId, false);
            // Attachments and notes of the item itself are bound after the field walk.
            BindSurfaceNotes(_surfaceItem.recId, false);

            //Group Expand
            ArrayList expands = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _surfaceItem.surfaceId + "," + (int)pNums.FieldType.Content_Header, "", "pal_", false);
            // Builds a comma-separated list of "tog" + name for controlled content headers whose
            // recId appears as a parent token. Example: headers 3 "A" and 12 "B" with tokens
            // "|12|" give "togB".
            StringBuilder expandField = new StringBuilder("");
            foreach (oSurfaceField header in expands)
            {
                if (header.surfaceFieldTypeId == (int)pNums.FieldType.Content_Header)
                    if (header.isControlled)
                        if (sbExpandField.ToString().Contains("|" + header.recId + "|"))
                            if (expandField.Length == 0)
                                expandField.Append("tog" + header.surfaceFieldName);
                            else
                                expandField.Append(",tog" + header.surfaceFieldName);
            }

            // ViewState always receives the list; the client expand script is registered only on
            // postback.
            this.ViewState["ExpandSurfaceGroupAccordianIds"] = expandField.ToString();

            if (Page.IsPostBack)
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "expandGroupsPopulate", "ExpandSurfaceGroupAccordian('" + expandField.ToString() + "');", true);

            //Populate wizzard
            if (SurfaceApp.isWizzard == true)
            {
                // isMedicalReport becomes the item's wizard-completed flag; without an item it
                // stays false.
                if (SurfaceAppItem != null)
                    isMedicalReport = SurfaceAppItem.isWizardCompleted;


                #region Wizard start

                // Unfinished wizard for userType 1 or setup "GLOB-1": only the wizard buttons
                // show, and SetLastTabUsed picks the tab from the top-level active Header fields
                // in sequence order.
                if (!isMedicalReport && (user.userType == 1 || setup.code == "GLOB-1"))
                {
                    ArrayList tabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Header, "sequence", "pal_", false);

                    pnlWizzardButtons.Visible = true;
                    pnlFormButtons.Visible = false;
                    pnlFormButtonsSingleItem.Visible = false;

                    lnkSave.Visible = false;
                    lnkRefresh.Visible = false;
                    lnkBack.Visible = false;

                    SetLastTabUsed(tabs);
                }

                #endregion

                else
                {
                    #region Wizard begin
                    // Completed wizard, or another user: tabs are kept on their active index and
                    // made visible from the same top-level Header query.
                    ArrayList tabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Header, "sequence", "pal_", false);
                    MaintainActiveTab(tabs, false);
                    SetTabsVisible(tabs, false);

                    // For "SHOU-1" or "GLOB-1" users of type 2 and up, tabs are counted up to and
                    // including the first tab hidden from the wizard above User's level.
                    // hfTabIndex then gets count - 1 on first load and is cleared on postback.
                    // Example: in five tabs where the third is hidden, the index is "2"; with no
                    // such tab it is the last index.
                    if (setup.code == "SHOU-1" || setup.code == "GLOB-1")
                        if (user.userType >= 2 && SurfaceApp.isWizzard == true)
                            if ((SurfaceAppItem != null))
                            {
                                int cnt = 0;
                                foreach (oSurfaceField tb in tabs)
                                {
                                    cnt = cnt + 1;
                                    if (tb.isHiddenFromWizzard == true && User.userType < tb.accessLevel)
                                    {
                                        break;
                                    }
                                }

                                if (cnt > 0)
                                {
                                    // The tab index field is read from the master page.
                                    HiddenField hidActive = (HiddenField)Page.Master.FindControl("hfTabIndex");
                                    if (!Page.IsPostBack)
                                        hidActive.Value = (cnt - 1).ToString();
                                    else
                                        hidActive.Value = "";
                                }
                            }

                    // "SHOU-1" users below type 2 save through the single-item panel; the
                    // ValidationGroup is cleared and ValidateSurfaceWizardTabs runs on the client
                    // instead.
                    if (setup.code == "SHOU-1" && user.userType < 2)
                    {
                        pnlFormButtons.Visible = false;
                        pnlFormButtonsSingleItem.Visible = true;
                        pnlWizzardButtons.Visible = false;

                        lnkSave.Visible = false;
                        lnkRefresh.Visible = false;
                        lnkBack.Visible = false;
                        btnSaveSingle.ValidationGroup = "";
                        btnSaveSingle.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                    }
                    else
                    {//Regular wizard
                        // Regular wizard layout: full form buttons and links, with each save
                        // button validated across tabs on the client rather than by a validation
                        // group.
                        pnlFormButtons.Visible = true;
                        pnlFormButtonsSingleItem.Visible = false;
                        pnlWizzardButtons.Visible = false;

                        lnkSave.Visible = true;
                        lnkRefresh.Visible = true;
                        lnkBack.Visible = true;
                        btnSave.ValidationGroup = "";
                        btnSaveAndNew.ValidationGroup = "";
                        btnSaveBack.ValidationGroup = "";

                        btnSave.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                        btnSaveAndNew.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                        btnSaveBack.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                    }
                    #endregion

                }
            }
            else
            {
                #region Normal form 
                // Non-wizard surfaces show the normal form buttons and links, and the tabs come
                // from the same top-level Header query.
                pnlFormButtons.Visible = true;
                pnlFormButtonsSingleItem.Visible = false;
                pnlWizzardButtons.Visible = false;

                lnkSave.Visible = true;
                lnkRefresh.Visible = true;
                lnkBack.Visible = true;
                ArrayList tabsNoWiz = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Header, "sequence", "pal_", false);

                SetTabsVisibleNoWizard(tabsNoWiz, false);
                #endregion
            }

            // Runs after all standard binding, so custom visibility and add-on population can
            // override anything set above.
            SetCustomVisible();
            PerformCustomPopulateAddOn();
        }
        catch (Exception ex)
        {
            // The error is logged with the session user and this method's name. The redirect does
            // not end the response, so the rest of the page lifecycle still runs.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
