/*
 * Fills the generated surface form's controls from one stored item. It first loads the item's
 * saved field values once into query and reads the three action definitions that calculated fields
 * refer to. It then walks the field table one field type at a time, finding each control by the
 * field's name and setting its value, enabled state and visibility. Along the way it builds
 * fieldFormatter, a pipe-delimited set of parent ids of fields that hold a value, which at the end
 * decides which controlled groups are expanded. After the fields it binds grids, attachments and
 * notes, then picks button panels and tab handling from the wizard flag, completion state, setup
 * code and user level; any exception is logged and the response is redirected to the error page.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Telerik.Web.UI;

using framework_library;
using framework_business;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;

public partial class controls_surface_surface_form : ISurfaceBase
{
    /// <summary>
    /// _surfaceItem supplies the ids used to load stored values plus the audit fields shown by
    /// relational labels. isNew is only read in the editability rule shared by the field loops: a
    /// new item, a clone or an unfinished wizard turns on every field that is not controlled. Most
    /// loops clear their control before writing a stored value, so a control whose field has no
    /// stored row ends up empty, unchecked or unselected rather than keeping text from an earlier
    /// request.
    /// </summary>
    private void PopulateSurfaceForm(oSurfaceItem _surfaceItem, bool isNew)
    {
        // Stays false unless the app is a wizard and SurfaceAppItem is present, and is only read
        // when choosing between wizard buttons and the normal save buttons near the end.
        bool isCompleted = false;
        try
        {
            // One row per form field, carrying the columns read below such as surfaceFieldTypeId,
            // surfaceFieldName, recId, parentId, the isControlled and isReadOnly flags and the
            // action settings; every section below filters this same table by field type.
            DataTable fieldTable = MainFieldTable;


            // Loads the stored values of this item once: the comma-joined column list
            // "surfaceId,surfaceItemId" is matched against the comma-joined values, so a surface
            // of 5 and an item of 120 give the criteria "5,120". Each later section filters this
            // sequence by surfaceFieldID, so a field with no row here is treated as empty.
            EnumerableRowCollection<DataRow> query = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData),
            "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "",
            "pal_", false).AsEnumerable();

            // Same field table as fieldTable, wrapped for the LINQ filters in the per-type
            // sections.
            EnumerableRowCollection<DataRow> FormFields = fieldTable.AsEnumerable();



            // Without a session user this stays a freshly built oUser, and the access checks below
            // compare against whatever userType that object holds.
            oUser user = new oUser();
            if (utils.verifySession("user"))
                user = (oUser)Session["user"];

            

            // The setup code read here is compared with fixed codes further down to switch on
            // installation-specific behaviour such as the STUD-1 income portion and address
            // defaults, or the GLOB-1 scroller hiding.
            oSetup Setup = handler.ReturnSetup(false);

            // These three hold the action rows whose recId the calculated fields compare against:
            // a field's action column equal to _actionLookup.recId, _actionDivide.recId or
            // _actionSum.recId selects that calculation.
            oSurfaceAction _actionDivide = new oSurfaceAction();
            oSurfaceAction _actionLookup = new oSurfaceAction();
            oSurfaceAction _actionSum = new oSurfaceAction();
            // Scans every action row and copies the one whose text is Divide or Lookup under
            // actionType 1, or Sum under actionType 6, into the matching holder; a later duplicate
            // of the same text overwrites an earlier one.
            foreach (DataRow dr in xData.GetTypedTable("recId", typeof(oSurfaceAction), "",
                    "pal_", false).Rows)
            {
                // The actionType column is parsed strictly with int.Parse, so a blank or
                // non-numeric value throws and ends the whole method in the catch block.
                if (int.Parse(dr["actionType"].ToString()) == 1)
                {
                    if (dr["action"].ToString() == "Divide")
                    {
                        _actionDivide.action = dr["action"].ToString();
                        _actionDivide.actionType = int.Parse(dr["actionType"].ToString());
                        _actionDivide.isActive = bool.Parse(dr["isActive"].ToString());
                        _actionDivide.recId = int.Parse(dr["recId"].ToString());
                    }
                    else if (dr["action"].ToString() == "Lookup")
                    {
                        _actionLookup.action = dr["action"].ToString();
                        _actionLookup.actionType = int.Parse(dr["actionType"].ToString());
                        _actionLookup.isActive = bool.Parse(dr["isActive"].ToString());
                        _actionLookup.recId = int.Parse(dr["recId"].ToString());
                    }
                }
                else if (int.Parse(dr["actionType"].ToString()) == 6) 
                {
                    if (dr["action"].ToString() == "Sum") // [GRID TYPE - SUM]
                    {
                        _actionSum.action = dr["action"].ToString();
                        _actionSum.actionType = int.Parse(dr["actionType"].ToString());
                        _actionSum.isActive = bool.Parse(dr["isActive"].ToString());
                        _actionSum.recId = int.Parse(dr["recId"].ToString());
                    }
                }
                // Stops scanning once all three holders have a positive recId; if any of the three
                // is missing the loop simply runs through every row.
                if (_actionDivide.recId > 0 && _actionLookup.recId > 0 && _actionSum.recId > 0)
                    break;
            }

            // Collects parent ids of fields that hold a value, each wrapped in pipes, for example
            // "|7||12|" after fields under parents 7 and 12. The pipes let Contains("|1|") reject
            // a parent of 12, and the group loop near the end expands controlled groups whose
            // recId appears here.
            string fieldFormatter = "";
            // Scroller and group containers are handled first so their wrapping divs get their
            // visibility before the fields inside them are filled.
            EnumerableRowCollection<DataRow> fieldsTabRelational = from groupHeads in fieldTable.AsEnumerable()
                                                                   where (groupHeads.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Scroller) ||
                                                                                 groupHeads.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Group))
                                                                   select groupHeads;

            foreach (DataRow dr in fieldsTabRelational.ToList())
            {
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                int surfaceFieldTypeId = int.Parse(dr["surfaceFieldTypeId"].ToString());
                int accessLevel = 0;
                // A blank or non-numeric access level leaves 0, so the div is shown to any user
                // whose userType is 0 or more.
                int.TryParse(dr["accessLevel"].ToString(), out accessLevel);

                // Each container is rendered inside a div whose id is "divf" followed by the field
                // name; containers without such a div are left untouched.
                Control ctrlDiv = (Control)pnlSurfaceForm.FindControl("divf" + surfaceFieldName);
                // Under SHOU-1 the two named patient-information divs are skipped here because the
                // injury-on-duty radio handler later sets their visibility from the selected
                // answer. Under GLOB-1 scrollers stay hidden until the item's wizard is completed;
                // in every other case the div is visible only when the user's level reaches the
                // field's access level.
                if (ctrlDiv != null)
                    if (!(Setup.code == "SHOU-1" && (surfaceFieldName == "PatientInformation_EmployerDetailsInjuryonDuty" || surfaceFieldName == "PatientInformation_MedicalAidIfapplicable")))
                        if (Setup.code == "GLOB-1" && surfaceFieldTypeId == (int)pNums.FieldType.Scroller && !_surfaceItem.isWizardCompleted)
                            ctrlDiv.Visible = false;        // first load glob-1
                        else
                            ctrlDiv.Visible = user.userType >= accessLevel; // final decision - others
            }

            // Label fields show read-only text taken from another place: the item's audit user,
            // its audit date, or a value stored on a related field.
            EnumerableRowCollection<DataRow> fieldsLabel = from labels in FormFields
                                                           where labels.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Label)
                                                           select labels;
            foreach (DataRow dr in fieldsLabel.ToList())
            {
                // isControlled is parsed but the label branch below only looks at isReadOnly,
                // defaultToCurrent, surfaceDateTypeId and the action columns.
                bool isControlled = false;
                bool isReadOnly = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);

                var tmp = int.Parse(dr["surfaceId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                string surfaceFieldDisplay = dr["surfaceFieldDisplay"].ToString();
                string relationalSurface = dr["relationalSurface"].ToString();
                string rel_limit = dr["relationalValues"].ToString();
                string relationalFields = dr["relationalFields"].ToString();
                bool defaultToCurrent = false;
                bool.TryParse(dr["defaultToCurrent"].ToString(), out defaultToCurrent);
                bool isComparable = false;
                bool.TryParse(dr["isComparable"].ToString(), out isComparable);
                int surfaceDateTypeId = 0;
                int.TryParse(dr["surfaceDateTypeId"].ToString(), out surfaceDateTypeId);

                // These action settings come from the label row itself and are only used in the
                // Formatter case below to decide on a grid sum; the lookup and event-calculated
                // branches read the related field's own action settings instead.
                int actionType = 0;
                int.TryParse(dr["actionType"].ToString(), out actionType);
                int action = 0;
                int.TryParse(dr["action"].ToString(), out action);
                int actionSource = 0;
                int.TryParse(dr["actionSource"].ToString(), out actionSource);
                string actionValue = dr["actionValue"].ToString();

                // A read-only label does not get a value at all: its companion control with the
                // "srt" prefix is hidden, and the label and value texts are left as they are.
                if (isReadOnly)
                {
                    Control ctrlSrt = base.FindControl("srt" + surfaceFieldName);
                    if (ctrlSrt != null)
                        ctrlSrt.Visible = false;
                }
                else
                {
                    bool isSurfaceField = false;
                    string label = string.Empty;
                    string value = string.Empty;
                    // relationalSurface selects the source: the literal "user" shows who last
                    // touched the item, "date" shows when, and anything else is taken as a surface
                    // id whose field data supplies the value.
                    if (relationalSurface == "user")
                    {
                        
                        // The last updater wins over the creator; an item never updated has
                        // updatedBy of 0 and falls back to createdBy. Every returned user row
                        // overwrites label and value, so with several rows the last one is shown.
                        int userId = _surfaceItem.updatedBy > 0 ? _surfaceItem.updatedBy : _surfaceItem.createdBy;
                        foreach (ovUserShared relUser in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", userId.ToString(), "",
                            "pal_", false))
                        {
                            label = surfaceFieldDisplay;
                            value = relUser.userDisplay;
                        }
                    }
                    else if (relationalSurface == "date")
                    {
                        // Dates on or before 1 January 1901 count as unset, so when neither date
                        // is later the label and value stay empty. Otherwise the updated date wins
                        // over the created date and is written with the general short date and
                        // time pattern "g" of the current culture.
                        if (_surfaceItem.dateCreated > new DateTime(1901, 1, 1) || _surfaceItem.dateUpdated > new DateTime(1901, 1, 1))
                        {
                            label = surfaceFieldDisplay;
                            value = string.Format("{0:g}", (_surfaceItem.dateUpdated > new DateTime(1901, 1, 1) ? _surfaceItem.dateUpdated : _surfaceItem.dateCreated));
                        }
                    }
                    else
                    {
                        // By default the related value is read from this same item; when the
                        // related surface is a different surface and a parent item is known, the
                        // parent item's id is used instead, so a child form can show a value from
                        // its parent record.
                        int surfaceItemId = _surfaceItem.recId;
                        string itemId = surfaceItemId.ToString();
                        if (relationalSurface != _surfaceItem.surfaceId.ToString() && base.ParentSurfaceItemId > 0)
                        {
                            surfaceItemId = base.ParentSurfaceItemId;
                            itemId = surfaceItemId.ToString();
                        }
                        // Finds the related field definition by surface id and field recId, both
                        // taken from the label row; its display text becomes the label even if no
                        // value is stored for it.
                        foreach (oSurfaceField SurfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                            "surfaceId,recId", relationalSurface.ToString() + "," + relationalFields.ToString(), "",
                             "pal_", false))
                        {
                            label = SurfaceField.surfaceFieldDisplay;
                            // Each stored value row of the related field for the chosen item is
                            // rendered according to the related field's type; with several rows
                            // the last one processed sets the value.
                            foreach (oSurfaceFieldData SurfaceData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData),
                              "surfaceId,surfaceFieldID,surfaceItemId", relationalSurface.ToString() +
                              "," + relationalFields.ToString() + "," + itemId, "", "pal_", false))
                            {
                                // The related field's integer type id is turned into the enum so
                                // that types without a case here leave value unchanged.
                                switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), SurfaceField.surfaceFieldTypeId))
                                {
                                    case pNums.FieldType.Textbox:
                                    case pNums.FieldType.CapablesLookup:
                                    case pNums.FieldType.AddressField:
                                    case pNums.FieldType.MultiPicklist:
                                        value = SurfaceData.surfaceFieldValueChar;
                                        break;
                                    case pNums.FieldType.Numbers:
                                        value = SurfaceData.surfaceFieldValueNum.ToString();
                                        break;

                                    case pNums.FieldType.DecimalBox:
                                        value = SurfaceData.surfaceFieldValueDecimal.ToString();
                                        break;
                                    case pNums.FieldType.Date:
                                        // The label's own surfaceDateTypeId picks the pattern:
                                        // day/month/year by default, the full month name with the
                                        // year for MonthYear, or only the year for Year.
                                        string formatter = "dd/MM/yyyy";
                                        if (surfaceDateTypeId == (int)pNums.DateType.MonthYear)
                                            formatter = "MMMM yyyy";
                                        else if (surfaceDateTypeId == (int)pNums.DateType.Year)
                                            formatter = "yyyy";
                                        value = SurfaceData.surfaceFieldValueDate.ToString(formatter);
                                        break;
                                    case pNums.FieldType.Picklist:
                                    case pNums.FieldType.Radio:
                                        value = "";
                                        // Only the first lookup row with the stored lookup id is
                                        // used; if none exists the value stays empty.
                                        foreach (oSurfaceLookup surfaceLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup),
                                            "recId", SurfaceData.surfaceFieldLookupID.ToString(), "",
                                            "pal_", false))
                                        {

                                            value = surfaceLookup.display;
                                            break;
                                        }
                                        break;
                                    case pNums.FieldType.Checkbox:
                                        // Stored booleans show as the words Yes or No rather than
                                        // True or False.
                                        value = (SurfaceData.surfaceFieldValueBool ? "Yes" : "No");
                                        break;

                                    case pNums.FieldType.Formatter:
                                        value = "";
                                        // A formatter whose related field is event calculated with
                                        // the Lookup action shows a looked-up result computed from
                                        // another field of this form, identified by the related
                                        // field's actionSource.
                                        if (SurfaceField.actionType == (int)pNums.SurfaceActionSet.EventCalculated &&
                                            SurfaceField.action == _actionLookup.recId) // simple event calculation
                                        {
                                            decimal decValue = 0;
                                            bool success = false;

                                            // actionSource is a field recId within this form; the
                                            // matching field's type tells which stored column
                                            // holds its number.
                                            foreach (DataRow surfaceItem in FormFields.Where(src => src.Field<int>("recId").Equals(SurfaceField.actionSource)).ToList())
                                            {
                                                string recId = surfaceItem["recId"].ToString();
                                                string surfaceFieldTypeId = surfaceItem["surfaceFieldTypeId"].ToString();

                                                // When several stored rows match, each iteration
                                                // overwrites decValue and success, so the last row
                                                // decides the result.
                                                foreach (DataRow fieldValue  in query.ToList().Where(fieldSubValue => fieldSubValue["surfaceFieldID"].ToString().Equals(recId) ))
                                                {
                                                    string surfaceFieldValueChar = fieldValue["surfaceFieldValueChar"].ToString();
                                                    // Both numeric columns are parsed strictly even when
                                                    // only the text column is used, so a blank numeric
                                                    // column in a stored row throws and lands in the
                                                    // catch block.
                                                    int surfaceFieldValueNum = int.Parse(fieldValue["surfaceFieldValueNum"].ToString());
                                                    decimal surfaceFieldValueDecimal = decimal.Parse(fieldValue["surfaceFieldValueDecimal"].ToString());

                                                    // The type id was read as text, so it is compared
                                                    // with the enum's number turned into text; a Numbers
                                                    // field 42 becomes the decimal 42, a DecimalBox is
                                                    // taken as stored, and any other type tries to parse
                                                    // its text value.
                                                    if (surfaceFieldTypeId == ((int)pNums.FieldType.Numbers).ToString())
                                                        success = decimal.TryParse(surfaceFieldValueNum.ToString(), out decValue);
                                                    else if (surfaceFieldTypeId == ((int)pNums.FieldType.DecimalBox).ToString())
                                                    {
                                                        success = true;
                                                        decValue = surfaceFieldValueDecimal;
                                                    }
                                                    else
                                                        success = decimal.TryParse(surfaceFieldValueChar, out decValue);
                                                }

                                            }

                                            // CalculateLookup receives the label's own row dr
                                            // together with the source number, and the label stays
                                            // empty when no source value parsed.
                                            if (success)
                                                value = CalculateLookup(dr, decValue);
                                        }
                                        else if (SurfaceField.actionType == (int)pNums.SurfaceActionSet.EventCalculated &&
                                                    SurfaceField.action != _actionDivide.recId)
                                        {
                                            //outcome / simple calculation
                                            value = utils.returnFormattedDecimal(Convert.ToString(SurfaceData.surfaceFieldValueDecimal));
                                            // The related field's action id is resolved to its
                                            // action row so the action text can be checked; only
                                            // the text Age is acted on.
                                            foreach (oSurfaceAction act in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", SurfaceField.action.ToString(), "",
                                            "pal_", false))
                                                if (act.action == "Age")
                                                {
                                                    DateTime? birthDate = null;
                                                    // The birth date is read from the same surface and
                                                    // item as the stored value, from the field named by
                                                    // actionSource; only the first matching row is used.
                                                    foreach (oSurfaceFieldData surfaceFieldData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData),
                                                        "surfaceId,surfaceItemId,surfaceFieldID",
                                                        SurfaceField.surfaceId + "," +
                                                        SurfaceData.surfaceItemId + "," +
                                                        SurfaceField.actionSource, "", "pal_", false))
                                                    {
                                                        birthDate = surfaceFieldData.surfaceFieldValueDate;
                                                        break;
                                                    }
                                                    // Without a stored birth date this leaves the action
                                                    // loop, so the value keeps the formatted decimal set
                                                    // above.
                                                    if (!birthDate.HasValue) break;

                                                    // Only the whole-year part of the age between the
                                                    // birth date and now is shown.
                                                    value = utils.FormatAge(Convert.ToDateTime(birthDate), DateTime.Now).years.ToString();
                                                    break;
                                                }
                                        }
                                        else if (actionType == (int)pNums.SurfaceActionSet.GridAggregation &&
                                                    action == _actionSum.recId) // grid type aggregation
                                        {
                                            int surfaceFieldLookupField = 0;
                                            if (int.TryParse(actionValue, out surfaceFieldLookupField))
                                                value = utils.returnFormattedDecimal(xData.GetSurfaceAggregationSum(surfaceFieldLookupField, actionSource,
                                                    _surfaceItem.recId).ToString());
                                        }
                                        else
                                            value = SurfaceData.surfaceFieldValueChar;
                                        break;

                                    case pNums.FieldType.CheckboxList:
                                        value = "";
                                        // Checkbox list values are stored as lookup ids separated
                                        // by "~|~", each optionally followed by "~R~" and a
                                        // reason. For "3~R~late~|~7" the ids 3 and 7 are looked up
                                        // and their display texts are joined as "first, second";
                                        // reasons are not shown.
                                        string[] listValues = SurfaceData.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                        for (int i = 0; i < listValues.Length; i++)
                                        {
                                            string listValue = listValues[i];
                                            string rValue = "";
                                            if (listValue.IndexOf("~R~") >= 0)
                                                rValue = listValue.Substring(0, listValue.IndexOf("~R~"));
                                            else
                                                rValue = listValue;
                                            foreach (oSurfaceLookup surfaceLookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup),
                                                "recId", rValue, "",
                                                "pal_", false))
                                            {
                                                // Both branches break after the first lookup row, so
                                                // each stored id contributes at most one display
                                                // text; an id with no lookup row adds nothing.
                                                if (value == string.Empty)
                                                {
                                                    value = surfaceLookup.display;
                                                    break;
                                                }
                                                else
                                                {
                                                    value = value + ", " + surfaceLookup.display;
                                                    break;
                                                }
                                            }
                                        }
                                        break;

                                    case pNums.FieldType.ImageUpload:
                                        // The image div's id is the field name plus "Div". The
                                        // placeholder is written first and the upload path second,
                                        // so with a found div the upload path is what the style
                                        // ends up holding.
                                        HtmlGenericControl ctrlImage = (HtmlGenericControl)pnlSurfaceForm.FindControl(surfaceFieldName + "Div");
                                        if (ctrlImage != null)
                                        {
                                            string imagePathMissing = "/images/placeholder.png";
                                            ctrlImage.Style.Add("background-image", "url(" + imagePathMissing + ")");
                                        }
                                        if (ctrlImage != null)
                                        {
                                            string imagePath = "/upload/surface/" + SurfaceData.surfaceFieldValueChar;
                                            ctrlImage.Style.Add("background-image", "url(" + imagePath + ")");
                                        }
                                        // Setting isSurfaceField keeps the value label below from
                                        // being overwritten, since an image has no text value.
                                        isSurfaceField = true;
                                        break;
                                    case pNums.FieldType.Attachment:
                                        // Attachments and notes are bound into containers named
                                        // from the field name, and only when the item id used for
                                        // this label is a positive number.
                                        Control ctrlAttachments = pnlSurfaceForm.FindControl(surfaceFieldName + "LabelfAttachments");
                                        int surfaceItemIdAttachemnt = 0;
                                        int.TryParse(itemId, out surfaceItemIdAttachemnt);
                                        if (ctrlAttachments != null && surfaceItemIdAttachemnt > 0)
                                            BindAttachments(surfaceItemIdAttachemnt, (ctrlAttachments as HtmlGenericControl), SurfaceField.surfaceFieldName);
                                        break;

                                    case pNums.FieldType.Notes:
                                        Control ctrlNotes = pnlSurfaceForm.FindControl(surfaceFieldName + "LabelfNotes");
                                        int surfaceItemIdNote = 0;
                                        int.TryParse(itemId, out surfaceItemIdNote);
                                        if (ctrlNotes != null && surfaceItemIdNote > 0)
                                            BindNotes(surfaceItemIdNote, (ctrlNotes as HtmlGenericControl), SurfaceField.surfaceFieldName);
                                        break;
                                }
                            }
                        }
                    }

                    // The label text is assigned as is, while the value is HTML-encoded, so stored
                    // user text cannot inject markup into the value label.
                    Label ctrlLabel = (Label)(pnlSurfaceForm).FindControl("lbl" + surfaceFieldName + "Label");
                    if (ctrlLabel != null)
                        ctrlLabel.Text = label;
                    if (!isSurfaceField)
                    {
                        Label ctrlField = (Label)(pnlSurfaceForm).FindControl("lbl" + surfaceFieldName + "Value");
                        if (ctrlField != null)
                            ctrlField.Text = HttpUtility.HtmlEncode(value);
                    }
                }
            }









            // Plain text boxes get the first stored text of their field and the shared editability
            // rule.
            EnumerableRowCollection<DataRow> fieldsTextbox = from textboxes in FormFields
                                                             where (textboxes.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Textbox))
                                                             select textboxes;
            foreach (DataRow dr in fieldsTextbox.ToList())
            {

                bool isControlled = false;
                bool isReadOnly = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                // Editability rule shared by the field loops: normally a field is editable only
                // when neither read-only nor controlled. A new item, a clone or an unfinished
                // wizard re-enables read-only fields too, but a controlled field stays disabled in
                // every case.
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();

                // The control id equals surfaceFieldName; a field with no matching control in
                // pnlSurfaceForm is skipped without error.
                TextBox txtBox = (TextBox)(pnlSurfaceForm).FindControl(surfaceFieldName);
                if (txtBox != null)
                {
                    txtBox.Text = "";
                    // Only the first stored row for the field's recId is used.
                    foreach (DataRow therow in query.ToList().Where(text => text.Field<int>("surfaceFieldID").Equals(recId)))
                    {
                        txtBox.Text = therow["surfaceFieldValueChar"].ToString();
                        break;
                    }
                    txtBox.Enabled = isEnabled;
                    // A non-empty text marks the field's parent group as holding data, for example
                    // parent 7 adds "|7|" once, which later lets a controlled group 7 open
                    // expanded.
                    if (txtBox.Text != "")
                        if (!fieldFormatter.Contains("|" + parentId + "|"))
                            fieldFormatter = fieldFormatter + "|" + parentId + "|";
                }
            }
            // Number boxes may be auto-numbered when controlled, or show a grid sum when their
            // action is the Sum aggregation.
            EnumerableRowCollection<DataRow> numboxes = from numbox in FormFields
                                                        where (numbox.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Numbers))
                                                        select numbox;
            foreach (DataRow dr in numboxes.ToList())
            {
                bool isControlled = false;
                bool isReadOnly = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                string controlledValue = dr["controlledValue"].ToString();
                int actionType = 0;
                int.TryParse(dr["actionType"].ToString(), out actionType);
                int action = 0;
                int.TryParse(dr["action"].ToString(), out action);
                int actionSource = 0;
                int.TryParse(dr["actionSource"].ToString(), out actionSource);
                string actionValue = dr["actionValue"].ToString();

                TextBox txtBox = (TextBox)(pnlSurfaceForm).FindControl(surfaceFieldName);
                if (txtBox != null)
                {
                    // A controlled number box shows the configured controlledValue plus one and is
                    // disabled: "41" shows 42, while a blank or non-numeric value shows 1.
                    if (isControlled)
                    {
                        int numFormat = 0;
                        int.TryParse(controlledValue, out numFormat);
                        numFormat++;
                        txtBox.Enabled = false;
                        txtBox.Text = numFormat.ToString();
                    }
                    else
                        txtBox.Text = "";

                    // On a clone a controlled box keeps the incremented number instead of the
                    // stored one; in all other cases the grid sum or stored number below replaces
                    // it.
                    if ((IsClone == false) || (IsClone == true && isControlled == false))
                        if (actionType == (int)pNums.SurfaceActionSet.GridAggregation && action == _actionSum.recId) // grid type aggregation
                        {
                            int surfaceFieldLookupField = 0;
                            if (int.TryParse(actionValue, out surfaceFieldLookupField))
                            {
                                // The sum is rounded down to a whole number before display, so
                                // 12.75 shows as 12 and -1.5 as -2.
                                decimal gridSum = xData.GetSurfaceAggregationSum(surfaceFieldLookupField, actionSource,
                                    _surfaceItem.recId);
                                txtBox.Text = Math.Floor(gridSum).ToString();
                            }
                        }
                        else
                            foreach (DataRow therow in query.ToList().Where(num => num.Field<int>("surfaceFieldID").Equals(recId)))
                            {
                                txtBox.Text = therow["surfaceFieldValueNum"].ToString();
                                break;
                            }

                    // Sum-driven boxes are always disabled; the rest follow the editability rule
                    // computed above.
                    if (actionType == (int)pNums.SurfaceActionSet.GridAggregation && action == _actionSum.recId) // grid type aggregation
                        txtBox.Enabled = false;
                    else
                        txtBox.Enabled = isEnabled;
                    if (txtBox.Text != "")
                        if (!fieldFormatter.Contains("|" + parentId + "|"))
                            fieldFormatter = fieldFormatter + "|" + parentId + "|";
                }
            }

            // Decimal boxes follow the same pattern as number boxes but display values through
            // utils.returnFormattedDecimal, and one STUD-1 field is computed by a stored
            // procedure.
            EnumerableRowCollection<DataRow> decboxes = from decbox in FormFields
                                                        where (decbox.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.DecimalBox))
                                                        select decbox;
            foreach (DataRow dr in decboxes.ToList())
            {

                bool isControlled = false;
                bool isReadOnly = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                string surfaceFieldDisplay = dr["surfaceFieldDisplay"].ToString();
                int actionType = 0;
                int.TryParse(dr["actionType"].ToString(), out actionType);
                int action = 0;
                int.TryParse(dr["action"].ToString(), out action);
                int actionSource = 0;
                int.TryParse(dr["actionSource"].ToString(), out actionSource);
                string actionValue = dr["actionValue"].ToString();

                TextBox txtBox = (TextBox)(pnlSurfaceForm).FindControl(surfaceFieldName);
                if (txtBox != null)
                {
                    txtBox.Text = "";

                    // Under STUD-1, a decimal field whose display text starts with "Portion of
                    // Total Monthly Income" is not read from storage; if there is no app item it
                    // stays empty and keeps the normal editability.
                    if (Setup.code == "STUD-1" && surfaceFieldDisplay.StartsWith("Portion of Total Monthly Income"))
                    {
                        if (base.SurfaceAppItemId != 0)
                        {
                            // The procedure receives this item's surface id and the app item id as
                            // named parameters, and the first column of its first returned row is
                            // shown.
                            List<oDynamicParam> paramList = new List<oDynamicParam>();

                            oDynamicParam param1 = new oDynamicParam();
                            param1.paramDisplayName = "surfaceId";
                            param1.paramObject = _surfaceItem.surfaceId;
                            paramList.Add(param1);                         
                                    
                            oDynamicParam param2 = new oDynamicParam();
                            param2.paramDisplayName = "surfaceItemId";
                            param2.paramObject = base.SurfaceAppItemId;
                            paramList.Add(param2);
                    

                        
                            DataTable dt = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData),
                                "sp_STUD1_CalculatePortionOfTotalMonthlyIncome", paramList,
                                "pal_", false);

                            if (dt != null && dt.Rows.Count > 0)
                                txtBox.Text = utils.returnFormattedDecimal(dt.Rows[0][0].ToString());

                            // Once computed, the field is disabled even when the procedure
                            // returned no rows and the box stayed empty.
                            isEnabled = false;
                        }
                    }
                    else if (actionType == (int)pNums.SurfaceActionSet.GridAggregation && action == _actionSum.recId) // grid type aggregation
                    {
                        int surfaceFieldLookupField = 0;
                        if (int.TryParse(actionValue, out surfaceFieldLookupField))
                        {
                            // Unlike number boxes, the decimal sum keeps its fraction and is
                            // formatted by utils.returnFormattedDecimal.
                            decimal gridSum = xData.GetSurfaceAggregationSum(surfaceFieldLookupField, actionSource,
                                    _surfaceItem.recId);
                            txtBox.Text = utils.returnFormattedDecimal(Convert.ToString(gridSum));
                        }
                    }
                    else
                        foreach (DataRow therow in query.ToList().Where(currency => currency.Field<int>("surfaceFieldID").Equals(recId)))
                        {
                            txtBox.Text = utils.returnFormattedDecimal(therow["surfaceFieldValueDecimal"].ToString());
                            break;
                        }

                    if (actionType == (int)pNums.SurfaceActionSet.GridAggregation && action == _actionSum.recId) // grid type aggregation
                        txtBox.Enabled = false;
                    else
                        txtBox.Enabled = isEnabled;
                    if (txtBox.Text != "")
                        if (!fieldFormatter.Contains("|" + parentId + "|"))
                            fieldFormatter = fieldFormatter + "|" + parentId + "|";
                }
            }

            // Picklists are dropdowns filled either from a related business object or from options
            // already present on the control, with an optional reason box and validator for
            // options that want a reason.
            EnumerableRowCollection<DataRow> picklists = from piclists in FormFields
                                                         where (piclists.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Picklist))
                                                         select piclists;

            foreach (DataRow dr in picklists.ToList())
            {
                bool isControlled = false;
                bool isReadOnly = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                string relationalObject = dr["relationalObject"].ToString();
                int lookupCategory = 0;
                int.TryParse(dr["lookupCategory"].ToString(), out lookupCategory);

                DropDownList ddField = (DropDownList)(pnlSurfaceForm).FindControl(surfaceFieldName);
                // The reason box and its validator are found by the prefixes "reason" and "req" on
                // the field name; either may be absent.
                TextBox txtReason = (TextBox)(pnlSurfaceForm).FindControl("reason" + surfaceFieldName);
                RequiredFieldValidator reqField = (RequiredFieldValidator)(pnlSurfaceForm).FindControl("req" + surfaceFieldName);
                if (txtReason != null)
                    txtReason.Text = "";

                if (ddField != null)
                {
                    // Clearing the selection first keeps a previous item's choice from showing
                    // when this item has no stored value.
                    ddField.SelectedIndex = -1;
                    if (relationalObject.Length > 0 && relationalObject != "0")
                    {
                        // relationalObject names a type in the assembly that contains oModule; its
                        // matching oModule rows give the value and display column names, and the
                        // data source is every row of that type.
                        Type t = typeof(oModule).Assembly.GetType(relationalObject);

                        // Each matching module row sets the data source and field names again, so
                        // the last row wins; with no row the dropdown is bound without a data
                        // source.
                        foreach (DataRow therow in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule),
                            "objectName", relationalObject, "", "pal_", false).Rows)
                        {
                            ddField.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", t, "", "", "", "pal_", false);
                            ddField.DataValueField = therow["valueField"].ToString();
                            ddField.DataTextField = therow["displayField"].ToString();
                        }

                        ddField.DataBind();
                        // An empty list gets a single "No available items" entry and the field is
                        // disabled; a filled list gets a leading "Select" entry with value "0",
                        // which later counts as no selection.
                        if (ddField.Items.Count == 0)
                        {
                            isEnabled = false;
                            ddField.Items.Insert(0, new ListItem("No available items", "0"));
                        }
                        else
                            ddField.Items.Insert(0, new ListItem("Select", "0"));
                    }

                    // The stored values are filtered again from query, which is re-read on each
                    // enumeration here and in the Count call below.
                    EnumerableRowCollection<DataRow> fieldValues = from num in query
                                                                   where num.Field<int>("surfaceFieldID").Equals(recId)
                                                                   select num;
                    if (fieldValues.Count() > 0)
                    {
                        foreach (DataRow therow in fieldValues.ToList())
                        {
                            string surfaceFieldValueChar = therow["surfaceFieldValueChar"].ToString();
                            int surfaceFieldLookupID = int.Parse(therow["surfaceFieldLookupID"].ToString());
                            // Related-object dropdowns store the chosen key in the text column;
                            // plain picklists store a lookup id in surfaceFieldLookupID and
                            // optional reason text in the text column. A value that is not among
                            // the items leaves nothing selected.
                            if (relationalObject.Length > 0 && relationalObject != "0")
                            {
                                if (ddField.Items.FindByValue(surfaceFieldValueChar) != null)
                                    ddField.SelectedValue = surfaceFieldValueChar;
                            }
                            else
                            {
                                if (ddField.Items.FindByValue(surfaceFieldLookupID.ToString()) != null)
                                    ddField.SelectedValue = surfaceFieldLookupID.ToString();

                                if (txtReason != null)
                                {
                                    txtReason.Text = surfaceFieldValueChar;
                                    foreach (oSurfaceLookup sLook in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup),
                                        "recId", surfaceFieldLookupID.ToString(), "", "pal_", false))
                                    {
                                        // The reason box is shown only when the selected lookup's
                                        // category has at least one lookup that wants a reason,
                                        // and it is editable only when the selected option itself
                                        // wants one; otherwise its text is cleared.
                                        ArrayList checkList = xData.GetTypedByCriteriaSpecific("recId",
                                            typeof(oSurfaceLookup), "categoryId,wantsReason", sLook.categoryId + ",1", "",
                                            "pal_", false);
                                        if (checkList != null && checkList.Count > 0)
                                        {
                                            txtReason.Visible = true;
                                            if (sLook.wantsReason)
                                            {
                                                txtReason.Enabled = true;
                                                // Pointing the validator at the reason box makes it
                                                // the control being checked once an option that
                                                // wants a reason is selected.
                                                if (reqField != null)
                                                    reqField.ControlToValidate = txtReason.ID;
                                            }
                                            else
                                            {
                                                txtReason.Enabled = false;
                                                txtReason.Text = "";
                                            }
                                        }
                                        else
                                            txtReason.Visible = false;
                                    }
                                }
                            }
                            // Only the first stored row is processed.
                            break;
                        }
                    }
                    else
                    {
                        // With no stored value the reason box is disabled, and it is visible only
                        // when the field's configured lookup category contains an option that
                        // wants a reason.
                        if (txtReason != null)
                        {
                            txtReason.Enabled = false;
                            ArrayList checkList = xData.GetTypedByCriteriaSpecific("recId",
                                typeof(oSurfaceLookup), "categoryId,wantsReason", lookupCategory + ",1", "",
                                "pal_", false);
                            if (checkList != null && checkList.Count > 0)
                                txtReason.Visible = true;
                            else
                                txtReason.Visible = false;
                        }
                    }


                    // A disabled dropdown also disables its reason box, even when the selected
                    // option wants a reason.
                    ddField.Enabled = isEnabled;
                    if (txtReason != null && !ddField.Enabled)
                        txtReason.Enabled = false;

                    // This one named field also runs SetPatientType after its value is set.
                    if (surfaceFieldName == "PatientType_PatientType_PatientType")
                        SetPatientType("PatientType_PatientType_PatientType");

                    // Only a real choice counts as data: neither no selection nor the "Select" or
                    // "No available items" entry, both with value "0", mark the parent group.
                    if (ddField.SelectedItem != null)
                        if (ddField.SelectedIndex != -1 && ddField.SelectedValue != "0" && !fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                            fieldFormatter = fieldFormatter + "|" + parentId + "|";
                    // Dropdowns that post back also get SetToggleViewActionVisibilityPicklist
                    // called with the current selection.
                    if (ddField.AutoPostBack)
                        SetToggleViewActionVisibilityPicklist(ddField);
                }
            }

            // Multi-select list boxes are filled like picklists but may select several items at
            // once.
            EnumerableRowCollection<DataRow> mpiclists = from piclists in FormFields
                                                         where (piclists.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.MultiPicklist))
                                                         select piclists;
            foreach (DataRow dr in mpiclists.ToList())
            {

                bool isControlled = false;
                bool isReadOnly = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                string relationalObject = dr["relationalObject"].ToString();
                int lookupCategory = 0;
                int.TryParse(dr["lookupCategory"].ToString(), out lookupCategory);

                ListBox lbField = (ListBox)(pnlSurfaceForm).FindControl(surfaceFieldName);
                if (lbField != null)
                {
                    if (relationalObject.Length > 0 && relationalObject != "0")
                    {
                        Type t = typeof(oModule).Assembly.GetType(relationalObject);
                        foreach (DataRow therow in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule),
                            "objectName", relationalObject, "", "pal_", false).Rows)
                        {
                            lbField.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", t, "", "", "", "pal_", false);
                            lbField.DataValueField = therow["valueField"].ToString();
                            lbField.DataTextField = therow["displayField"].ToString();
                        }
                        // DataBind runs only for related-object lists; other list boxes keep their
                        // declared items.
                        lbField.DataBind();
                    }

                    lbField.ClearSelection();

                    foreach (DataRow therow in query.ToList().Where(num => num.Field<int>("surfaceFieldID").Equals(recId)))
                    {
                        // Stored selections are comma-separated values such as "4,9"; each is
                        // compared exactly with item values and selects the first match, and
                        // values with no item are ignored. Every stored row is applied, unlike the
                        // single-row fields above.
                        string[] checkboxValues = therow["surfaceFieldValueChar"].ToString().Split(',');
                        for (int i = 0; i < checkboxValues.Length; i++)
                        {
                            string checkboxValue = checkboxValues[i];
                            foreach (ListItem item in lbField.Items)
                            {
                                if (checkboxValue.ToString() == item.Value)
                                {
                                    item.Selected = true;
                                    break;
                                }
                            }
                        }
                    }
                    lbField.Enabled = isEnabled;
                    // At least one selected item marks the parent group as holding data.
                    if (lbField.GetSelectedIndices().Count() > 0)
                        if (!fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                            fieldFormatter = fieldFormatter + "|" + parentId + "|";
                }
            }

            // Date boxes show a stored date in the pattern chosen by the field's date type,
            // otherwise today's date or a configured default.
            EnumerableRowCollection<DataRow> dates = from dateFld in FormFields
                                                     where (dateFld.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Date))
                                                     select dateFld;
            foreach (DataRow dr in dates.ToList())
            {
                bool isControlled = false;
                bool isReadOnly = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                // This flag is parsed strictly, so a blank defaultToCurrent value throws and ends
                // the method in the catch block.
                bool defaultToCurrent = bool.Parse(dr["defaultToCurrent"].ToString());
                string defaultValue = dr["defaultValue"].ToString();
                int surfaceDateTypeId = 0;
                int.TryParse(dr["surfaceDateTypeId"].ToString(), out surfaceDateTypeId);

                TextBox txtBox = (TextBox)(pnlSurfaceForm).FindControl(surfaceFieldName);
                if (txtBox != null)
                {
                    string formatter = "dd/MM/yyyy";
                    if (surfaceDateTypeId == (int)pNums.DateType.MonthYear)
                        formatter = "MMMM yyyy";
                    else if (surfaceDateTypeId == (int)pNums.DateType.Year)
                        formatter = "yyyy";

                    // Defaults come first: today's date in the field's pattern, else the
                    // configured default text as is, else empty; a stored value below replaces
                    // them.
                    if (defaultToCurrent)
                        txtBox.Text = DateTime.Now.ToString(formatter);
                    else if (defaultValue != "")
                        txtBox.Text = defaultValue;
                    else
                        txtBox.Text = "";


                    // A clone of a field that defaults to today keeps today's date instead of the
                    // original item's date.
                    if ((IsClone == false) || (IsClone == true && defaultToCurrent == false))
                    {
                        foreach (DataRow therow in query.ToList().Where(date => date.Field<int>("surfaceFieldID").Equals(recId)))
                        {
                            // The stored value is parsed and re-written in the field's pattern;
                            // with several rows the last one stays.
                            txtBox.Text = DateTime.Parse(therow["surfaceFieldValueDate"].ToString()).ToString(formatter);

                            // A date marks its parent group only when it looks entered by hand:
                            // not empty, not today, not the item's creation date and not the
                            // 1900-01-01 value used for an empty date.
                            if (txtBox.Text != "")
                                if (txtBox.Text != DateTime.Now.ToString(formatter))
                                    if (txtBox.Text != _surfaceItem.dateCreated.ToString(formatter))
                                        if (DateTime.Parse(therow["surfaceFieldValueDate"].ToString()) != DateTime.Parse("1900/01/01"))
                                            if (!fieldFormatter.Contains("|" + parentId + "|"))
                                                fieldFormatter = fieldFormatter + "|" + parentId + "|";

                            // A stored 1900-01-01 is shown as an empty box.
                            if (DateTime.Parse(therow["surfaceFieldValueDate"].ToString()) == DateTime.Parse("1900/01/01"))
                                txtBox.Text = "";

                        }
                    }
                    txtBox.Enabled = isEnabled;
                }
            }

            // Checkboxes are unchecked first, then take the first stored boolean of their field.
            EnumerableRowCollection<DataRow> checkboxes = from boxes in FormFields
                                                          where (boxes.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Checkbox))
                                                          select boxes;
            foreach (DataRow dr in checkboxes.ToList())
            {
                bool isControlled = false;
                bool isReadOnly = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();

                CheckBox chkbox = (CheckBox)(pnlSurfaceForm).FindControl(surfaceFieldName);
                if (chkbox != null)
                {
                    chkbox.Checked = false;
                    foreach (DataRow therow in query.ToList().Where(check => check.Field<int>("surfaceFieldID").Equals(recId)))
                    {
                        // The stored flag is parsed strictly with bool.Parse, so it must read True
                        // or False.
                        chkbox.Checked = bool.Parse(therow["surfaceFieldValueBool"].ToString());
                        break;
                    }
                    chkbox.Enabled = isEnabled;
                    if (chkbox.Checked)
                        if (!fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                            fieldFormatter = fieldFormatter + "|" + parentId + "|";
                }
            }

            // Radio lists work like plain picklists, with a reason box that is validated only when
            // the field is required.
            EnumerableRowCollection<DataRow> radios = from boxes in FormFields
                                                      where (boxes.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Radio))
                                                      select boxes;
            foreach (DataRow dr in radios.ToList())
            {
                bool isControlled = false;
                bool isReadOnly = false;
                bool required = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool.TryParse(dr["required"].ToString(), out required);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                string relationalObject = dr["relationalObject"].ToString();
                int lookupCategory = 0;
                int.TryParse(dr["lookupCategory"].ToString(), out lookupCategory);

                RadioButtonList rdField = (RadioButtonList)(pnlSurfaceForm).FindControl(surfaceFieldName);
                TextBox txtReason = (TextBox)(pnlSurfaceForm).FindControl("reason" + surfaceFieldName);
                RequiredFieldValidator reqField = (RequiredFieldValidator)(pnlSurfaceForm).FindControl("req" + surfaceFieldName);
                if (rdField != null)
                {
                    // Clearing the selection first keeps a previous item's choice from showing
                    // when this item has no stored value.
                    rdField.SelectedIndex = -1;

                    // The reason box starts empty and disabled, and is shown only if the field's
                    // lookup category has an option that wants a reason.
                    if (txtReason != null)
                    {
                        txtReason.Text = "";
                        txtReason.Enabled = false;
                        ArrayList checkList = xData.GetTypedByCriteriaSpecific("recId",
                            typeof(oSurfaceLookup), "categoryId,wantsReason", lookupCategory + ",1", "",
                            "pal_", false);
                        if (checkList != null && checkList.Count > 0)
                            txtReason.Visible = true;
                        else
                            txtReason.Visible = false;
                    }

                    EnumerableRowCollection<DataRow> fieldValues = from num in query
                                                                   where num.Field<int>("surfaceFieldID").Equals(recId)
                                                                   select num;
                    if (fieldValues.Count() > 0)
                    {
                        foreach (DataRow therow in fieldValues.ToList())
                        {
                            string surfaceFieldValueChar = therow["surfaceFieldValueChar"].ToString();
                            int surfaceFieldLookupID = 0;
                            // A blank or non-numeric lookup id becomes 0, which matches no item
                            // unless an item has the value "0".
                            int.TryParse(therow["surfaceFieldLookupID"].ToString(), out surfaceFieldLookupID);
                            if (rdField.Items.FindByValue(surfaceFieldLookupID.ToString()) != null)
                                rdField.SelectedValue = surfaceFieldLookupID.ToString();


                            // This one radio list controls two dependent sections: answering Yes
                            // shows the employer details and hides medical aid, any other answer
                            // or no answer does the reverse. Both update panels are refreshed so
                            // the change reaches the page during a partial postback.
                            if (rdField.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                            {
                                Control ctrlEntry = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                if (ctrlEntry != null)
                                    ctrlEntry.Visible = rdField.SelectedItem != null && rdField.SelectedItem.Text == "Yes";
                                Control ctrlMaid = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                if (ctrlMaid != null)
                                    ctrlMaid.Visible = !(rdField.SelectedItem != null && rdField.SelectedItem.Text == "Yes");

                                UpdatePanel upEntry = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                if (upEntry != null)
                                    upEntry.Update();
                                UpdatePanel upMaid = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                if (upMaid != null)
                                    upMaid.Update();
                            }


                            // The stored reason text is placed in the box; it is then enabled only
                            // when the selected option wants a reason, and the validator is
                            // pointed at it and switched on only for required fields.
                            if (txtReason != null)
                            {
                                txtReason.Text = "";
                                txtReason.Text = surfaceFieldValueChar;
                                foreach (oSurfaceLookup sLook in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup),
                                    "recId", surfaceFieldLookupID.ToString(), "", "pal_", false))
                                {
                                    ArrayList checkList = xData.GetTypedByCriteriaSpecific("recId",
                                        typeof(oSurfaceLookup), "categoryId,wantsReason", sLook.categoryId + ",1", "",
                                        "pal_", false);
                                    if (checkList != null && checkList.Count > 0)
                                    {
                                        txtReason.Visible = true;
                                        if (sLook.wantsReason)
                                        {
                                            txtReason.Enabled = true;
                                            if (reqField != null)
                                                if (required)
                                                {
                                                    reqField.ControlToValidate = txtReason.ID;
                                                    reqField.Enabled = true;
                                                }
                                                else
                                                    reqField.Enabled = false;
                                        }
                                        else
                                            txtReason.Enabled = false;
                                    }
                                    else
                                        txtReason.Visible = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no stored answer the dependent sections fall back to the no-answer
                        // state: employer details hidden and medical aid shown.
                        if (rdField.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                        {
                            Control ctrlEntry = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                            if (ctrlEntry != null)
                                ctrlEntry.Visible = false;
                            Control ctrlMaid = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                            if (ctrlMaid != null)
                                ctrlMaid.Visible = true;

                            UpdatePanel upEntry = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                            if (upEntry != null)
                                upEntry.Update();
                            UpdatePanel upMaid = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                            if (upMaid != null)
                                upMaid.Update();
                        }
                    }
                    // Toggle actions run before the enabled state is applied, so they see the
                    // selection whether or not the list ends up editable.
                    if (rdField.AutoPostBack)
                        SetToggleViewActionVisibilityRadioButtonList(rdField);
                    rdField.Enabled = isEnabled;
                    if (txtReason != null && !rdField.Enabled)
                        txtReason.Enabled = false;



                    // Any selected answer marks the parent group as holding data.
                    if (rdField.SelectedItem != null)
                        if (!fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                            fieldFormatter = fieldFormatter + "|" + parentId + "|";
                }
            }

            // CapablesLookup fields are text boxes that show the stored text.
            EnumerableRowCollection<DataRow> caps = from boxes in FormFields
                                                    where (boxes.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.CapablesLookup))
                                                    select boxes;
            foreach (DataRow dr in caps.ToList())
            {

                bool isControlled = false;
                bool isReadOnly = false;
                bool required = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool.TryParse(dr["required"].ToString(), out required);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();

                TextBox txtField = (TextBox)(pnlSurfaceForm).FindControl(surfaceFieldName);
                if (txtField != null)
                {
                    txtField.Text = "";

                    // There is no break, so with several stored rows the last one is shown.
                    foreach (DataRow therow in query.ToList().Where(num => num.Field<int>("surfaceFieldID").Equals(recId)))
                    {
                        txtField.Text = therow["surfaceFieldValueChar"].ToString();
                    }
                    txtField.Enabled = isEnabled;
                    if (txtField.Text != "")
                        if (!fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                            fieldFormatter = fieldFormatter + "|" + parentId + "|";
                }
            }


            // Formatter fields are computed or plain text boxes: a lookup, a grid sum, an age, a
            // divide result, stored text, or a newly issued item code.
            EnumerableRowCollection<DataRow> fields = from fflds in FormFields
                                                      where (fflds.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Formatter))
                                                      select fflds;
            foreach (DataRow dr in fields.ToList())
            {

                bool isControlled = false;
                bool isReadOnly = false;
                bool required = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool.TryParse(dr["required"].ToString(), out required);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                int surfaceId = int.Parse(dr["surfaceId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                string controlledValue = dr["controlledValue"].ToString();
                int actionType = 0;
                int.TryParse(dr["actionType"].ToString(), out actionType);
                int action = 0;
                int.TryParse(dr["action"].ToString(), out action);
                int actionSource = 0;
                int.TryParse(dr["actionSource"].ToString(), out actionSource);
                string actionValue = dr["actionValue"].ToString();

                TextBox txtBox = (TextBox)(pnlSurfaceForm).FindControl(surfaceFieldName);
                if (txtBox != null)
                {
                    txtBox.Text = "";

                    // Same lookup calculation as the label case, but driven by this field's own
                    // action settings; the source field is the form field whose recId equals
                    // actionSource, and its stored value is read by type.
                    if (actionType == (int)pNums.SurfaceActionSet.EventCalculated && action == _actionLookup.recId) // lookup
                    {
                        decimal decValue = 0;
                        bool success = false;
                        foreach (DataRow surfaceItem in FormFields.Where(src => src.Field<int>("recId").Equals(actionSource)).ToList())
                        {

                            int recIdField = int.Parse(surfaceItem["recId"].ToString());
                            int surfaceFieldTypeId = int.Parse(surfaceItem["surfaceFieldTypeId"].ToString());
                            // The stored field id is compared as trimmed text; with several rows
                            // the last one sets decValue and success.
                            EnumerableRowCollection<DataRow>  fieldForValue = from fieldSubValue in query
                                where fieldSubValue["surfaceFieldID"].ToString().Trim().Equals(recIdField.ToString())
                                select fieldSubValue;

                            if (fieldForValue.Count() > 0)
                            {
                                foreach (DataRow fieldValue in fieldForValue.ToList())
                                {
                                    int fieldValueNum = 0;
                                    int.TryParse(fieldValue["surfaceFieldValueNum"].ToString(), out fieldValueNum);
                                    decimal  fieldValueDecimal = 0M;
                                    decimal.TryParse(fieldValue["surfaceFieldValueDecimal"].ToString(), out fieldValueDecimal);
                                    string  fieldValueChar = fieldValue["surfaceFieldValueChar"].ToString();

                                    if (surfaceFieldTypeId == (int)pNums.FieldType.Numbers)
                                        success = decimal.TryParse(fieldValueNum.ToString(), out decValue);
                                    else if (surfaceFieldTypeId == (int)pNums.FieldType.DecimalBox)
                                    {
                                        success = true;
                                        decValue = fieldValueDecimal;
                                    }
                                    else
                                        success = decimal.TryParse(fieldValueChar, out decValue);
                                }
                            }
                        }
                        // The result comes from CalculateLookup with this field's row; if the
                        // source had no parsable value the box stays empty.
                        if (success)
                            txtBox.Text = CalculateLookup(dr, decValue);
                    }
                    else if (actionType == (int)pNums.SurfaceActionSet.GridAggregation && action == _actionSum.recId) // grid type aggregation
                    {
                        int surfaceFieldLookupField = 0;
                        if (int.TryParse(actionValue, out surfaceFieldLookupField))
                        {
                            // The sum is formatted through utils.returnFormattedDecimal and keeps
                            // its fraction.
                            decimal gridSum = xData.GetSurfaceAggregationSum(surfaceFieldLookupField,actionSource,
                                _surfaceItem.recId);
                            txtBox.Text = utils.returnFormattedDecimal(gridSum.ToString());
                        }
                    }
                    else
                    {
                        EnumerableRowCollection<DataRow> fieldValues = query.Where(num => num.Field<int>("surfaceFieldID").Equals(recId));
                        if (fieldValues.Count() > 0)
                        {
                            foreach (DataRow therow in fieldValues.ToList())
                            {
                                string surfaceFieldValueChar = therow["surfaceFieldValueChar"].ToString();
                                decimal surfaceFieldValueDecimal = 0M;
                                decimal.TryParse(therow["surfaceFieldValueDecimal"].ToString(), out surfaceFieldValueDecimal);
                                int surfaceItemId = int.Parse(therow["surfaceItemId"].ToString());
                                // A Divide field shows its stored text as is.
                                if (actionType == (int)pNums.SurfaceActionSet.EventCalculated && action == _actionDivide.recId)
                                    txtBox.Text = surfaceFieldValueChar;
                                else if (actionType == (int)pNums.SurfaceActionSet.EventCalculated && action != _actionDivide.recId)
                                {
                                    //outcome / simple calculation
                                    foreach (oSurfaceAction act in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", action.ToString(), "",
                                    "pal_", false))
                                        if (act.action == "Age")
                                        {
                                            DateTime? birthDate = null;
                                            foreach (oSurfaceFieldData surfaceFieldData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData),
                                                "surfaceId,surfaceItemId,surfaceFieldID",
                                                surfaceId + "," +
                                                surfaceItemId + "," +
                                                actionSource, "", "pal_", false))
                                            {
                                                birthDate = surfaceFieldData.surfaceFieldValueDate;
                                                break;
                                            }
                                            // With no stored birth date this leaves the action
                                            // loop and the box stays empty.
                                            if (!birthDate.HasValue) break;

                                            int age = utils.FormatAge(Convert.ToDateTime(birthDate), DateTime.Now).years;
                                            txtBox.Text = age.ToString();
                                            txtBox.Enabled = false;
                                            break;
                                        }
                                }
                                else
                                {
                                    if (surfaceFieldValueDecimal != decimal.Zero)
                                        txtBox.Text = utils.returnFormattedDecimal(Convert.ToString(surfaceFieldValueDecimal));

                                    if (surfaceFieldValueChar != string.Empty)
                                        txtBox.Text = surfaceFieldValueChar;

                                }
                            }
                        }
                    }
                    // An ItemCode field that is still empty after loading gets the next code from
                    // a stored procedure keyed on the current user id, which is 0 when there is no
                    // session user.
                    if (actionType == (int)pNums.SurfaceActionSet.ItemCode && txtBox.Text == "")
                    {

                        int currentUserId = 0;
                        if (utils.verifySession("user"))
                            currentUserId = ((oUser)Session["user"]).recId;

                        List<oDynamicParam> paramList = new List<oDynamicParam>();
                        oDynamicParam param = new oDynamicParam();
                        param.paramDisplayName = "userId";
                        param.paramObject = currentUserId;
                        paramList.Add(param);

                        DataTable sifCodeTable = xData.GetTypedTableByProc("recId", typeof(oSurfaceItemCode), "sp_GetNextSurfaceItemCodeByUserId"
                            , paramList, "pal_", false);
                        if (sifCodeTable.Rows.Count > 0)
                        {
                            // The first column of the first row must be a string; "-1" and an
                            // empty result both leave the box empty.
                            txtBox.Text = sifCodeTable.Rows[0].Field<string>(0);
                            if (txtBox.Text == "-1")
                                txtBox.Text = "";
                        }
                        else
                            txtBox.Text = "";
                    }

                    // The && parts bind tighter than ||, so the box is disabled for Lookup or
                    // Divide event calculations and for Sum aggregations, and otherwise follows
                    // the editability rule.
                    if (actionType == (int)pNums.SurfaceActionSet.EventCalculated && (action == _actionLookup.recId || action == _actionDivide.recId) ||
                        actionType == (int)pNums.SurfaceActionSet.GridAggregation && action == _actionSum.recId)
                        txtBox.Enabled = false;
                    else
                        txtBox.Enabled = isEnabled;
                    if (txtBox.Text != "")
                        if (!fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                            fieldFormatter = fieldFormatter + "|" + parentId + "|";
                }
            }


            // Address fields are split across numbered controls named from the field name plus a
            // row number starting at 1, all cleared before the stored parts are written.
            EnumerableRowCollection<DataRow> addrFlds = from addrFld in FormFields
                                                        where (addrFld.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.AddressField))
                                                        select addrFld;
            foreach (DataRow dr in addrFlds.ToList())
            {
                bool isControlled = false;
                bool isReadOnly = false;
                bool required = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool.TryParse(dr["required"].ToString(), out required);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                int surfaceId = int.Parse(dr["surfaceId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();


                // Rows are cleared from 1 upward until a control is missing or 50 rows are done.
                // Under STUD-1, row 2 is a dropdown named with a "dd" suffix filled from
                // SuburbTable, and row 4 is fixed to Western Cape and disabled.
                bool success = false;
                int row = 0;
                do
                {
                    success = false;
                    row++;
                    if (row == 2 && handler.ReturnSetup(false).code == "STUD-1")
                    {
                        DropDownList ddl = (DropDownList)pnlSurfaceForm.FindControl(surfaceFieldName + row + "dd");
                        if (ddl != null)
                        {
                            success = true;
                            ddl.DataSource = SuburbTable;
                            ddl.DataValueField = "display";
                            ddl.DataTextField = "display";
                            ddl.DataBind();
                            ddl.Items.Insert(0, new ListItem("Select", "0"));
                            ddl.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        TextBox txtBox = (TextBox)(pnlSurfaceForm).FindControl(surfaceFieldName + row);
                        if (txtBox != null)
                        {
                            txtBox.Text = "";
                            success = true;
                            if (row == 4 && handler.ReturnSetup(false).code == "STUD-1")
                            {
                                txtBox.Text = "Western Cape";
                                txtBox.Enabled = false;
                            }
                        }
                    }
                }
                while (success && row < 50);
                EnumerableRowCollection<DataRow> fieldValues = query.Where(num => num.Field<int>("surfaceFieldID").Equals(recId));
                if (fieldValues.Count() > 0)
                {
                    foreach (DataRow therow in fieldValues.ToList())
                    {
                        string surfaceFieldValueChar = therow["surfaceFieldValueChar"].ToString();
                        row = 0;
                        // The stored value holds one part per row separated by "~|~". The row
                        // number of a part counts from 1 in order, its second character must equal
                        // that number for a text row, and everything from its fourth character on
                        // is the value; a part whose second character is 3 therefore fills row 3.
                        string[] listValues = surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                        for (int i = 0; i < listValues.Length; i++)
                        {
                            string listValue = listValues[i];
                            row++;
                            if (row == 2 && handler.ReturnSetup(false).code == "STUD-1")
                            {
                                DropDownList ddl = (DropDownList)pnlSurfaceForm.FindControl(surfaceFieldName + row + "dd");
                                if (ddl != null)
                                {
                                    // The STUD-1 suburb dropdown is rebuilt for each stored row
                                    // with a leading "Select" entry, then selects the stored
                                    // suburb when it is one of the items.
                                    ddl.Items.Clear();
                                    if (SuburbTable.Rows.Count > 0)
                                    {
                                        ddl.DataSource = SuburbTable;
                                        ddl.DataValueField = "display";
                                        ddl.DataTextField = "display";
                                        ddl.DataBind();
                                    }
                                    ddl.Items.Insert(0, new ListItem("Select", "0"));
                                    ddl.SelectedIndex = 0;
                                    if (listValue != string.Empty)
                                        if(ddl.Items.FindByValue(listValue.Substring(3)) != null)
                                            ddl.SelectedValue = listValue.Substring(3);
                                }
                            }
                            else
                            {
                                TextBox txtBox = (TextBox)(pnlSurfaceForm).FindControl(surfaceFieldName + row);
                                if (txtBox != null)
                                    if (listValue != string.Empty)
                                        if (listValue.Substring(1, 1) == row.ToString())
                                        {
                                            // Only rows that receive stored text get the field's
                                            // enabled state; other rows keep whatever enabled
                                            // state they already had, apart from the STUD-1 row 4.
                                            txtBox.Enabled = isEnabled;

                                            txtBox.Text = listValue.Substring(3);
                                            if (row == 4 && handler.ReturnSetup(false).code == "STUD-1")
                                            {
                                                txtBox.Text = "Western Cape";
                                                txtBox.Enabled = false;
                                            }

                                            if (txtBox.Text != "")
                                                if (!fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                                                    fieldFormatter = fieldFormatter + "|" + parentId + "|";
                                        }
                            }
                        }
                    }
                }
            }





            // Checkbox lists have two layouts chosen by alternateView: a CheckBoxList control, or
            // a Panel of separate checkboxes each with an optional reason text box.
            EnumerableRowCollection<DataRow> checkblsts = from checkblst in FormFields
                                                          where (checkblst.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.CheckboxList))
                                                          select checkblst;
            foreach (DataRow dr in checkblsts.ToList())
            {
                bool isControlled = false;
                bool isReadOnly = false;
                bool required = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool.TryParse(dr["required"].ToString(), out required);

                bool alternateView = false;
                bool.TryParse(dr["alternateView"].ToString(), out alternateView);
                bool isEnabled = !isReadOnly && !isControlled;
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!isControlled)
                        isEnabled = true;

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                int surfaceId = int.Parse(dr["surfaceId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                if (alternateView)
                {
                    CheckBoxList ckField = (CheckBoxList)(pnlSurfaceForm).FindControl(surfaceFieldName);
                    if (ckField != null)
                    {
                        ckField.SelectedIndex = -1;
                        EnumerableRowCollection<DataRow> fieldValues = query.Where(num => num.Field<int>("surfaceFieldID").Equals(recId));
                        if (fieldValues.Count() > 0)
                        {
                            foreach (DataRow therow in fieldValues.ToList())
                            {
                                // Parts are split on "~|~" and any "~R~" reason suffix is dropped,
                                // so "5~R~late" selects the item whose value is "5"; ids with no
                                // item are ignored.
                                string[] checkboxValues = therow["surfaceFieldValueChar"].ToString().Split(new string[] { "~|~" }, StringSplitOptions.None);
                                for (int i = 0; i < checkboxValues.Length; i++)
                                {
                                    string checkboxValue = checkboxValues[i];
                                    string value = "";
                                    if (checkboxValue.IndexOf("~R~") >= 0)
                                        value = checkboxValue.Substring(0, checkboxValue.IndexOf("~R~"));
                                    else
                                        value = checkboxValue;

                                    if (ckField.Items.FindByValue(value) != null)
                                        ckField.Items.FindByValue(value).Selected = true;
                                }
                            }
                        }
                        ckField.Enabled = isEnabled;
                        // At least one selected item marks the parent group as holding data.
                        if (ckField.Items.GetSelectedItems().Count() > 0)
                            if (!fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                                fieldFormatter = fieldFormatter + "|" + parentId + "|";
                    }
                }
                else
                {
                    Panel bxField = (Panel)(pnlSurfaceForm).FindControl(surfaceFieldName);
                    if (bxField != null)
                    {

                        // Resets the panel: for each child that has children of its own, if its
                        // first child is a CheckBox it is unchecked and its reason box, found by
                        // the checkbox id plus "Text", is emptied and disabled.
                        foreach (Control subControl in bxField.Controls)
                            if (subControl != null)
                                if (subControl.Controls.Count > 0)
                                {
                                    Control subCtrl = subControl.Controls[0];
                                    if (subCtrl.GetType() == typeof(CheckBox))
                                    {
                                        CheckBox check = (CheckBox)subCtrl;
                                        check.Checked = false;
                                        TextBox reason = (TextBox)subControl.FindControl(check.ID + "Text");
                                        if (reason != null)
                                        {
                                            reason.Text = "";
                                            reason.Enabled = false;
                                        }

                                    }
                                }


                        EnumerableRowCollection<DataRow> fieldValues = query.Where(num => num.Field<int>("surfaceFieldID").Equals(recId));

                        if (fieldValues.Count() > 0)
                        {
                            foreach (DataRow therow in fieldValues.ToList())
                            {
                                string[] checkboxValues = therow["surfaceFieldValueChar"].ToString().Split(new string[] { "~|~" }, StringSplitOptions.None);
                                for (int i = 0; i < checkboxValues.Length; i++)
                                {
                                    string checkboxValue = checkboxValues[i];
                                    string value = "";
                                    string reason = "";
                                    // A part such as "5~R~late" gives value "5" and reason "late";
                                    // a part without "~R~" has no reason.
                                    if (checkboxValue.IndexOf("~R~") >= 0)
                                    {
                                        value = checkboxValue.Substring(0, checkboxValue.IndexOf("~R~"));
                                        reason = checkboxValue.Substring(checkboxValue.IndexOf("~R~") + 3);
                                    }
                                    else
                                        value = checkboxValue;

                                    foreach (Control subControl in bxField.Controls)
                                    {
                                        // Each panel child is searched for a checkbox named from
                                        // the field name, an underscore and the stored value;
                                        // every match is checked and its reason box is filled and
                                        // enabled.
                                        CheckBox item = (CheckBox)subControl.FindControl(surfaceFieldName + "_" + value);
                                        if (item != null)
                                        {
                                            item.Checked = true;
                                            TextBox txtReason = (TextBox)item.Parent.FindControl(item.ID + "Text");
                                            if (txtReason != null)
                                            {
                                                txtReason.Text = reason;
                                                txtReason.Enabled = true;
                                            }
                                            if (!fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                                                fieldFormatter = fieldFormatter + "|" + parentId + "|";
                                        }
                                    }
                                }
                            }
                        }

                        // Toggle actions run only for checkboxes that are direct children of the
                        // panel and post back.
                        foreach (Control subControl in bxField.Controls)
                            if (subControl.GetType() == typeof(CheckBox))
                            {
                                CheckBox chk = (CheckBox)subControl;
                                if (chk.AutoPostBack)
                                    SetToggleViewActionVisibilityCheckboxList(chk);
                            }
                        // Disabling the panel disables the checkboxes and reason boxes inside it.
                        bxField.Enabled = isEnabled;
                    }
                }
            }






            // Relational fields point through relationalFields to another field; when that field
            // is a custom control, its state is set with both rows passed in.
            EnumerableRowCollection<DataRow> relFlds = from relFld in FormFields
                                                       where (relFld.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Relational))
                                                       select relFld;

            foreach (DataRow dr in relFlds.ToList())
            {
                string surfaceFieldID = dr["relationalFields"].ToString();
                foreach (oSurfaceField SurfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                    "recId", surfaceFieldID, "", "pal_", false))
                {
                    if (SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.CustomControl)
                        SetSurfaceControlState(_surfaceItem, query, dr, SurfaceField);
                }
            }

            // Custom controls of this form are then set on their own, with no related field
            // passed.
            foreach (DataRow dr in FormFields.ToList().Where(ctrlFlds => ctrlFlds.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.CustomControl)))
            {
                SetSurfaceControlState(_surfaceItem, query, dr, null);
            }

            EnumerableRowCollection<DataRow> Buttons = from btnFlds in FormFields
                                                       where (btnFlds.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Button))
                                                       select btnFlds;
            foreach (DataRow dr in Buttons.ToList())
            {

                bool isControlled = false;
                bool isReadOnly = false;
                bool required = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool.TryParse(dr["required"].ToString(), out required);

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();

                // Only the patient status button is changed: the newest visit log of the app item
                // decides its text and colour.
                Button btn = (Button)(pnlSurfaceForm).FindControl(surfaceFieldName);
                if (btn != null)
                    if (surfaceFieldName == "PatientProfile_PatientStatus")
                        foreach (oMedicalPatientVisitLog log in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientVisitLog), "surfaceItemId",
                            base.SurfaceAppItemId.ToString(), "signInDate DESC", "pal_", false))
                            if (log.signOutDate.Year > 1900)
                            {
                                btn.Text = "Status: In Progress";
                                btn.AddCssClass("btn-success");
                                btn.RemoveCssClass("btn-warning");
                                btn.RemoveCssClass("btn-danger");
                                break;
                            }
                            else
                            {
                                btn.Text = "Status: Pending";
                                btn.AddCssClass("btn-warning");
                                btn.RemoveCssClass("btn-success");
                                btn.RemoveCssClass("btn-danger");
                                break;
                            }
            }

            EnumerableRowCollection<DataRow> imgFlds = from imgFld in FormFields
                                                       where (imgFld.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.ImageUpload))
                                                       select imgFld;
            foreach (DataRow dr in imgFlds.ToList())
            {

                bool isControlled = false;
                bool isReadOnly = false;
                bool required = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                bool.TryParse(dr["required"].ToString(), out required);
                bool alternateView = false;
                bool.TryParse(dr["alternateView"].ToString(), out alternateView);

                int recId = int.Parse(dr["recId"].ToString());
                int parentId = int.Parse(dr["parentId"].ToString());
                int surfaceId = int.Parse(dr["surfaceId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();

                // The image is shown as the background of a div named from the field name plus
                // "Div"; without a stored file name the placeholder image is used.
                HtmlGenericControl htmldiv = (HtmlGenericControl)(pnlSurfaceForm).FindControl(surfaceFieldName + "Div");
                if (htmldiv != null)
                {
                    string imagePath = "/images/placeholder.png";
                    EnumerableRowCollection<DataRow> fieldValues = query.Where(num => num.Field<int>("surfaceFieldID").Equals(recId));
                    if (fieldValues.Count() > 0)
                    {
                        foreach (DataRow therow in fieldValues.ToList())
                        {
                            // With several stored rows the last file name is used, and any stored
                            // row marks the parent group as holding data.
                            imagePath = "/upload/surface/" + therow["surfaceFieldValueChar"].ToString();
                            if (!fieldFormatter.Contains("|" + parentId + "|"))   // proper error checking
                                fieldFormatter = fieldFormatter + "|" + parentId + "|";
                        }
                    }
                    htmldiv.Style.Add("background-image", "url(" + imagePath + ")");
                }
            }


            // Grid fields show rows of a child surface named by relationalSurface inside a
            // Repeater, optionally replaced by a compare view or opened for direct editing.
            EnumerableRowCollection<DataRow> grids = from grid in FormFields
                                                     where (grid.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Grid))
                                                     select grid;
            foreach (DataRow dr in grids.ToList())
            {

                bool isControlled = false;
                bool isReadOnly = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                bool.TryParse(dr["isReadOnly"].ToString(), out isReadOnly);
                int surfaceId = int.Parse(dr["surfaceId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                string relationalSurface = dr["relationalSurface"].ToString();
                string relationalValues = dr["relationalValues"].ToString();

                bool defaultToCurrent = false;
                bool.TryParse(dr["defaultToCurrent"].ToString(), out defaultToCurrent);
                bool isComparable = false;
                bool.TryParse(dr["isComparable"].ToString(), out isComparable);

                // Nothing is bound unless the grid's holder div, named "div" plus the field name,
                // exists.
                HtmlGenericControl divGridHolder = (HtmlGenericControl)pnlSurfaceForm.FindControl("div" + surfaceFieldName);

                Panel pnlGroupGrid = null;
                // The grid and compare panels are named from the surface id and field name, for
                // example "pnlSurfaceGrid_5_Lines"; either may be missing.
                if (pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + surfaceId + "_" + surfaceFieldName) != null)
                    pnlGroupGrid = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + surfaceId + "_" + surfaceFieldName);
                Panel pnlGroupCompare = null;
                if (pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + surfaceId + "_" + surfaceFieldName) != null)
                    pnlGroupCompare = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + surfaceId + "_" + surfaceFieldName);
                if (divGridHolder != null)
                {
                    DataTable childTable = new DataTable();
                    int surfaceIdGrid = 0;
                    oSurface Surface = new oSurface();
                    // The child surface is found by name and only the first match is used; with no
                    // match the grid is left unbound.
                    foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface),
                        "name", relationalSurface, "", "pal_", false))
                    {
                        surfaceIdGrid = surface.recId;
                        Surface = surface;
                        break;
                    }
                    if (surfaceIdGrid > 0)
                    {
                        int relVal = 0;
                        int.TryParse(relationalValues, out relVal);

                        // Controlled grids show summarised child data; others show the plain child
                        // rows of the app item, with relationalValues parsed as an integer and 0
                        // when it is not numeric.
                        if (isControlled) // for summarised data
                            childTable = xData.GetChildSurfaceQueryDataSummarized(surfaceIdGrid, base.SurfaceAppItemId, relVal);
                        else
                        {
                            childTable = xData.GetChildSurfaceQueryData(surfaceIdGrid, base.SurfaceAppItemId, relVal);
                            // When the app item has no child rows and the field defaults to
                            // current, the child data is loaded again with zero item and relation
                            // ids; the second half of the condition never reaches the reload,
                            // since it also requires rows to exist.
                            if (childTable.Rows.Count == 0 && defaultToCurrent || base.SurfaceAppItemId == 0 && defaultToCurrent && childTable.Rows.Count > 0)
                            {
                                if (childTable.Rows.Count == 0)
                                    childTable = xData.GetChildSurfaceQueryData(surfaceIdGrid, 0, 0);
                            }
                        }


                        if (pnlGroupGrid != null)
                        {
                            Repeater rptList = null;

                            foreach (Control subCtrl in pnlGroupGrid.Controls)
                                if (subCtrl.GetType() == typeof(Repeater))
                                {
                                    rptList = (Repeater)subCtrl;

                                    // Aggregates are computed from the child table before binding,
                                    // and the session entry for this grid's child buttons is
                                    // removed after each bind.
                                    SetAggregates(childTable, surfaceIdGrid);
                                    rptList.DataSource = childTable;
                                    rptList.DataBind();
                                    utils.disposeSession("childButtons" + surfaceIdGrid);
                                }

                            // A comparable grid with a compare panel shows the compare dropdowns
                            // instead of the grid.
                            if (isComparable && pnlGroupCompare != null)
                            {
                                BindCompareDropdowns(Surface, surfaceFieldName);
                                pnlGroupCompare.Visible = true;
                                pnlGroupGrid.Visible = false;
                            }
                            else if (rptList != null && rptList.Items.Count > 0 && childTable.Rows.Count > 0 && childTable.Columns["itemId"] != null)
                            {
                                if (!isReadOnly && !isControlled)
                                    foreach (oSurfaceGridOptions SurfaceOption in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions),
                                        "surfaceId", Surface.recId.ToString(), "", "pal_", false))
                                        if (SurfaceOption.allowEdit && SurfaceOption.surfaceGridEditTypeId == (int)pNums.GridEditType.DirectFormEdit)
                                        {
                                            int itemId = int.Parse(childTable.Rows[0]["itemId"].ToString());
                                            RepeaterItem item = rptList.Items[0];
                                            EditChild(itemId, item, false);
                                            break;
                                        }
                                        else
                                            break;
                            }
                        }
                    }
                }
            }

            // Attachments and notes of the whole item are bound after all fields are set.
            BindSurfaceAttachments(_surfaceItem.recId, false);
            BindSurfaceNotes(_surfaceItem.recId, false);

            // Builds a comma-separated list of "tog" control ids, one for each controlled group
            // whose recId was marked in fieldFormatter, for example "togAddress,togContacts".
            string surfaceExpandIds = "";
            EnumerableRowCollection<DataRow> fieldsGroves = from groups in FormFields
                                                            where (groups.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Group))
                                                            select groups;
            foreach (DataRow dr in fieldsGroves.ToList())
            {
                bool isControlled = false;
                bool.TryParse(dr["isControlled"].ToString(), out isControlled);
                int recId = int.Parse(dr["recId"].ToString());
                string surfaceFieldName = dr["surfaceFieldName"].ToString();
                if (isControlled)
                    if (fieldFormatter.Contains("|" + recId + "|"))
                        if (surfaceExpandIds == string.Empty)
                            surfaceExpandIds = "tog" + surfaceFieldName;
                        else
                            surfaceExpandIds = surfaceExpandIds + "," + "tog" + surfaceFieldName;
            }
            // The list is kept in ViewState, and on postbacks it is also sent to the browser as a
            // startup script calling ExpandSurfaceGroupAccordian.
            ViewState["ExpandSurfaceGroupAccordianIds"] = surfaceExpandIds;
            if (Page.IsPostBack)
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "expandGroupsPopulate",
                "ExpandSurfaceGroupAccordian('" + surfaceExpandIds + "');", true);

            // Chooses between wizard and normal buttons: an app that is a wizard uses wizard
            // buttons while its item is not completed and the user is a plain User or the setup is
            // GLOB-1; every other case falls to the normal save buttons.
            if (base.SurfaceApp.isWizzard)
            {
                #region is wizard
                if (SurfaceAppItem != null)
                    isCompleted = SurfaceAppItem.isWizardCompleted;
                if (!isCompleted && (user.userType == (int)pNums.userLevelEnum.User || Setup.code == "GLOB-1"))
                {

                    // Wizard steps are the active top-level tabs of the form in sequence order.
                    EnumerableRowCollection<DataRow> wizTabList = from tabs in FormFields
                                                                  where (tabs.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Tab) &&
                                                                                 tabs.Field<bool>("isActive").Equals(true) &&
                                                                                 tabs.Field<int>("parentId").Equals(0))
                                                                  orderby tabs.Field<int>("sequence")
                                                                  select tabs;

                    if (wizTabList.Count() > 0)
                    {
                        // Wizard buttons replace both save panels and the save, refresh and back
                        // links, and SetLastTabUsed receives the tabs as oSurfaceField objects.
                        pnlWizzardButtons.Visible = true;
                        pnlFormButtons.Visible = false;
                        pnlFormButtonsSingleItem.Visible = false;
                        lnkSave.Visible = false;
                        lnkRefresh.Visible = false;
                        lnkBack.Visible = false;
                        ArrayList _tabs = utils.ConvertDataTableToList(wizTabList.CopyToDataTable(), typeof(oSurfaceField));
                        SetLastTabUsed(_tabs);
                    }
                }
                else
                {
                    // Completed wizards, or users above the plain User level outside GLOB-1, see
                    // the tabs as a normal tabbed form with the active tab kept.
                    EnumerableRowCollection<DataRow> wizTabList = from tabs in FormFields
                                                                  where (tabs.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Tab) &&
                                                                                 tabs.Field<bool>("isActive").Equals(true) &&
                                                                                 tabs.Field<int>("parentId").Equals(0))
                                                                  orderby tabs.Field<int>("sequence")
                                                                  select tabs;

                    ArrayList _tabs = new ArrayList();
                    if (wizTabList.Count() > 0)
                    {
                        _tabs = utils.ConvertDataTableToList(wizTabList.CopyToDataTable(), typeof(oSurfaceField));
                        MaintainActiveTab(_tabs, false);
                        SetTabsVisible(_tabs, false);
                    }

                    // Under SHOU-1 or GLOB-1, system admins and higher get a starting tab index
                    // from the tabs counted up to and including the first tab hidden from the
                    // wizard whose access level is above the User property's userType. With three
                    // tabs and the second such a tab, tab ends at 2 and the index is "1"; with no
                    // such tab the last tab is used.
                    if (Setup.code == "SHOU-1" || Setup.code == "GLOB-1")
                        if (user.userType >= (int)pNums.userLevelEnum.SystemAdmin)
                            if (base.SurfaceApp.isWizzard && SurfaceAppItem != null)
                            {
                                int tab = 0;
                                foreach (oSurfaceField field in _tabs)
                                {
                                    tab++;
                                    if (field.isHiddenFromWizzard && User.userType < field.accessLevel)
                                        break;
                                }
                                if (tab > 0)
                                {
                                    // The index is written to the master page's hfTabIndex field
                                    // only on first load and cleared on postbacks, so a later
                                    // postback does not force the tab again; the cast yields null
                                    // if that control is not a HiddenField.
                                    HiddenField ctrlValue = Page.Master.FindControl("hfTabIndex") as HiddenField;
                                    if (!Page.IsPostBack)
                                    {

                                        ctrlValue.Value = (tab - 1).ToString();
                                    }
                                    else
                                        ctrlValue.Value = "";

                                }
                            }

                    // SHOU-1 users below system admin get the single-item save button, and saving
                    // is checked by the client-side ValidateSurfaceWizardTabs script instead of a
                    // validation group.
                    if (Setup.code == "SHOU-1" && user.userType < (int)pNums.userLevelEnum.SystemAdmin)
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
                    {
                        // Everyone else gets the three save buttons, each with its validation
                        // group cleared and the same client-side tab validation.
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
                }
            }
            else
            {
                // Apps that are not wizards always use the normal buttons, and their tabs are
                // shown through SetTabsVisibleNoWizard.
                pnlFormButtons.Visible = true;
                pnlFormButtonsSingleItem.Visible = false;
                pnlWizzardButtons.Visible = false;
                lnkSave.Visible = true;
                lnkRefresh.Visible = true;
                lnkBack.Visible = true;

                EnumerableRowCollection<DataRow> wizTabList = from tabs in FormFields
                                                              where (tabs.Field<int>("surfaceFieldTypeId").Equals((int)pNums.FieldType.Tab) &&
                                                                             tabs.Field<bool>("isActive").Equals(true) &&
                                                                             tabs.Field<int>("parentId").Equals(0))
                                                              orderby tabs.Field<int>("sequence")
                                                              select tabs;


                if (wizTabList.Count() > 0)
                {
                    ArrayList _tabs = utils.ConvertDataTableToList(wizTabList.CopyToDataTable(), typeof(oSurfaceField));

                    SetTabsVisibleNoWizard(_tabs, false);
                }

            }

            #endregion
            // Custom visibility and add-on population run last, after every field, grid and button
            // panel has been set.
            SetCustomVisible();
            PerformCustomPopulateAddOn();
        }
        catch (Exception ex)
        {
            // Any failure in the steps above is logged with the method name and the session user,
            // then the browser is sent to the error page.
            exception.HandleException("surface:", MethodInfo.GetCurrentMethod().Name, ex, Session["user"]);
            // Passing false leaves the current response running instead of ending it at once, so
            // code after this call in the request still executes.
            Response.Redirect("/error", false);
        }
    }

}
