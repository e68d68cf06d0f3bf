/*
 * Fills an already-built surface form with one stored item's values. It loads the surface's active
 * fields in sequence order and that item's stored field data, then walks the fields. For each
 * field it finds the control in pnlSurfaceForm by a name built from surfaceFieldName, and sets its
 * value and whether it is enabled. Along the way it collects the parentId of every field that
 * shows a value; these become the toggle ids of accordion groups to expand, kept in ViewState and,
 * on postback, sent as a startup script. Repeater grids are then rebound from child-surface data,
 * attachments and notes are bound, and the button panels and tabs are chosen from the wizard flag,
 * the setup code and the user's type.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using framework_library;
using framework_business;
using System.Reflection;

public partial class controls_surface_surface_form : ISurfaceBase
{
    /// <summary>
    /// isNew, the IsClone property and an unfinished wizard each make every non-controlled field
    /// editable, even a read-only one. Fields, stored data and reference actions are read fresh
    /// from xData on each call, and each control is reset before its stored value is applied.
    /// Calling it again after a postback therefore rebuilds the form state instead of adding to it.
    /// </summary>
    private void PopulateSurfaceFormBAK1(oSurfaceItem _surfaceItem, bool isNew)
    {
        // Set only in the wizard branch near the end, from SurfaceAppItem.isWizardCompleted. It
        // stays false when SurfaceAppItem is null, which sends a qualifying user into the wizard
        // button layout.
        Boolean patientDetail = false;
        // The whole population runs in one try block, so an exception in any field stops every
        // later field, the repeater pass and the button setup. The catch then logs it and
        // redirects.
        try
        {
            // Criteria are passed as a comma-joined column list and a matching comma-joined value
            // list. For surfaceId 12 the values become "12,1", giving only active fields ordered
            // by "sequence". That order is the order in which controls are filled below.
            DataTable surfaceFieldsTable = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", null, false);
            // Stored values for this item are matched by surface id and the item's recId. For a
            // new item this is normally empty, so every control keeps the reset value its case
            // gives it.
            DataTable surfaceItemDataTable = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "", null, false);
            // Both tables become typed ArrayLists. fieldsArray also serves as the search list for
            // the source fields of lookup calculations further down.
            ArrayList fieldsArray = utils.ConvertDataTableToListParallel(surfaceFieldsTable, typeof(oSurfaceField));
            ArrayList itemsArray = utils.ConvertDataTableToListParallel(surfaceItemDataTable, typeof(oSurfaceFieldData));
            // Each field case filters this in-memory list by surfaceFieldID. Every case then takes
            // the first matching row unless it says otherwise.
            var dataItems = itemsArray.OfType<oSurfaceFieldData>().AsQueryable();
            // Without a session user, a new oUser is used, and its userType is compared with field
            // access levels and user-type thresholds below.
            oUser user = new oUser(); if (utils.verifySession("user")) user = (oUser)Session["user"];
            // setup.code picks the client-specific branches that follow, such as "SHOU-1",
            // "GLOB-1" and "STUD-1".
            oSetup setup = handler.ReturnSetup(false);
            //Aggregation
            oSurfaceAction actionDivide = new oSurfaceAction();
            oSurfaceAction actionLookup = new oSurfaceAction();
            oSurfaceAction actionSum = new oSurfaceAction();
            // Every surface action is scanned once to find the reference actions that fields point
            // to through field.action. A field's action is compared with the recId of these three
            // objects. When a named action is absent, its variable stays a new oSurfaceAction with
            // that type's default recId.
            List<oSurfaceAction> sactions = xData.GetTypedCollection("recId", typeof(oSurfaceAction), "", null, false).Cast<oSurfaceAction>().ToList();
            foreach (oSurfaceAction action in sactions)
            {
                // actionType 1 with the name "Divide" or "Lookup", and actionType 6 with the name
                // "Sum", are the only ones kept. If several actions share a name, the last one
                // read wins.
                if (action.actionType == 1)
                {
                    if (action.action == "Divide") actionDivide = action;
                    else if (action.action == "Lookup") actionLookup = action;
                }
                else if (action.actionType == 6)
                {
                    if (action.action == "Sum") actionSum = action;
                }
            }
            //End Aggregation
            string expandSurfaceGroupAccordianIds = "";
            // Main pass over the active fields in sequence order. It also builds
            // expandSurfaceGroupAccordianIds, a string of "|parentId|" markers for groups that
            // hold at least one filled control.
            foreach (oSurfaceField field in fieldsArray)
            {
                // Container fields get no handling at all in this pass.
                if (field.surfaceFieldTypeId != (Int32)pNums.FieldType.Container)
                {
                    // Group and accordion-group fields only control the visibility of their
                    // wrapper div, named "divf" plus the field name. Their child fields are
                    // handled as separate entries of the same loop.
                    if (field.surfaceFieldTypeId == (Int32)pNums.FieldType.Group || field.surfaceFieldTypeId == (Int32)pNums.FieldType.GroupAccordian)
                    {
                        Control ctrllabelDiv = pnlSurfaceForm.FindControl("divf" + field.surfaceFieldName);
                        if (ctrllabelDiv != null)
                        {
                            // Under "SHOU-1" these two groups are left untouched here, because the
                            // injury-on-duty radio button list below shows one and hides the other
                            // from its answer.
                            if ((setup.code == "SHOU-1" && field.surfaceFieldName == "PatientInformation_EmployerDetailsInjuryonDuty") || (setup.code == "SHOU-1" && field.surfaceFieldName == "PatientInformation_MedicalAidIfapplicable"))
                            {
                            }
                            else
                            {
                                // Under "GLOB-1" accordion groups stay hidden until the item's
                                // wizard is completed. Otherwise a group shows when the user's
                                // type is at least the field's access level. For example, type 2
                                // against access level 3 hides it.
                                if (setup.code == "GLOB-1" && field.surfaceFieldTypeId == (Int32)pNums.FieldType.GroupAccordian && !_surfaceItem.isWizardCompleted)
                                    ctrllabelDiv.Visible = false;
                                else
                                    ctrllabelDiv.Visible = user.userType >= field.accessLevel;
                            }
                        }
                    }
                    // hd is the Enabled value given to most controls below: true only when the
                    // field is neither read-only nor controlled.
                    Boolean hd = (!field.isReadOnly && !field.isControlled);
                    // A controlled field keeps hd false in every case, so it ends up disabled
                    // wherever a case assigns hd.
                    if (isNew || IsClone || !_surfaceItem.isWizardCompleted) if (!field.isControlled) hd = true;
                    if (field.surfaceFieldTypeId != (Int32)pNums.FieldType.Container || field.surfaceFieldTypeId != (Int32)pNums.FieldType.Group)
                    {
                        // The numeric type id is converted to pNums.FieldType to choose a case.
                        // Types with no case below, including both group types, fall to default
                        // and are left as they are.
                        switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), field.surfaceFieldTypeId))
                        {
                            // A PhotoAttachments field either hides its "srt" control when it is
                            // read-only, or fills a label and value pair from a referenced source
                            // chosen by relationalSurface.
                            case pNums.FieldType.PhotoAttachments:
                                if (field.isReadOnly)
                                {
                                    // This search goes through the whole user control rather than
                                    // pnlSurfaceForm.
                                    Control ctrlFile = this.FindControl("srt" + field.surfaceFieldName);
                                    if (ctrlFile != null) ctrlFile.Visible = false;
                                }
                                else
                                {
                                    // subReference becomes the text of the label control and
                                    // subReferenceValue the text of the value control. isPhoto
                                    // suppresses the value write when the referenced field is a
                                    // picture.
                                    Boolean isPhoto = false;
                                    String subReference = String.Empty;
                                    String subReferenceValue = String.Empty;
                                    // "user" shows the display name of the user who last updated
                                    // the item. When updatedBy is not positive, the creator is
                                    // used instead. With no matching user row both texts stay
                                    // empty.
                                    if (field.relationalSurface == "user")
                                    {
                                        foreach (ovUserShared userShared in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", (_surfaceItem.updatedBy > 0 ? _surfaceItem.updatedBy : _surfaceItem.createdBy).ToString(), "", null, false))
                                        {
                                            subReference = field.surfaceFieldDisplay;
                                            subReferenceValue = userShared.userDisplay;
                                        }
                                    }
                                    else
                                    {
                                        // "date" shows the update date when it is after 1901,
                                        // otherwise the creation date, in the general short
                                        // date-and-time format of the current culture. When
                                        // neither date passes that check both texts stay empty.
                                        if (field.relationalSurface == "date")
                                        {
                                            if (_surfaceItem.dateCreated > new DateTime(1901, 1, 1) || _surfaceItem.dateUpdated > new DateTime(1901, 1, 1))
                                            {
                                                subReference = field.surfaceFieldDisplay;
                                                subReferenceValue = string.Format("{0:g}", _surfaceItem.dateUpdated > new DateTime(1901, 1, 1) ? _surfaceItem.dateUpdated : _surfaceItem.dateCreated);
                                            }
                                        }
                                        else
                                        {
                                            // Any other relationalSurface value is used as a
                                            // surface id, with relationalFields as a field id. ci
                                            // is the item whose data is read: this item, unless
                                            // the referenced surface differs and SurfaceAppItemId
                                            // is positive. For example, relationalSurface "7" on
                                            // surface 12 with SurfaceAppItemId 55 gives ci "55".
                                            String ci = _surfaceItem.recId.ToString();
                                            if (field.relationalSurface != _surfaceItem.surfaceId.ToString() && SurfaceAppItemId > 0)
                                            {
                                                ci = SurfaceAppItemId.ToString();
                                            }

                                            // For each referenced field the label takes that
                                            // field's display text, and its stored rows for item
                                            // ci are formatted by the referenced field's type.
                                            // When several rows match, the last one written wins.
                                            foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,recId", field.relationalSurface.ToString() + "," + field.relationalFields.ToString(), "", null, false))
                                            {
                                                subReference = f.surfaceFieldDisplay;
                                                foreach (oSurfaceFieldData fd in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", field.relationalSurface.ToString() + "," + f.recId.ToString() + "," + ci, "", null, false))
                                                {
                                                    // The switch uses f's type, but the Date branch
                                                    // below picks its format from the outer field's
                                                    // surfaceDateTypeId.
                                                    switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), f.surfaceFieldTypeId))
                                                    {
                                                        // Text-like types, including list types that keep
                                                        // their value as text, show the raw character value
                                                        // unchanged.
                                                        case pNums.FieldType.SingleLine:
                                                        case pNums.FieldType.PhoneNumber:
                                                        case pNums.FieldType.CheckBoxList:
                                                        case pNums.FieldType.ListBox:
                                                            subReferenceValue = fd.surfaceFieldValueChar;
                                                            break;
                                                        case pNums.FieldType.Numeric:
                                                            subReferenceValue = fd.surfaceFieldValueNum.ToString();
                                                            break;
                                                        case pNums.FieldType.Decimal:
                                                            subReferenceValue = fd.surfaceFieldValueDecimal.ToString();
                                                            break;
                                                        // surfaceDateTypeId 2 gives the full month name and
                                                        // year, 3 gives the year only, and any other value
                                                        // gives day/month/year.
                                                        case pNums.FieldType.Date:
                                                            String format = "dd/MM/yyyy";
                                                            if (field.surfaceDateTypeId == 2) format = "MMMM yyyy";
                                                            else if (field.surfaceDateTypeId == 3) format = "yyyy";
                                                            subReferenceValue = fd.surfaceFieldValueDate.ToString(format);
                                                            break;
                                                        // The value shows the display of the first lookup
                                                        // whose recId equals the stored lookup id, or stays
                                                        // empty when there is none. The inner break stops
                                                        // after that first lookup.
                                                        case pNums.FieldType.Lookup:
                                                        case pNums.FieldType.Picklist:
                                                            subReferenceValue = "";
                                                            foreach (oSurfaceLookup oLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", fd.surfaceFieldLookupID.ToString(), "", null, false))
                                                            {
                                                                subReferenceValue = oLookup.display;
                                                                break;
                                                            }
                                                            break;
                                                        // A boolean value shows as the literal "Yes" or
                                                        // "No".
                                                        case pNums.FieldType.Checkbox:
                                                            subReferenceValue = fd.surfaceFieldValueBool ? "Yes" : "No";
                                                            break;
                                                        // Calculated fields branch on f's actionType and
                                                        // action against the reference actions found
                                                        // earlier. Any combination not matched, including a
                                                        // "Divide" action, shows the stored character value.
                                                        case pNums.FieldType.LookupCalculation:
                                                            subReferenceValue = "";
                                                            // A "Lookup" action takes its input from the field
                                                            // whose recId equals f.actionSource. That field is
                                                            // searched in this surface's fieldsArray and its
                                                            // value in this item's dataItems, not in item ci.
                                                            if (f.actionType == 1 && f.action == actionLookup.recId)
                                                            {
                                                                decimal dividend = 0;
                                                                bool idividend = false;
                                                                // Only the first stored row of the source field is
                                                                // read, because each branch breaks. idividend ends
                                                                // false when there is no row or parsing fails, and
                                                                // then the value stays empty.
                                                                foreach (oSurfaceField dividendField in fieldsArray)
                                                                {
                                                                    if (dividendField.recId == f.actionSource)
                                                                    {
                                                                        foreach (oSurfaceFieldData dividendValue in dataItems.Where(p => p.surfaceFieldID.Equals(dividendField.recId)))
                                                                        {
                                                                            if (dividendField.recId == dividendValue.surfaceFieldID)
                                                                            {
                                                                                // Numeric values go through ToString and
                                                                                // decimal.TryParse, decimal fields are taken
                                                                                // directly, and any other type is parsed from its
                                                                                // character value. A text value of "12.5" can still
                                                                                // fail under a culture with a comma decimal
                                                                                // separator.
                                                                                if (dividendField.surfaceFieldTypeId == (int)pNums.FieldType.Numeric)
                                                                                {
                                                                                    idividend = decimal.TryParse(dividendValue.surfaceFieldValueNum.ToString(), out dividend);
                                                                                    break;
                                                                                }
                                                                                else if (dividendField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                                                                {
                                                                                    idividend = true;
                                                                                    dividend = dividendValue.surfaceFieldValueDecimal;
                                                                                    break;
                                                                                }
                                                                                else
                                                                                {
                                                                                    idividend = decimal.TryParse(dividendValue.surfaceFieldValueChar, out dividend);
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                // CalculateLookup receives the calculated field
                                                                // itself and the parsed number, and its returned
                                                                // string becomes the shown value.
                                                                if (idividend) subReferenceValue = CalculateLookup(f, dividend);
                                                            }
                                                            else if (f.actionType == 1 && f.action != actionDivide.recId)
                                                            {
                                                                subReferenceValue = utils.returnFormattedDecimal(Convert.ToString(fd.surfaceFieldValueDecimal), false);
                                                                foreach (oSurfaceAction action in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", f.action.ToString(), "", null, false))
                                                                {
                                                                    if (action.action == "Age")
                                                                    {
                                                                        DateTime? value = null;
                                                                        foreach (oSurfaceFieldData actionSource in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID", f.surfaceId + "," + fd.surfaceItemId + "," + f.actionSource, "", null, false))
                                                                        {
                                                                            value = Convert.ToDateTime(actionSource.surfaceFieldValueDate);
                                                                            break;
                                                                        }
                                                                        // Without a stored source date this break leaves the
                                                                        // action loop and keeps the formatted decimal.
                                                                        if (value == null) break;
                                                                        subReferenceValue = utils.FormatAge(Convert.ToDateTime(value), DateTime.Now).years.ToString();
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            else if (f.actionType == 6 && f.action == actionSum.recId)
                                                            {
                                                                int repeaterId = 0;
                                                                if (int.TryParse(f.actionValue, out repeaterId))
                                                                    subReferenceValue = utils.returnFormattedDecimal(xData.GetSurfaceAggregationSum(repeaterId, f.actionSource, fd.surfaceItemId).ToString(), false);
                                                            }
                                                            else subReferenceValue = fd.surfaceFieldValueChar;
                                                            break;
                                                        // The stored text holds parts separated by "~|~".
                                                        // Each part's key is the text before "~R~", or the
                                                        // whole part when there is no "~R~". Each key is
                                                        // looked up as a lookup recId and the displays are
                                                        // joined with ", ". For example "4~R~x~|~9" looks up
                                                        // 4 and 9 and shows "A, B" when those are their
                                                        // displays.
                                                        case pNums.FieldType.StudyBreakdown:
                                                            subReferenceValue = "";
                                                            String[] txtAttValues = fd.surfaceFieldValueChar.Split(new[] { "~|~" }, StringSplitOptions.None);
                                                            for (int iAttValues = 0; iAttValues < txtAttValues.Length; iAttValues++)
                                                            {
                                                                String val = txtAttValues[iAttValues];
                                                                String key = "";
                                                                if (val.IndexOf("~R~") >= 0)
                                                                    key = val.Substring(0, val.IndexOf("~R~"));
                                                                else key = val;
                                                                foreach (oSurfaceLookup dd in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", key, "", null, false))
                                                                {
                                                                    if (subReferenceValue == string.Empty) subReferenceValue = dd.display;
                                                                    else subReferenceValue = subReferenceValue + ", " + dd.display;
                                                                }
                                                            }
                                                            break;
                                                        case pNums.FieldType.File:
                                                            // The placeholder is set first and then replaced by
                                                            // the stored file path when a file name is stored.
                                                            HtmlGenericControl ctrlDivMain1 = (HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "Div");
                                                            if (ctrlDivMain1 != null)
                                                            {
                                                                String template = "/images/placeholder.png";
                                                                ctrlDivMain1.Style.Add("background-image", "url(" + template + ")");
                                                            }

                                                            if (ctrlDivMain1 != null && !string.IsNullOrEmpty(fd.surfaceFieldValueChar))
                                                            {
                                                                String template = "/upload/surface/" + fd.surfaceFieldValueChar;
                                                                ctrlDivMain1.Style.Add("background-image", "url(" + template + ")");
                                                            }
                                                            // isPhoto is set even when the div is missing, so a
                                                            // File reference never writes the value label.
                                                            isPhoto = true;
                                                            break;

                                                        // The attachments of item ci are bound into the
                                                        // outer field's "LabelfAttachments" div under the
                                                        // referenced field's name. This happens only when ci
                                                        // parses to a positive number.
                                                        case pNums.FieldType.PhotoAttachments:
                                                            HtmlGenericControl ctrlDivLabelPhotoAttachments = (HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "LabelfAttachments");
                                                            Int32 labelItemIdAttach = 0;
                                                            Int32.TryParse(ci, out labelItemIdAttach);
                                                            if (ctrlDivLabelPhotoAttachments != null && labelItemIdAttach > 0)
                                                                BindAttachments(labelItemIdAttach, ctrlDivLabelPhotoAttachments, f.surfaceFieldName);
                                                            break;

                                                        // Notes follow the same rule as attachments: item ci
                                                        // must parse to a positive number, and they go into
                                                        // the outer field's "LabelfNotes" div.
                                                        case pNums.FieldType.Notes:
                                                            HtmlGenericControl ctrlDivLabelPhotoNotes = (HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "LabelfNotes");
                                                            Int32 labelItemIdAttach1 = 0; Int32.TryParse(ci, out labelItemIdAttach1);
                                                            if (ctrlDivLabelPhotoNotes != null && labelItemIdAttach1 > 0)
                                                                BindNotes(labelItemIdAttach1, ctrlDivLabelPhotoNotes, f.surfaceFieldName);
                                                            break;

                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The label is always overwritten, with an empty string when
                                    // no source row was found, which clears any text from an
                                    // earlier population.
                                    Label ctrllabel = (Label)pnlSurfaceForm.FindControl("lbl" + field.surfaceFieldName + "Label");
                                    if (ctrllabel != null) ctrllabel.Text = subReference;

                                    if (!isPhoto)
                                    {
                                        Label ctrllabelValue = (Label)pnlSurfaceForm.FindControl("lbl" + field.surfaceFieldName + "Value");
                                        if (ctrllabelValue != null) ctrllabelValue.Text = subReferenceValue;
                                    }
                                }
                                expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds ?? "";
                                break;
                            // A SingleLine text box is cleared and then takes the first stored
                            // character value. A non-empty result marks the field's parent group
                            // for expansion.
                            case pNums.FieldType.SingleLine:
                                TextBox ctrl3 = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                if (ctrl3 != null)
                                {
                                    ctrl3.Text = "";
                                    foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                    {
                                        if (field.recId == data.surfaceFieldID)
                                        {
                                            ctrl3.Text = data.surfaceFieldValueChar;
                                            break;
                                        }
                                    }
                                    ctrl3.Enabled = hd;
                                    if (ctrl3.Text != "")
                                    {
                                        // Markers are wrapped in pipes so that a lookup for
                                        // parentId 4 ("|4|") does not match inside "|40|". The
                                        // Contains check keeps each parent at most once. For
                                        // example parentIds 40 and 52 give "|40||52|".
                                        if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|"))
                                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                    }
                                }
                                break;

                            // A Numeric field shows either a generated next number, a sum, or its
                            // stored value, in that order of precedence where they apply.
                            case pNums.FieldType.Numeric:
                                TextBox ctrl4 = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                if (ctrl4 != null)
                                {
                                    if (field.isControlled)
                                    {
                                        // A controlled field shows controlledValue plus one, so
                                        // "41" becomes "42". Text that fails to parse leaves 0,
                                        // which becomes "1".
                                        int cleRecID = 0; Int32.TryParse(field.controlledValue, out cleRecID); cleRecID++;
                                        ctrl4.Enabled = false; ctrl4.Text = cleRecID.ToString();
                                    }
                                    else ctrl4.Text = "";
                                    // A stored value or sum overrides the generated number, except
                                    // when cloning a controlled field. That case keeps the freshly
                                    // incremented number so the clone does not copy the original's
                                    // number.
                                    if (!IsClone || (IsClone && !field.isControlled))
                                    {
                                        if (field.actionType == 6 && field.action == actionSum.recId)
                                        {
                                            int repeaterId = 0;
                                            if (int.TryParse(field.actionValue, out repeaterId))
                                            {
                                                decimal sum = xData.GetSurfaceAggregationSum(repeaterId, field.actionSource, _surfaceItem.recId);
                                                // The sum is shown without its fractional part,
                                                // rounded down by Math.Floor, so 12.7 shows as "12".
                                                ctrl4.Text = Math.Floor(sum).ToString();
                                            }
                                        }
                                        else
                                        {
                                            foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                            {
                                                if (field.recId == data.surfaceFieldID)
                                                {
                                                    ctrl4.Text = data.surfaceFieldValueNum.ToString();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // Sum fields are always read-only. Controlled fields end
                                    // disabled here too, because hd is false for them, which
                                    // replaces the Enabled set above with the same value.
                                    if (field.actionType == 6 && field.action == actionSum.recId) ctrl4.Enabled = false;
                                    else ctrl4.Enabled = hd;
                                    if (ctrl4.Text != "")
                                    {
                                        if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|")) expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                    }
                                }
                                break;

                            // A Decimal field takes its text from one of three sources, and any
                            // non-empty result marks its parent group for expansion.
                            case pNums.FieldType.Decimal:
                                TextBox ctrl5 = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                if (ctrl5 != null)
                                {
                                    ctrl5.Text = "";
                                    // Under "STUD-1", a field whose display starts with "Portion
                                    // of Total Monthly Income" is computed by a stored procedure
                                    // instead of read from stored data.
                                    if (setup.code == "STUD-1" && field.surfaceFieldDisplay.StartsWith("Portion of Total Monthly Income"))
                                    {
                                        // Without an app item id the box stays empty, and no
                                        // procedure call is made.
                                        if (SurfaceAppItemId != 0)
                                        {
                                            List<oDynamicParam> parm = new List<oDynamicParam>();
                                            oDynamicParam parm1 = new oDynamicParam();
                                            parm1.paramDisplayName = "surfaceId";
                                            parm1.paramObject = _surfaceItem.surfaceId;

                                            parm.Add(parm1);

                                            oDynamicParam parm2 = new oDynamicParam();
                                            parm2.paramDisplayName = "surfaceItemId";
                                            parm2.paramObject = SurfaceAppItemId;

                                            parm.Add(parm2);

                                            // The procedure gets the surface id and
                                            // SurfaceAppItemId as named parameters. Only the first
                                            // cell of the first row is used, and it is formatted
                                            // with returnFormattedDecimal.
                                            DataTable data = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_STUD1_CalculatePortionOfTotalMonthlyIncome", parm, null, false);

                                            if(data != null && data.Rows.Count > 0)
                                                ctrl5.Text = utils.returnFormattedDecimal(data.Rows[0][0].ToString(), false);
                                        }
                                    }
                                    else if (field.actionType == 6 && field.action == actionSum.recId)
                                    {
                                        int repeaterId = 0;
                                        if (int.TryParse(field.actionValue, out repeaterId))
                                        {
                                            decimal sum = xData.GetSurfaceAggregationSum(repeaterId, field.actionSource, _surfaceItem.recId);
                                            ctrl5.Text = utils.returnFormattedDecimal(Convert.ToString(sum), false);
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the first stored decimal value is shown
                                        // through returnFormattedDecimal.
                                        foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                        {
                                            if (field.recId == data.surfaceFieldID)
                                            {
                                                ctrl5.Text = utils.returnFormattedDecimal(Convert.ToString(data.surfaceFieldValueDecimal), false);
                                                break;
                                            }
                                        }
                                    }
                                    if (field.actionType == 6 && field.action == actionSum.recId) ctrl5.Enabled = false;
                                    else ctrl5.Enabled = hd;
                                    if (ctrl5.Text != "")
                                    {
                                        if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|")) expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                    }
                                }
                                break;

                            // A picklist works with three controls by name: the dropdown itself,
                            // an optional "reason" text box and an optional "req" validator for
                            // that box.
                            case pNums.FieldType.Picklist:
                                DropDownList ctrl = (DropDownList)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                TextBox ctrl6 = (TextBox)pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName);
                                RequiredFieldValidator ctrl7 = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + field.surfaceFieldName);
                                if (ctrl6 != null) ctrl6.Text = "";
                                if (ctrl != null)
                                {
                                    // The selection is cleared first so that an item with no
                                    // stored value shows no earlier choice.
                                    ctrl.SelectedIndex = -1;
                                    // When relationalObject names a type, the dropdown is bound to
                                    // all rows of that type. The value and display column names
                                    // come from the oModule row whose objectName matches. If
                                    // several module rows match, the last one's columns and data
                                    // are used.
                                    if (field.relationalObject.Length > 0 && field.relationalObject != "0")
                                    {
                                        // The type is resolved by name from the assembly that
                                        // holds oModule.
                                        Type t = typeof(oModule).Assembly.GetType(field.relationalObject);
                                        foreach (DataRow moduleRow in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", field.relationalObject, "", null, false).Rows)
                                        {
                                            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", t, "", "", "", null, false);
                                            ctrl.DataSource = dt;
                                            ctrl.DataValueField = moduleRow["valueField"].ToString();
                                            ctrl.DataTextField = moduleRow["displayField"].ToString();
                                        }
                                        // DataBind runs once after the module loop, even when no
                                        // module row matched.
                                        ctrl.DataBind();
                                        // An empty list gets a "No available items" entry with
                                        // value "0" and the dropdown is disabled through hd.
                                        // Otherwise a "Select" entry with value "0" is put first.
                                        if (ctrl.Items.Count == 0)
                                        {
                                            hd = false;
                                            ctrl.Items.Insert(0, new ListItem("No available items", "0"));
                                        }
                                        else ctrl.Items.Insert(0, new ListItem("Select", "0"));
                                    }
                                    // This branch depends on the item having any stored data at
                                    // all, not on this field having a row. An item with data but
                                    // none for this field keeps the reason box as it was.
                                    if (itemsArray != null && itemsArray.Count > 0)
                                    {

                                        foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                        {
                                            if (field.recId == data.surfaceFieldID)
                                            {
                                                // For a relational list the stored character value
                                                // is the selected value. When it is not among the
                                                // bound items, the break leaves the dropdown with no
                                                // selection.
                                                if (field.relationalObject.Length > 0 && field.relationalObject != "0")
                                                {
                                                    if (ctrl.Items.FindByValue(data.surfaceFieldValueChar.ToString()) == null) break; ;
                                                    ctrl.SelectedValue = data.surfaceFieldValueChar.ToString();
                                                }
                                                else
                                                {
                                                    // For a lookup list the stored lookup id selects the
                                                    // item, and the stored character value is the reason
                                                    // text.
                                                    if (ctrl.Items.FindByValue(data.surfaceFieldLookupID.ToString()) != null)
                                                        ctrl.SelectedValue = data.surfaceFieldLookupID.ToString();
                                                    if (ctrl6 != null)
                                                    {
                                                        ctrl6.Text = data.surfaceFieldValueChar;
                                                        foreach (oSurfaceLookup oLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", data.surfaceFieldLookupID.ToString(), "", null, false))
                                                        {
                                                            // The reason box shows when any lookup in the chosen
                                                            // lookup's category has wantsReason set. It is
                                                            // enabled and attached to the validator only when
                                                            // the chosen lookup itself wants a reason; otherwise
                                                            // it is disabled and emptied.
                                                            ArrayList wantsReasonBack = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", oLookup.categoryId + ",1", "", null, false);
                                                            if (wantsReasonBack != null && wantsReasonBack.Count > 0)
                                                            {
                                                                ctrl6.Visible = true;
                                                                if (oLookup.wantsReason)
                                                                {
                                                                    ctrl6.Enabled = true;
                                                                    if (ctrl7 != null) ctrl7.ControlToValidate = ctrl6.ID;
                                                                }
                                                                else { ctrl6.Enabled = false; ctrl6.Text = ""; }
                                                            }
                                                            else ctrl6.Visible = false;
                                                        }
                                                    }
                                                }
                                                // Only the first stored row for the field is
                                                // applied.
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When the item has no stored data, the reason box starts
                                        // disabled and is shown if the field's own lookup category
                                        // has any lookup that wants a reason.
                                        if (ctrl6 != null)
                                        {
                                            ctrl6.Enabled = false;
                                            ArrayList wantsReasonBack = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", field.lookupCategory + ",1", "", null, false);
                                            if (wantsReasonBack != null && wantsReasonBack.Count > 0)
                                                ctrl6.Visible = true;
                                            else ctrl6.Visible = false;
                                        }
                                    }
                                    // A disabled picklist also disables its reason box, even when
                                    // the chosen lookup wanted a reason.
                                    ctrl.Enabled = hd;
                                    if (ctrl6 != null)
                                    {
                                        if (!ctrl.Enabled) ctrl6.Enabled = false;
                                    }
                                    // This one field name triggers SetPatientType after its
                                    // selection is set.
                                    if (field.surfaceFieldName == "PatientType_PatientType_PatientType") SetPatientType("PatientType_PatientType_PatientType");
                                    // The parent group is marked when the dropdown reports a
                                    // non-empty value that also matches one of its items' values.
                                    if (ctrl.Text != "")
                                    {

                                        foreach (ListItem item in ctrl.Items)
                                        {
                                            if (item.Value == ctrl.SelectedValue)
                                            {
                                                if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|"))
                                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                                break;
                                            }
                                        }
                                    }
                                    // Dropdowns that post back also apply their show/hide rules
                                    // for the selection just restored.
                                    if (ctrl.AutoPostBack) SetToggleViewActionVisibilityPicklist(ctrl);
                                }
                                break;
                            // A ListBox binds relational data the same way as a picklist, but with
                            // no "Select" or "No available items" entry.
                            case pNums.FieldType.ListBox:
                                ListBox lstctrl = (ListBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                if (lstctrl != null)
                                {
                                    if (field.relationalObject.Length > 0 && field.relationalObject != "0")
                                    {
                                        Type t = typeof(oModule).Assembly.GetType(field.relationalObject);
                                        foreach (DataRow moduleRow in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", field.relationalObject, "", null, false).Rows)
                                        {
                                            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", t, "", "", "", null, false);
                                            lstctrl.DataSource = dt;
                                            lstctrl.DataValueField = moduleRow["valueField"].ToString();
                                            lstctrl.DataTextField = moduleRow["displayField"].ToString();
                                        }
                                        lstctrl.DataBind();
                                    }
                                    // The selection is cleared after binding and before stored
                                    // values are applied.
                                    lstctrl.ClearSelection();
                                    if (itemsArray != null && itemsArray.Count > 0)
                                    {
                                        // Unlike most cases, every stored row for the field is
                                        // applied, not just the first.
                                        foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                            if (field.recId == data.surfaceFieldID)
                                            {
                                                // The stored text is a comma-separated list of item
                                                // values. For example "3,8" selects the items whose
                                                // values are 3 and 8. Values with no matching item
                                                // are ignored.
                                                string[] selItems = data.surfaceFieldValueChar.ToString().Split(new[] { ',' });
                                                for (int iAttValues = 0; iAttValues < selItems.Length; iAttValues++)
                                                {
                                                    String val = selItems[iAttValues];

                                                    foreach (ListItem item in lstctrl.Items)
                                                    {
                                                        if (item.Value == val)
                                                        {
                                                            item.Selected = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                    }

                                    lstctrl.Enabled = hd;
                                    // Any selected item marks the parent group for expansion.
                                    if (lstctrl.GetSelectedIndices().Count() > 0) if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|")) expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                }
                                break;
                            // A Date box starts from today's date when defaultToCurrent is set,
                            // otherwise from defaultValue, otherwise empty. A stored date then
                            // replaces it.
                            case pNums.FieldType.Date:
                                TextBox ctrl2 = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                if (ctrl2 != null)
                                {
                                    // Type 2 gives the full month name and year, type 3 the year
                                    // only, and anything else day/month/year. The same format is
                                    // used to compare against today and the creation date.
                                    string format = "dd/MM/yyyy";
                                    if (field.surfaceDateTypeId == 2) format = "MMMM yyyy";
                                    else if (field.surfaceDateTypeId == 3) format = "yyyy";
                                    if (field.defaultToCurrent)
                                        ctrl2.Text = DateTime.Now.ToString(format);
                                    else if (field.defaultValue != "")
                                        ctrl2.Text = field.defaultValue;
                                    else ctrl2.Text = "";
                                    // When cloning, a field with defaultToCurrent keeps today's
                                    // date instead of copying the original's.
                                    if (!IsClone || (IsClone && !field.defaultToCurrent))
                                    {
                                        foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                        {
                                            if (field.recId == data.surfaceFieldID)
                                            {
                                                ctrl2.Text = data.surfaceFieldValueDate.ToString(format);
                                                // The parent group is marked only for a meaningful
                                                // stored date. A date that formats the same as today
                                                // or as the item's creation date does not count, nor
                                                // does the parsed constant that the code treats as
                                                // "no date".
                                                if (ctrl2.Text != "")
                                                {
                                                    if (ctrl2.Text != DateTime.Now.ToString(format))
                                                    {
                                                        if (ctrl2.Text != _surfaceItem.dateCreated.ToString(format))
                                                        {
                                                            if (data.surfaceFieldValueDate != DateTime.Parse("1900/01/01"))
                                                            {
                                                                if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|"))
                                                                    expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                                            }
                                                        }
                                                    }
                                                }
                                                // A stored date equal to that constant blanks the
                                                // box after the comparisons above.
                                                if (data.surfaceFieldValueDate == DateTime.Parse("1900/01/01")) ctrl2.Text = "";
                                                break;
                                            }
                                        }
                                    }

                                    ctrl2.Enabled = hd;
                                }
                                break;

                            // A Checkbox is unticked, then takes the first stored boolean. Only a
                            // ticked box marks its parent group.
                            case pNums.FieldType.Checkbox:
                                CheckBox cb = (CheckBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                if (cb != null)
                                {
                                    cb.Checked = false;
                                    foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                    {
                                        if (field.recId == data.surfaceFieldID)
                                        {
                                            cb.Checked = data.surfaceFieldValueBool;
                                            break;
                                        }
                                    }
                                    cb.Enabled = hd;
                                    if (cb.Checked)
                                        if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|")) expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                }
                                break;

                            // A RadioButtonList uses the same "reason" and "req" controls by name
                            // as a picklist, but its items are never bound here.
                            case pNums.FieldType.RadioButtonList:
                                RadioButtonList rbctrl = (RadioButtonList)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                TextBox ctrl8 = (TextBox)pnlSurfaceForm.FindControl("reason" + field.surfaceFieldName);
                                RequiredFieldValidator ctrl9 = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + field.surfaceFieldName);
                                if (rbctrl != null)
                                {
                                    rbctrl.SelectedIndex = -1;
                                    // The reason box starts emptied and disabled, and shows when
                                    // the field's lookup category has any lookup that wants a
                                    // reason.
                                    if (ctrl8 != null)
                                    {
                                        ctrl8.Text = "";
                                        ctrl8.Enabled = false;
                                        ArrayList wantsReasonBack = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", field.lookupCategory + ",1", "", null, false);
                                        if (wantsReasonBack != null && wantsReasonBack.Count > 0)
                                            ctrl8.Visible = true;
                                        else ctrl8.Visible = false;
                                    }
                                    if (itemsArray != null && itemsArray.Count > 0)
                                    {

                                        foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                        {
                                            if (field.recId == data.surfaceFieldID)
                                            {
                                                // A stored lookup id of 0 counts as no answer, so
                                                // nothing is selected and the reason box keeps its
                                                // initial state.
                                                if (data.surfaceFieldLookupID.ToString() != "0")
                                                {
                                                    if (rbctrl.Items.FindByValue(data.surfaceFieldLookupID.ToString()) != null) rbctrl.SelectedValue = data.surfaceFieldLookupID.ToString();

                                                    // This one list decides between two groups: employer
                                                    // details show only when the chosen item's text is
                                                    // "Yes", and medical aid shows otherwise. Both
                                                    // update panels are refreshed so that partial
                                                    // postbacks redraw the groups.
                                                    if (rbctrl.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                                                    {
                                                        Control ctrlFile = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                                        // A stored id that is not among the list items selects
                                                        // nothing, which counts as not "Yes".
                                                        if (ctrlFile != null) ctrlFile.Visible = rbctrl.SelectedItem != null && rbctrl.SelectedItem.Text == "Yes";

                                                        Control ctrlFile1 = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                                        if (ctrlFile1 != null) ctrlFile1.Visible = !(rbctrl.SelectedItem != null && rbctrl.SelectedItem.Text == "Yes");

                                                        UpdatePanel up1 = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                                        if (up1 != null) up1.Update();

                                                        UpdatePanel up2 = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                                        if (up2 != null) up2.Update();
                                                    }

                                                    // The reason box takes the stored character text.
                                                    if (ctrl8 != null)
                                                    {
                                                        ctrl8.Text = "";
                                                        ctrl8.Text = data.surfaceFieldValueChar;
                                                        foreach (oSurfaceLookup oLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", data.surfaceFieldLookupID.ToString(), "", null, false))
                                                        {
                                                            ArrayList wantsReasonBack = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", oLookup.categoryId + ",1", "", null, false);
                                                            if (wantsReasonBack != null && wantsReasonBack.Count > 0)
                                                            {
                                                                ctrl8.Visible = true;
                                                                if (oLookup.wantsReason)
                                                                {
                                                                    ctrl8.Enabled = true;
                                                                    // When the chosen lookup wants a reason, the
                                                                    // validator is pointed at the reason box and enabled
                                                                    // only for a required field; otherwise it is
                                                                    // disabled. When the lookup wants no reason, the
                                                                    // validator is left untouched.
                                                                    if (ctrl9 != null) if (field.required) { ctrl9.ControlToValidate = ctrl8.ID; ctrl9.Enabled = true; } else ctrl9.Enabled = false;
                                                                }
                                                                else ctrl8.Enabled = false;
                                                            }
                                                            else ctrl8.Visible = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no stored data at all, the injury-on-duty list
                                        // starts with employer details hidden and medical aid
                                        // shown.
                                        if (rbctrl.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                                        {
                                            Control ctrlFile = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                            if (ctrlFile != null) ctrlFile.Visible = false;

                                            Control ctrlFile1 = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                            if (ctrlFile1 != null) ctrlFile1.Visible = true;

                                            UpdatePanel up1 = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                            if (up1 != null) up1.Update();

                                            UpdatePanel up2 = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                            if (up2 != null) up2.Update();
                                        }
                                    }
                                    // Show/hide rules run before Enabled is set, so they see the
                                    // restored selection regardless of hd.
                                    if (rbctrl.AutoPostBack) SetToggleViewActionVisibilityRadioButtonList(rbctrl);
                                    // As with picklists, a disabled list also disables its reason
                                    // box.
                                    rbctrl.Enabled = hd;
                                    if (ctrl8 != null)
                                    {
                                        if (!rbctrl.Enabled) ctrl8.Enabled = false;
                                    }
                                    // Any selected item marks the parent group for expansion.
                                    if (rbctrl.SelectedItem != null)
                                        if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|")) expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                }
                                break;
                            // A Lookup field here is a text box holding the stored character
                            // value. No lookup table is consulted.
                            case pNums.FieldType.Lookup:
                                TextBox ctrl1 = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                if (ctrl1 != null)
                                {
                                    ctrl1.Text = "";
                                    foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                    {
                                        if (field.recId == data.surfaceFieldID)
                                        {
                                            ctrl1.Text = data.surfaceFieldValueChar;
                                            break;
                                        }
                                    }
                                    ctrl1.Enabled = hd;
                                    if (ctrl1.Text != "")
                                    {
                                        if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|"))
                                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                    }
                                }
                                break;

                            // A calculated field's text comes from, in order, a "Lookup"
                            // calculation, a "Sum" aggregation, or stored data. For actionType 5,
                            // a generated code fills the text when it is still empty.
                            case pNums.FieldType.LookupCalculation:
                                TextBox clctrl = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                if (clctrl != null)
                                {
                                    clctrl.Text = "";
                                    // This repeats the "Lookup" handling of the referenced-field
                                    // path, but for this field: the first stored value of the
                                    // field whose recId equals actionSource is parsed and passed
                                    // to CalculateLookup.
                                    if (field.actionType == 1 && field.action == actionLookup.recId)
                                    {
                                        decimal dividend = 0;
                                        bool idividend = false;
                                        foreach (oSurfaceField dividendField in fieldsArray)
                                        {
                                            if (dividendField.recId == field.actionSource)
                                            {
                                                foreach (oSurfaceFieldData dividendValue in dataItems.Where(p => p.surfaceFieldID.Equals(dividendField.recId)))
                                                {
                                                    if (dividendField.recId == dividendValue.surfaceFieldID)
                                                    {
                                                        if (dividendField.surfaceFieldTypeId == (int)pNums.FieldType.Numeric)
                                                        {
                                                            idividend = decimal.TryParse(dividendValue.surfaceFieldValueNum.ToString(), out dividend);
                                                            break;
                                                        }
                                                        else if (dividendField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                                        {
                                                            idividend = true;
                                                            dividend = dividendValue.surfaceFieldValueDecimal;
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            idividend = decimal.TryParse(dividendValue.surfaceFieldValueChar, out dividend);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (idividend) clctrl.Text = CalculateLookup(field, dividend);
                                    }
                                    else if (field.actionType == 6 && field.action == actionSum.recId)
                                    {
                                        // A Sum calculation needs actionValue to parse as the
                                        // repeater id. Otherwise the box stays empty.
                                        int repeaterId = 0;
                                        if (int.TryParse(field.actionValue, out repeaterId))
                                        {
                                            decimal sum = xData.GetSurfaceAggregationSum(repeaterId, field.actionSource, _surfaceItem.recId);
                                            clctrl.Text = utils.returnFormattedDecimal(sum.ToString(), false);
                                        }
                                    }
                                    else
                                    {
                                        // Only the first stored row is used, and every path
                                        // through this block ends in a break.
                                        foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                        {
                                            if (field.recId == data.surfaceFieldID)
                                            {
                                                // A "Divide" field shows its stored character value
                                                // as it is.
                                                if (field.actionType == 1 && field.action == actionDivide.recId)
                                                {
                                                    clctrl.Text = data.surfaceFieldValueChar;
                                                    break;
                                                }
                                                else if (field.actionType == 1 && field.action != actionDivide.recId)
                                                {
                                                    // Any other actionType 1 action named "Age" shows
                                                    // whole years from the first stored date of the
                                                    // actionSource field on the same item up to now, and
                                                    // locks the box.
                                                    foreach (oSurfaceAction action in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", field.action.ToString(), "", null, false))
                                                    {
                                                        if (action.action == "Age")
                                                        {
                                                            DateTime? value = null;
                                                            foreach (oSurfaceFieldData actionSource in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID", field.surfaceId + "," + data.surfaceItemId + "," + field.actionSource, "", null, false))
                                                            {
                                                                value = Convert.ToDateTime(actionSource.surfaceFieldValueDate);
                                                                break;
                                                            }
                                                            // Without a source date, the break leaves only the
                                                            // action loop, and the stored-value checks below
                                                            // still run.
                                                            if (value == null) break;
                                                            clctrl.Text = utils.FormatAge(Convert.ToDateTime(value), DateTime.Now).years.ToString();
                                                            clctrl.Enabled = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                                // A non-zero stored decimal, then a non-empty stored
                                                // text, each override what came before. For example,
                                                // an "Age" result of "34" survives only when the
                                                // stored decimal is 0 and the stored text is empty.
                                                if (data.surfaceFieldValueDecimal != 0) clctrl.Text = utils.returnFormattedDecimal(Convert.ToString(data.surfaceFieldValueDecimal), false);

                                                if (data.surfaceFieldValueChar != String.Empty)
                                                {
                                                    clctrl.Text = data.surfaceFieldValueChar;
                                                    break;
                                                }

                                                break;
                                            }
                                        }
                                    }
                                    // actionType 5 with no value gets the next item code from a
                                    // stored procedure keyed by the session user's id. The id is 0
                                    // when there is no session.
                                    if (field.actionType == 5 && clctrl.Text == "")
                                    {
                                        int userId = 0;
                                        if (utils.verifySession("user"))
                                            userId = ((oUser)Session["user"]).recId;
                                        List<oDynamicParam> parms = new List<oDynamicParam>();
                                        oDynamicParam param1 = new oDynamicParam();
                                        param1.paramDisplayName = "userId";
                                        param1.paramObject = userId;
                                        parms.Add(param1);
                                        // A first-row value of "-1" is treated as no code, and so
                                        // is an empty result, both leaving the box empty.
                                        DataTable dT = xData.GetTypedTableByProc("recId", typeof(oSurfaceItemCode), "sp_GetNextSurfaceItemCodeByUserId", parms, null, false);
                                        if (dT.Rows.Count > 0) { clctrl.Text = dT.Rows[0].Field<string>(0); if (clctrl.Text == "-1") clctrl.Text = ""; }
                                        else clctrl.Text = "";
                                    }
                                    // Divide, Lookup and Sum results are always read-only. Every
                                    // other calculated field follows hd.
                                    if ((field.actionType == 1 && (field.action == actionDivide.recId || field.action == actionLookup.recId)) || (field.actionType == 6 && field.action == actionSum.recId)) clctrl.Enabled = false;
                                    else clctrl.Enabled = hd;
                                    if (clctrl.Text != "")
                                    {
                                        if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|"))
                                            expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                    }
                                }
                                break;

                            // A StudyBreakdown field is a numbered series of controls: the field
                            // name plus 1, 2, 3 and so on. Under "STUD-1", position 2 is a
                            // dropdown named with a "dd" suffix, for example "Addr1", "Addr2dd",
                            // "Addr3".
                            case pNums.FieldType.StudyBreakdown:
                                int inTimes = 0;
                                Boolean hasValue = false;
                                // The reset loop stops at the first position whose control is
                                // missing, or after position 50.
                                do
                                {
                                    hasValue = false;
                                    inTimes++;
                                    // Under "STUD-1", the position-2 dropdown is bound to
                                    // SuburbTable on its display column, with "Select" first and
                                    // selected.
                                    if (inTimes == 2 && handler.ReturnSetup(false).code == "STUD-1")
                                    {
                                        DropDownList ctrl88 = (DropDownList)pnlSurfaceForm.FindControl(field.surfaceFieldName + inTimes + "dd");
                                        if (ctrl88 != null)
                                        {
                                            hasValue = true;
                                            ctrl88.DataSource = SuburbTable;
                                            ctrl88.DataValueField = "display";
                                            ctrl88.DataTextField = "display";
                                            ctrl88.DataBind();
                                            ctrl88.Items.Insert(0, new ListItem("Select", "0"));
                                            ctrl88.SelectedIndex = 0;
                                        }
                                    }
                                    else
                                    {
                                        TextBox ctrl33 = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + inTimes);
                                        if (ctrl33 != null)
                                        {
                                            ctrl33.Text = "";
                                            hasValue = true;
                                            // Under "STUD-1", position 4 is always the fixed text
                                            // "Western Cape" and is disabled.
                                            if (inTimes == 4 && handler.ReturnSetup(false).code == "STUD-1")
                                            {
                                                ctrl33.Text = "Western Cape";
                                                ctrl33.Enabled = false;
                                            }
                                        }
                                    }
                                } while (hasValue && inTimes < 50);
                                // Unlike the reset loop, this pass is driven by the number of
                                // stored parts, not by how many controls exist.
                                foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                {
                                    if (field.recId == data.surfaceFieldID)
                                    {
                                        {
                                            int iTimes = 0;
                                            // Each "~|~" part carries its position at index 1 and
                                            // its value from index 3 on. A part whose second
                                            // character is "3" fills box 3 with everything after
                                            // its first three characters.
                                            string[] txtValues = data.surfaceFieldValueChar.Split(new[] { "~|~" }, StringSplitOptions.None);
                                            for (int iAttValues = 0; iAttValues < txtValues.Length; iAttValues++)
                                            {
                                                String val = txtValues[iAttValues];
                                                iTimes++;
                                                // The dropdown's part is not checked for its
                                                // position. Its value from index 3 is selected when
                                                // a matching item exists, and otherwise "Select"
                                                // stays chosen.
                                                if (iTimes == 2 && handler.ReturnSetup(false).code == "STUD-1")
                                                {
                                                    DropDownList ctrl88 = (DropDownList)pnlSurfaceForm.FindControl(field.surfaceFieldName + iTimes + "dd");
                                                    if (ctrl88 != null)
                                                    {
                                                        ctrl88.Items.Clear();

                                                        if (SuburbTable.Rows.Count > 0)
                                                        {
                                                            ctrl88.DataSource = SuburbTable;
                                                            ctrl88.DataValueField = "display";
                                                            ctrl88.DataTextField = "display";
                                                            ctrl88.DataBind();
                                                        }

                                                        ctrl88.Items.Insert(0, new ListItem("Select", "0"));
                                                        ctrl88.SelectedIndex = 0;

                                                        if (val != string.Empty && ctrl88.Items.FindByValue(val.Substring(3)) != null)
                                                            ctrl88.SelectedValue = val.Substring(3);
                                                    }
                                                }
                                                else
                                                {
                                                    TextBox ctrl33 = (TextBox)pnlSurfaceForm.FindControl(field.surfaceFieldName + iTimes);
                                                    if (ctrl33 != null)
                                                    {
                                                        // A text box takes a part only when the position
                                                        // matches. Boxes with no matching part keep the
                                                        // cleared text and the Enabled state they had
                                                        // before.
                                                        if (val != string.Empty && val.Substring(1, 1) == iTimes.ToString())
                                                        {
                                                            ctrl33.Enabled = hd;
                                                            // Position 4 under "STUD-1" is reset to the fixed
                                                            // text even when a value is stored, so the stored
                                                            // text is never shown there.
                                                            ctrl33.Text = val.Substring(3);
                                                            if (iTimes == 4 && handler.ReturnSetup(false).code == "STUD-1")
                                                            {
                                                                ctrl33.Text = "Western Cape";
                                                                ctrl33.Enabled = false;
                                                            }
                                                            if (ctrl33.Text != "" && !expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|"))
                                                                expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // A CheckBoxList is either a real CheckBoxList (alternateView) or a
                            // Panel of containers, each holding a CheckBox first and an optional
                            // text box named after it plus "Text".
                            case pNums.FieldType.CheckBoxList:
                                if (field.alternateView)
                                {
                                    CheckBoxList ctrl88 = (CheckBoxList)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                    if (ctrl88 != null)
                                    {
                                        ctrl88.SelectedIndex = -1;
                                        if (itemsArray != null && itemsArray.Count > 0)
                                        {
                                            foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                            {
                                                // Stored text is split on "~|~". Only the key before
                                                // "~R~" is used to tick the item with that value,
                                                // and keys with no item are skipped.
                                                if (field.recId == data.surfaceFieldID && data.surfaceFieldValueChar.ToString() != "")
                                                {
                                                    String[] txtAttValues = data.surfaceFieldValueChar.Split(new[] { "~|~" }, StringSplitOptions.None);
                                                    for (int iAttValues = 0; iAttValues < txtAttValues.Length; iAttValues++)
                                                    {
                                                        String val = txtAttValues[iAttValues];
                                                        String key = "";
                                                        if (val.IndexOf("~R~") >= 0)
                                                            key = val.Substring(0, val.IndexOf("~R~"));
                                                        else key = val;
                                                        if (ctrl88.Items.FindByValue(key) != null)
                                                            ctrl88.Items.FindByValue(key).Selected = true;

                                                    }
                                                }
                                            }
                                        }
                                        ctrl88.Enabled = hd;
                                        if (ctrl88.Items.GetSelectedItems().Count() > 0)
                                            if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|")) expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                    }
                                }
                                else
                                {
                                    // The panel layout first unticks every box and clears and
                                    // disables its text box, so that unchecked options accept no
                                    // text.
                                    Panel pnl = (Panel)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                    if (pnl != null)
                                    {
                                        foreach (Control ctl in pnl.Controls)
                                        {
                                            if (ctl != null && ctl.Controls.Count > 0)
                                            {
                                                Control firstChild = ctl.Controls[0];
                                                if (firstChild.GetType() == typeof(CheckBox))
                                                {
                                                    CheckBox ccb = (CheckBox)firstChild;
                                                    ccb.Checked = false;
                                                    TextBox cctb = (TextBox)ctl.FindControl(ccb.ID + "Text");
                                                    if (cctb != null)
                                                    {
                                                        cctb.Text = "";
                                                        cctb.Enabled = false;
                                                    }
                                                }

                                            }
                                        }
                                        // Each stored part "key~R~text" ticks the box named field
                                        // name + "_" + key and puts text into its text box, which
                                        // it enables. For example "5~R~extra~|~7" ticks "_5" with
                                        // "extra" and "_7" with empty text.
                                        if (itemsArray != null && itemsArray.Count > 0)
                                        {
                                            foreach (oSurfaceFieldData data in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                            {
                                                if (field.recId == data.surfaceFieldID && data.surfaceFieldValueChar.ToString() != "")
                                                {
                                                    String[] txtAttValues = data.surfaceFieldValueChar.Split(new[] { "~|~" }, StringSplitOptions.None);
                                                    for (int iAttValues = 0; iAttValues < txtAttValues.Length; iAttValues++)
                                                    {

                                                        String val = txtAttValues[iAttValues];
                                                        String key = "";
                                                        String subKey = "";

                                                        if (val.IndexOf("~R~") >= 0)
                                                        {
                                                            key = val.Substring(0, val.IndexOf("~R~"));
                                                            subKey = val.Substring(val.IndexOf("~R~") + 3);
                                                        }
                                                        else key = val;
                                                        foreach (Control ctl in pnl.Controls)
                                                        {
                                                            // FindControl runs inside every container for every
                                                            // key, so a key matching nothing in any container is
                                                            // simply ignored.
                                                            CheckBox ctxtcheckbox = (CheckBox)((Control)ctl).FindControl(field.surfaceFieldName + "_" + key);
                                                            if (ctxtcheckbox != null)
                                                            {
                                                                ctxtcheckbox.Checked = true;
                                                                TextBox ctxttb = (TextBox)ctxtcheckbox.Parent.FindControl(ctxtcheckbox.ID + "Text");
                                                                if (ctxttb != null)
                                                                {
                                                                    ctxttb.Text = subKey;
                                                                    ctxttb.Enabled = true;
                                                                }
                                                                if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|")) expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";

                                                            }


                                                        }

                                                    }
                                                }
                                            }
                                        }

                                        // Only check boxes placed directly in the panel are
                                        // checked for AutoPostBack here. Boxes nested inside the
                                        // containers handled above are not.
                                        foreach (Control ctl in pnl.Controls)
                                        {
                                            if (ctl.GetType() == typeof(CheckBox))
                                            {
                                                CheckBox ccb = (CheckBox)ctl;
                                                if (ccb.AutoPostBack)
                                                    SetToggleViewActionVisibilityCheckboxList(ccb);
                                            }

                                        }
                                        // The whole panel follows hd, which disables every box and
                                        // text box inside it when hd is false.
                                        pnl.Enabled = hd;

                                    }
                                }
                                break;
                            // A File field shows its stored upload path as the div's background,
                            // or the placeholder image when no name is stored. Only a stored name
                            // marks the parent group.
                            case pNums.FieldType.File:
                                HtmlGenericControl ctrlDivMain = (HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "Div");
                                if (ctrlDivMain != null)
                                {
                                    String template = "/images/placeholder.png";
                                    foreach (oSurfaceFieldData fd in dataItems.Where(p => p.surfaceFieldID.Equals(field.recId)))
                                    {
                                        if (field.recId == fd.surfaceFieldID)
                                        {
                                            if (fd.surfaceFieldValueChar == "") break;
                                            template = "/upload/surface/" + fd.surfaceFieldValueChar;
                                            if (!expandSurfaceGroupAccordianIds.Contains("|" + field.parentId + "|")) expandSurfaceGroupAccordianIds = expandSurfaceGroupAccordianIds + "|" + field.parentId + "|";
                                            break;
                                        }
                                    }
                                    ctrlDivMain.Style.Add("background-image", "url(" + template + ")");
                                }
                                break;


                            // A Repeater passes each related field of type RepeaterAdd to
                            // SetSurfaceControlState together with itself. A RepeaterAdd field on
                            // its own passes null as the second field.
                            case pNums.FieldType.Repeater:
                                foreach (oSurfaceField __field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", field.relationalFields.ToString(), "", null, false))
                                {
                                    if (__field.surfaceFieldTypeId == (int)pNums.FieldType.RepeaterAdd) SetSurfaceControlState(_surfaceItem, itemsArray, field, __field);
                                }
                                break;
                            case pNums.FieldType.RepeaterAdd:
                                SetSurfaceControlState(_surfaceItem, itemsArray, field, null);
                                break;
                            // Only the button named "PatientProfile_PatientStatus" is changed. Its
                            // text and classes come from the newest visit log, by signInDate
                            // descending, for SurfaceAppItemId.
                            case pNums.FieldType.Button:
                                Button btnDynamicStatusCreation = (Button)pnlSurfaceForm.FindControl(field.surfaceFieldName);
                                if (btnDynamicStatusCreation != null)
                                    if (field.surfaceFieldName == "PatientProfile_PatientStatus")
                                    {
                                        foreach (oMedicalPatientVisitLog ps in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientVisitLog), "surfaceItemId", SurfaceAppItemId.ToString(), "signInDate DESC", null, false))
                                        {
                                            // A sign-out year after 1900 shows "Status: In
                                            // Progress" with the success class; anything else
                                            // shows "Status: Pending" with the warning class. With
                                            // no log rows the button is left as it is.
                                            if (ps.signOutDate.Year > 1900)
                                            {
                                                btnDynamicStatusCreation.Text = "Status: In Progress";
                                                btnDynamicStatusCreation.AddCssClass("btn-success");
                                                btnDynamicStatusCreation.RemoveCssClass("btn-warning");
                                                btnDynamicStatusCreation.RemoveCssClass("btn-danger");
                                            }
                                            else
                                            {
                                                btnDynamicStatusCreation.Text = "Status: Pending";
                                                btnDynamicStatusCreation.AddCssClass("btn-warning");
                                                btnDynamicStatusCreation.RemoveCssClass("btn-success");
                                                btnDynamicStatusCreation.RemoveCssClass("btn-danger");
                                            }
                                            break;
                                        }
                                    }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            // Second pass over this surface's repeater fields, filtered by type only and not by
            // isActive, to bind their grids now that field values are set.
            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _surfaceItem.surfaceId + "," + (Int32)pNums.FieldType.Repeater, "", null, false))
            {
                if (field.surfaceFieldTypeId == (Int32)pNums.FieldType.Repeater)
                {
                    // Each repeater may have a wrapper div, a grid panel, a compare panel and a
                    // map panel, all found by names built from the surface id and field name. The
                    // grid work needs the wrapper div to exist.
                    HtmlGenericControl ctrllabelDiv = (HtmlGenericControl)pnlSurfaceForm.FindControl("div" + field.surfaceFieldName);
                    Panel details = null;
                    if (pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + field.surfaceId + "_" + field.surfaceFieldName) != null)
                        details = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + field.surfaceId + "_" + field.surfaceFieldName);
                    Panel detailsCompare = null;
                    if (pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + field.surfaceId + "_" + field.surfaceFieldName) != null)
                        detailsCompare = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + field.surfaceId + "_" + field.surfaceFieldName);
                    Panel pnlMap = null;
                    if (pnlSurfaceForm.FindControl("pnlSurfaceForm_" + field.surfaceId + "_" + field.surfaceFieldName) != null)
                        pnlMap = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceForm_" + field.surfaceId + "_" + field.surfaceFieldName);
                    if (ctrllabelDiv != null)
                    {
                        DataTable dt = new DataTable();
                        int childSurfaceId = 0;
                        oSurface _oSurface = new oSurface();
                        // The child surface is the first surface whose name equals
                        // relationalSurface. Without one, childSurfaceId stays 0 and an empty
                        // table is bound.
                        foreach (oSurface oSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", field.relationalSurface, "", null, false))
                        {
                            childSurfaceId = oSurface.recId;
                            _oSurface = oSurface;
                            break;
                        }
                        if (childSurfaceId > 0)
                        {
                            // relationalValues is read as the parent item id, and becomes 0 when
                            // it is not a number.
                            Int32 itemId = 0; Int32.TryParse(field.relationalValues, out itemId);
                            // Controlled repeaters get summarized rows, and other repeaters get
                            // full child rows for the app item.
                            if (field.isControlled)
                                dt = xData.GetChildSurfaceQueryDataSummarized(childSurfaceId, SurfaceAppItemId, parentSurfaceItemId: itemId);
                            else
                            {
                                dt = xData.GetChildSurfaceQueryData(childSurfaceId, SurfaceAppItemId, parentSurfaceItemId: itemId);
                                // A defaultToCurrent repeater with no rows is reloaded with item 0
                                // and parent 0. The reload happens only when the first query
                                // returned no rows.
                                if ((dt.Rows.Count == 0 && field.defaultToCurrent) || (SurfaceAppItemId == 0 && field.defaultToCurrent && dt.Rows.Count > 0))
                                {
                                    if (dt.Rows.Count == 0) dt = xData.GetChildSurfaceQueryData(childSurfaceId, 0, parentSurfaceItemId: 0);
                                }
                            }
                        }

                        if (details != null)
                        {
                            Repeater repeater = null;
                            // Every Repeater placed directly in the grid panel is bound to the
                            // same table, after SetAggregates has run for the child surface.
                            foreach (Control ctrl in details.Controls)
                            {
                                if (ctrl.GetType() == typeof(Repeater))
                                {
                                    repeater = (Repeater)ctrl;
                                    SetAggregates(dt, childSurfaceId);
                                    repeater.DataSource = dt;
                                    repeater.DataBind();

                                }
                            }
                            // A comparable repeater binds its compare dropdowns, shows the compare
                            // panel and hides the grid. This happens only when the compare panel
                            // exists.
                            if (field.isComparable)
                            {
                                if (detailsCompare != null)
                                {
                                    BindCompareDropdowns(_oSurface, field.surfaceFieldName);
                                    detailsCompare.Visible = true;
                                    details.Visible = false;
                                }
                            }
                            else if (repeater != null && repeater.Items.Count > 0 && dt.Rows.Count > 0 && dt.Columns["itemId"] != null && !field.isReadOnly && !field.isControlled)
                            {
                                // For an editable repeater with rows and an "itemId" column, only
                                // the first grid-options row of the child surface is checked. When
                                // it allows editing with edit type 3, the first row opens for
                                // editing through EditChild.
                                foreach (oSurfaceGridOptions _o in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", _oSurface.recId.ToString(), "", null, false))
                                {
                                    if (_o.allowEdit && _o.surfaceGridEditTypeId == 3)
                                    {
                                        // Int32.Parse throws on a non-numeric itemId, and the
                                        // surrounding catch then redirects to the error page.
                                        int _itemId = Int32.Parse(dt.Rows[0]["itemId"].ToString());
                                        RepeaterItem ri = repeater.Items[0];
                                        EditChild(_itemId, ri, false);
                                    }

                                    break;
                                }
                            }
                            // The same relationalValues text that was parsed as the parent item id
                            // above also shows the map panel when it equals "1".
                            if (field.relationalValues == "1" && pnlMap != null)
                            {
                                pnlMap.Visible = true;
                            }
                        }
                    }
                }
            }

            // Item-level attachments and notes are bound after all field controls.
            BindSurfaceAttachments(_surfaceItem.recId, false);
            BindSurfaceNotes(_surfaceItem.recId, false);

            // The collected parent markers are turned into toggle ids. Only controlled accordion
            // groups whose recId was marked are kept, as a comma list of "tog" + name. For
            // example, markers "|40||52|" with group 52 named "Income" give "togIncome".
            ArrayList tabFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _surfaceItem.surfaceId + "," + (Int32)pNums.FieldType.GroupAccordian, "", null, false);
            string expandGroupToggleIds = "";
            // Only direct parents were marked, so a filled field inside a nested group marks that
            // inner group and not the accordion above it.
            foreach (oSurfaceField field in tabFields)
            {
                if (field.surfaceFieldTypeId == (Int32)pNums.FieldType.GroupAccordian)
                    if (field.isControlled)
                        if (expandSurfaceGroupAccordianIds.Contains("|" + field.recId + "|"))
                            if (expandGroupToggleIds == string.Empty) expandGroupToggleIds = "tog" + field.surfaceFieldName;
                            else expandGroupToggleIds = expandGroupToggleIds + ",tog" + field.surfaceFieldName;

            }
            // The toggle list is kept in ViewState for later use.
            this.ViewState["ExpandSurfaceGroupAccordianIds"] = expandGroupToggleIds;
            // On postback, a startup script expands the groups right away. On first load no script
            // is registered here.
            if (Page.IsPostBack) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "expandGroupsPopulate", "ExpandSurfaceGroupAccordian('" + expandGroupToggleIds + "');", true);


            // The wizard layout is chosen from the app surface's wizard flag, the item's wizard
            // state, the user type and the setup code.
            if (SurfaceApp.isWizzard)
            {
                // Without SurfaceAppItem, patientDetail stays false, so the item is treated as not
                // completed.
                if (SurfaceAppItem != null) patientDetail = SurfaceAppItem.isWizardCompleted;
                // System users, or any user under "GLOB-1", see only the wizard buttons until the
                // wizard is completed.
                if ((user.userType == (Int32)pNums.UserType.sys || setup.code == "GLOB-1") && !patientDetail)
                {
                    // The tabs are the active top-level accordion groups (parentId 0) of the app
                    // surface, in sequence order, and SetLastTabUsed restores the last one used.
                    ArrayList lastTab = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (Int32)pNums.FieldType.GroupAccordian, "sequence", null, false);
                    pnlWizzardButtons.Visible = true;
                    pnlFormButtons.Visible = false;
                    pnlFormButtonsSingleItem.Visible = false;
                    lnkSave.Visible = false;
                    lnkRefresh.Visible = false;
                    lnkBack.Visible = false;
                    SetLastTabUsed(lastTab);
                }
                else
                {
                    // Completed items, or users outside the wizard rule, get normal tabs, with the
                    // active tab kept and tab visibility set from the same top-level groups.
                    ArrayList tabFields1 = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (Int32)pNums.FieldType.GroupAccordian, "sequence", null, false);
                    MaintainActiveTab(tabFields1, false);
                    SetTabsVisible(tabFields1, false);

                    // Under "SHOU-1" or "GLOB-1", super admins and above get a starting tab index.
                    // Tabs are counted up to and including the first one that is hidden from the
                    // wizard and above the user's access level.
                    if (setup.code == "SHOU-1" || setup.code == "GLOB-1")
                        if (user.userType >= (Int32)pNums.UserType.superAdmin && SurfaceApp.isWizzard && SurfaceAppItem != null)
                        {
                            // With tabs A, B and C, where B is hidden with access 3 and the user
                            // type is 2, counting stops at B with 2, giving index "1". If no tab
                            // stops it, the index is the last tab.
                            int currentindex = 0;
                            foreach (oSurfaceField sg in tabFields1)
                            {
                                currentindex++;
                                if (sg.isHiddenFromWizzard && User.userType < sg.accessLevel) { break; }
                            }
                            if (currentindex > 0)
                            {
                                // hfTabIndex is looked up on the master page. The index is set
                                // only on first load and cleared on postback.
                                HiddenField hfTabIndex = (HiddenField)this.Page.Master.FindControl("hfTabIndex");
                                if (!Page.IsPostBack) hfTabIndex.Value = (currentindex - 1).ToString();
                                else hfTabIndex.Value = "";
                            }

                        }

                    // Under "SHOU-1", users below super admin get the single-save panel. Its
                    // validation group is cleared and ValidateSurfaceWizardTabs runs on the client
                    // instead.
                    if (setup.code == "SHOU-1" && user.userType < (Int32)pNums.UserType.superAdmin)
                    {
                        pnlFormButtons.Visible = false;
                        pnlFormButtonsSingleItem.Visible = true;
                        pnlWizzardButtons.Visible = false;
                        lnkSave.Visible = false;
                        lnkRefresh.Visible = false;
                        lnkBack.Visible = false;

                        // With the validation group cleared, server validators of the default
                        // group run on save, and the client-side script decides whether the
                        // postback happens.
                        btnSaveSingle.ValidationGroup = ""; btnSaveSingle.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                    }
                    else
                    {
                        // Everyone else gets the full button set, with each save button validated
                        // by ValidateSurfaceWizardTabs on the client.
                        pnlFormButtons.Visible = true;
                        pnlFormButtonsSingleItem.Visible = false;
                        pnlWizzardButtons.Visible = false;
                        lnkSave.Visible = true;
                        lnkRefresh.Visible = true;
                        lnkBack.Visible = true;

                        btnSave.ValidationGroup = ""; btnSaveAndNew.ValidationGroup = ""; btnSaveBack.ValidationGroup = "";
                        btnSave.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                        btnSaveAndNew.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                        btnSaveBack.OnClientClick = "javascript:return ValidateSurfaceWizardTabs();";
                    }
                }
            }
            else
            {
                // Surfaces that are not wizards always get the full button set, and their tab
                // visibility comes from the same top-level accordion groups.
                pnlFormButtons.Visible = true;
                pnlFormButtonsSingleItem.Visible = false;
                pnlWizzardButtons.Visible = false;
                lnkSave.Visible = true;
                lnkRefresh.Visible = true;
                lnkBack.Visible = true;
                ArrayList tabFields1 = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (Int32)pNums.FieldType.GroupAccordian, "sequence", null, false);
                SetTabsVisibleNoWizard(tabFields1, false);
            }
            // Custom visibility and the populate add-on run last, so they can override any
            // visibility or value set above.
            SetCustomVisible();
            PerformCustomPopulateAddOn();

        }
        catch (Exception ex)
        {
            // The method name for the log comes from reflection, and the session user is passed as
            // it is, which may be null.
            exception.HandleException("surface:", MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            // Passing false does not end the response, so the rest of the page lifecycle still
            // runs before the redirect is sent.
            Response.Redirect("/error", false);
        }

    }
}
