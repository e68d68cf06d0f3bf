/*
 * Fills a data-driven form for one surface item from stored field definitions and values, then
 * sets up the wizard tabs and save buttons. The method loads the item's active field definitions
 * in sequence order and all of the item's stored values, and picks three special actions (Divide,
 * Lookup and Sum) from the action table. It then walks the fields, finds each field's control by a
 * name built from surfaceFieldName, and sets that control's value, enabled state and visibility by
 * field type. During the walk it keeps two strings across iterations: a set of parent ids whose
 * groups already hold a value, and a list of toggles to expand on the client. After the loop it
 * binds item-level attachments and notes, stores the toggle list, picks buttons and tabs by wizard
 * mode, user type and setup code, and runs the custom hooks.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using framework_business;
using framework_library;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Web.Services;
using System.Transactions;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml.Serialization;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;
using System.Web.Configuration;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;

// The class represents the data-driven form used in the surface grouping

public partial class controls_surface_surface_form : framework_business.ISurfaceBase
{
	#region Methods

	/// <summary>
	/// This method populate form
	/// </summary>
	private void PopulateSurfaceFormBak2(oSurfaceItem _surfaceItem, bool isNew)
	{
		// Starts false and changes only in the wizard section after the field loop, where it takes
		// the item's isWizardCompleted flag. That flag decides between tab-by-tab wizard buttons
		// and the standard save buttons.
		bool RefreshActiveTab = false;
		// Everything runs inside one try block. A failure on any single field stops the remaining
		// fields, the attachment and note binding, and the wizard and button setup, and control
		// falls to the handler at the end.
		try
		{
            // Retrieve dynamic controls
            DataTable _surfaceFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,isActive", _surfaceItem.surfaceId + ",1", "sequence", "pal_", false);
            // Stored values are filtered by both surface id and this item's recId and have no sort
            // order. When a field has several rows, the loops below use the first row they meet,
            // except where noted.
            DataTable _surfaceFieldsData = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", _surfaceItem.surfaceId + "," + _surfaceItem.recId, "", "pal_", false);
            // Both tables become ArrayLists of typed objects. The definition list drives the main
            // loop, and its sequence order matters: a toggle field can be skipped only because of
            // values in child fields that were processed before it.
            ArrayList _surfaceFieldsList = utils.ConvertDataTableToListParallel(_surfaceFields, typeof(oSurfaceField));
            ArrayList _surfaceFieldsDataList = utils.ConvertDataTableToListParallel(_surfaceFieldsData, typeof(oSurfaceFieldData));
            // An in-memory queryable over the value list, so each field case can filter rows by
            // surfaceFieldID with Where and make no further database call. The recId checks inside
            // those loops repeat the same condition.
            IQueryable<oSurfaceFieldData> _surfaceFieldsDataQuery = _surfaceFieldsDataList.OfType<oSurfaceFieldData>().AsQueryable();
            // Falls back to a freshly constructed user when no user is in session. The userType
            // comparisons below then use that object's default userType instead of failing on a
            // missing session entry.
            oUser _user = new oUser();
            if (utils.verifySession("user"))
                _user = (oUser)Session["user"];
            // The setup record's code picks the site-specific branches below, which compare it
            // with fixed codes such as SHOU-1, GLOB-1 and STUD-1.
            oSetup _setup = handler.ReturnSetup(false);


            // These three action records are compared by recId in many field cases below: the
            // Divide calculation, the Lookup calculation and the Sum aggregation. When the action
            // table has no matching row, the variable stays a new, empty object.
            oSurfaceAction _setHiddenField = new oSurfaceAction();
            oSurfaceAction _calculateLookup = new oSurfaceAction();
            oSurfaceAction _sumFieldsSource = new oSurfaceAction();
            // Every action record is read without filtering. If more than one row matches a kind,
            // the last row read replaces the earlier ones.
            foreach (oSurfaceAction _actionItem in xData.GetTypedCollection("recId", typeof(oSurfaceAction), "", "pal_", false))
            {
                // Only actionType 1 rows are checked for Divide and Lookup, and only actionType 6
                // rows for Sum. Rows of any other action type are ignored here.
                if (_actionItem.actionType == 1)
                {
                    if (_actionItem.action == "Divide")
                        _setHiddenField = _actionItem;
                    if (_actionItem.action == "Lookup")
                        _calculateLookup = _actionItem;
                }
                if (_actionItem.actionType == 6)
                {
                    if (_actionItem.action == "Sum")
                        _sumFieldsSource = _actionItem;
                }
            }

            // Pipe-delimited set of parent ids, each stored as |id|, for groups where some child
            // field already shows a value. A controlled toggle whose own recId is in this set is
            // skipped and so stays out of the expand list. Example: a text box with parentId 12
            // and some text adds |12|, and a later controlled toggle with recId 12 is passed over.
            string dontSetOnToggle = "";
            // Comma-separated toggle ids, each prefixed with tog. The list is saved to ViewState
            // and, on postback, passed to a client script that expands those accordion groups.
            string ExpandSurfaceGroupaccordian = "";
			// Fields are visited in definition sequence order. Most cases find their control by
			// name in pnlSurfaceForm and skip the field quietly when no such control exists.
			foreach (oSurfaceField _field in _surfaceFieldsList)
			{
				//Set Visibility and enable property
                if (_field.surfaceFieldTypeId == 2 || _field.surfaceFieldTypeId == 16)
                {
                    // Field types 2 and 16 have a wrapper whose id is divf plus the field name.
                    // For setup SHOU-1 the two named patient-information wrappers are left
                    // untouched here; the radio-group case for the field ending in InjuryOnDuty
                    // sets their visibility instead.
                    Control _divfField = pnlSurfaceForm.FindControl("divf" + _field.surfaceFieldName);
                    // The else belongs to the innermost if. For GLOB-1, type 16 wrappers stay
                    // hidden until the item's wizard is completed. Otherwise a wrapper shows only
                    // when userType is at least accessLevel: userType 2 sees a field with
                    // accessLevel 2 but not one with accessLevel 3.
                    if (_divfField != null)
                        if (!(_setup.code == "SHOU-1" && (_field.surfaceFieldName == "PatientInformation_EmployerDetailsInjuryonDuty" || _field.surfaceFieldName == "PatientInformation_MedicalAidIfapplicable")))
                            if (_setup.code == "GLOB-1" && _field.surfaceFieldTypeId == 16 && !_surfaceItem.isWizardCompleted)
                                _divfField.Visible = false;
                            else
                                _divfField.Visible = (_user.userType >= _field.accessLevel);
                }
                // Default editability is on only when the field is neither read-only nor
                // controlled.
                bool _fieldControllState = (!_field.isReadOnly && !_field.isControlled);
                // For a new item, a clone, or an item whose wizard is not completed, read-only is
                // ignored and every uncontrolled field becomes editable. A controlled field stays
                // locked in all cases. Example: isReadOnly true, isControlled false and isNew true
                // gives true.
                if (isNew || IsClone || !_surfaceItem.isWizardCompleted)
                    if (!_field.isControlled)
                        _fieldControllState = true;

				// Group fields get no handling in this loop. Every other type is dispatched by
				// converting surfaceFieldTypeId to the FieldType enum.
				if (_field.surfaceFieldTypeId != (int)framework_business.pNums.FieldType.Group)
				{
					// Inside this switch, continue moves to the next field and break leaves the
					// switch. Since nothing follows the switch in the loop body, both end the work
					// for the current field. A type id with no case here does nothing.
					switch ((framework_business.pNums.FieldType)Enum.ToObject(typeof(framework_business.pNums.FieldType), _field.surfaceFieldTypeId))
					{
						#region Toggle field

						case framework_business.pNums.FieldType.Toggle:
							// A controlled toggle is skipped when an earlier child field has
							// already put this toggle's recId into the pipe set. An uncontrolled
							// toggle is always added to the expand list.
							if (_field.isControlled && dontSetOnToggle.Contains("|" + _field.recId + "|")) continue;

                            // Builds the list in visiting order. The first toggle named A gives
                            // togA, and a second named B gives togA,togB.
                            if (ExpandSurfaceGroupaccordian == string.Empty)
                                ExpandSurfaceGroupaccordian = "tog" + _field.surfaceFieldName;
                            else
                                ExpandSurfaceGroupaccordian = ExpandSurfaceGroupaccordian + ",tog" + _field.surfaceFieldName;

							break;

						#endregion

						#region Information field

						case framework_business.pNums.FieldType.Information:
                            // A read-only information field hides its srt wrapper and fills no
                            // labels.
                            if (_field.isReadOnly)
                            {
                                // This wrapper is searched from the control itself rather than
                                // from pnlSurfaceForm, which is what the value and header labels
                                // use further down.
                                Control _divReadonly = FindControl("srt" + _field.surfaceFieldName);
                                if (_divReadonly != null)
                                    _divReadonly.Visible = false;
                            }
                            else
                            {
                                Control _srtField = this.FindControl("srt" + _field.surfaceFieldName);
                                if (_srtField != null)
                                {
                                    // Set by the File branch so that the value label is left alone
                                    // when the content is an image rather than text.
                                    bool _isBinaryInformation = false;

                                    string _header = string.Empty;
                                    string _value = string.Empty;

                                    // relationalSurface picks the source. The value user shows a
                                    // person, the value date shows a timestamp, and any other
                                    // value is read as a surface id whose relationalFields field
                                    // is displayed.
                                    if (_field.relationalSurface == "user")
                                    {

                                        // Looks up the last updater, or the creator when updatedBy
                                        // is zero or less. If several rows return, the last
                                        // display name wins. If none return, header and value stay
                                        // empty and both labels are cleared.
                                        foreach (ovUserShared _user_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", ((_surfaceItem.updatedBy > 0) ? _surfaceItem.updatedBy : _surfaceItem.createdBy).ToString(), "", "pal_", false))
                                        {
                                            _header = _field.surfaceFieldDisplay;
                                            _value = _user_foreach.userDisplay;
                                        }


                                    }
                                    else if (_field.relationalSurface == "date")
                                    {
                                        // Dates on or before 1901-01-01 count as unset. When the
                                        // updated date is set it is shown; otherwise the created
                                        // date is. Format g is the current culture's short date
                                        // plus short time.
                                        if (_surfaceItem.dateCreated > new DateTime(1901, 01, 01) || _surfaceItem.dateUpdated > new DateTime(1901, 01, 01))
                                        {
                                            _header = _field.surfaceFieldDisplay;
                                            _value = string.Format("{0:g}", (_surfaceItem.dateUpdated > new DateTime(1901, 01, 01)) ? _surfaceItem.dateUpdated : _surfaceItem.dateCreated);
                                        }
                                    }
                                    else
                                    {
                                        // Values are read from the current item by default.
                                        string _itemIdToUse = _surfaceItem.recId.ToString();

                                        // When the source surface differs from this item's surface
                                        // and a parent item id is known, values come from the
                                        // parent item. This lets a child form display a field
                                        // stored on its parent.
                                        if (!_field.relationalSurface.Equals(_surfaceItem.surfaceId.ToString()) && ParentSurfaceItemId > 0)
                                        {
                                            //set surface app item ID to parent item id
                                            _itemIdToUse = ParentSurfaceItemId.ToString();
                                        }
                                        // Loads the referenced field definition by surface and
                                        // field id. Its display text becomes the header, and its
                                        // type, not the information field's type, decides how the
                                        // stored value is rendered.
                                        foreach (oSurfaceField _field_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,recId", _field.relationalSurface.ToString() + "," + _field.relationalFields.ToString(), "", "pal_", false))
                                        {
                                            _header = _field_foreach.surfaceFieldDisplay;
                                            // Reads the referenced field's stored rows for the
                                            // chosen item. When several rows return, the last one
                                            // processed sets the value.
                                            foreach (oSurfaceFieldData _field_data_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceFieldID,surfaceItemId", _field.relationalSurface.ToString() + "," + _field.relationalFields.ToString() + "," + _itemIdToUse, "", "pal_", false))
                                            {
                                                switch ((framework_business.pNums.FieldType)Enum.ToObject(typeof(framework_business.pNums.FieldType), _field_foreach.surfaceFieldTypeId))
                                                {
                                                    // These text-like types keep their value in the char
                                                    // column, which is shown as is.
                                                    case framework_business.pNums.FieldType.TextBox:
                                                    case framework_business.pNums.FieldType.CheckBoxList:
                                                    case framework_business.pNums.FieldType.Calculated:
                                                    case framework_business.pNums.FieldType.ListBox:
                                                        _value = _field_data_foreach.surfaceFieldValueChar;
                                                        break;

                                                    // Whole numbers and decimals are shown through their
                                                    // default ToString, without the decimal formatting
                                                    // helper used elsewhere.
                                                    case framework_business.pNums.FieldType.NumberBox:
                                                        _value = _field_data_foreach.surfaceFieldValueNum.ToString();
                                                        break;

                                                    case framework_business.pNums.FieldType.DecimalTextBox:
                                                        _value = _field_data_foreach.surfaceFieldValueDecimal.ToString();
                                                        break;

                                                    // Day/month/year by default, month name with year,
                                                    // or year alone. The choice uses the information
                                                    // field's own surfaceDateTypeId, not the referenced
                                                    // field's.
                                                    case framework_business.pNums.FieldType.DateBox:
                                                        string DateFormat = "dd/MM/yyyy";
                                                        if (_field.surfaceDateTypeId == (int)framework_business.pNums.DateType.FormatMonthYear) DateFormat = "MMMM yyyy";
                                                        else if (_field.surfaceDateTypeId == (int)framework_business.pNums.DateType.FormatYear) DateFormat = "yyyy";
                                                        _value = _field_data_foreach.surfaceFieldValueDate.ToString(DateFormat);
                                                        break;

                                                    // A dropdown stores a lookup id. The lookup's
                                                    // display text is shown, or an empty string when no
                                                    // lookup row matches that id.
                                                    case framework_business.pNums.FieldType.DropDown:
                                                        _value = "";
                                                        foreach (oSurfaceLookup _lookup_value_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", _field_data_foreach.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                                        {
                                                            _value = _lookup_value_foreach.display;
                                                        }
                                                        break;

                                                    case framework_business.pNums.FieldType.CheckBox:
                                                        _value = (_field_data_foreach.surfaceFieldValueBool) ? "Yes" : "No";
                                                        break;

                                                    case framework_business.pNums.FieldType.Divide:

                                                        _value = "";
                                                        // Divide fields tied to the Lookup action are
                                                        // recomputed at display time from their source
                                                        // field, rather than shown from the stored row.
                                                        if (_field_foreach.actionType == (int)pNums.Action.Calculate && _field_foreach.action == _calculateLookup.recId)
                                                        {
                                                            //Perform lookup
                                                            decimal _actionSourceValue = 0;
                                                            bool _actionSourceSet = false;
                                                            // Searches this surface's field list for the
                                                            // definition whose recId equals actionSource. The
                                                            // source value then comes from the current item's
                                                            // loaded rows, not from the item chosen through
                                                            // _itemIdToUse.
                                                            foreach (oSurfaceField _field_src_item_foreach in _surfaceFieldsList.Cast<oSurfaceField>())
                                                            {
                                                                oSurfaceField _lookupSrcField = _field_src_item_foreach;
                                                                if (_lookupSrcField.recId == _field_foreach.actionSource)
                                                                {
                                                                    foreach (oSurfaceFieldData _actionSourceValue_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_lookupSrcField.recId)))
                                                                    {
                                                                        oSurfaceFieldData _field_data_source_foreach = _actionSourceValue_foreach;
                                                                        if (_lookupSrcField.recId == _field_data_source_foreach.surfaceFieldID)
                                                                        {
                                                                            // Parsing follows the source field's type. Whole
                                                                            // numbers go through their string form, decimals are
                                                                            // used directly, and anything else is parsed from
                                                                            // the char column under the current culture.
                                                                            // Example: char value abc fails, _actionSourceSet
                                                                            // stays false and the value stays blank.
                                                                            if (_lookupSrcField.surfaceFieldTypeId == (int)framework_business.pNums.FieldType.NumberBox)
                                                                            {
                                                                                _actionSourceSet = decimal.TryParse(_field_data_source_foreach.surfaceFieldValueNum.ToString(), out _actionSourceValue);
                                                                                break;
                                                                            }
                                                                            else if (_lookupSrcField.surfaceFieldTypeId == (int)framework_business.pNums.FieldType.DecimalTextBox)
                                                                            {
                                                                                _actionSourceSet = true;
                                                                                _actionSourceValue = _field_data_source_foreach.surfaceFieldValueDecimal;
                                                                                break;
                                                                            }
                                                                            else
                                                                            {
                                                                                _actionSourceSet = decimal.TryParse(_field_data_source_foreach.surfaceFieldValueChar, out _actionSourceValue);
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                    // Scanning stops after the first matching source
                                                                    // definition, whether or not a value row was found
                                                                    // for it.
                                                                    break;
                                                                }
                                                            }

                                                            // CalculateLookup runs only after a source value was
                                                            // successfully read, so a missing or unparsable
                                                            // source leaves the information value empty.
                                                            if (_actionSourceSet)
                                                                _value = this.CalculateLookup(_field_foreach, _actionSourceValue);
                                                        }
                                                        else
                                                        {
                                                            // Any other Calculate action that is not Divide
                                                            // first shows the stored decimal, formatted. If the
                                                            // action record is Age, that text is then replaced
                                                            // by a number of years.
                                                            if (_field_foreach.actionType == (int)framework_business.pNums.Action.Calculate && _field_foreach.action != _setHiddenField.recId)
                                                            {
                                                                _value = utils.returnFormattedDecimal(Convert.ToString(_field_data_foreach.surfaceFieldValueDecimal),false);

                                                                foreach (oSurfaceAction _action_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", _field_foreach.action.ToString(), "", "pal_", false))
                                                                {
                                                                    if (_action_foreach.action == "Age")
                                                                    {
                                                                        DateTime? _sourceFieldValue = null;
                                                                        // The Age source date is read from the same surface
                                                                        // and item as the value row, using actionSource as
                                                                        // the field id. Only the first row returned is used.
                                                                        foreach (oSurfaceFieldData _field_data_source_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID", _field_foreach.surfaceId + "," + _field_data_foreach.surfaceItemId + "," + _field_foreach.actionSource, "", "pal_", false))
                                                                        {
                                                                            _sourceFieldValue = _field_data_source_foreach.surfaceFieldValueDate;
                                                                            break;
                                                                        }

                                                                        // With no source date row, break leaves the action
                                                                        // loop and the formatted decimal already set stays
                                                                        // shown.
                                                                        if (!_sourceFieldValue.HasValue)
                                                                            break;

                                                                        // Age is measured against the current time, and only
                                                                        // the years component of the result is displayed.
                                                                        oAge _age = utils.FormatAge(Convert.ToDateTime(_sourceFieldValue), DateTime.Now);
                                                                        _value = _age.years.ToString();
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            else if (_field_foreach.actionType == (int)framework_business.pNums.Action.Aggregate && _field_foreach.action == _sumFieldsSource.recId)
                                                            {
                                                                int _sumFieldsSum = 0;
                                                                if (int.TryParse(_field_foreach.actionValue, out _sumFieldsSum))
                                                                    _value = utils.returnFormattedDecimal(xData.GetSurfaceAggregationSum(_sumFieldsSum, _field_foreach.actionSource, _surfaceItem.recId, false).ToString(), false);
                                                            }
                                                            else
                                                                _value = _field_data_foreach.surfaceFieldValueChar;



                                                        }
                                                        break;

                                                    case framework_business.pNums.FieldType.Picklist:

                                                        _value = "";

                                                        // The stored text holds entries separated by ~|~,
                                                        // and each entry may carry text after ~R~. Only the
                                                        // part before ~R~ is used as a lookup id. Example:
                                                        // 12~R~x~|~15 gives ids 12 and 15, whose display
                                                        // texts are joined as A, B.
                                                        string[] _valuesArrayOld = _field_data_foreach.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                                        for (int _vIndex = 0; _vIndex < _valuesArrayOld.Length; _vIndex++)
                                                        {
                                                            string _stringValuePair = _valuesArrayOld[_vIndex];
                                                            string _valueTextValue = "";
                                                            if (_stringValuePair.IndexOf("~R~") >= 0)
                                                                _valueTextValue = _stringValuePair.Substring(0, _stringValuePair.IndexOf("~R~"));
                                                            else
                                                                _valueTextValue = _stringValuePair;

                                                            foreach (oSurfaceLookup _lookupvalue_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", _valueTextValue, "", "pal_", false))
                                                            {
                                                                // Display texts are joined with a comma and a space.
                                                                // Ids that match no lookup add nothing.
                                                                if (_value == string.Empty)
                                                                {
                                                                    _value = _lookupvalue_foreach.display;
                                                                }
                                                                else
                                                                {
                                                                    _value = _value + ", " + _lookupvalue_foreach.display;
                                                                }
                                                            }
                                                        }

                                                        break;

                                                    case framework_business.pNums.FieldType.File:

                                                        // The image div is named after the referenced field
                                                        // plus Div. The cast fails with an exception if a
                                                        // control of another type has that id.
                                                        HtmlGenericControl _divUpload = (HtmlGenericControl)pnlSurfaceForm.FindControl(_field_foreach.surfaceFieldName + "Div");
                                                        if (_divUpload != null)
                                                        {
                                                            string _noImg = "/images/placeholder.png";
                                                            _divUpload.Style.Add("background-image", "url(" + _noImg + ")");
                                                        }

                                                        // When the div exists, this second style entry for
                                                        // background-image replaces the placeholder just
                                                        // set, using the stored file name under the upload
                                                        // folder.
                                                        if (_divUpload != null)
                                                        {
                                                            string _imgUrl = "/upload/surface/" + _field_data_foreach.surfaceFieldValueChar.ToString();
                                                            _divUpload.Style.Add("background-image", "url(" + _imgUrl + ")");
                                                        }
                                                        _isBinaryInformation = true;

                                                        break;

                                                    case framework_business.pNums.FieldType.Attachments:

                                                        // The attachments container is named after the
                                                        // information field, not the referenced field. It
                                                        // binds only when the chosen item id parses to a
                                                        // positive number. The continue here applies to the
                                                        // value-row loop, not the field loop.
                                                        HtmlGenericControl _divAttachments = (HtmlGenericControl)pnlSurfaceForm.FindControl(_field.surfaceFieldName + "LabelfAttachments");
                                                        int _surfaceItemId = 0;
                                                        int.TryParse(_itemIdToUse, out _surfaceItemId);
                                                        if (_divAttachments != null && _surfaceItemId > 0)
                                                            BindAttachments(_surfaceItemId, _divAttachments, _field_foreach.surfaceFieldName);
                                                        else
                                                            continue;
                                                        break;

                                                    case framework_business.pNums.FieldType.Notes:

                                                        // Notes follow the same rule as attachments: the
                                                        // container is named after the information field and
                                                        // binds only for a positive item id.
                                                        HtmlGenericControl _divNotes = (HtmlGenericControl)pnlSurfaceForm.FindControl(_field.surfaceFieldName + "LabelfNotes");
                                                        int _surfaceItemNotesId = 0;
                                                        int.TryParse(_itemIdToUse, out _surfaceItemNotesId);
                                                        if (_divNotes != null && _surfaceItemNotesId > 0)
                                                            BindNotes(_surfaceItemNotesId, _divNotes, _field_foreach.surfaceFieldName);

                                                        break;
                                                }
                                            }
                                        }
                                    }

                                    // Header and value labels are named lbl plus the field name
                                    // plus Label or Value. Each is set only if present.
                                    Label _lblHeader = (Label)pnlSurfaceForm.FindControl("lbl" + _field.surfaceFieldName + "Label");
                                    if (_lblHeader != null)
                                        _lblHeader.Text = _header;

                                    if (!_isBinaryInformation)
                                    {
                                        Label _lblValue = (Label)pnlSurfaceForm.FindControl("lbl" + _field.surfaceFieldName + "Value");
                                        if (_lblValue != null)
                                            _lblValue.Text = _value;
                                    }
                                }
                            }

							// Keeps the pipe set non-null for the Contains checks in the cases
							// that follow.
							dontSetOnToggle = (dontSetOnToggle == null) ? "" : dontSetOnToggle;
							break;

						#endregion

						#region textbox

						case framework_business.pNums.FieldType.TextBox:
							// The text box id equals the field name. Its text is cleared first so
							// a field with no stored row shows empty.
							TextBox _tbTextbox = (TextBox)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							if (_tbTextbox == null) continue;
							_tbTextbox.Text = "";

                            // Takes the first stored row for this field and shows its char value.
                            foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                            {
                                if (_field.recId == _field_data_foreach.surfaceFieldID)
                                {
                                    _tbTextbox.Text = _field_data_foreach.surfaceFieldValueChar;
                                    break;
                                }
                            }
                            
							// The enabled state comes from the read-only and controlled rules
							// computed before the switch.
							_tbTextbox.Enabled = _fieldControllState;

							// Any non-empty text marks the parent group in the pipe set, and each
							// parent is added only once.
							if (_tbTextbox.Text != "" && !dontSetOnToggle.Contains("|" + _field.parentId + "|"))
							{
								dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
							}

							break;

						#endregion

						#region Numberbox (Integers)

						case framework_business.pNums.FieldType.NumberBox:
							TextBox _tbNumber = (TextBox)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							if (_tbNumber == null) continue;

							// A controlled number shows one more than controlledValue and is
							// locked. Example: 7 shows 8, and a value that does not parse shows 1.
							if (_field.isControlled)
							{
                                int _nextVisitNum = 0;
                                int.TryParse(_field.controlledValue, out _nextVisitNum);
                                _nextVisitNum = _nextVisitNum + 1;
                                _tbNumber.Enabled = false;
                                _tbNumber.Text = _nextVisitNum.ToString();
							}
							else
								_tbNumber.Text = "";


                            // The aggregate or stored value overwrites that next number, except
                            // for a clone of a controlled field, which keeps the incremented
                            // number. For a non-clone controlled field the stored row wins
                            // whenever one exists.
                            if (!IsClone || (IsClone && !_field.isControlled))
                            {
                                // For a Sum-aggregated number, the aggregation result is rounded
                                // down with Math.Floor: 12.7 shows 12 and -2.5 shows -3. A
                                // non-integer actionValue leaves the earlier text in place.
                                if (_field.actionType == (int)framework_business.pNums.Action.Aggregate && _field.action == _sumFieldsSource.recId)
                                {
                                    int _sumFieldsSum = 0;
                                    if (int.TryParse(_field.actionValue, out _sumFieldsSum))
                                    {
                                        decimal _decSum = xData.GetSurfaceAggregationSum(_sumFieldsSum, _field.actionSource, _surfaceItem.recId, false);
                                        _tbNumber.Text = Math.Floor(_decSum).ToString();
                                    }
                                }
                                else
                                {
                                    foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                                    {
                                        if (_field.recId == _field_data_foreach.surfaceFieldID)
                                        {
                                            _tbNumber.Text = _field_data_foreach.surfaceFieldValueNum.ToString();
                                            break;
                                        }
                                    }
                                }
                            }

                            // Sum-aggregated numbers are always locked. Other numbers follow the
                            // computed editability.
                            if (_field.actionType == (int)framework_business.pNums.Action.Aggregate && _field.action == _sumFieldsSource.recId)
                                _tbNumber.Enabled = false;
                            else
                                _tbNumber.Enabled = _fieldControllState;
                            // Any non-empty number, including a controlled next number, marks the
                            // parent group in the pipe set.
                            if (_tbNumber.Text != "" && !dontSetOnToggle.Contains("|" + _field.parentId + "|"))
							{
								dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
							}

							break;

						#endregion

						#region DecimalTextBox
							
						case framework_business.pNums.FieldType.DecimalTextBox:
							TextBox _tbDecimalTextbox = (TextBox)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							if (_tbDecimalTextbox == null) continue;
							_tbDecimalTextbox.Text = "";

							// For setup STUD-1, a decimal field whose display text starts with
							// that phrase is filled from a stored procedure instead of stored
							// data. Nothing is filled when SurfaceAppItemId is 0.
							if (_setup.code == "STUD-1" && _field.surfaceFieldDisplay.StartsWith("Portion of Total Monthly Income"))
							{

								//call SP
								if (SurfaceAppItemId != 0)
								{
									List<oDynamicParam> _parameters = new List<oDynamicParam>();
									oDynamicParam _param_surfaceId = new oDynamicParam();
									_param_surfaceId.paramDisplayName = "surfaceId";
									_param_surfaceId.paramObject = _surfaceItem.surfaceId;
									_parameters.Add(_param_surfaceId);
									oDynamicParam _param_surfaceItemId = new oDynamicParam();
									_param_surfaceItemId.paramDisplayName = "surfaceItemId";
									_param_surfaceItemId.paramObject = SurfaceAppItemId;
									_parameters.Add(_param_surfaceItemId);
									// Passes the surface id and SurfaceAppItemId as named
									// parameters. Only the first cell of the first row is shown,
									// after formatting.
									DataTable _portionOfTotalMonthlyIncome = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_STUD1_CalculatePortionOfTotalMonthlyIncome", _parameters, "pal_", false);
									if (_portionOfTotalMonthlyIncome != null && _portionOfTotalMonthlyIncome.Rows.Count > 0)
										_tbDecimalTextbox.Text = utils.returnFormattedDecimal(_portionOfTotalMonthlyIncome.Rows[0][0].ToString(), false);
								}
							}
							else if (_field.actionType == (int)framework_business.pNums.Action.Aggregate && _field.action == _sumFieldsSource.recId)
							{
								// A Sum-aggregated decimal uses the same aggregation query as the
								// number case but keeps the fraction, formatted by the decimal
								// helper.
								int _sumFieldsSum = 0;
								if (int.TryParse(_field.actionValue, out _sumFieldsSum))
								{
									decimal _dectSumValue = xData.GetSurfaceAggregationSum(_sumFieldsSum, _field.actionSource, _surfaceItem.recId, false);
									_tbDecimalTextbox.Text = utils.returnFormattedDecimal(Convert.ToString(_dectSumValue), false);

								}
							}
							else
							{
                                // Otherwise the first stored row's decimal column is shown,
                                // formatted.
                                foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                                {
                                    if (_field.recId == _field_data_foreach.surfaceFieldID)
                                    {
                                        _tbDecimalTextbox.Text = utils.returnFormattedDecimal(Convert.ToString(_field_data_foreach.surfaceFieldValueDecimal), false);
                                        break;
                                    }
                                }
							}

							// Sum-aggregated decimals are locked. Other decimal fields follow the
							// computed editability.
							if (_field.actionType == (int)framework_business.pNums.Action.Aggregate && _field.action == _sumFieldsSource.recId)
								_tbDecimalTextbox.Enabled = false;
							else
								_tbDecimalTextbox.Enabled = _fieldControllState;

							// Any non-empty text marks the parent group in the pipe set.
							if (_tbDecimalTextbox.Text != "" && !dontSetOnToggle.Contains("|" + _field.parentId + "|"))
							{
								dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
							}

							break;

						#endregion

						#region Dropdown

						case framework_business.pNums.FieldType.DropDown:
							// The dropdown, its reason box and its validator share the field name,
							// with the prefixes reason and req. The reason text is cleared before
							// the dropdown's existence is checked.
							DropDownList _ddlDropDown = (DropDownList)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							TextBox _txtDropDownReasonFor = (TextBox)pnlSurfaceForm.FindControl("reason" + _field.surfaceFieldName);
							RequiredFieldValidator _reqDropDownReasonFor = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + _field.surfaceFieldName);
							if (_txtDropDownReasonFor != null) _txtDropDownReasonFor.Text = "";
							if (_ddlDropDown == null) continue;
							_ddlDropDown.SelectedIndex = -1;

							// A relationalObject other than empty or 0 names a type in the
							// assembly that defines oModule. Module rows with that objectName
							// supply the value and text column names, and the last matching row's
							// settings win.
							if (_field.relationalObject.Length > 0 && _field.relationalObject != "0")
							{
								Type relObject = typeof(oModule).Assembly.GetType(_field.relationalObject);
								foreach (DataRow _module_loop in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", _field.relationalObject, "", "pal_", false).Rows)
								{
									DataTable _relationDataSource = xData.GetTypedByCriteriaSpecificTable("recId", relObject, "", "", "", "pal_", false);
									_ddlDropDown.DataSource = _relationDataSource;
									_ddlDropDown.DataValueField = _module_loop["valueField"].ToString();
									_ddlDropDown.DataTextField = _module_loop["displayField"].ToString();
								}

								// DataBind replaces the items. The placeholder entry is inserted
								// afterwards, so it stays at index 0.
								_ddlDropDown.DataBind();

								// An empty list gets a No available items entry with value 0.
								// _fieldControllState is set to false for the rest of this field,
								// so the dropdown ends up disabled.
								if (_ddlDropDown.Items.Count == 0)
								{
									_fieldControllState = false;
									_ddlDropDown.Items.Insert(0, new ListItem("No available items", "0"));
								}
								else
									_ddlDropDown.Items.Insert(0, new ListItem("Select", "0"));
							}

                            // Stored selection is applied only when the item has any stored rows.
                            // A bound dropdown stores its value in the char column; a lookup
                            // dropdown stores a lookup id.
                            if (_surfaceFieldsDataList != null && _surfaceFieldsDataList.Count > 0)
                            {
                                foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                                {
                                    if (_field.recId == _field_data_foreach.surfaceFieldID)
                                    {
                                        if (_field.relationalObject.Length > 0 && _field.relationalObject != "0")
                                        {
                                            // A stored value that is not among the items is
                                            // ignored, leaving no selection instead of throwing on
                                            // SelectedValue.
                                            if (_ddlDropDown.Items.FindByValue(_field_data_foreach.surfaceFieldValueChar.ToString()) != null)
                                                _ddlDropDown.SelectedValue = _field_data_foreach.surfaceFieldValueChar.ToString();
                                        }
                                        else
                                        {
                                            if (_ddlDropDown.Items.FindByValue(_field_data_foreach.surfaceFieldLookupID.ToString()) != null)
                                                _ddlDropDown.SelectedValue = _field_data_foreach.surfaceFieldLookupID.ToString();

                                            if (_txtDropDownReasonFor != null)
                                            {
                                                // For lookup dropdowns the char column holds the
                                                // reason text that goes with the chosen lookup.
                                                _txtDropDownReasonFor.Text = _field_data_foreach.surfaceFieldValueChar;

                                                //wants reason
                                                foreach (oSurfaceLookup _lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", _field_data_foreach.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                                {
                                                    // The reason box shows when any lookup in the
                                                    // selected lookup's category has wantsReason set. It
                                                    // is enabled only if the selected lookup itself has
                                                    // it, and then the validator is pointed at the box.
                                                    // If another lookup is selected, the stored reason
                                                    // text is cleared.
                                                    ArrayList _wantsReason = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", _lookup.categoryId + "," + true, "", "pal_", false);
                                                    if (_wantsReason != null && _wantsReason.Count > 0)
                                                    {
                                                        _txtDropDownReasonFor.Visible = true;
                                                        if (_lookup.wantsReason)
                                                        {
                                                            _txtDropDownReasonFor.Enabled = true;
                                                            if (_reqDropDownReasonFor != null)
                                                                _reqDropDownReasonFor.ControlToValidate = _txtDropDownReasonFor.ID;
                                                        }
                                                        else
                                                        {
                                                            _txtDropDownReasonFor.Enabled = false;
                                                            _txtDropDownReasonFor.Text = "";
                                                        }
                                                    }
                                                    else
                                                        _txtDropDownReasonFor.Visible = false;
                                                }
                                            }
                                        }
                                        // Jumps past the no-value reason setup below, so that
                                        // setup runs only when this field has no stored row.
                                        goto outtahere;
                                    }
                                }
                            }

                            // With no stored value, the reason box starts disabled. It is shown
                            // only if some lookup in the field's lookupCategory wants a reason.
                            if (_txtDropDownReasonFor != null)
                            {
                                _txtDropDownReasonFor.Enabled = false;
                                //Check if to display
                                ArrayList _wantsReason = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", _field.lookupCategory + "," + true, "", "pal_", false);
                                if (_wantsReason != null && _wantsReason.Count > 0)
                                    _txtDropDownReasonFor.Visible = true;
                                else
                                    _txtDropDownReasonFor.Visible = false;
                            }

							// Both paths meet here. A dropdown disabled by the editability rules
							// or by an empty list also disables its reason box.
							outtahere:
							_ddlDropDown.Enabled = _fieldControllState;

							if (_txtDropDownReasonFor != null)
								if (!_ddlDropDown.Enabled)
									_txtDropDownReasonFor.Enabled = false;

                            // This one named dropdown triggers the patient-type handler after its
                            // selection is restored.
                            if (_field.surfaceFieldName == "PatientType_PatientType_PatientType")
                                SetPatientType("PatientType_PatientType_PatientType");


							// Only a real selection marks the parent group; the placeholder value
							// 0 does not count.
							if (_ddlDropDown.SelectedItem != null && _ddlDropDown.SelectedIndex != -1 && _ddlDropDown.SelectedValue != "0" && !dontSetOnToggle.Contains("|" + _field.parentId + "|"))
							{
								dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
							}

							// Auto-postback dropdowns drive other fields' visibility, so that
							// visibility is recomputed from the restored selection.
							if (_ddlDropDown.AutoPostBack) { SetToggleViewActionVisibilityPicklist(_ddlDropDown); }

							continue;

						#endregion

						#region Multi Picklist
						case framework_business.pNums.FieldType.ListBox:
							// The list box is bound the same way as a relational dropdown but gets
							// no placeholder entry.
							ListBox _lbListBoxOld = (ListBox)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							if (_lbListBoxOld == null) continue;

							if (_field.relationalObject.Length > 0 && _field.relationalObject != "0")
							{
								Type relObject = typeof(oModule).Assembly.GetType(_field.relationalObject);
								foreach (DataRow _module_loop in xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "objectName", _field.relationalObject, "", "pal_", false).Rows)
								{
									DataTable _relationDataSource = xData.GetTypedByCriteriaSpecificTable("recId", relObject, "", "", "", "pal_", false);
									_lbListBoxOld.DataSource = _relationDataSource;
									_lbListBoxOld.DataValueField = _module_loop["valueField"].ToString();
									_lbListBoxOld.DataTextField = _module_loop["displayField"].ToString();
								}

								_lbListBoxOld.DataBind();
							}

							//Perform selections for listbox items
							
							_lbListBoxOld.ClearSelection();
							// Selections are cleared first, so only stored values end up selected.
							if (_surfaceFieldsDataList != null && _surfaceFieldsDataList.Count > 0)
							{

                                foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                                {
                                    if (_field.recId == _field_data_foreach.surfaceFieldID)
                                    {
                                        // The stored value is a comma-separated list of item
                                        // values. Example: 3,7 selects the items with values 3 and
                                        // 7, and values with no matching item are ignored.
                                        string[] _listBoxValues = _field_data_foreach.surfaceFieldValueChar.ToString().Split(new char[] { ',' });
                                        for (int i = 0; i < _listBoxValues.Length; i++)
                                        {
                                            string _value = _listBoxValues[i];
                                            foreach (ListItem _choice in _lbListBoxOld.Items)
                                            {
                                                if (_choice.Value == _value)
                                                {
                                                    //sets the choice as checked depending on if the option was previously chosen and saved
                                                    _choice.Selected = true;
                                                    break;
                                                }

                                            }
                                            
                                        }
                                        break;
                                    }
                                }
                            }
                            _lbListBoxOld.Enabled = _fieldControllState;

							// Any selected item marks the parent group in the pipe set.
							if (_lbListBoxOld.GetSelectedIndices().Count() > 0 && !dontSetOnToggle.Contains("|" + _field.parentId + "|"))
							{
								dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
							}
							continue;
						#endregion

						#region Datebox

						case framework_business.pNums.FieldType.DateBox:
							TextBox _tbDateRequired = (TextBox)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							if (_tbDateRequired == null) continue;

							// Day/month/year by default, or month name with year, or year alone,
							// depending on surfaceDateTypeId.
							string Datemask = "dd/MM/yyyy";
							
							if (_field.surfaceDateTypeId == (int)framework_business.pNums.DateType.FormatMonthYear) Datemask = "MMMM yyyy";
							else if (_field.surfaceDateTypeId == (int)framework_business.pNums.DateType.FormatYear) Datemask = "yyyy";

							// Before stored data is read, the box shows today when
							// defaultToCurrent is set, otherwise the fixed defaultValue, otherwise
							// nothing.
							if (_field.defaultToCurrent)
								_tbDateRequired.Text = System.DateTime.Now.ToString(Datemask);
							else if (_field.defaultValue != "")
								_tbDateRequired.Text = _field.defaultValue;
							else
								_tbDateRequired.Text = "";

							// Stored dates replace the default unless this is a clone of a
							// default-to-current field, which keeps today's date.
							if (!IsClone || (IsClone && !_field.defaultToCurrent))
							{
                                foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                                {
                                    if (_field.recId == _field_data_foreach.surfaceFieldID)
                                    {
                                        _tbDateRequired.Text = _field_data_foreach.surfaceFieldValueDate.ToString(Datemask);

                                        // A restored date marks the parent group only when it is
                                        // non-empty, differs from today and from the item's
                                        // creation date in this mask, and is not the 1900-01-01
                                        // value. Example: with mask yyyy, a stored 2019 on an item
                                        // created in 2019 does not mark the group.
                                        if (_tbDateRequired.Text != "") if (_tbDateRequired.Text != System.DateTime.Now.ToString(Datemask)) if (_tbDateRequired.Text != _surfaceItem.dateCreated.ToString(Datemask)) if (_field_data_foreach.surfaceFieldValueDate != System.DateTime.Parse("1900/01/01")) if (!dontSetOnToggle.Contains("|" + _field.parentId + "|")) dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";


                                        // A stored 1900-01-01 is shown as an empty box.
                                        if (_field_data_foreach.surfaceFieldValueDate == System.DateTime.Parse("1900/01/01"))
                                            _tbDateRequired.Text = "";
                                        break;
                                    }
                                }
                            }

							_tbDateRequired.Enabled = _fieldControllState;

							continue;

						#endregion

						#region Toggle box
						case framework_business.pNums.FieldType.CheckBox:
							// Unchecked by default; the first stored row's boolean decides.
							CheckBox _cbCheckbox = (CheckBox)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							if (_cbCheckbox == null) continue;

							_cbCheckbox.Checked = false;

                            foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                            {
                                if (_field.recId == _field_data_foreach.surfaceFieldID)
                                {
                                    _cbCheckbox.Checked = _field_data_foreach.surfaceFieldValueBool;
                                    break;
                                }
                            }

							_cbCheckbox.Enabled = _fieldControllState;


							// Only a checked box marks the parent group; an unchecked one adds
							// nothing.
							if (_cbCheckbox.Checked && !dontSetOnToggle.Contains("|" + _field.parentId + "|"))
							{
								dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
							}
							continue;

						#endregion

						#region GridView

						case pNums.FieldType.SurfaceGrid:
							// The grid div, the read-only grid panel, the compare panel and the
							// child form panel are found by names built from the field's surface
							// id and name. Only the div is required.
							HtmlGenericControl _divSurfaceGrid = (HtmlGenericControl)pnlSurfaceForm.FindControl("div" + _field.surfaceFieldName);
							Panel _pnlSurfaceGridReadOnly = null; 
							if (pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + _field.surfaceId.ToString() + "_" + _field.surfaceFieldName) != null)
								_pnlSurfaceGridReadOnly = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + _field.surfaceId.ToString() + "_" + _field.surfaceFieldName);

							Panel _pnlSurfaceCompare = null;
							if (pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + _field.surfaceId.ToString() + "_" + _field.surfaceFieldName) != null)
								_pnlSurfaceCompare = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + _field.surfaceId.ToString() + "_" + _field.surfaceFieldName);

                            Panel _pnlSurfaceChild = null;
                            if (pnlSurfaceForm.FindControl("pnlSurfaceForm_" + _field.surfaceId.ToString() + "_" + _field.surfaceFieldName) != null)
                                _pnlSurfaceChild = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceForm_" + _field.surfaceId.ToString() + "_" + _field.surfaceFieldName);
							
							if (_divSurfaceGrid == null) continue;


							DataTable _tblSurfaceGrid = new DataTable();
							int _surfaceId = 0;
							oSurface _surfaceItm = new oSurface();
							// Here relationalSurface is matched against surface names, not ids.
							// The last matching surface wins, and with none found, _surfaceId
							// stays 0 and nothing is bound.
							foreach (oSurface _surfaceloop in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", _field.relationalSurface, "", "pal_", false))
							{
								_surfaceId = _surfaceloop.recId;
								_surfaceItm = _surfaceloop;
							}

							if (_surfaceId > 0)
							{
								int _relationalPopulate = 0;
								// relationalValues is parsed as an integer for the child queries
								// and is 0 when it does not parse.
								int.TryParse(_field.relationalValues, out _relationalPopulate);

								// Controlled grids load a summarized child query for
								// SurfaceAppItemId. Others load the full child rows.
								if (_field.isControlled)
									_tblSurfaceGrid = xData.GetChildSurfaceQueryDataSummarized(_surfaceId, SurfaceAppItemId, _relationalPopulate, false);
								else
								{
									_tblSurfaceGrid = xData.GetChildSurfaceQueryData(_surfaceId, SurfaceAppItemId,  _relationalPopulate, false);

                                    // The default-record branch runs when defaultToCurrent is set
                                    // and either no child rows exist, or rows came back while
                                    // SurfaceAppItemId is 0.
                                    if ((_tblSurfaceGrid.Rows.Count == 0 && _field.defaultToCurrent) || ((SurfaceAppItemId == 0 && _field.defaultToCurrent) && _tblSurfaceGrid.Rows.Count > 0))
                                    {
                                        //Create default new record 

                                        DataTable _tblSurfaceGridNew = new DataTable();

                                        int _userId = 0;
                                        if (utils.verifySession("user"))
                                            _userId = ((oUser)Session["user"]).recId;

                                        ArrayList _default_item_fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", _surfaceId.ToString(), "", "pal_", false);

                                        // With no rows, the child query is rerun with item 0 and a
                                        // relational value of 0, and that result replaces the
                                        // empty table.
                                        if (_tblSurfaceGrid.Rows.Count == 0)
                                            _tblSurfaceGrid = xData.GetChildSurfaceQueryData(_surfaceId, 0, 0, false);
                                    }
								}

								// Every Repeater directly inside the read-only panel gets the same
								// table, after SetAggregates has run on it for the child surface.
								if (_pnlSurfaceGridReadOnly != null)
								{
									Repeater _grdSurfaceGridNew = null;
									foreach (Control _ctrl in _pnlSurfaceGridReadOnly.Controls)
									{
										if (_ctrl.GetType() == typeof(Repeater))
										{
											_grdSurfaceGridNew = (Repeater)_ctrl;

                                            SetAggregates(_tblSurfaceGrid, _surfaceId);

											_grdSurfaceGridNew.DataSource = _tblSurfaceGrid;
											_grdSurfaceGridNew.DataBind();
										}
									}

									// Comparable grids show the compare panel with its dropdowns
									// and hide the read-only grid.
									if (_field.isComparable && _pnlSurfaceCompare != null)
									{
										BindCompareDropdowns(_surfaceItm, _field.surfaceFieldName);
										_pnlSurfaceCompare.Visible = true;
										_pnlSurfaceGridReadOnly.Visible = false;	
									}
									else if (_grdSurfaceGridNew != null && _grdSurfaceGridNew.Items.Count > 0 && _tblSurfaceGrid.Rows.Count > 0 && _tblSurfaceGrid.Columns["itemId"] != null && !_field.isReadOnly && !_field.isControlled)
									{
										//Set grid to edit mode
										foreach (oSurfaceGridOptions _gridOption_loop in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", _surfaceItm.recId.ToString(), "", "pal_", false))
										{
											// Only the first grid-options row is examined because
											// of the break after it. With popup editing allowed,
											// the first table row's itemId opens in the first
											// repeater item.
											if (_gridOption_loop.allowEdit && _gridOption_loop.surfaceGridEditTypeId == (int)pNums.surfaceGridTypeEdit.Popup)
											{
                                                int _itemId = int.Parse(_tblSurfaceGrid.Rows[0]["itemId"].ToString());
												RepeaterItem _repeaterItem = _grdSurfaceGridNew.Items[0];
                                                EditChild(_itemId, _repeaterItem, false);


											}
											break;
										}
									}
								}

								// A relationalValues of exactly 1 shows the child form panel. The
								// child item is then loaded from the first row's itemID column.
								if (_field.relationalValues == "1" && _pnlSurfaceChild != null)
								{
									_pnlSurfaceChild.Visible = true;
									if (_tblSurfaceGrid.Rows.Count > 0)
									{
                                        int _surfaceItemId = _tblSurfaceGrid.Rows[0].Field<int>("itemID");
										oSurfaceItem _surfaceChildItem = new oSurfaceItem();

										foreach (oSurfaceItem _child_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", _surfaceItemId.ToString(), "", "pal_", false))
										{
											_surfaceChildItem = _child_foreach;
										}
									}

								}
							}

							continue;
						#endregion

						#region MultiRadio

						case framework_business.pNums.FieldType.RadioButtonGroup:
							// The radio group, reason box and validator use the same naming as the
							// dropdown case.
							RadioButtonList _rbgMultiRadio = (RadioButtonList)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							TextBox _txtMultiRadioReasonFor = (TextBox)pnlSurfaceForm.FindControl("reason" + _field.surfaceFieldName);
							RequiredFieldValidator _reqMultiRadioReasonFor = (RequiredFieldValidator)pnlSurfaceForm.FindControl("req" + _field.surfaceFieldName);
							if (_rbgMultiRadio == null) continue;

							_rbgMultiRadio.SelectedIndex = -1;
							// The reason box starts empty and disabled. It is visible only if some
							// lookup in the field's lookupCategory wants a reason.
							if (_txtMultiRadioReasonFor != null)
							{
								_txtMultiRadioReasonFor.Text = "";
								_txtMultiRadioReasonFor.Enabled = false;
								//Check if to display
								ArrayList _wantsReason = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", _field.lookupCategory + "," + true, "", "pal_", false);
								if (_wantsReason != null && _wantsReason.Count > 0)
									_txtMultiRadioReasonFor.Visible = true;
								else
									_txtMultiRadioReasonFor.Visible = false;
							}

							// This branch depends on the item having any stored rows at all. A
							// field that lacks its own row still leaves the radio group
							// unselected.
							if (_surfaceFieldsDataList != null && _surfaceFieldsDataList.Count > 0)
							{
                                foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                                {
                                    if (_field.recId == _field_data_foreach.surfaceFieldID)
                                    {
                                        // A lookup id of 0 means nothing was chosen. The selection
                                        // and reason are left unset for it.
                                        if (_field_data_foreach.surfaceFieldLookupID.ToString() != "0")
                                        {
                                            if (_rbgMultiRadio.Items.FindByValue(_field_data_foreach.surfaceFieldLookupID.ToString()) != null)
                                                _rbgMultiRadio.SelectedValue = _field_data_foreach.surfaceFieldLookupID.ToString();

                                            //Hack to cater for Patient details pop-up on same form
                                            if (_rbgMultiRadio.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
                                            {
                                                // For this one named radio group, Yes shows the
                                                // divfPatientInformation_EmployerDetailsInjuryonDuty
                                                // wrapper and hides
                                                // divfPatientInformation_MedicalAidIfapplicable; any
                                                // other answer does the reverse. Their update panels
                                                // are refreshed so partial postbacks show the
                                                // change.
                                                Control _divEoIoD = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                                                if (_divEoIoD != null)
                                                    _divEoIoD.Visible = (_rbgMultiRadio.SelectedItem != null && _rbgMultiRadio.SelectedItem.Text == "Yes");

                                                Control _divMAaI = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                                                if (_divMAaI != null)
                                                    _divMAaI.Visible = !(_rbgMultiRadio.SelectedItem != null && _rbgMultiRadio.SelectedItem.Text == "Yes");

                                                UpdatePanel _upEoIoD = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                                                if (_upEoIoD != null)
                                                    _upEoIoD.Update();

                                                UpdatePanel _upMAaI = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                                                if (_upMAaI != null)
                                                    _upMAaI.Update();
                                            }

                                            //Reason For
                                            if (_txtMultiRadioReasonFor != null)
                                            {
                                                // The stored char column holds the reason text for
                                                // the chosen lookup.
                                                _txtMultiRadioReasonFor.Text = "";
                                                _txtMultiRadioReasonFor.Text = _field_data_foreach.surfaceFieldValueChar;

                                                //wants reason
                                                foreach (oSurfaceLookup _lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", _field_data_foreach.surfaceFieldLookupID.ToString(), "", "pal_", false))
                                                {
                                                    ArrayList _wantsReason = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,wantsReason", _lookup.categoryId + "," + true, "", "pal_", false);
                                                    if (_wantsReason != null && _wantsReason.Count > 0)
                                                    {
                                                        _txtMultiRadioReasonFor.Visible = true;
                                                        if (_lookup.wantsReason)
                                                        {
                                                            _txtMultiRadioReasonFor.Enabled = true;
                                                            if (_reqMultiRadioReasonFor != null)
                                                            {
                                                                // The validator is pointed at the reason box and
                                                                // enabled only for required fields. Otherwise it is
                                                                // disabled, even when a reason is wanted.
                                                                if (_field.required == true)
                                                                {
                                                                    _reqMultiRadioReasonFor.ControlToValidate = _txtMultiRadioReasonFor.ID;
                                                                    _reqMultiRadioReasonFor.Enabled = true;
                                                                }
                                                                else
                                                                    _reqMultiRadioReasonFor.Enabled = false;
                                                            }
                                                        }
                                                        else
                                                            _txtMultiRadioReasonFor.Enabled = false;
                                                    }
                                                    else
                                                        _txtMultiRadioReasonFor.Visible = false;
                                                }

                                            }
                                        }
                                    }
                                }

							}
							else
							{
								//Hack to cater for Patient details pop-up on same form
								if (_rbgMultiRadio.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryOnDuty")
								{
									// When the item has no stored rows at all, the same named pair
									// defaults to employer details hidden and medical aid shown.
									Control _divEoIoD = pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
									if (_divEoIoD != null)
										_divEoIoD.Visible = false;

									Control _divMAaI = pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
									if (_divMAaI != null)
										_divMAaI.Visible = true;

									UpdatePanel _upEoIoD = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
									if (_upEoIoD != null)
										_upEoIoD.Update();

									UpdatePanel _upMAaI = (UpdatePanel)pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
									if (_upMAaI != null)
										_upMAaI.Update();
								}

							}

							// Visibility of dependent fields is computed from the restored
							// selection before the group's enabled state is set.
							if (_rbgMultiRadio.AutoPostBack) { SetToggleViewActionVisibilityRadioButtonList(_rbgMultiRadio); }

							_rbgMultiRadio.Enabled = _fieldControllState;
							if (_txtMultiRadioReasonFor != null)
								if (!_rbgMultiRadio.Enabled)
									_txtMultiRadioReasonFor.Enabled = false;

							// Any selected radio item marks the parent group in the pipe set.
							if (_rbgMultiRadio.SelectedItem != null && !dontSetOnToggle.Contains("|" + _field.parentId + "|"))
							{
								dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
							}
							
							continue;

						#endregion

						#region Calculated Field
						case framework_business.pNums.FieldType.Calculated:
							// The calculated box is cleared first and then filled from one of
							// several sources by the field's action.
							TextBox _tbCalculatedField = (TextBox)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							if (_tbCalculatedField == null) continue;

							_tbCalculatedField.Text = "";
							
							// The Lookup action recomputes the value from the source field's
							// stored value, using the same source parsing as the information case.
							if (_field.actionType == (int)framework_business.pNums.Action.Calculate && _field.action == _calculateLookup.recId)
							{
								//Perform lookup
								decimal _actionSourceValue = 0;
								bool _actionSourceSet = false;
							
								foreach (oSurfaceField _field_src_item_foreach in _surfaceFieldsList)
								{
									if (_field_src_item_foreach.recId == _field.actionSource)
									{
                                        foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field_src_item_foreach.recId)))
                                        {
                                            if (_field_src_item_foreach.recId == _field_data_foreach.surfaceFieldID)
                                            {
                                                if (_field_src_item_foreach.surfaceFieldTypeId == (int)framework_business.pNums.FieldType.NumberBox)
                                                {
                                                    _actionSourceSet = decimal.TryParse(_field_data_foreach.surfaceFieldValueNum.ToString(), out _actionSourceValue);
                                                    break;
                                                }
                                                else if (_field_src_item_foreach.surfaceFieldTypeId == (int)framework_business.pNums.FieldType.DecimalTextBox)
                                                {
                                                    _actionSourceSet = true;
                                                    _actionSourceValue = _field_data_foreach.surfaceFieldValueDecimal;
                                                    break;
                                                }
                                                else
                                                {
                                                    _actionSourceSet = decimal.TryParse(_field_data_foreach.surfaceFieldValueChar, out _actionSourceValue);
                                                    break;
                                                }
                                            }
                                        }
										break;
									}
								}

								if (_actionSourceSet)
									_tbCalculatedField.Text = this.CalculateLookup(_field, _actionSourceValue);

							}
							else if (_field.actionType == (int)framework_business.pNums.Action.Aggregate && _field.action == _sumFieldsSource.recId)
							{
								// The Sum aggregation uses the current item's aggregation total,
								// formatted as a decimal.
								int _sumFieldsSum = 0;
								if (int.TryParse(_field.actionValue, out _sumFieldsSum))
								{
									decimal _rslt = xData.GetSurfaceAggregationSum(_sumFieldsSum, _field.actionSource, _surfaceItem.recId, false);
									_tbCalculatedField.Text =  utils.returnFormattedDecimal(_rslt.ToString(),false);
								}
							}
							else
							{
								// Otherwise the first stored row for the field decides the text.
								if (_surfaceFieldsDataList != null && _surfaceFieldsDataList.Count > 0)
								{
                                    foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                                    {
                                        if (_field.recId == _field_data_foreach.surfaceFieldID)
                                        {
                                            // The Divide action shows the stored char column as
                                            // is.
                                            if (_field.actionType == (int)framework_business.pNums.Action.Calculate && _field.action == _setHiddenField.recId)
                                            {
                                                _tbCalculatedField.Text = _field_data_foreach.surfaceFieldValueChar;
                                            }
                                            else if (_field.actionType == (int)framework_business.pNums.Action.Calculate && _field.action != _setHiddenField.recId)
                                            {
                                                // Any other Calculate action is looked up by recId.
                                                // Only Age changes the text, to years since the
                                                // source date, and that also locks the box.
                                                foreach (oSurfaceAction _action_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", _field.action.ToString(), "", "pal_", false))
                                                {
                                                    if (_action_foreach.action == "Age")
                                                    {
                                                        DateTime? _sourceFieldValue = null;
                                                        foreach (oSurfaceFieldData _field_data_source_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldID", _field.surfaceId + "," + _field_data_foreach.surfaceItemId + "," + _field.actionSource, "", "pal_", false))
                                                        {
                                                            _sourceFieldValue = _field_data_source_foreach.surfaceFieldValueDate;
                                                            break;
                                                        }

                                                        // When no source date row exists, the loop over
                                                        // actions ends and the box stays empty.
                                                        if (!_sourceFieldValue.HasValue)
                                                            break;

                                                        oAge _age = utils.FormatAge(Convert.ToDateTime(_sourceFieldValue), DateTime.Now);
                                                        _tbCalculatedField.Text = _age.years.ToString();
                                                        _tbCalculatedField.Enabled = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            else if (_field_data_foreach.surfaceFieldValueDecimal != 0)
                                            {
                                                // Fields without a Calculate action prefer a
                                                // non-zero stored decimal, formatted, and fall back
                                                // to the char column. A zero decimal with an empty
                                                // char column stays blank.
                                                _tbCalculatedField.Text = utils.returnFormattedDecimal(Convert.ToString(_field_data_foreach.surfaceFieldValueDecimal), false);
                                            }
                                            else if (_field_data_foreach.surfaceFieldValueChar != string.Empty)
                                            {
                                                _tbCalculatedField.Text = _field_data_foreach.surfaceFieldValueChar;
                                            }
                                            break;
                                        }
                                    }
								}
							}

							//fix the incorrect status logic
							if (_field.actionType == (int)framework_business.pNums.Action.Calculate && _tbCalculatedField.Text=="")
							{
								// A Calculate field still empty at this point is filled with the
								// next item code for the session user; the user id is 0 when no
								// user is in session.
								int _userId = 0;
								if (utils.verifySession("user"))
									_userId = ((oUser)Session["user"]).recId;

                                List<oDynamicParam> _params = new List<oDynamicParam>(); oDynamicParam _param_userId = new oDynamicParam(); _param_userId.paramDisplayName = "userId"; _param_userId.paramObject = _userId; _params.Add(_param_userId);
                                DataTable _itemCodes = xData.GetTypedTableByProc("recId", typeof(oSurfaceItemCode), "sp_GetNextSurfaceItemCodeByUserId", _params, "pal_", false); 
                                // The first column of the first returned row is used as a string.
                                // A result of -1, or no rows, leaves the box empty.
                                if (_itemCodes.Rows.Count > 0)
								{
									_tbCalculatedField.Text = _itemCodes.Rows[0].Field<string>(0);
									if (_tbCalculatedField.Text == "-1")
										_tbCalculatedField.Text = "";
								}
								else
									_tbCalculatedField.Text = "";
							}

							// Divide, Lookup and Sum fields are always locked. Other calculated
							// fields follow editability, except an Age field, which has already
							// been locked above.
							if ((_field.actionType == (int)framework_business.pNums.Action.Calculate && (_field.action == _setHiddenField.recId || _field.action == _calculateLookup.recId)) || 
							    (_field.actionType == (int)framework_business.pNums.Action.Aggregate && _field.action == _sumFieldsSource.recId))
								_tbCalculatedField.Enabled = false;
							else
								_tbCalculatedField.Enabled = _fieldControllState;

							// Any non-empty result, including a generated item code, marks the
							// parent group in the pipe set.
							if (_tbCalculatedField.Text != "" && !dontSetOnToggle.Contains("|" + _field.parentId + "|"))
							{
								dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
							}
							continue;
						#endregion

						#region MultiSelect

						case pNums.FieldType.Folder:
						case pNums.FieldType.CheckBoxList:
							// With alternateView set, the field renders as one CheckBoxList.
							// Otherwise it renders as a panel of individual check boxes, each with
							// an optional text box.
							if (_field.alternateView)
							{
								CheckBoxList _cblMultiSelect = (CheckBoxList)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
								if (_cblMultiSelect == null) continue;

								// Clears the selection first, so only stored values end up
								// checked.
								_cblMultiSelect.SelectedIndex = -1;

								if (_surfaceFieldsDataList != null && _surfaceFieldsDataList.Count > 0)
								{
                                    foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                                    {
                                        if (_field.recId == _field_data_foreach.surfaceFieldID)
                                            if (_field_data_foreach.surfaceFieldValueChar.ToString() != "")
                                            {
                                                // Stored text uses ~|~ between entries and ~R~
                                                // between an item id and its text. Only the id part
                                                // selects list items, and ids missing from the list
                                                // are ignored.
                                                string[] _cblMultiSelectValues = _field_data_foreach.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                                for (int i = 0; i < _cblMultiSelectValues.Length; i++)
                                                {
                                                    string _stringValuePair = _cblMultiSelectValues[i];
                                                    string _valueIdValue = string.Empty;
                                                    string _valueTextValue = string.Empty;
                                                    if (_stringValuePair.IndexOf("~R~") >= 0)
                                                    {
                                                        _valueIdValue = _stringValuePair.Substring(0, _stringValuePair.IndexOf("~R~"));
                                                        _valueTextValue = _stringValuePair.Substring(_stringValuePair.IndexOf("~R~") + 3);
                                                    }
                                                    else
                                                    {
                                                        _valueIdValue = _stringValuePair;
                                                        _valueTextValue = _stringValuePair;
                                                    }

                                                    if (_cblMultiSelect.Items.FindByValue(_valueIdValue) != null)
                                                        _cblMultiSelect.Items.FindByValue(_valueIdValue).Selected = true;
                                                }
                                            }
                                        // Only the first stored row for the field is examined,
                                        // whether or not its text was empty.
                                        break;
                                    }
								}


								_cblMultiSelect.Enabled = _fieldControllState;

								// Any selected item marks the parent group in the pipe set.
								if (_cblMultiSelect.Items.GetSelectedItems().Count() > 0 && !dontSetOnToggle.Contains("|" + _field.parentId + "|"))
								{
									dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
								}
								
							}
							else
							{
								// Each child of this panel is a container whose first control is
								// the check box, with a matching text box whose id is the check
								// box id plus Text.
								Panel _pnlFolders = (Panel)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
								if (_pnlFolders == null) continue;
								
								// Every check box is reset to unchecked and its text box emptied
								// and disabled before stored values are applied.
								foreach (Control _ctrl in _pnlFolders.Controls)
								{
									if (_ctrl != null && _ctrl.Controls.Count > 0)
									{
										if (_ctrl.Controls[0].GetType() == typeof(CheckBox))
										{
											CheckBox _tmpCheck = (CheckBox)_ctrl.Controls[0];
											_tmpCheck.Checked = false;

											TextBox _tmpTxtBox = (TextBox)_ctrl.FindControl(_tmpCheck.ID + "Text");
											if (_tmpTxtBox != null)
											{
												_tmpTxtBox.Text = "";
												_tmpTxtBox.Enabled = false;
											}

										}
									}
								}

								if (_surfaceFieldsDataList != null && _surfaceFieldsDataList.Count > 0)
								{
                                    foreach (oSurfaceFieldData _field_data_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                                        if (_field.recId == _field_data_foreach.surfaceFieldID && _field_data_foreach.surfaceFieldValueChar.ToString() != "")
                                        {
                                            // Example: 5~R~note checks the box with id fieldName_5
                                            // and puts note into its text box, which becomes
                                            // enabled. An entry without ~R~ uses the same string
                                            // for both id and text.
                                            string[] _cblMultiSelectValues = _field_data_foreach.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None);
                                            for (int i = 0; i < _cblMultiSelectValues.Length; i++)
                                            {
                                                string _stringValuePair = _cblMultiSelectValues[i];
                                                string _valueIdValue = string.Empty;
                                                string _valueTextValue = string.Empty;
                                                if (_stringValuePair.IndexOf("~R~") >= 0)
                                                {
                                                    _valueIdValue = _stringValuePair.Substring(0, _stringValuePair.IndexOf("~R~"));
                                                    _valueTextValue = _stringValuePair.Substring(_stringValuePair.IndexOf("~R~") + 3);
                                                }
                                                else
                                                {
                                                    _valueIdValue = _stringValuePair;
                                                    _valueTextValue = _stringValuePair;
                                                }

                                                CheckBox _tmpChk = (CheckBox)_pnlFolders.FindControl(_field.surfaceFieldName + "_" + _valueIdValue);
                                                if (_tmpChk != null)
                                                {
                                                    _tmpChk.Checked = true;
                                                    TextBox _tmpTxtBox = (TextBox)_tmpChk.Parent.FindControl(_tmpChk.ID + "Text");
                                                    if (_tmpTxtBox != null)
                                                    {
                                                        _tmpTxtBox.Text = _valueTextValue;
                                                        _tmpTxtBox.Enabled = true;
                                                    }

                                                    // Each check box restored this way marks the parent
                                                    // group, once.
                                                    if (!dontSetOnToggle.Contains("|" + _field.parentId + "|"))
                                                        dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
                                                }
                                            }
                                        }
                                }
								// After restoring values, every auto-postback check box recomputes
								// the visibility it controls.
								foreach (Control _ctrl in _pnlFolders.Controls)
								{
									if (_ctrl.Controls.Count > 0 && _ctrl.Controls[0].GetType() == typeof(CheckBox))
									{
										CheckBox _tmpToogleCheck = (CheckBox)_ctrl.Controls[0];
										if (_tmpToogleCheck.AutoPostBack) { SetToggleViewActionVisibilityCheckboxList(_tmpToogleCheck); }
									}
								}
								// The enabled state of the whole panel follows the field's
								// computed editability.
								_pnlFolders.Enabled = _fieldControllState;

							}
							continue;

						#endregion

						#region SurfaceController

						case pNums.FieldType.SurfaceController:
                            // Applies the controller to the reference fields whose recId equals
                            // relationalFields, but only those of DateBox type.
                            foreach (oSurfaceField _refField_foreach in _surfaceFieldsList.Cast<oSurfaceField>().Where(p => p.recId.Equals(_field.relationalFields)))
                            {
                                if (_refField_foreach.surfaceFieldTypeId == (int)pNums.FieldType.DateBox)
                                {
                                    SetSurfaceControlState(_surfaceItem, _surfaceFieldsDataList, _field, _refField_foreach);
                                }
                            }

							continue;

						#endregion

						#region SurfaceController

						case pNums.FieldType.LabelControl:

                            // Label controls apply the same state to their reference field
                            // whatever its type.
                            foreach (oSurfaceField _refField_foreach in _surfaceFieldsList.Cast<oSurfaceField>().Where(p => p.recId.Equals(_field.relationalFields)))
							{
								SetSurfaceControlState(_surfaceItem, _surfaceFieldsDataList, _field, _refField_foreach);
							}
							continue;

						#endregion

						#region MultiDropDowns

						case pNums.FieldType.MultiDropDown:

							// The button shares the field name. Only the field named
							// PatientProfile_PatientStatus gets a status.
							Button _btnOPD_MultiDropDowns = (Button)pnlSurfaceForm.FindControl(_field.surfaceFieldName);
							if (_btnOPD_MultiDropDowns != null)
							{

								if (_field.surfaceFieldName == "PatientProfile_PatientStatus")
								{
                                    // Visit logs for this item are sorted newest sign-in first,
                                    // and only the first is used. A sign-out year after 1900 gives
                                    // In Progress with the success style; otherwise it shows
                                    // Pending with the warning style. With no logs, the button is
                                    // unchanged.
                                    foreach (oMedicalPatientVisitLog _st_foreach in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientVisitLog), "surfaceItemId", this.SurfaceAppItemId.ToString(), "signInDate DESC", "pal_", false))
									{
										if (_st_foreach.signOutDate.Year > 1900)
										{
											_btnOPD_MultiDropDowns.Text = "Status: In Progress";
											_btnOPD_MultiDropDowns.AddCssClass("btn-success");
											_btnOPD_MultiDropDowns.RemoveCssClass("btn-warning");
											_btnOPD_MultiDropDowns.RemoveCssClass("btn-danger");
										}
										else
										{
											_btnOPD_MultiDropDowns.Text = "Status: Pending";
											_btnOPD_MultiDropDowns.AddCssClass("btn-warning");
											_btnOPD_MultiDropDowns.RemoveCssClass("btn-success");
											_btnOPD_MultiDropDowns.RemoveCssClass("btn-danger");
										}

										break;
									}
								}
							}
							continue;
						#endregion

						#region Files

						case pNums.FieldType.File:

							// The image div starts with the placeholder as its background image.
							HtmlGenericControl _divSM = (HtmlGenericControl)pnlSurfaceForm.FindControl(_field.surfaceFieldName + "Div");
							if (_divSM != null)
							{
								string _noImg = "/images/placeholder.png";
								_divSM.Style.Add("background-image", "url(" + _noImg + ")");

							}

                            // Only the first stored row is considered. A non-empty file name
                            // replaces the placeholder and marks the parent group.
                            foreach (oSurfaceFieldData _field_foreach in _surfaceFieldsDataQuery.Where(p => p.surfaceFieldID.Equals(_field.recId)))
                            {
                                if (_divSM != null)
                                {
                                    if (_field_foreach.surfaceFieldValueChar != "")
                                    {
                                        string _imgUrl = "/upload/surface/" + _field_foreach.surfaceFieldValueChar.ToString();
                                        _divSM.Style.Add("background-image", "url(" + _imgUrl + ")");

                                        if (!dontSetOnToggle.Contains("|" + _field.parentId + "|"))
                                            dontSetOnToggle = dontSetOnToggle + "|" + _field.parentId + "|";
                                    }
                                }
                                break;
                            }

							break;

						#endregion
					}
				}
			}

			// Item-level attachments and notes are bound after all fields have been populated,
			// using the current item's recId.
			BindSurfaceAttachments(_surfaceItem.recId, false);
			BindSurfaceNotes(_surfaceItem.recId, false);
            // The toggle list is kept in ViewState so that it is still available on later
            // requests.
            ViewState["ExpandSurfaceGroupAccordianIds"] = ExpandSurfaceGroupaccordian;
            // On postbacks the client expands the collected groups, for example
            // ExpandSurfaceGroupAccordian('togA,togB'). The fixed key registers this script at
            // most once per page request.
            if (Page.IsPostBack)
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "expandGroupsPopulate", "ExpandSurfaceGroupAccordian('" + ExpandSurfaceGroupaccordian + "');", true);

            #region Wizard

			// Wizard surfaces pick buttons and tabs by completion state, user type and setup code.
			// Non-wizard surfaces always get the standard buttons.
			if (SurfaceApp.isWizzard)
			{

				// RefreshActiveTab stays false when SurfaceAppItem is null, so a missing item
				// takes the not-completed path.
				if (SurfaceAppItem != null) { RefreshActiveTab = SurfaceAppItem.isWizardCompleted; }
				
				if (!RefreshActiveTab)
				{

                    // userType 1, or setup GLOB-1, gets step-by-step wizard buttons with the
                    // standard save links hidden, and resumes at the last tab used.
                    if (_user.userType == 1 || _setup.code == "GLOB-1")
					{
						// The tabs are the active top-level Group fields of the surface (parentId
						// 0), in sequence order.
						ArrayList _tabIndex = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Group, "sequence", "pal_", false);
						pnlWizzardButtons.Visible = true;
						pnlFormButtons.Visible = false;
						pnlFormButtonsSingleItem.Visible = false;
                        lnkSave.Visible = false;
                        lnkRefresh.Visible = false;
                        lnkBack.Visible = false;
						SetLastTabUsed(_tabIndex);
					}
					else
					{
						ArrayList _tabIndex = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Group, "sequence", "pal_", false);
						// Other users keep the active tab and have tab visibility set for the same
						// top-level group list.
						MaintainActiveTab(_tabIndex, false);
						SetTabsVisible(_tabIndex, false);

                        // For SHOU-1 or GLOB-1 with userType 2 or more on an existing item, the
                        // initial tab index is computed from the first two tabs.
                        if ((_setup.code == "SHOU-1" || _setup.code == "GLOB-1") && _user.userType >= 2 && SurfaceApp.isWizzard && SurfaceAppItem != null)
                        {
                            {
                                int _tabs = 0;
                                foreach (oSurfaceField _field in _tabIndex)
                                {
                                    _tabs = _tabs + 1;
                                    // Counting stops at two tabs, or earlier at a tab that is
                                    // hidden from the wizard and has an accessLevel above
                                    // User.userType. Example: two normal tabs give a count of 2
                                    // and index 1; a hidden first tab gives a count of 1 and index
                                    // 0.
                                    if ((_field.isHiddenFromWizzard) && (User.userType < _field.accessLevel))
                                        break;
                                    if (_tabs == 2)
                                        break;
                                }

                                if (_tabs > 0)
                                {
                                    // The master page's hfTabIndex takes the index on first load
                                    // and is blanked on postback. With no tabs the count is 0 and
                                    // the field is left untouched.
                                    HiddenField _hfTab = (HiddenField)Page.Master.FindControl("hfTabIndex");
                                    if (!Page.IsPostBack)
                                        _hfTab.Value = (_tabs - 1).ToString();
                                    else
                                        _hfTab.Value = "";
                                }
                            }

                            if (_setup.code == "SHOU-1" && _user.userType < 2)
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
                                // Shows the standard buttons and clears their validation groups,
                                // so client validation runs through ValidateSurfaceWizardTabs for
                                // every tab.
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
				}
				else
				{
					// A completed wizard gets the standard buttons with the same cross-tab client
					// validation.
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
			else
			{
				// Non-wizard surfaces show the standard buttons and set tab visibility from the
				// active top-level group fields.
				pnlFormButtons.Visible = true;
				pnlFormButtonsSingleItem.Visible = false;
				pnlWizzardButtons.Visible = false;
                lnkSave.Visible = true;
                lnkRefresh.Visible = true;
                lnkBack.Visible = true;
				
				ArrayList _tabIndexNoWizard = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", SurfaceApp.recId + ",1,0," + (int)pNums.FieldType.Group, "sequence", "pal_", false);
				SetTabsVisibleNoWizard(_tabIndexNoWizard, false);
			}
			#endregion

			// Custom visibility and the populate add-on run last, after all standard values and
			// buttons are set, so they act on the finished form.
			SetCustomVisible();
			PerformCustomPopulateAddOn();


		}
		catch (Exception ex)
		{
			// Any exception is reported with the method name and the session user.
			exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
			// With false as its second argument, the redirect does not end the response, so the
			// rest of the request still runs.
			Response.Redirect("/error", false);
		}
	}

	#endregion
}
