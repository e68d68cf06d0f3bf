/*
 * Fills an already-built surface form with the stored data of one surface item. It loads the
 * active field configuration and the item's data row, then walks every column of that row, matches
 * each column to its configured field by name, and sets the matching control's value, enabled
 * state and visibility according to the field type. Along the way it records, in a pipe-framed
 * string, the parent ids of fields that hold a value, and uses that record to decide which
 * controlled reference groups to expand; the resulting list is stored in ViewState and sent to the
 * browser on postback. After the fields are filled, it binds the item's attachments and notes and
 * picks the button panels and tabs to show from the wizard state, the user type and the setup
 * code. Any exception goes to the shared exception handler, and the response is redirected to the
 * error page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Telerik.Web.UI;
using framework_library;
using framework_business;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.IO;
using System.Data.SqlClient;
using System.Web.UI.WebControls.WebParts;

public partial class controls_surface_surface_form : ISurfaceBase
{
   
    /// <summary>
    /// Fills the controls inside pnlSurfaceForm for _surfaceItem. Those controls must already
    /// exist, because every step finds them by names built from the configured surfaceFieldName and
    /// skips silently when a lookup returns null. isNew, IsClone and the item's isWizardCompleted
    /// flag together widen which fields stay editable. Most field types issue their own xData
    /// queries, so the number of database calls grows with the number of configured picklist,
    /// radio, reference-text, grid and calculated fields.
    /// </summary>
    private void PopulateSurfaceFormTest(oSurfaceItem _surfaceItem, bool isNew)
    {
        // Read only near the end of the method to choose the wizard button layout. It is taken
        // from SurfaceAppItem there, not from _surfaceItem, which the per-field code uses instead.
        bool isWizardCompleted = false;

        // One try block covers the whole population, so a failure on any field stops the rest and
        // falls through to the error redirect. The config rows are the surface's active
        // oSurfaceField records ordered by sequence. The reference table carries the item's values
        // with one column per field name. Turning the config into an IQueryable lets later steps
        // find a field by name or by recId.
        try
        {
            //Get our surface field config

            DataTable surfaceFieldConfigTable = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_", false);

            //Get our surface "referenced item dataset" based on the config

            DataTable surfaceReferenceTable = framework_business.xData.GetSurfaceQueryItemData(_surfaceItem.surfaceId, _surfaceItem.recId, false);

            //Create a linq to allow easier searching of the datatable
            IQueryable<oSurfaceField> queryable = ((IEnumerable)framework_library.utils.ConvertDataTableToListParallel(surfaceFieldConfigTable, typeof(oSurfaceField))).OfType<oSurfaceField>().AsQueryable();

            //Get the current user
            oUser _tempUser = new oUser();
            // When no user is in session, the freshly constructed oUser is kept. Its default
            // userType is then what every access-level comparison below uses.
            if (framework_library.utils.verifySession("user"))
                _tempUser = (oUser)Session["user"];

            // The setup code selects several client-specific branches below (SHOU-1, GLOB-1,
            // STUD-1). It is read once here, although the multirange branch calls ReturnSetup
            // again for each position it checks.
            oSetup _tempSetup = framework_business.handler.ReturnSetup(false);

            //Get our action types
            oSurfaceAction _surfaceActionDivide = new oSurfaceAction();
            oSurfaceAction _surfaceActionLookup = new oSurfaceAction();
            oSurfaceAction _surfaceActionSum = new oSurfaceAction();
            // All surface actions are scanned once. Calculation actions named Divide or Lookup and
            // the aggregate action named Sum are kept by their action text. If two records share a
            // name, the later one wins.
            foreach (oSurfaceAction _surfaceAction in framework_business.xData.GetTypedCollection("recId", typeof(oSurfaceAction), "", "pal_", false))
            {
                switch (_surfaceAction.actionType)
                {
                    case (int)pNums.SurfaceActionType.Calculation:
                        if (_surfaceAction.action == "Divide")
                            _surfaceActionDivide = _surfaceAction;
                        else if (_surfaceAction.action == "Lookup")
                            _surfaceActionLookup = _surfaceAction;
                        break;
                    case (int)pNums.SurfaceActionType.Aggregate:
                        if (_surfaceAction.action == "Sum")
                            _surfaceActionSum = _surfaceAction;
                        break;
                }
            }

            //Build required fields list, start at our parentId, use list to loop through our configured field record loop to set visibility/editability
            string usedParentIds = "";
            // usedParentIds is a pipe-framed list such as "|12||15|". Each field that ends up
            // holding a value appends "|parentId|" once. Searching for the framed form keeps
            // parent 1 from matching 12. expandableGroupIds collects comma-separated "tog" + field
            // name ids of the controlled reference groups that qualify for expansion.
            string expandableGroupIds = "";

            //Populate reference lookup fields first and maintain a list of controlled parent ids
            foreach (DataRow _dr in surfaceReferenceTable.Rows)
            {
                // Every column of every data row is visited. The column name is the only link
                // between data and config, so a column without an active config entry of the same
                // surfaceFieldName does nothing.
                foreach (DataColumn _dc in surfaceReferenceTable.Columns)
                {

                    //Make sure our current cached field exists
                    //If not exists, something is wrong, so skip our field
                    var current = queryable.Where(p => p.surfaceFieldName.Equals(_dc.ColumnName));

                    // Normally one config entry matches the column. If several share the name,
                    // each is processed in turn against the same cell.
                    foreach (oSurfaceField _surfaceField in current)
                    {
                        // Reference and header-tab fields own a wrapper named "divf" + name, which
                        // is shown when the user's userType is at least the field's accessLevel.
                        if (_surfaceField.surfaceFieldTypeId == (int)pNums.FieldType.R || _surfaceField.surfaceFieldTypeId == (int)pNums.FieldType.HeaderTab)
                        {
                            Control tdd = pnlSurfaceForm.FindControl("divf" + _surfaceField.surfaceFieldName);
                            if (tdd != null)
                            {
                                // Under SHOU-1 the two named wrappers are skipped here. The
                                // radio-list branch further down sets their visibility from that
                                // list's selection instead.
                                if (_tempSetup.code != "SHOU-1" || (_surfaceField.surfaceFieldName != "PatientInformation_EmployerDetailsInjuryonDuty" && _surfaceField.surfaceFieldName != "PatientInformation_MedicalAidIfapplicable"))
                                {
                                    // Under GLOB-1, header tabs stay hidden until the item's
                                    // wizard is completed, whatever the user's access level.
                                    if (_tempSetup.code == "GLOB-1" && _surfaceField.surfaceFieldTypeId == (int)pNums.FieldType.HeaderTab && !_surfaceItem.isWizardCompleted)
                                        tdd.Visible = false;
                                    else
                                        tdd.Visible = _tempUser.userType >= _surfaceField.accessLevel;
                                }
                            }
                        }

                        // readOnly is the value later given to each control's Enabled property, so
                        // true means editable. It starts true only when the field is neither
                        // read-only nor controlled. For example, isReadOnly=true and
                        // isControlled=false gives false, a locked control, on an existing
                        // completed item.
                        bool readOnly = !_surfaceField.isReadOnly && !_surfaceField.isControlled;

                        // For a new item, a clone, or an item whose wizard is not completed, every
                        // non-controlled field becomes editable, including one configured as
                        // read-only. Controlled fields keep the false computed above.
                        if ((isNew || this.IsClone || (!_surfaceItem.isWizardCompleted)))
                        {
                            if (!_surfaceField.isControlled)
                                readOnly = true;
                        }

                        // The stored type id is converted to the pNums.FieldType enum. Ids that
                        // match no case fall to default and leave their control untouched.
                        switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), _surfaceField.surfaceFieldTypeId))
                        {

                            // Reference fields act only as group headers. A controlled one is
                            // queued for expansion when its recId was already recorded as the
                            // parent of a filled field. Only children in columns processed before
                            // this one can count, because the check runs at this column.
                            case pNums.FieldType.R: //Reference
                                {
                                    if (_surfaceField.isControlled)
                                    {
                                        if (usedParentIds.Contains("|" + _surfaceField.recId + "|"))
                                        {
                                            // The first id is written without a leading comma, so
                                            // the list reads like "togA,togB".
                                            if (expandableGroupIds == string.Empty)
                                                expandableGroupIds = "tog" + _surfaceField.surfaceFieldName;
                                            else
                                                expandableGroupIds += ",tog" + _surfaceField.surfaceFieldName;
                                        }
                                    }
                                }
                                break;
                            // Reference text shows a title and a value drawn from another source
                            // instead of this row's own cell. When the field is configured
                            // read-only, its "srt" control is hidden and no lookup is made.
                            case pNums.FieldType.ReferenceText: //Reference text
                                {
                                    if (_surfaceField.isReadOnly)
                                    {
                                        Control srt = this.FindControl("srt" + _surfaceField.surfaceFieldName);
                                        if (srt != null)
                                            srt.Visible = false;
                                    }
                                    else
                                    {
                                    // Request Only
                                    bool relationalSourceAvailable = false;
                                    // Only the File branch sets relationalSourceAvailable. It
                                    // marks a value shown as a background image, so the value
                                    // label below is not overwritten. When nothing is found, title
                                    // and value stay empty and blank their labels.
                                    string relationalValue = "";
                                    string relationalTitle = "";

                                    // relationalSurface holds either the keyword "user", the
                                    // keyword "date", or a surface id as text. In the last case
                                    // relationalFields holds the recId of the source field.
                                    if (_surfaceField.relationalSurface == "user")
                                    {
                                        // The user shown is the last updater when updatedBy is
                                        // positive, otherwise the creator. When no user record
                                        // matches, the title and value stay empty.
                                        foreach (ovUserShared _user in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", (_surfaceItem.updatedBy > 0 ? _surfaceItem.updatedBy : _surfaceItem.createdBy).ToString(), "", "pal_", false))
                                        {
                                            relationalTitle = _surfaceField.surfaceFieldDisplay;
                                            relationalValue = _user.userDisplay;
                                        }
                                    }
                                    else if (_surfaceField.relationalSurface == "date")
                                    {
                                        // Dates not later than 1901-01-01 are treated here as not
                                        // set. The updated date is shown when set, otherwise the
                                        // created date, in the culture's short "g" date-and-time
                                        // pattern. If neither is set, the labels stay empty.
                                        if (_surfaceItem.dateCreated > new DateTime(1901, 1, 1) || _surfaceItem.dateUpdated > new DateTime(1901, 1, 1))
                                        {
                                            relationalTitle = _surfaceField.surfaceFieldDisplay;
                                            relationalValue = string.Format("{0:g}", (_surfaceItem.dateUpdated > new DateTime(1901, 1, 1) ? _surfaceItem.dateUpdated : _surfaceItem.dateCreated));
                                        }
                                    }
                                    else
                                    {
                                        // Source values are normally read for this same item. When
                                        // the relational surface is a different surface and this
                                        // control has a positive ParentSurfaceItemId, the parent's
                                        // id is used instead, so a child form can show values
                                        // stored on its parent.
                                        string recId = _surfaceItem.recId.ToString();

                                        //This is for if we need to get the parent recid rather, we will need to rework later to use source surface as well, but parent or child record is ok for now
                                        if (_surfaceField.relationalSurface != _surfaceItem.surfaceId.ToString() && this.ParentSurfaceItemId > 0)
                                            recId = this.ParentSurfaceItemId.ToString();

                                        // Loads the source field definition, then its stored
                                        // values for the chosen item. Each stored row overwrites
                                        // relationalValue, so with several rows the last one is
                                        // shown. Formatting follows the source field's type, not
                                        // this field's type.
                                        foreach (oSurfaceField _sourceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,recId", _surfaceField.relationalSurface.ToString() + "," + _surfaceField.relationalFields.ToString(), "", "pal_", false))
                                        {
                                            relationalTitle = _sourceField.surfaceFieldDisplay;
                                            foreach (oSurfaceFieldData sourceFieldValue in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", _surfaceField.relationalSurface.ToString() + "," + _surfaceField.relationalFields.ToString() + "," + recId, "", "pal_", false))
                                            {
                                                switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), _sourceField.surfaceFieldTypeId))
                                                {
                                                    case pNums.FieldType.Text:
                                                    case pNums.FieldType.Email:
                                                    case pNums.FieldType.Multirange:
                                                    case pNums.FieldType.MultipleSelectScroll:
                                                        // Text-like source types show their raw char value.
                                                        relationalValue = sourceFieldValue.surfaceFieldValueChar;
                                                        break;
                                                    case pNums.FieldType.WholeNumber:

                                                        // Whole numbers and currency show the stored number
                                                        // as text with no extra formatting.
                                                        relationalValue = sourceFieldValue.surfaceFieldValueNum.ToString();
                                                        break;

                                                    case pNums.FieldType.Currency:
                                                        relationalValue = sourceFieldValue.surfaceFieldValueDecimal.ToString();
                                                        break;
                                                    case pNums.FieldType.Date:
                                                        string datePattern = "dd/MM/yyyy";
                                                        // The pattern follows this reference field's
                                                        // surfaceDateTypeId, not the source field's.
                                                        // MonthYear shows month name and year, Year shows
                                                        // the year only, and anything else shows
                                                        // day/month/year.
                                                        if (_surfaceField.surfaceDateTypeId == (int)pNums.FieldDateType.MonthYear)
                                                            datePattern = "MMMM yyyy";
                                                        else if (_surfaceField.surfaceDateTypeId == (int)pNums.FieldDateType.Year)
                                                            datePattern = "yyyy";

                                                        relationalValue = sourceFieldValue.surfaceFieldValueDate.ToString(datePattern);

                                                        break;
                                                    // Picklist and radio values are stored as a lookup
                                                    // id, which is replaced by that lookup's display
                                                    // text. If no lookup has the id, the value stays
                                                    // empty.
                                                    case pNums.FieldType.Picklist:
                                                    case pNums.FieldType.RadioButtons:

                                                        relationalValue = "";
                                                        foreach (oSurfaceLookup _selection in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", sourceFieldValue.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                                        {
                                                            relationalValue = _selection.display;
                                                        }

                                                        break;
                                                    case pNums.FieldType.Checkbox:

                                                        // A checkbox source renders as the text Yes or No.
                                                        relationalValue = (sourceFieldValue.surfaceFieldValueBool) ? "Yes" : "No";
                                                        break;
                                                    case pNums.FieldType.Calculation:

                                                        relationalValue = "";

                                                        // A Lookup calculation is recomputed by
                                                        // CalculateLookup from a number in this form's data
                                                        // row. The column used is that of the field whose
                                                        // recId equals the source's actionSource, searched
                                                        // in this surface's config. That field must be
                                                        // WholeNumber or Currency and its cell must parse as
                                                        // a decimal; otherwise the value stays empty.
                                                        if (_sourceField.actionType == (int)pNums.SurfaceActionType.Calculation && _sourceField.action == _surfaceActionLookup.recId)
                                                        {
                                                            decimal lookupCalcValue = 0;
                                                            bool calcValueExists = false;

                                                            //Source field on the lookup, does it exist in the surface config
                                                            var lookupSourceField = queryable.Where(p => p.recId.Equals(_sourceField.actionSource));
                                                            foreach (oSurfaceField _lookupSource in lookupSourceField)
                                                            {
                                                                if (_lookupSource.surfaceFieldTypeId == (int)pNums.FieldType.WholeNumber ||
                                                                    _lookupSource.surfaceFieldTypeId == (int)pNums.FieldType.Currency)
                                                                {
                                                                    // Only the first WholeNumber or Currency match is
                                                                    // read. A cell that does not parse leaves
                                                                    // calcValueExists false, so CalculateLookup is not
                                                                    // called.
                                                                    calcValueExists = decimal.TryParse(_dr[_lookupSource.surfaceFieldName].ToString(), out lookupCalcValue);
                                                                    break;
                                                                }
                                                            }

                                                            if (calcValueExists)
                                                                relationalValue = CalculateLookup(_surfaceField, lookupCalcValue);
                                                        }
                                                        else
                                                        {
                                                            // Calculations other than Divide show the stored
                                                            // decimal, formatted. Divide calculations skip both
                                                            // branches here and reach the final else, which
                                                            // shows the stored char value.
                                                            if (_sourceField.actionType == (int)pNums.SurfaceActionType.Calculation && _sourceField.action != _surfaceActionDivide.recId)
                                                            {
                                                                //Dont do anything for divide, its handled elsewhere
                                                                relationalValue = framework_library.utils.returnFormattedDecimal(Convert.ToString(sourceFieldValue.surfaceFieldValueDecimal), false);

                                                                //Handle Age
                                                                foreach (oSurfaceAction _action in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", _sourceField.action.ToString(), "", "pal_", false))
                                                                {
                                                                    // For an Age action, the formatted decimal is
                                                                    // replaced by the whole years between the date
                                                                    // stored in the source item's actionSource field and
                                                                    // now. If no date is stored, the loop is left and
                                                                    // the formatted decimal stays.
                                                                    if (_action.action == "Age")
                                                                    {
                                                                        DateTime? dateOfBirt = null;

                                                                        foreach (oSurfaceFieldData dobData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID", _sourceField.surfaceId + "," + sourceFieldValue.surfaceItemId + "," + _sourceField.actionSource, "", "pal_", false))
                                                                        {
                                                                            dateOfBirt = dobData.surfaceFieldValueDate;
                                                                            break;
                                                                        }

                                                                        if (dateOfBirt == null)
                                                                            break;

                                                                        relationalValue = framework_library.utils.FormatAge(Convert.ToDateTime(dateOfBirt), DateTime.Now).years.ToString();
                                                                    }
                                                                    // Only the first action with that recId is examined.
                                                                    // The break after this loop leaves the switch over
                                                                    // the source type.
                                                                    break;
                                                                }
                                                                break;
                                                            }
                                                            else if (_sourceField.actionType == (int)pNums.SurfaceActionType.Aggregate && _sourceField.action == _surfaceActionSum.recId)
                                                            {
                                                                // For Sum aggregates, actionValue must parse as an
                                                                // integer id. It is passed with actionSource and the
                                                                // source item id to GetSurfaceAggregationSum, and
                                                                // the total is formatted. A non-numeric actionValue
                                                                // leaves the value empty.
                                                                int sourceId = 0;

                                                                if (int.TryParse(_sourceField.actionValue, out sourceId))
                                                                    relationalValue = framework_library.utils.returnFormattedDecimal(xData.GetSurfaceAggregationSum(sourceId, _sourceField.actionSource, sourceFieldValue.surfaceItemId, false).ToString(), false);
                                                            }
                                                            else
                                                                relationalValue = sourceFieldValue.surfaceFieldValueChar;
                                                        }

                                                        break;

                                                    case pNums.FieldType.Multicheckbox:
                                                        relationalValue = "";

                                                        // Multicheckbox values are separated by "~|~". Each
                                                        // part may carry extra text after "~R~", which is
                                                        // dropped here; the rest is used as a lookup id.
                                                        string[] clText = sourceFieldValue.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);

                                                        for (int j = 0; j < clText.Length; j++)
                                                        {
                                                            string dtv = clText[j];

                                                            string clTextV = "";

                                                            if (dtv.IndexOf("~R~") >= 0)
                                                                clTextV = dtv.Substring(0, dtv.IndexOf("~R~"));
                                                            else
                                                                clTextV = dtv;

                                                            // The display texts of all found lookups are joined
                                                            // with ", ". For example, "4~|~9~R~note" shows the
                                                            // display of lookup 4, a comma, then the display of
                                                            // lookup 9.
                                                            foreach (oSurfaceLookup _selection in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", clTextV, "", "pal_", false))
                                                            {
                                                                if (relationalValue == string.Empty)
                                                                    relationalValue = _selection.display;
                                                                else
                                                                    relationalValue += ", " + _selection.display;
                                                            }
                                                        }

                                                        break;


                                                    case pNums.FieldType.File:

                                                        // The image div is named after this reference field
                                                        // plus "Div". The source field's name is not used
                                                        // for it.
                                                        System.Web.UI.HtmlControls.HtmlGenericControl divs = (System.Web.UI.HtmlControls.HtmlGenericControl)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "Div");
                                                        // The placeholder is set first and then overwritten
                                                        // with the uploaded file path when a file name is
                                                        // stored.
                                                        if (divs != null)
                                                        {
                                                            string l_DefaultImage = "/images/placeholder.png";


                                                            divs.Style.Add("background-image", "url(" + l_DefaultImage + ")");
                                                        }

                                                        if (divs != null && !string.IsNullOrEmpty(sourceFieldValue.surfaceFieldValueChar))
                                                        {
                                                            string l_FilePath = "/upload/surface/" + sourceFieldValue.surfaceFieldValueChar;

                                                            divs.Style.Add("background-image", "url(" + l_FilePath + ")");
                                                        }

                                                        // Set even when no file is stored or the div is
                                                        // missing, so the value label keeps whatever text it
                                                        // had rather than showing an empty value.
                                                        relationalSourceAvailable = true;

                                                        break;

                                                    case pNums.FieldType.SubSurfaceAttachment:

                                                        // Attachments are bound for the item id chosen above
                                                        // (own or parent), only when that id parses to a
                                                        // positive number and the "Labelf" + "Attachments"
                                                        // element exists.
                                                        System.Web.UI.HtmlControls.HtmlGenericControl lblAttachments = (System.Web.UI.HtmlControls.HtmlGenericControl)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "Labelf" + "Attachments");

                                                        int _relationalItemId = 0;

                                                        int.TryParse(recId, out _relationalItemId);

                                                        if (lblAttachments != null && _relationalItemId > 0)
                                                            BindAttachments(_relationalItemId, lblAttachments, _sourceField.surfaceFieldName);

                                                        break;

                                                    case pNums.FieldType.SubSurfaceNote:
                                                        // Notes follow the same rule as attachments, using
                                                        // the "Labelf" + "Notes" element and the same chosen
                                                        // item id.
                                                        System.Web.UI.HtmlControls.HtmlGenericControl lblNotes = (System.Web.UI.HtmlControls.HtmlGenericControl)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "Labelf" + "Notes");

                                                        int _relationalNotesItemId = 0;

                                                        int.TryParse(recId, out _relationalNotesItemId);

                                                        if (lblNotes != null && _relationalNotesItemId > 0)
                                                            BindNotes(_relationalNotesItemId, lblNotes, _sourceField.surfaceFieldName);

                                                        break;

                                                }
                                            }
                                        }
                                    }

                                    // The title goes to "lbl" + name + "Label" as is. The value
                                    // goes to "lbl" + name + "Value" HTML-encoded, since it may be
                                    // free text stored on another item.
                                    Label l_Label = (Label)pnlSurfaceForm.FindControl("lbl" + _surfaceField.surfaceFieldName + "Label");

                                    if (l_Label != null)
                                        l_Label.Text = relationalTitle;

                                    if (!relationalSourceAvailable)
                                    {

                                        Label l_Valuelabel = (Label)pnlSurfaceForm.FindControl("lbl" + _surfaceField.surfaceFieldName + "Value");

                                        if (l_Valuelabel != null)
                                            l_Valuelabel.Text = HttpUtility.HtmlEncode(relationalValue);
                                    }
                                    }
                                    usedParentIds = (usedParentIds ?? "");
                                }
                                break;


                            case pNums.FieldType.Text: //Text
                                TextBox txtBox = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                                if (txtBox != null)
                                {
                                    // Text fields show the cell's string. A non-empty value marks
                                    // the field's parent as used; most input branches below repeat
                                    // this step with their own test for a value.
                                    txtBox.Text = "";

                                    txtBox.Text = _dr[_surfaceField.surfaceFieldName].ToString();

                                    txtBox.Enabled = readOnly;

                                    if (txtBox.Text != "" && !usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                        usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                }
                                break;

                            case pNums.FieldType.WholeNumber: //Numeric
                                TextBox numBox = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                                if (numBox != null)
                                {
                                    // A controlled whole number is seeded with controlledValue
                                    // plus one and locked. For example, "7" shows 8, and a
                                    // non-numeric or empty value shows 1.
                                    if (_surfaceField.isControlled)
                                    {
                                        int calcd = 0;
                                        int.TryParse(_surfaceField.controlledValue, out calcd);
                                        calcd = calcd + 1;
                                        numBox.Enabled = false;
                                        numBox.Text = calcd.ToString();
                                    }
                                    else
                                        numBox.Text = "";

                                    // The seed is replaced except when cloning a controlled field.
                                    // Sum aggregate fields show the floor of the aggregated total
                                    // (12.9 shows 12), and all others show the cell value. So the
                                    // controlledValue + 1 seed survives only on clones.
                                    if (!IsClone || (IsClone && !_surfaceField.isControlled))
                                    {

                                        if (_surfaceField.actionType == (int)pNums.SurfaceActionType.Aggregate && _surfaceField.action == _surfaceActionSum.recId)
                                        {
                                            int sourceId = 0;

                                            if (int.TryParse(_surfaceField.actionValue, out sourceId))
                                            {
                                                decimal sumDecimal = xData.GetSurfaceAggregationSum(sourceId, _surfaceField.actionSource, _surfaceItem.recId, false);

                                                numBox.Text = (Math.Floor(sumDecimal)).ToString();
                                            }
                                        }
                                        else
                                            numBox.Text = _dr[_surfaceField.surfaceFieldName].ToString();
                                    }

                                    // Sum aggregates are always locked. Other numbers follow
                                    // readOnly, which is false for controlled fields, so those
                                    // also stay locked.
                                    if (_surfaceField.actionType == (int)pNums.SurfaceActionType.Aggregate && _surfaceField.action == _surfaceActionSum.recId)
                                        numBox.Enabled = false;
                                    else
                                        numBox.Enabled = readOnly;

                                    // A number counts as a value whenever the box is not empty, so
                                    // a stored 0 also marks the parent as used.
                                    if (numBox.Text != "" && !usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                        usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                }
                                break;

                            case pNums.FieldType.Currency: //Currency txtSQLDecimal
                                TextBox decBox = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                                if (decBox != null)
                                {
                                    decBox.Text = "";
                                    // Under setup STUD-1, a currency field whose display starts
                                    // with "Portion of Total Monthly Income" is filled by a stored
                                    // procedure called with this surface id and SurfaceAppItemId.
                                    // The first cell of the first row is formatted. With no app
                                    // item, or an empty result, the box stays empty.
                                    if (_tempSetup.code == "STUD-1" && _surfaceField.surfaceFieldDisplay.StartsWith("Portion of Total Monthly Income"))
                                    {
                                        if (this.SurfaceAppItemId != 0)
                                        {
                                            List<oDynamicParam> parameters = new List<oDynamicParam>();

                                            oDynamicParam parameter = new oDynamicParam();
                                            parameter.paramDisplayName = "surfaceId";
                                            parameter.paramObject = _surfaceItem.surfaceId;
                                            parameters.Add(parameter);

                                            oDynamicParam parameter1 = new oDynamicParam();
                                            parameter1.paramDisplayName = "surfaceItemId";
                                            parameter1.paramObject = this.SurfaceAppItemId;
                                            parameters.Add(parameter1);

                                            DataTable dtc = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_STUD1_CalculatePortionOfTotalMonthlyIncome", parameters, "pal_", false);

                                            if (dtc != null && dtc.Rows.Count > 0)
                                                decBox.Text = framework_library.utils.returnFormattedDecimal(dtc.Rows[0][0].ToString(), false);
                                        }
                                    }
                                    else if (_surfaceField.actionType == (int)pNums.SurfaceActionType.Aggregate && _surfaceField.action == _surfaceActionSum.recId)
                                    {
                                        // For Sum aggregates, actionValue must parse as an integer
                                        // id. Otherwise the box keeps the empty text set above.
                                        int sourceId = 0;

                                        if (int.TryParse(_surfaceField.actionValue, out sourceId))
                                        {
                                            decimal sumDecimal = xData.GetSurfaceAggregationSum(sourceId, _surfaceField.actionSource, _surfaceItem.recId, false);

                                            decBox.Text = framework_library.utils.returnFormattedDecimal(Convert.ToString(sumDecimal), false);
                                        }
                                    }
                                    else
                                        decBox.Text = framework_library.utils.returnFormattedDecimal(Convert.ToString(_dr[_surfaceField.surfaceFieldName]), false);

                                    // Sum results are locked; other currency fields follow
                                    // readOnly.
                                    if (_surfaceField.actionType == (int)pNums.SurfaceActionType.Aggregate && _surfaceField.action == _surfaceActionSum.recId)
                                        decBox.Enabled = false;
                                    else
                                        decBox.Enabled = readOnly;

                                    if (decBox.Text != "" && !usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                        usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                }
                                break;

                            case pNums.FieldType.Picklist: //Picklist
                                DropDownList dd = (DropDownList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                // The optional reason box and its validator are found by the
                                // "reason" and "req" prefixes. Either may be missing.
                                TextBox reason = (TextBox)pnlSurfaceForm.FindControl("reason" + _surfaceField.surfaceFieldName);
                                RequiredFieldValidator req = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + _surfaceField.surfaceFieldName);

                                if (reason != null)
                                    reason.Text = "";

                                if (dd != null)
                                {
                                    // The selection is cleared before binding, so only stored data
                                    // decides what ends up selected.
                                    dd.SelectedIndex = -1;

                                    // A relationalObject names a type in the assembly that defines
                                    // oModule. The module row with that objectName supplies the
                                    // value and display column names, and every record of that
                                    // type is loaded. If several module rows match, the last one's
                                    // settings are used.
                                    if (_surfaceField.relationalObject.Length > 0 && _surfaceField.relationalObject != "0")
                                    {
                                        Type relationType = typeof(oModule).Assembly.GetType(_surfaceField.relationalObject);

                                        foreach (DataRow row in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", _surfaceField.relationalObject, "", "pal_", false).Rows)
                                        {
                                            DataTable rolesTable = xData.GetTypedByCriteriaSpecificTable("recId", relationType, "", "", "", "pal_", false);
                                            dd.DataSource = rolesTable;
                                            dd.DataValueField = row["valueField"].ToString();
                                            dd.DataTextField = row["displayField"].ToString();
                                        }

                                        dd.DataBind();
                                        // An empty bound list gets a "No available items" entry
                                        // with value "0", and readOnly is set false so the
                                        // picklist ends up locked. Otherwise a "Select" entry with
                                        // value "0" goes first; a selected value of "0" later
                                        // counts as no value.
                                        if (dd.Items.Count == 0)
                                        {
                                            readOnly = false;
                                            dd.Items.Insert(0, new ListItem("No available items", "0"));
                                        }
                                        else
                                            dd.Items.Insert(0, new ListItem("Select", "0"));

                                    }

                                    // Stored data for this field on this item. Relational
                                    // picklists keep the chosen value in surfaceFieldValueChar and
                                    // stop at the first row whose value exists in the list. Lookup
                                    // picklists select by surfaceFieldLookupID and use only the
                                    // first row.
                                    ArrayList _fieldData = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceField.recId + "," + _surfaceItem.recId, "", "pal_", false);

                                    if (_fieldData.Count > 0)
                                    {
                                        foreach (oSurfaceFieldData fieldDataItem in _fieldData)
                                        {
                                            if (_surfaceField.relationalObject.Length > 0 && _surfaceField.relationalObject != "0")
                                            {
                                                if (dd.Items.FindByValue(fieldDataItem.surfaceFieldValueChar.ToString()) != null)
                                                {
                                                    dd.SelectedValue = fieldDataItem.surfaceFieldValueChar.ToString();
                                                    break;
                                                }
                                            }
                                            else
                                            {

                                                if (dd.Items.FindByValue(fieldDataItem.surfaceFieldLookupID.ToString()) != null)
                                                    dd.SelectedValue = fieldDataItem.surfaceFieldLookupID.ToString();

                                                if (reason != null)
                                                {
                                                    // The stored char value of a lookup picklist is the
                                                    // reason text entered for that choice.
                                                    reason.Text = fieldDataItem.surfaceFieldValueChar;
                                                    if (dd != null)
                                                    {
                                                        // The reason box is shown when the selected lookup's
                                                        // category has any entry that wants a reason. It is
                                                        // enabled only when the selected entry itself wants
                                                        // one, and then the validator is pointed at it.
                                                        // Otherwise it is disabled and its text cleared.
                                                        // Only the first lookup with that id is used.
                                                        foreach (oSurfaceLookup _selection in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", fieldDataItem.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                                        {
                                                            ArrayList categories = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", _selection.categoryId + ",1", "", "pal_", false);

                                                            if (categories != null && categories.Count > 0)
                                                            {
                                                                reason.Visible = true;
                                                                if (_selection.wantsReason)
                                                                {

                                                                    reason.Enabled = true;
                                                                    if (req != null)
                                                                        req.ControlToValidate = reason.ID;
                                                                }
                                                                else
                                                                {
                                                                    reason.Enabled = false;
                                                                    reason.Text = "";
                                                                }
                                                            }
                                                            else
                                                                reason.Visible = false;

                                                            break;
                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no stored data, the reason box starts disabled. It
                                        // is visible only if the field's configured lookup
                                        // category has any entry that wants a reason.
                                        if (reason != null)
                                        {
                                            reason.Enabled = false;

                                            ArrayList categories = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", _surfaceField.lookupCategory + ",1", "", "pal_", false);
                                            if (categories != null && categories.Count > 0)
                                                reason.Visible = true;
                                            else
                                                reason.Visible = false;
                                        }
                                    }

                                    // Enabled is set after binding and selecting. A locked
                                    // picklist also locks its reason box, so neither can be
                                    // edited.
                                    dd.Enabled = readOnly;

                                    // if user isnt allowed to edit the picklist, make sure they cant edit other functionality of the picklist
                                    if (reason != null && !dd.Enabled)
                                        reason.Enabled = false;

                                    // The field with this exact name also runs SetPatientType
                                    // after its value is loaded.
                                    if (_surfaceField.surfaceFieldName == "PatientType_PatientType_PatientType")
                                        SetPatientType("PatientType_PatientType_PatientType");

                                    // The "Select" or "No available items" entry, both valued "0",
                                    // does not mark the parent as used.
                                    if (dd.SelectedItem != null && dd.SelectedIndex != -1)
                                    {
                                        if (dd.SelectedValue != "0" && !usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                            usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                    }

                                    // Picklists that post back control other parts of the form, so
                                    // their toggle visibility is applied now from the loaded
                                    // selection.
                                    if (dd.AutoPostBack)
                                        SetToggleViewActionVisibilityPicklist(dd);
                                }
                                break;

                            case pNums.FieldType.MultipleSelectScroll: //Multipick

                                ListBox lb = (ListBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (lb != null)
                                {
                                    // Relational binding works as for picklists, but no "Select"
                                    // entry is added.
                                    if (_surfaceField.relationalObject.Length > 0 && _surfaceField.relationalObject != "0")
                                    {
                                        Type relationType = typeof(oModule).Assembly.GetType(_surfaceField.relationalObject);

                                        foreach (DataRow row in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", _surfaceField.relationalObject, "", "pal_", false).Rows)
                                        {
                                            DataTable tbl = xData.GetTypedByCriteriaSpecificTable("recId", relationType, "", "", "", "pal_", false);

                                            lb.DataSource = tbl;
                                            lb.DataValueField = row["valueField"].ToString();
                                            lb.DataTextField = row["displayField"].ToString();
                                        }

                                        lb.DataBind();
                                    }

                                    lb.ClearSelection();

                                    // Stored multiple selections are comma-separated values. For
                                    // example, "3,8" selects the items valued 3 and 8; values not
                                    // in the list are ignored, and each value selects at most one
                                    // item.
                                    string[] ddText = _dr[_surfaceField.surfaceFieldName].ToString().Split(',');

                                    for (int j = 0; j < ddText.Length; j++)
                                    {
                                        var d = ddText[j];

                                        foreach (ListItem itm in lb.Items)
                                        {
                                            if (itm.Value == d)
                                            {
                                                itm.Selected = true;
                                                break;
                                            }
                                        }
                                    }

                                    // The list counts as holding a value when at least one item
                                    // ends up selected.
                                    lb.Enabled = readOnly;

                                    if (lb.GetSelectedIndices().Count() > 0)
                                    {
                                        if (!usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                            usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                    }
                                }
                                break;

                            case pNums.FieldType.Date: //Date
                                TextBox log = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (log != null)
                                {
                                    // The format follows surfaceDateTypeId: MonthYear shows month
                                    // name and year, Year shows the year only, and anything else
                                    // shows day/month/year.
                                    string dateFormat = "dd/MM/yyyy";
                                    if (_surfaceField.surfaceDateTypeId == (int)pNums.FieldDateType.MonthYear)
                                        dateFormat = "MMMM yyyy";
                                    else if (_surfaceField.surfaceDateTypeId == (int)pNums.FieldDateType.Year)
                                        dateFormat = "yyyy";

                                    // The default (today, the configured defaultValue, or empty)
                                    // survives only on a clone of a default-to-current field.
                                    // Otherwise the cell value replaces it below.
                                    if (_surfaceField.defaultToCurrent)
                                        log.Text = DateTime.Now.ToString(dateFormat);
                                    else if (_surfaceField.defaultValue != "")
                                        log.Text = _surfaceField.defaultValue;
                                    else
                                        log.Text = "";

                                    if (!IsClone || (IsClone && !_surfaceField.defaultToCurrent))
                                    {
                                        log.Text = _dr[_surfaceField.surfaceFieldName].ToString();

                                        // The parent is marked used only by a date that differs
                                        // from today and from the item's creation date in this
                                        // format, and is not 1900-01-01. Dates that match those
                                        // defaults do not expand a group.
                                        if (log.Text != "" && log.Text != DateTime.Now.ToString(dateFormat))
                                            if (log.Text != _surfaceItem.dateCreated.ToString(dateFormat))

                                                if (DateTime.Parse(framework_library.utils.fixDate(_dr[_surfaceField.surfaceFieldName].ToString())) != DateTime.Parse("1900/01/01") && !usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                                usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";

                                        // A stored 1900-01-01 is shown as an empty box. fixDate is
                                        // applied to the cell before it is parsed.
                                        if (DateTime.Parse(framework_library.utils.fixDate(_dr[_surfaceField.surfaceFieldName].ToString())) == DateTime.Parse("1900/01/01"))
                                            log.Text = "";
                                    }

                                    log.Enabled = readOnly;
                                }
                                break;

                            case pNums.FieldType.Checkbox: //Checkbox
                                CheckBox chkBox = (CheckBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (chkBox != null)
                                {
                                    // "yes" and "true" in any letter case, or "1", tick the box.
                                    // Anything else, including an empty cell, leaves it unticked.
                                    string isChecked = _dr[_surfaceField.surfaceFieldName].ToString();
                                    chkBox.Checked = false;
                                    if (isChecked.ToLower() == "yes" || isChecked == "1" || isChecked.ToLower() == "true")
                                        chkBox.Checked = true;

                                    chkBox.Enabled = readOnly;

                                    if (chkBox.Checked)
                                    {
                                        if (!usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                            usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                    }
                                }
                                break;

                            case pNums.FieldType.SubSurfaceGrid: //grid

                                // A grid field has a container "div" + name and optional grid and
                                // compare panels, named by this field's surfaceId and name.
                                // Without the container, nothing in this branch runs.
                                HtmlControl divMain = (HtmlControl)pnlSurfaceForm.FindControl("div" + _surfaceField.surfaceFieldName);

                                Panel pnlChildSurfaceGrid = null;

                                if (pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + _surfaceField.surfaceId + "_" + _surfaceField.surfaceFieldName) != null)
                                    pnlChildSurfaceGrid = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + _surfaceField.surfaceId + "_" + _surfaceField.surfaceFieldName);

                                Panel pnlChildSurfaceCompare = null;

                                if (pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + _surfaceField.surfaceId + "_" + _surfaceField.surfaceFieldName) != null)
                                    pnlChildSurfaceCompare = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + _surfaceField.surfaceId + "_" + _surfaceField.surfaceFieldName);

                                if (divMain != null)
                                {
                                    DataTable tblSub = new DataTable();


                                    int surfaceId = 0;

                                    oSurface _surface = new oSurface();
                                    // A grid field's relationalSurface holds the child surface's
                                    // name, and the first surface with that name is used. When
                                    // none exists, the break leaves the switch and the grid stays
                                    // unbound.
                                    foreach (oSurface _subSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", _surfaceField.relationalSurface, "", "pal_", false))
                                    {
                                        surfaceId = _subSurface.recId;
                                        _surface = _subSurface;
                                        break;

                                    }

                                    if (surfaceId <= 0)
                                        break;

                                    // relationalValues holds the parent field id that links the
                                    // child rows. A non-numeric value gives 0.
                                    int parentFieldId = 0;
                                    int.TryParse(_surfaceField.relationalValues, out parentFieldId);

                                    // Controlled grids load a summarized child dataset. Others
                                    // load the child rows for SurfaceAppItemId; if none exist and
                                    // the field is defaultToCurrent, the rows for item 0 and field
                                    // 0 are loaded instead.
                                    if (_surfaceField.isControlled)
                                        tblSub = xData.GetChildSurfaceQueryDataSummarized(surfaceId, this.SurfaceAppItemId, parentFieldId, false);
                                    else
                                    {
                                        tblSub = xData.GetChildSurfaceQueryData(surfaceId, this.SurfaceAppItemId, parentFieldId, false);

                                        if (tblSub.Rows.Count == 0 && _surfaceField.defaultToCurrent || (this.SurfaceAppItemId == 0 && _surfaceField.defaultToCurrent && tblSub.Rows.Count > 0))
                                        {
                                            if (tblSub.Rows.Count == 0)
                                                tblSub = xData.GetChildSurfaceQueryData(surfaceId, 0, 0, false);
                                        }
                                    }

                                    if (pnlChildSurfaceGrid != null)
                                    {
                                        Repeater repeater1 = null;

                                        // Only direct children of the grid panel are searched for
                                        // a Repeater. SetAggregates runs on the child table before
                                        // each repeater is bound.
                                        foreach (var c in pnlChildSurfaceGrid.Controls)
                                        {
                                            if (c.GetType() == typeof(Repeater))
                                            {
                                                repeater1 = (Repeater)c;
                                                SetAggregates(tblSub, surfaceId);

                                                repeater1.DataSource = tblSub;
                                                repeater1.DataBind();
                                            }
                                        }

                                        // A comparable grid binds its compare dropdowns, then
                                        // shows the compare panel and hides the grid panel.
                                        if (_surfaceField.isComparable && pnlChildSurfaceCompare != null)
                                        {
                                            BindCompareDropdowns(_surface, _surfaceField.surfaceFieldName);

                                            pnlChildSurfaceCompare.Visible = true;

                                            pnlChildSurfaceGrid.Visible = false;
                                        }
                                        else if (repeater1 != null && repeater1.Items.Count > 0 && tblSub.Rows.Count > 0 && tblSub.Columns["itemId"] != null && _surfaceField.isReadOnly == false && _surfaceField.isControlled == false)
                                        {
                                            // Applies to an editable, uncontrolled grid with at
                                            // least one bound item and an itemId column. Only the
                                            // first grid option of the child surface is checked;
                                            // if it allows Tag editing, the first repeater item is
                                            // opened through EditChild with the itemId of the
                                            // first table row.
                                            foreach (oSurfaceGridOptions _gridOptionObj in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", _surface.recId.ToString(), "", "pal_", false))
                                            {
                                                if (_gridOptionObj.allowEdit == true && _gridOptionObj.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.Tag) //in case theres no editButton field
                                                {
                                                    int l_ItemID = int.Parse(tblSub.Rows[0]["itemId"].ToString());

                                                    RepeaterItem item = repeater1.Items[0];

                                                    EditChild(l_ItemID, item, false);
                                                }

                                                break;

                                            }

                                        }
                                    }
                                }
                                break;

                            case pNums.FieldType.RadioButtons: //Radio Buttons
                                RadioButtonList radio = (RadioButtonList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                TextBox reason2 = (TextBox)pnlSurfaceForm.FindControl("reason" + _surfaceField.surfaceFieldName);
                                RequiredFieldValidator req2 = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + _surfaceField.surfaceFieldName);

                                if (radio != null)
                                {
                                    // The list selection and the reason box are reset before
                                    // stored data is applied. The reason box is visible only when
                                    // the field's lookup category has an entry that wants a
                                    // reason.
                                    radio.SelectedIndex = -1;

                                    if (reason2 != null)
                                    {
                                        reason2.Text = "";
                                        reason2.Enabled = false;
                                        reason2.Visible = false;

                                        ArrayList categories = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", _surfaceField.lookupCategory + ",1", "", "pal_", false);
                                        if (categories != null && categories.Count > 0)
                                            reason2.Visible = true;
                                        else
                                            reason2.Visible = false;
                                    }

                                    // Only the stored row whose surfaceFieldID equals this field
                                    // is used, and the loop stops after it. A lookup id of 0
                                    // selects nothing and leaves the reason box as reset.
                                    ArrayList _fieldData = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceField.recId + "," + _surfaceItem.recId, "", "pal_", false);
                                    if (_fieldData.Count > 0)
                                    {
                                        foreach (oSurfaceFieldData fieldDataItem in _fieldData)
                                        {
                                            if (_surfaceField.recId == fieldDataItem.surfaceFieldID)
                                            {
                                                if (fieldDataItem.surfaceFieldLookupID.ToString() != "0")
                                                {
                                                    if (radio.Items.FindByValue(fieldDataItem.surfaceFieldLookupID.ToString()) != null)
                                                        radio.SelectedValue = fieldDataItem.surfaceFieldLookupID.ToString();

                                                    // For the radio list with this ID, the two "divf"
                                                    // wrappers are toggled. The employer-details wrapper
                                                    // shows only when the selected text is "Yes", and
                                                    // the medical-aid wrapper shows otherwise. Both
                                                    // update panels are refreshed so a partial postback
                                                    // redraws them.
                                                    if(radio.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                                                    {
                                                        Control ctrl = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                                        if (ctrl != null)
                                                            ctrl.Visible = radio.SelectedItem != null && radio.SelectedItem.Text == "Yes";

                                                        Control ctrl2 = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                                        if (ctrl2 != null)
                                                            ctrl2.Visible = !(radio.SelectedItem != null && radio.SelectedItem.Text == "Yes");

                                                        UpdatePanel up = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                                        if (up != null)
                                                            up.Update();

                                                        UpdatePanel up2 = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                                        if (up2 != null)
                                                            up2.Update();

                                                    }

                                                    // The reason box gets the stored char value and
                                                    // follows the same lookup-category rule as
                                                    // picklists. Its validator is pointed at it and
                                                    // enabled only when the field is required; otherwise
                                                    // the validator is disabled.
                                                    if (reason2 != null)
                                                    {
                                                        reason2.Text = "";
                                                        reason2.Text = fieldDataItem.surfaceFieldValueChar;

                                                        foreach (oSurfaceLookup _selection in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", fieldDataItem.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                                        {
                                                            ArrayList categories = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", _selection.categoryId + ",1", "", "pal_", false);

                                                            if (categories != null && categories.Count > 0)
                                                            {
                                                                reason2.Visible = true;
                                                                if (_selection.wantsReason)
                                                                {

                                                                    reason2.Enabled = true;
                                                                    if (req2 != null)
                                                                        if (_surfaceField.required)
                                                                        {
                                                                            {
                                                                                req2.ControlToValidate = reason2.ID;
                                                                                req2.Enabled = true;
                                                                            }
                                                                        }
                                                                        else
                                                                            req2.Enabled = false;
                                                                }
                                                                else
                                                                    reason2.Enabled = false;
                                                            }
                                                            else
                                                                reason2.Visible = false;

                                                        }
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no stored data, the same named radio list falls
                                        // back to hiding the employer wrapper and showing the
                                        // medical-aid wrapper, and refreshes both panels.
                                        if (radio.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                                        {
                                            Control ctrl = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                            if (ctrl != null)
                                                ctrl.Visible = false;

                                            Control ctrl2 = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                            if (ctrl2 != null)
                                                ctrl2.Visible = true;

                                            UpdatePanel up = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                            if (up != null)
                                                up.Update();

                                            UpdatePanel up2 = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                            if (up2 != null)
                                                up2.Update();
                                        }
                                    }

                                    // Toggle visibility is applied before Enabled is set. A locked
                                    // radio list then also locks its reason box.
                                    if (radio.AutoPostBack)
                                        SetToggleViewActionVisibilityRadioButtonList(radio);

                                    radio.Enabled = readOnly;

                                    if (reason2 != null && !radio.Enabled)
                                        reason2.Enabled = false;

                                    // Any selected item marks the parent as used, regardless of
                                    // its value.
                                    if (radio.SelectedItem != null)
                                    {
                                        if (!usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                            usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                    }
                                }
                                break;

                            case pNums.FieldType.Email: //Email
                                TextBox email = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (email != null)
                                {
                                    email.Text = "";
                                    // Email fields behave like text fields: the cell's string,
                                    // readOnly for Enabled, and a non-empty value marks the
                                    // parent.
                                    email.Text = _dr[_surfaceField.surfaceFieldName].ToString();
                                    email.Enabled = readOnly;

                                    if (email.Text != "" && !usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                        usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                }
                                break;

                            case pNums.FieldType.Calculation: //Calculated field
                                TextBox calc = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                                if (calc != null)
                                {
                                    // The box starts empty. Each branch below fills it only when
                                    // its source is found, so a missing source leaves it blank
                                    // rather than stale.
                                    calc.Text = "";

                                    // A Lookup calculation is recomputed from the number in the
                                    // column of the field named by actionSource. That field must
                                    // be WholeNumber or Currency in this surface's config, and its
                                    // cell must parse as a decimal.
                                    if (_surfaceField.actionType == (int)pNums.SurfaceActionType.Calculation && _surfaceField.action == _surfaceActionLookup.recId)
                                    {
                                        decimal lookupCalcValue = 0;
                                        bool calcValueExists = false;

                                        //Source field on the lookup, does it exist in the surface config
                                        var lookupSourceField = queryable.Where(p => p.recId.Equals(_surfaceField.actionSource));
                                        foreach (oSurfaceField _lookupSource in lookupSourceField)
                                        {
                                            if (_lookupSource.surfaceFieldTypeId == (int)pNums.FieldType.WholeNumber ||
                                                _lookupSource.surfaceFieldTypeId == (int)pNums.FieldType.Currency)
                                            {
                                                calcValueExists = decimal.TryParse(_dr[_lookupSource.surfaceFieldName].ToString(), out lookupCalcValue);
                                                break;
                                            }
                                        }

                                        if (calcValueExists)
                                            calc.Text = CalculateLookup(_surfaceField, lookupCalcValue);
                                    }
                                    else if (_surfaceField.actionType == (int)pNums.SurfaceActionType.Aggregate && _surfaceField.action == _surfaceActionSum.recId)
                                    {
                                        // For Sum aggregates, actionValue must parse as an integer
                                        // id. The aggregated total for this item is formatted into
                                        // the box.
                                        int sourceId = 0;

                                        if (int.TryParse(_surfaceField.actionValue, out sourceId))
                                        {
                                            decimal sumDecimal = xData.GetSurfaceAggregationSum(sourceId, _surfaceField.actionSource, _surfaceItem.recId, false);
                                            calc.Text = framework_library.utils.returnFormattedDecimal(sumDecimal.ToString(), false);
                                        }
                                    }
                                    else
                                    {
                                        // Divide results are not recomputed here; the stored cell
                                        // value is shown.
                                        if (_surfaceField.actionType == (int)pNums.SurfaceActionType.Calculation && _surfaceField.action == _surfaceActionDivide.recId)
                                        {
                                            calc.Text = _dr[_surfaceField.surfaceFieldName].ToString();
                                        }
                                        else if (_surfaceField.actionType == (int)pNums.SurfaceActionType.Calculation && _surfaceField.action != _surfaceActionDivide.recId)
                                        {
                                            // Other calculations look up their action. For Age,
                                            // the box shows whole years between the date stored in
                                            // this item's actionSource field and now. For example,
                                            // a date of birth eleven years and some months back
                                            // shows 11. Without a stored date the box stays empty.
                                            foreach (oSurfaceAction _action in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", _surfaceField.action.ToString(), "", "pal_", false))
                                            {
                                                if (_action.action == "Age")
                                                {
                                                    DateTime? dateOfBirt = null;

                                                    foreach (oSurfaceFieldData dobData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID", _surfaceField.surfaceId + "," + _surfaceItem.recId + "," + _surfaceField.actionSource, "", "pal_", false))
                                                    {
                                                        dateOfBirt = dobData.surfaceFieldValueDate;
                                                        break;
                                                    }

                                                    if (dateOfBirt == null)
                                                        break;

                                                    oAge age = framework_library.utils.FormatAge(Convert.ToDateTime(dateOfBirt), DateTime.Now);

                                                    calc.Text = age.years.ToString();
                                                    calc.Enabled = false;
                                                }
                                                break;
                                            }
                                        }
                                        else if (_dr[_surfaceField.surfaceFieldName].ToString() != string.Empty)
                                        {
                                            // Fields whose actionType is neither Calculation nor
                                            // Sum show any stored cell value.
                                            calc.Text = _dr[_surfaceField.surfaceFieldName].ToString();
                                        }
                                    }

                                    // Check if file number
                                    if (_surfaceField.actionType == (int)pNums.SurfaceActionType.SurfaceItemCode && calc.Text == "")
                                    {
                                        // An empty SurfaceItemCode field asks
                                        // sp_GetNextSurfaceItemCodeByUserId for the next code for
                                        // the session user, using id 0 when there is none. A
                                        // result of "-1" or no rows leaves the box empty.
                                        int userId = 0;

                                        if (framework_library.utils.verifySession("user"))
                                            userId = ((oUser)Session["user"]).recId;

                                        List<oDynamicParam> _params = new List<oDynamicParam>();
                                        oDynamicParam param = new oDynamicParam();
                                        param.paramDisplayName = "userId";
                                        param.paramObject = userId;

                                        _params.Add(param);

                                        DataTable surfaceItmeCodeTable = xData.GetTypedTableByProc("recId", typeof(oSurfaceItemCode),
                                            "sp_GetNextSurfaceItemCodeByUserId", _params, "pal_", false);

                                        if (surfaceItmeCodeTable.Rows.Count > 0)
                                        {
                                            calc.Text = surfaceItmeCodeTable.Rows[0].Field<string>(0);

                                            if (calc.Text == "-1")
                                                calc.Text = "";
                                        }
                                        else
                                            calc.Text = "";
                                    }

                                    // Divide, Lookup and Sum results are always locked. Every
                                    // other calculation, Age included, ends up following readOnly,
                                    // because this assignment runs after the Age branch set
                                    // Enabled.
                                    if (_surfaceField.actionType == (int)pNums.SurfaceActionType.Calculation && (_surfaceField.action == _surfaceActionDivide.recId || _surfaceField.action == _surfaceActionLookup.recId) || _surfaceField.actionType == (int)pNums.SurfaceActionType.Aggregate && _surfaceField.action == _surfaceActionSum.recId)
                                        calc.Enabled = false;
                                    else
                                        calc.Enabled = readOnly;

                                    // A calculated value, including a generated code, marks the
                                    // parent as used.
                                    if (calc.Text != "" && !usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                        usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                }
                                break;

                            case pNums.FieldType.Multirange: // MultiRange
                                bool llEmpty = false;
                                int lnCounter1 = 0;
                                // The first pass clears positions 1, 2, 3 and so on until a
                                // position's control is missing, with a cap of 50. Controls are
                                // named field name + position.
                                do
                                {
                                    llEmpty = false;
                                    lnCounter1++;

                                    // Under STUD-1, position 2 is a dropdown named with a trailing
                                    // "dd", bound to SuburbTable's display column with a leading
                                    // "Select" entry.
                                    if (lnCounter1 == 2 && framework_business.handler.ReturnSetup(false).code == "STUD-1")
                                    {
                                        DropDownList ddt = (DropDownList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + lnCounter1.ToString() + "dd");
                                        if (ddt != null)
                                        {
                                            llEmpty = true;
                                            ddt.DataSource = SuburbTable;
                                            ddt.DataValueField = "display";
                                            ddt.DataTextField = "display";
                                            ddt.DataBind();
                                            ddt.Items.Insert(0, new ListItem("Select", "0"));
                                            ddt.SelectedIndex = 0;
                                        }

                                    }
                                    else
                                    {
                                        TextBox txt = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + lnCounter1.ToString());

                                        if (txt != null)
                                        {
                                            txt.Text = "";
                                            llEmpty = true;

                                            // Under STUD-1, position 4 always holds the fixed text
                                            // below and is locked.
                                            if (lnCounter1 == 4 && framework_business.handler.ReturnSetup(false).code == "STUD-1")
                                            {
                                                txt.Text = "Western Cape";
                                                txt.Enabled = false;
                                            }
                                        }
                                    }

                                } while (llEmpty && lnCounter1 < 50);

                                int lnCounter2 = 0;

                                // Stored parts are separated by "~|~" and fill positions in order.
                                // In each part, the character at index 1 must equal the position
                                // number, and the text from index 3 onward is the value. For
                                // example, for the third part, character 1 must be "3".
                                string[] rrText = _dr[_surfaceField.surfaceFieldName].ToString().Split(new string[] { "~|~" }, StringSplitOptions.None);

                                for (int j = 0; j < rrText.Length; j++)
                                {
                                    string llText = rrText[j];
                                    lnCounter2++;

                                    if (lnCounter2 == 2 && framework_business.handler.ReturnSetup(false).code == "STUD-1")
                                    {
                                        DropDownList ddt = (DropDownList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + lnCounter2.ToString() + "dd");
                                        if (ddt != null)
                                        {
                                            // The suburb dropdown is rebuilt and reset to
                                            // "Select". The stored text then selects the entry
                                            // with that exact display value, if one exists.
                                            ddt.Items.Clear();

                                            if (SuburbTable.Rows.Count > 0)
                                            {
                                                ddt.DataSource = SuburbTable;
                                                ddt.DataValueField = "display";
                                                ddt.DataTextField = "display";
                                                ddt.DataBind();
                                            }

                                            ddt.Items.Insert(0, new ListItem("Select", "0"));
                                            ddt.SelectedIndex = 0;

                                            if (llText != string.Empty && ddt.Items.FindByValue(llText.Substring(3)) != null)
                                                ddt.SelectedValue = llText.Substring(3);
                                        }
                                    }
                                    else
                                    {
                                        TextBox txt = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + lnCounter2.ToString());

                                        if (txt != null)
                                        {
                                            if (llText != string.Empty)
                                            {
                                                if (llText.Substring(1, 1) == lnCounter2.ToString())
                                                {
                                                    // Only positions with stored text matching their
                                                    // number get Enabled set to readOnly. Under STUD-1,
                                                    // position 4 is reset to the fixed text and locked
                                                    // again.
                                                    txt.Enabled = readOnly;
                                                    txt.Text = "";
                                                    txt.Text = llText.Substring(3);

                                                    if (lnCounter2 == 4 && framework_business.handler.ReturnSetup(false).code == "STUD-1")
                                                    {
                                                        txt.Text = "Western Cape";
                                                        txt.Enabled = false;
                                                    }

                                                    // Any non-empty position marks the parent as used.
                                                    // Under STUD-1 the fixed position-4 text also counts
                                                    // once a matching part exists.
                                                    if (txt.Text != "" && !usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                                        usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                                }
                                            }
                                        }
                                    }
                                }
                                break;

                            case pNums.FieldType.Multicheckbox: // MultiCheckbox
                                // With alternateView, the options form a single CheckBoxList.
                                // Otherwise each option is its own CheckBox inside a panel, with
                                // an optional text box.
                                if (_surfaceField.alternateView)
                                {
                                    //Configured as a checkboxlist
                                    CheckBoxList cblMultioption = (CheckBoxList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                                    if (cblMultioption != null)
                                    {
                                        cblMultioption.SelectedIndex = -1;
                                        if (_dr[_surfaceField.surfaceFieldName].ToString() != "")
                                        {
                                            // Parts are separated by "~|~", and text after "~R~"
                                            // is ignored here. For example, "5~|~7~R~extra" ticks
                                            // the items valued 5 and 7.
                                            string[] clText = _dr[_surfaceField.surfaceFieldName].ToString().Split(new string[] { "~|~" }, StringSplitOptions.None);

                                            for (int j = 0; j < clText.Length; j++)
                                            {
                                                string dtv = clText[j];

                                                string clTextV = "";

                                                if (dtv.IndexOf("~R~") >= 0)
                                                    clTextV = dtv.Substring(0, dtv.IndexOf("~R~"));
                                                else
                                                    clTextV = dtv;

                                                if (cblMultioption.Items.FindByValue(clTextV) != null)
                                                    cblMultioption.Items.FindByValue(clTextV).Selected = true;
                                            }
                                        }

                                        cblMultioption.Enabled = readOnly;

                                        // The field counts as holding a value when at least one
                                        // item ends up ticked.
                                        if (cblMultioption.Items.GetSelectedItems().Count() > 0)
                                        {
                                            if (!usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                                usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                        }
                                    }
                                }
                                else
                                {
                                    Panel cb = (Panel)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                                    if (cb != null)
                                    {
                                        // Each child container is expected to hold its CheckBox as
                                        // its first control, plus an optional text box named
                                        // checkbox ID + "Text". All boxes are unticked and their
                                        // text boxes cleared and locked before stored values are
                                        // applied.
                                        foreach (Control nm in cb.Controls)
                                        {
                                            if (nm != null)
                                            {
                                                if (nm.Controls.Count > 0)
                                                {
                                                    var childCb = nm.Controls[0];

                                                    //Make sure the control is a checkbox
                                                    if (childCb.GetType() == typeof(CheckBox))
                                                    {
                                                        CheckBox chk = (CheckBox)childCb;

                                                        chk.Checked = false;

                                                        TextBox txt = (TextBox)nm.FindControl(chk.ID + "Text");

                                                        if (txt != null)
                                                        {
                                                            txt.Text = "";
                                                            txt.Enabled = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if (_dr[_surfaceField.surfaceFieldName].ToString() != "")
                                        {
                                            // Each stored part is a value, optionally followed by
                                            // "~R~" and extra text. For example, "12~R~other"
                                            // ticks the checkbox named field name + "_12", puts
                                            // "other" into its text box and enables that box. Each
                                            // ticked box marks the parent as used.
                                            string[] clText = _dr[_surfaceField.surfaceFieldName].ToString().Split(new string[] { "~|~" }, StringSplitOptions.None);

                                            for (int j = 0; j < clText.Length; j++)
                                            {
                                                var cleanItem = clText[j];

                                                string clTextV = "";
                                                string adVal = "";

                                                if (cleanItem.IndexOf("~R~") >= 0)
                                                {
                                                    clTextV = cleanItem.Substring(0, cleanItem.IndexOf("~R~"));
                                                    adVal = cleanItem.Substring(cleanItem.IndexOf("~R~") + 3);
                                                }
                                                else
                                                    clTextV = cleanItem;

                                                //Find the control
                                                foreach (Control nm in cb.Controls)
                                                {
                                                    CheckBox chk = (CheckBox)nm.FindControl(_surfaceField.surfaceFieldName + "_" + clTextV);
                                                    if (chk != null)
                                                    {
                                                        chk.Checked = true;

                                                        TextBox txt = (TextBox)chk.Parent.FindControl(chk.ID + "Text");

                                                        if (txt != null)
                                                        {
                                                            txt.Text = adVal;
                                                            txt.Enabled = true;
                                                        }

                                                        if (!usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                                            usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                                    }
                                                }
                                            }
                                        }

                                        // Only checkboxes that are direct children of the panel
                                        // are checked for AutoPostBack. The toggle is applied for
                                        // each one that posts back.
                                        foreach (var nm in cb.Controls)
                                        {
                                            if (nm.GetType() == typeof(CheckBox))
                                            {
                                                CheckBox chk = (CheckBox)nm;
                                                if (chk.AutoPostBack)
                                                    SetToggleViewActionVisibilityCheckboxList(chk);
                                            }
                                        }

                                        // Locking the panel also locks every checkbox and text box
                                        // inside it, including text boxes enabled above.
                                        cb.Enabled = readOnly;
                                    }
                                }

                                break;

                            // relationalFields holds the recId of the referenced field. When that
                            // field is a Surface field, this field's own stored data is passed
                            // with it to SetSurfaceControlState.
                            case pNums.FieldType.SurfaceReference:

                                //Here we need to go into the field, and get the actionsource id's' where fields exist
                                foreach (oSurfaceField _field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", _surfaceField.relationalFields.ToString(), "", "pal_", false))
                                {
                                    if (_field.surfaceFieldTypeId == (int)pNums.FieldType.Surface)
                                    {
                                        ArrayList _fieldData = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceField.recId + "," + _surfaceItem.recId, "", "pal_", false);

                                        SetSurfaceControlState(_surfaceItem, _fieldData, _surfaceField, _field);
                                    }
                                }
                                break;

                            case pNums.FieldType.Surface:
                                //Here we need to go into the field, and get the actionsource id's' where fields exist, THERE SHOULD ONLY EVER BE 1

                                ArrayList fieldData = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceField.recId + "," + _surfaceItem.recId, "", "pal_", false);



                                // Surface fields pass their stored data and no referenced field,
                                // so SetSurfaceControlState works from this field alone.
                                SetSurfaceControlState(_surfaceItem, fieldData, _surfaceField, null);


                                break;

                            case pNums.FieldType.Button:

                                Button btnBtn = (Button)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                                if (btnBtn != null)
                                {
                                    if(_surfaceField.surfaceFieldName == "PatientProfile_PatientStatus")
                                    {
                                        // Only the most recent visit by signInDate is used. A
                                        // sign-out year after 1900 shows "Status: In Progress"
                                        // with btn-success; otherwise "Status: Pending" with
                                        // btn-warning. The other two classes are removed. With no
                                        // visits, the button is left unchanged.
                                        foreach (oMedicalPatientVisitLog _visit in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientVisitLog), "surfaceItemId", this.SurfaceAppItemId.ToString(), "signInDate DESC", "pal_", false))
                                        {
                                            if(_visit.signOutDate.Year > 1900)
                                            {
                                                btnBtn.Text = "Status: In Progress";
                                                btnBtn.AddCssClass("btn-success");

                                                btnBtn.RemoveCssClass("btn-warning");
                                                btnBtn.RemoveCssClass("btn-danger");

                                            }
                                            else
                                            {
                                                btnBtn.Text = "Status: Pending";
                                                btnBtn.AddCssClass("btn-warning");

                                                btnBtn.RemoveCssClass("btn-success");
                                                btnBtn.RemoveCssClass("btn-danger");
                                            }
                                            break;
                                        }
                                    }

                                }

                                break;

                            case pNums.FieldType.File: //Attachment
                                HtmlGenericControl div = (HtmlGenericControl)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "Div");

                                if (div != null)
                                {
                                    // A File field shows its image as the div's background: the
                                    // placeholder unless the cell holds a file name, which is then
                                    // loaded from the surface upload folder.
                                    string l_DefaultImage = "/images/placeholder.png";

                                    if ((_dr[_surfaceField.surfaceFieldName].ToString() != ""))
                                    {
                                        string l_FilePath = "/upload/surface/" + _dr[_surfaceField.surfaceFieldName].ToString();
                                        l_DefaultImage = l_FilePath;

                                        if (!usedParentIds.Contains("|" + _surfaceField.parentId + "|"))
                                            usedParentIds = usedParentIds + "|" + _surfaceField.parentId + "|";
                                    }

                                    div.Style.Add("background-image", "url(" + l_DefaultImage + ")");
                                }
                                break;


                            default:
                                break;
                        }
                    }
                }
            }

            //Do Attachments

            BindSurfaceAttachments(_surfaceItem.recId, false);
            // Attachments and notes of the item itself are bound once, after every field has been
            // processed.
            BindSurfaceNotes(_surfaceItem.recId, false);

            // The group list is kept in ViewState. On a postback it is also passed to the client
            // function ExpandSurfaceGroupAccordian as one quoted, comma-separated string, such as
            // 'togA,togB'.
            ViewState["ExpandSurfaceGroupAccordianIds"] = expandableGroupIds;


            if (this.Page.IsPostBack)
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "expandGroupsPopulate", "ExpandSurfaceGroupAccordian('" + expandableGroupIds + "');", true);
            //Check if Wizard

            if (this.SurfaceApp.isWizzard)
            {

                // isWizardCompleted stays false when there is no app item, so a wizard without an
                // app item takes the uncompleted path.
                if (this.SurfaceAppItem != null)
                    isWizardCompleted = SurfaceAppItem.isWizardCompleted;

                if (!isWizardCompleted)
                {
                    //This is when the wizard is begin populated

                    if (_tempUser.userType == (int)pNums.UserType.Administrator || _tempSetup.code == "GLOB-1")
                    {
                        // Take to all tabs as view only - wont save them, if they edit, they need to mark the page as completed

                        ArrayList configTabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId",
                               SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Tab, "sequence", "pal_", false);

                        // Administrators, and every user under GLOB-1, get only the wizard buttons
                        // and are returned to the last tab used. Save, refresh and back links are
                        // hidden.
                        pnlWizzardButtons.Visible = true;
                        pnlFormButtons.Visible = false;
                        pnlFormButtonsSingleItem.Visible = false;
                        lnkSave.Visible = false;
                        lnkRefresh.Visible = false;
                        lnkBack.Visible = false;

                        SetLastTabUsed(configTabs);
                    }
                    else
                    {
                        //Standard User, this is there item, this is wizard uncompleted

                        ArrayList configTabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId",
                                                      SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Tab, "sequence", "pal_", false);

                        // Other users keep their active tab and see the tab set for an uncompleted
                        // wizard.
                        MaintainActiveTab(configTabs, false);

                        SetTabsVisible(configTabs, false);

                        if (_tempSetup.code == "SHOU-1" || _tempSetup.code == "GLOB-1")
                        {
                            if (_tempUser.userType >= (int)pNums.UserType.User && this.SurfaceApp.isWizzard && this.SurfaceAppItem != null)
                            {
                                // Counts top-level tabs in sequence up to and including the first
                                // one that is hidden from the wizard and above the user's access
                                // level. For example, with tabs A, B and C where B is the first
                                // such tab, tabCounter ends at 2 and hfTabIndex becomes "1". With
                                // no such tab, it points at the last tab.
                                int tabCounter = 0;

                                foreach (oSurfaceField _configField in configTabs)
                                {
                                    tabCounter++;
                                    if (_configField.isHiddenFromWizzard && this.User.userType < _configField.accessLevel)
                                        break;
                                }

                                if (tabCounter > 0)
                                {
                                    HiddenField hfTabIndex = this.Page.Master.FindControl("hfTabIndex") as HiddenField;

                                    // The tab index is set only on first load and cleared on
                                    // postback, so later requests are not forced back to that tab.
                                    if (!this.Page.IsPostBack)
                                        hfTabIndex.Value = (tabCounter - 1).ToString();
                                    else
                                        hfTabIndex.Value = "";
                                }
                            }
                        }

                        // Under SHOU-1, users with userType below 2 get only the single-item save
                        // button; everyone else gets the full form buttons. In both cases the
                        // validation groups are cleared, and saving first runs
                        // ValidateSurfaceWizardTabs on the client, whose false result stops the
                        // postback.
                        if (_tempSetup.code == "SHOU-1" && _tempUser.userType < 2)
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
                        //default
                        pnlFormButtons.Visible = true;
                        // A completed wizard gets the standard buttons and the non-wizard tab
                        // visibility for the app's active top-level tabs.
                        pnlFormButtonsSingleItem.Visible = false;
                        pnlWizzardButtons.Visible = false;
                        lnkSave.Visible = true;
                        lnkRefresh.Visible = true;
                        lnkBack.Visible = true;

                        ArrayList configTabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId",
                            SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Tab, "sequence", "pal_", false);

                        SetTabsVisibleNoWizard(configTabs, false);

                }

            }
            else
            {
                // Non-wizard apps get the standard buttons and the same tab visibility as a
                // completed wizard.
                pnlFormButtons.Visible = true;
                pnlFormButtonsSingleItem.Visible = false;
                pnlWizzardButtons.Visible = false;

                lnkSave.Visible = true;
                lnkRefresh.Visible = true;
                lnkBack.Visible = true;

                ArrayList configTabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId",
                    SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Tab, "sequence", "pal_", false);

                SetTabsVisibleNoWizard(configTabs, false);

            }

            // Custom visibility and add-on population run last, after all values, buttons and tabs
            // are set, so nothing in this method overwrites their changes.
            SetCustomVisible();
            PerformCustomPopulateAddOn();
        }
        catch (Exception ex)
        {
            // The error is logged with the method name and the session user. Redirect with false
            // does not end the request immediately, so the page lifecycle continues while the
            // redirect response is prepared.
            exception.HandleException("surface:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
