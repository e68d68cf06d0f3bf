/*
 * Gathers the posted values of one surface item's dynamically built form into field-data records
 * and appends one record per active, non-label field to the caller's list. SaveSurfaceForm loads
 * the surface's field definitions in sequence order and the item's stored field data once, finds
 * the Divide, Lookup and Sum actions, then walks the fields and reads each one's control from
 * pnlSurfaceForm by field name. How each value is filled depends on the field type. Some field
 * types also have side effects: a duplicate unique value aborts the save, a controlled counter is
 * incremented, an inactive parent item may be created, uploaded images are saved, or a client-side
 * script is registered. After the walk, a registration email may be sent and its outcome written
 * into the email-sent record; IsImageExtension screens uploads against the installed image
 * decoders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using framework_business;
using framework_library;
using System.Data.SqlClient;
using System.Data.SqlTypes;

public partial class controls_surface_surface_form : framework_business.ISurfaceBase
{
    /// <summary>
    /// Returns true when every field was read, false when a unique value is a duplicate or any
    /// exception occurs. surfaceData only receives records here; it is not written to storage by
    /// this method, although a parent item and a controlled counter may already have been saved
    /// along the way. createParentSurfaceItem is set to true only when a parent item is created
    /// below. On an early false return, records for the fields already processed remain in
    /// surfaceData.
    /// </summary>
    private bool SaveSurfaceForm(ref oSurfaceItem _surfaceItem, ref ArrayList surfaceData, ref bool createParentSurfaceItem)
    {
        // Every exception below lands in the single catch at the end, which logs it, starts a
        // redirect to the error page and returns false.
        try
        {
            PerformCustomSaveAddOn();

            // The user is only needed after the field loop, for the client-user email check and
            // for linking the item to the user.
            oUser _user = handler.ReturnUser();

            // Field definitions for this surface, ordered by sequence; that order decides the
            // order of records in surfaceData and which field's values the email variables end up
            // with.
            ArrayList _surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", _surfaceItem.surfaceId.ToString(), "sequence", "pal_");

            // Every stored field-data row for this item is fetched in one query and filtered per
            // field in memory below, instead of querying once per field.
            DataTable _surfaceFieldDataCollection = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId", _surfaceItem.surfaceId.ToString() + "," + _surfaceItem.recId, "recId", "pal_");

            DataTable _surfaceFieldData = new DataTable();
            // Clone copies the schema only, so this starts as an empty scratch table with the same
            // columns; it is refilled for each field.
            _surfaceFieldData = _surfaceFieldDataCollection.Clone();

            // Blank actions act as defaults: if no action of a kind exists, fields are compared
            // against the recId of this blank instance instead.
            oSurfaceAction _actionDivide = new oSurfaceAction();
            oSurfaceAction _actionLookup = new oSurfaceAction();
            oSurfaceAction _actionSum = new oSurfaceAction();

            // All surface actions are scanned; if several share a type and name, the last one
            // enumerated wins.
            IEnumerator _getSurfaceActionEnum = xData.GetTypedCollection("recId", typeof(oSurfaceAction), "", "pal_").GetEnumerator();

            while (_getSurfaceActionEnum.MoveNext())
            {
                oSurfaceAction _surfaceAction = (oSurfaceAction)_getSurfaceActionEnum.Current;

                // Divide and Lookup are recognised only under the Calculation type and Sum only
                // under Aggregation; actions with any other name are ignored.
                if (_surfaceAction.actionType == (int)pNums.SurfaceFormAction.Calculation)
                {
                    if (_surfaceAction.action == "Divide")
                        _actionDivide = _surfaceAction;
                    else if (_surfaceAction.action == "Lookup")
                        _actionLookup = _surfaceAction;
                }
                else if (_surfaceAction.actionType == (int)pNums.SurfaceFormAction.Aggregation)
                {
                    if (_surfaceAction.action == "Sum")
                        _actionSum = _surfaceAction;
                }
            }

            // Patient identifier for surface email.
            string fName = "";
            // These collect patient details by fixed field name while walking the fields and are
            // only used for the registration email after the loop.
            string sName = "";
            string fEmail = "";
            string fileNo = "";
            string fMobile = "";
            string dtarrive = "";
            // Keeps a reference to the record of the email-sent checkbox; since the same object is
            // added to surfaceData, setting its bool after the send decision changes the listed
            // record too.
            oSurfaceFieldData emailSentItem = null;

            IEnumerator _getSurfaceFieldEnum = _surfaceFields.GetEnumerator();

            while (_getSurfaceFieldEnum.MoveNext())
            {
                oSurfaceField _surfaceField = (oSurfaceField)_getSurfaceFieldEnum.Current;

                // Label and SuperLabel fields and inactive fields produce no record at all.
                if (_surfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Label &&
                     _surfaceField.surfaceFieldTypeId != (int)pNums.FieldType.SuperLabel &&
                     _surfaceField.isActive)
                {
                    // A fresh record is the fallback for a field that has no stored row yet.
                    oSurfaceFieldData _surfaceFieldItem = new oSurfaceFieldData();

                    // Clearing is needed because the scratch table is shared across iterations;
                    // otherwise the previous field's row would be picked up.
                    _surfaceFieldData.Clear();

                    // This overload loads matching rows into the existing table, so a field with
                    // no stored row leaves it empty instead of failing.
                    _surfaceFieldDataCollection.AsEnumerable().Where(r => r.Field<int>("surfaceFieldID") == _surfaceField.recId).CopyToDataTable(_surfaceFieldData, LoadOption.OverwriteChanges);

                    IEnumerator _getSurfaceFieldDataEnum = utils.ConvertDataTableToList(_surfaceFieldData, typeof(oSurfaceFieldData)).GetEnumerator();

                    // Only the first stored row is used. When one exists, the record built from it
                    // replaces the fresh one, so its stored values survive for any column the
                    // switch below does not overwrite, including when the field's control is
                    // missing.
                    while (_getSurfaceFieldDataEnum.MoveNext())
                    {
                        _surfaceFieldItem = (oSurfaceFieldData)_getSurfaceFieldDataEnum.Current;
                        break;
                    }

                    // The ids are set on every record, stored or fresh, so a new record is tied to
                    // this field, surface and item.
                    _surfaceFieldItem.surfaceFieldID = _surfaceField.recId;
                    _surfaceFieldItem.surfaceId = _surfaceItem.surfaceId;
                    _surfaceFieldItem.surfaceItemId = _surfaceItem.recId;

                    // The numeric type id is mapped onto the field-type enum; an id with no
                    // matching case adds the record with only the ids and any stored values.
                    switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), _surfaceField.surfaceFieldTypeId))
                    {
                        case pNums.FieldType.Text:
                            // Controls are found by the field name used as their ID; a control of
                            // another type under that name makes the cast throw and ends in the
                            // catch.
                            TextBox _tb = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            if (_tb != null)
                            {
                                // The unique check here only runs for an active item; returning
                                // false abandons the whole save.
                                if (_surfaceField.isUnique)
                                {
                                    string _tbValue = _tb.Text;
                                    // only main records with a Unique flag must be checked.
                                    // Child Records, which are saved after adding the parent record, should not be checked, as they will have the same value (eg program field)
                                    if (_surfaceItem.isActive && IsDuplicate(_surfaceFieldItem.surfaceItemId, _surfaceField, _tbValue, false)) return false;
                                }

                                // Whatever the box holds, including an empty string, replaces the
                                // stored text.
                                _surfaceFieldItem.surfaceFieldValueChar = _tb.Text;

                                // These four fixed names feed the registration email; a form
                                // without them leaves the values empty, and an empty email address
                                // means no email is sent.
                                if (_surfaceField.surfaceFieldName == "PatientInformation_PatientDetails_FirstNames") fName = _tb.Text;
                                if (_surfaceField.surfaceFieldName == "PatientInformation_PatientDetails_Surname") sName = _tb.Text;
                                if (_surfaceField.surfaceFieldName == "PatientInformation_PatientDetails_EmailAddress") fEmail = _tb.Text;
                                if (_surfaceField.surfaceFieldName == "PatientInformation_PatientDetails_MobileNumber") fMobile = _tb.Text;
                            }
                            break;

                        case pNums.FieldType.Number:
                            TextBox _number = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);
                            if (_number != null)
                            {
                                // A field named ParentSurfaceItemId is not read from the box at
                                // all; it is handled in the branch below, and only while the item
                                // has no id yet.
                                if (_surfaceField.surfaceFieldName != "ParentSurfaceItemId")
                                {
                                    // A Sum aggregation ignores what was typed: actionValue names
                                    // the field to total and actionSource is passed along, and the
                                    // database sum is stored instead. A non-numeric actionValue
                                    // sets nothing, so any stored value stays.
                                    if (_surfaceField.actionType == (int)pNums.SurfaceFormAction.Aggregation && _surfaceField.action == _actionSum.recId)
                                    {
                                        int parentField = 0;

                                        if (Int32.TryParse(_surfaceField.actionValue, out parentField))
                                        {
                                            decimal dsum = xData.GetSurfaceAggregationSum(parentField, _surfaceField.actionSource, _surfaceItem.recId);

                                            int isum = 0;

                                            // Truncation drops the fraction toward zero before
                                            // parsing, e.g. 12.9 becomes 12 and -3.7 becomes -3; a
                                            // total outside the int range, such as 3,000,000,000,
                                            // fails the parse and stores 0.
                                            decimal _dsum = Math.Truncate(dsum);

                                            if (!Int32.TryParse(_dsum.ToString(), out isum)) isum = 0;

                                            _surfaceFieldItem.surfaceFieldValueNum = isum;
                                        }
                                    }
                                    else
                                    {
                                        if (_surfaceField.isUnique)
                                        {
                                            string _tbValue = _number.Text;
                                            // Unlike the Text case, this duplicate check runs
                                            // whether or not the item is active.
                                            if (IsDuplicate(_surfaceFieldItem.surfaceItemId, _surfaceField, _tbValue, true)) return false;
                                        }

                                        int _numValue = 0;

                                        // Empty or non-numeric input leaves _numValue at 0.
                                        Int32.TryParse(_number.Text, out _numValue);

                                        // A controlled field is given the next counter value only
                                        // when the posted number differs from the one on the
                                        // record, e.g. counter "41", stored 0, posted 5 gives 42.
                                        // Posting back the same number keeps it and consumes no
                                        // new value, so re-saving an unchanged form does not
                                        // renumber it.
                                        if (_surfaceField.isControlled && _surfaceFieldItem.surfaceFieldValueNum != _numValue)
                                        {
                                            int _controlledValueInt = 0;

                                            // A counter that is empty or not numeric counts as 0,
                                            // so the first number handed out is 1.
                                            Int32.TryParse(_surfaceField.controlledValue, out _controlledValueInt);

                                            _controlledValueInt++;

                                            _surfaceField.controlledValue = _controlledValueInt.ToString();

                                            // The new counter value is written to the field
                                            // definition at once, so it stays consumed whatever
                                            // happens to the rest of this save.
                                            xData.UpdateTyped("recId", _surfaceField.recId.ToString(), typeof(oSurfaceField), _surfaceField, "pal_");

                                            _surfaceFieldItem.surfaceFieldValueNum = _controlledValueInt;

                                            // Writing the number back into the box shows the
                                            // assigned value to the user after the postback.
                                            _number.Text = _controlledValueInt.ToString();
                                        }
                                        else
                                        {
                                            _surfaceFieldItem.surfaceFieldValueNum = _numValue;
                                        }

                                        // fileNo takes the posted number as parsed, not the
                                        // controlled value assigned above.
                                        if (_surfaceField.surfaceFieldName == "PatientInformation_PatientDetails_PatientNumber") fileNo = _numValue.ToString();
                                    }
                                }
                                else if (_surfaceField.surfaceFieldName == "ParentSurfaceItemId" && _surfaceItem.recId <= 0)
                                {
                                    // Only reached for an item that has no id yet; on a saved item
                                    // the parent id field keeps its stored value.
                                    int parentSurfaceItemId = 0;

                                    // A parent item is created only for a child surface that has
                                    // no parent item id yet; otherwise the id already held is
                                    // used, which may be 0 for a non-child surface.
                                    if (ParentSurfaceItemId == 0 && IsChildSurface == true)
                                    {
                                        // Add parent item here if not already added
                                        if (IsChildSurface && ParentSurfaceId == 0) throw new Exception("The parent surface Id for the child surface " + SurfaceApp.name + " is 0.");

                                        // The creator is the session user's id, or 0 when no user
                                        // is in session.
                                        int _creatorInt = 0;

                                        if (utils.verifySession("user")) _creatorInt = ((oUser)Session["user"]).recId;

                                        oSurfaceItem _parentSurfaceItem = new oSurfaceItem();
                                        _parentSurfaceItem.createdBy = _creatorInt;
                                        _parentSurfaceItem.dateCreated = DateTime.Now;
                                        // The parent item is created inactive, with only its
                                        // surface, creator and creation time set.
                                        _parentSurfaceItem.isActive = false;
                                        _parentSurfaceItem.isDeleted = false;
                                        _parentSurfaceItem.surfaceId = ParentSurfaceId;
                                        // SaveTyped writes the parent at once and returns its new
                                        // key.
                                        _parentSurfaceItem.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), _parentSurfaceItem, "pal_");

                                        parentSurfaceItemId = _parentSurfaceItem.recId;

                                        // Storing the new id on the control means a later pass
                                        // reuses this parent instead of creating a second one.
                                        ParentSurfaceItemId = parentSurfaceItemId;

                                        // Tells the caller through the ref flag that a parent item
                                        // was created during this save.
                                        createParentSurfaceItem = true;
                                    }
                                    else
                                    {
                                        parentSurfaceItemId = ParentSurfaceItemId;
                                    }

                                    _surfaceFieldItem.surfaceFieldValueNum = parentSurfaceItemId;
                                }

                            }
                            break;

                        case pNums.FieldType.Decimal:
                            TextBox _decimal = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            if (_decimal != null)
                            {
                                // For Decimal fields the Sum aggregation is stored as is, without
                                // the truncation the Number case applies.
                                if (_surfaceField.actionType == (int)pNums.SurfaceFormAction.Aggregation && _surfaceField.action == _actionSum.recId)
                                {
                                    int _surfaceFieldId = 0;

                                    if (Int32.TryParse(_surfaceField.actionValue, out _surfaceFieldId)) _surfaceFieldItem.surfaceFieldValueDecimal = xData.GetSurfaceAggregationSum(_surfaceFieldId, _surfaceField.actionSource, _surfaceItem.recId);
                                }
                                else if (_surfaceField.actionType == (int)pNums.SurfaceFormAction.Calculation && _surfaceField.action == _actionDivide.recId)
                                {
                                    // Nullable so that a field that was not found or could not be
                                    // parsed stays null and can be told apart from a real 0.
                                    decimal? surfaceFieldDivide = null;
                                    decimal? surfaceFieldTotal = null;

                                    // All fields are scanned, labels and inactive ones included,
                                    // looking for the numerator field (actionSource) and the
                                    // divisor field (actionValue).
                                    IEnumerator _getSurfaceFieldCalcEnum = _surfaceFields.GetEnumerator();

                                    while (_getSurfaceFieldCalcEnum.MoveNext())
                                    {
                                        oSurfaceField _surfaceCalcField = (oSurfaceField)_getSurfaceFieldCalcEnum.Current;

                                        int parentField = 0;

                                        // actionValue holds the divisor field's id; a non-numeric
                                        // value leaves 0, and no divisor is then matched.
                                        Int32.TryParse(_surfaceField.actionValue, out parentField);

                                        // surfaceFieldDivide receives the numerator and
                                        // surfaceFieldTotal the divisor, e.g. 30 in the source box
                                        // and 120 in the divisor box store 0.25.
                                        if (_surfaceCalcField.recId == _surfaceField.actionSource)
                                        {
                                            // Text, Number and Decimal source fields are all read
                                            // from their TextBox as decimals; any other type
                                            // contributes nothing.
                                            switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), _surfaceCalcField.surfaceFieldTypeId))
                                            {
                                                case pNums.FieldType.Text:
                                                    TextBox tbCalcTotal = (TextBox)pnlSurfaceForm.FindControl(_surfaceCalcField.surfaceFieldName);

                                                    decimal iCalcTotal = 0;

                                                    if (tbCalcTotal != null)
                                                    {
                                                        if (decimal.TryParse(tbCalcTotal.Text, out iCalcTotal))
                                                        {
                                                            surfaceFieldDivide = iCalcTotal;
                                                        }
                                                    }
                                                    break;

                                                case pNums.FieldType.Number:
                                                case pNums.FieldType.Decimal:
                                                    TextBox tbCalcDivide = (TextBox)pnlSurfaceForm.FindControl(_surfaceCalcField.surfaceFieldName);

                                                    decimal iCalcDivide = 0;

                                                    if (tbCalcDivide != null)
                                                    {
                                                        if (decimal.TryParse(tbCalcDivide.Text, out iCalcDivide))
                                                        {
                                                            surfaceFieldDivide = iCalcDivide;
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                        else if (parentField > 0 && _surfaceCalcField.recId == parentField)
                                        {
                                            switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), _surfaceCalcField.surfaceFieldTypeId))
                                            {
                                                case pNums.FieldType.Text:
                                                    TextBox tbCalcTotal = (TextBox)pnlSurfaceForm.FindControl(_surfaceCalcField.surfaceFieldName);

                                                    decimal iCalcTotal = 0;

                                                    if (tbCalcTotal != null)
                                                    {
                                                        if (decimal.TryParse(tbCalcTotal.Text, out iCalcTotal))
                                                        {
                                                            surfaceFieldTotal = iCalcTotal;
                                                        }
                                                    }
                                                    break;

                                                case pNums.FieldType.Number:
                                                case pNums.FieldType.Decimal:
                                                    TextBox tbCalcDivide = (TextBox)pnlSurfaceForm.FindControl(_surfaceCalcField.surfaceFieldName);

                                                    decimal iCalcDivide = 0;

                                                    if (tbCalcDivide != null)
                                                    {
                                                        if (decimal.TryParse(tbCalcDivide.Text, out iCalcDivide))
                                                        {
                                                            surfaceFieldTotal = iCalcDivide;
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }

                                    // A missing operand or a zero divisor stores 0 rather than
                                    // dividing.
                                    if (surfaceFieldDivide != null && surfaceFieldTotal != null && surfaceFieldTotal != 0)
                                    {
                                        _surfaceFieldItem.surfaceFieldValueDecimal = (surfaceFieldDivide.Value / surfaceFieldTotal.Value);
                                    }
                                    else
                                    {
                                        _surfaceFieldItem.surfaceFieldValueDecimal = 0;
                                    }
                                }
                                else
                                {
                                    decimal _decValue = 0;
                                    decimal.TryParse(_decimal.Text, out _decValue);
                                    _surfaceFieldItem.surfaceFieldValueDecimal = _decValue;
                                }
                            }
                            break;

                        case pNums.FieldType.LookupDropdown:
                            // A lookup dropdown stores either the raw selected value as text or a
                            // numeric lookup id, depending on relationalObject.
                            DropDownList _ddl = (DropDownList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            if (_ddl != null)
                            {
                                // A relationalObject other than empty or "0" stores the selected
                                // value as text, with no parsing.
                                if (_surfaceField.relationalObject.Length > 0 && _surfaceField.relationalObject != "0")
                                {
                                    _surfaceFieldItem.surfaceFieldValueChar = _ddl.SelectedValue.ToString();
                                }
                                else
                                {
                                    int ddlvalue = 0;
                                    // An empty or non-numeric selection stores lookup id 0.
                                    Int32.TryParse(_ddl.SelectedValue, out ddlvalue);
                                    _surfaceFieldItem.surfaceFieldLookupID = ddlvalue;

                                    //Update other reason field                                    
                                    TextBox _reason = (TextBox)pnlSurfaceForm.FindControl("reason" + _surfaceField.surfaceFieldName);

                                    // A companion box whose ID is "reason" plus the field name
                                    // supplies free text into the text column; without it the text
                                    // column keeps its stored value.
                                    if (_reason != null)
                                    {
                                        _surfaceFieldItem.surfaceFieldValueChar = _reason.Text;
                                    }
                                }
                            }
                            break;

                        case pNums.FieldType.LookupList:
                            // The values of all selected list items are joined with commas, e.g.
                            // items 3, 7 and 9 give "3,7,9"; no selection stores an empty string.
                            ListBox _lb = (ListBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            if (_lb != null)
                            {
                                string value = string.Empty;

                                IEnumerator _getSurfaceFieldLookupListEnum = _lb.Items.GetEnumerator();

                                while (_getSurfaceFieldLookupListEnum.MoveNext())
                                {
                                    ListItem _item = (ListItem)_getSurfaceFieldLookupListEnum.Current;

                                    if (_item.Selected)
                                    {
                                        if (value == string.Empty) value = _item.Value.ToString(); else value += "," + _item.Value;
                                    }
                                }
                                _surfaceFieldItem.surfaceFieldValueChar = value;
                            }
                            break;

                        case pNums.FieldType.Date:
                            // An empty date box leaves the date column as stored, so a date cannot
                            // be cleared through this path.
                            TextBox _date = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            if (_date != null)
                            {
                                if (_date.Text != String.Empty)
                                {
                                    // For a month-year field the entered text gets "/01/01"
                                    // appended to make a full date string before conversion.
                                    if (_surfaceField.surfaceDateTypeId == (int)pNums.DateFieldType.MonthYear)
                                        _surfaceFieldItem.surfaceFieldValueDate = utils.formatStringToDate(_date.Text + "/01/01");
                                    else
                                        _surfaceFieldItem.surfaceFieldValueDate = utils.formatStringToDate(_date.Text);
                                }

                                // Used for email
                                if (_surfaceField.surfaceFieldName == "PatientInformation_PatientDetails_RegistrationDate") dtarrive = _date.Text;
                            }
                            break;

                        case pNums.FieldType.Checkbox:
                            // The checkbox state is stored as the record's bool value.
                            CheckBox _chk = (CheckBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            if (_chk != null)
                            {
                                // The posted state decides whether an email goes out below. The
                                // field then stores whether it has gone out (set after the send).
                                if (_surfaceField.surfaceFieldName == "PatientInformation_PatientDetails_EmailSent")
                                {
                                    mailSent = _chk.Checked;
                                    emailSentItem = _surfaceFieldItem;
                                }

                                // For the email-sent checkbox this posted value is overwritten
                                // after the email step at the end.
                                _surfaceFieldItem.surfaceFieldValueBool = _chk.Checked;
                            }
                            break;

                        case pNums.FieldType.RadioButton:
                            // A radio list is saved like a lookup dropdown without a relational
                            // object: the parsed selection as lookup id (0 when empty) plus an
                            // optional reason box text.
                            RadioButtonList _rbl = (RadioButtonList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            if (_rbl != null)
                            {
                                int _value = 0;
                                Int32.TryParse(_rbl.SelectedValue, out _value);
                                _surfaceFieldItem.surfaceFieldLookupID = _value;

                                //Update other reason field
                                TextBox _reason = (TextBox)pnlSurfaceForm.FindControl("reason" + _surfaceField.surfaceFieldName);

                                if (_reason != null)
                                {
                                    _surfaceFieldItem.surfaceFieldValueChar = _reason.Text;
                                }
                            }
                            break;

                        case pNums.FieldType.RichTextArea:
                            // Plain rich text is read from a TextBox and stored verbatim as text.
                            TextBox _ta = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            if (_ta != null)
                            {
                                _surfaceFieldItem.surfaceFieldValueChar = _ta.Text;
                            }
                            break;

                        case pNums.FieldType.Calculation:
                            // The text column is cleared first, so stale stored text does not
                            // survive when a calculation yields nothing.
                            _surfaceFieldItem.surfaceFieldValueChar = "";

                            TextBox _lblItem = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            // Calculating
                            if (_lblItem != null)
                            {
                                // Calculation type Divide
                                if (_surfaceField.actionType == (int)pNums.SurfaceFormAction.Calculation && _surfaceField.action == _actionDivide.recId)
                                {
                                    decimal? surfaceFieldDivide = null;
                                    decimal? surfaceFieldTotal = null;

                                    // Set when the numerator field is a Decimal field; the
                                    // quotient is then formatted as a decimal, and otherwise it is
                                    // rounded to a whole number.
                                    bool divideMulti = false;

                                    IEnumerator _getSurfaceFieldCalcEnum = _surfaceFields.GetEnumerator();

                                    while (_getSurfaceFieldCalcEnum.MoveNext())
                                    {
                                        oSurfaceField _surfaceCalcField = (oSurfaceField)_getSurfaceFieldCalcEnum.Current;

                                        int parentField = 0;

                                        // As in the Decimal case, actionValue names the divisor
                                        // field and actionSource the numerator field.
                                        Int32.TryParse(_surfaceField.actionValue, out parentField);

                                        decimal iCal;

                                        if (_surfaceCalcField.recId == _surfaceField.actionSource)
                                        {
                                            switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), _surfaceCalcField.surfaceFieldTypeId))
                                            {
                                                case pNums.FieldType.Text:
                                                    TextBox tbCalcText = (TextBox)pnlSurfaceForm.FindControl(_surfaceCalcField.surfaceFieldName);

                                                    if (tbCalcText != null)
                                                    {
                                                        if (decimal.TryParse(tbCalcText.Text, out iCal))
                                                        {
                                                            surfaceFieldDivide = iCal;
                                                        }
                                                    }

                                                    break;

                                                case pNums.FieldType.Number:
                                                case pNums.FieldType.Decimal:
                                                    TextBox tbCalcDivide = (TextBox)pnlSurfaceForm.FindControl(_surfaceCalcField.surfaceFieldName);

                                                    if (tbCalcDivide != null)
                                                    {
                                                        if (decimal.TryParse(tbCalcDivide.Text, out iCal))
                                                        {
                                                            surfaceFieldDivide = iCal;
                                                        }
                                                    }
                                                    break;
                                            }

                                            // Checked outside the switch, so it depends only on
                                            // the source field's type, even if its box was missing
                                            // or its text unparseable.
                                            if (_surfaceCalcField.surfaceFieldTypeId == (int)pNums.FieldType.Decimal)
                                            {
                                                divideMulti = true;
                                            }
                                        }
                                        else if (parentField > 0 && _surfaceCalcField.recId == parentField)
                                        {
                                            switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), _surfaceCalcField.surfaceFieldTypeId))
                                            {
                                                case pNums.FieldType.Text:
                                                    TextBox tbCalcTotal = (TextBox)pnlSurfaceForm.FindControl(_surfaceCalcField.surfaceFieldName);

                                                    if (tbCalcTotal != null)
                                                    {
                                                        if (decimal.TryParse(tbCalcTotal.Text, out iCal))
                                                        {
                                                            surfaceFieldTotal = iCal;
                                                        }
                                                    }

                                                    break;

                                                case pNums.FieldType.Number:
                                                case pNums.FieldType.Decimal:

                                                    TextBox tbCalcTotal2 = (TextBox)pnlSurfaceForm.FindControl(_surfaceCalcField.surfaceFieldName);

                                                    if (tbCalcTotal2 != null)
                                                    {
                                                        if (decimal.TryParse(tbCalcTotal2.Text, out iCal))
                                                        {
                                                            surfaceFieldTotal = iCal;
                                                        }
                                                    }

                                                    break;
                                            }
                                        }
                                    }

                                    // Both operands must have parsed and the divisor must be
                                    // non-zero for a result to be stored.
                                    if (surfaceFieldDivide != null && surfaceFieldTotal != null)
                                    {
                                        if (surfaceFieldTotal != 0)
                                        {
                                            if (divideMulti)
                                            {
                                                // The decimal quotient is passed to the formatter as
                                                // a string produced with the current culture.
                                                _surfaceFieldItem.surfaceFieldValueChar = utils.returnFormattedDecimal(Convert.ToString(surfaceFieldDivide / surfaceFieldTotal), false);
                                            }
                                            else
                                            {
                                                // No decimal places
                                                _surfaceFieldItem.surfaceFieldValueChar = Convert.ToString(Math.Round(Convert.ToDecimal(surfaceFieldDivide / surfaceFieldTotal), 0));
                                            }
                                            // This break leaves the field-type switch, skipping
                                            // the reset below so the computed text is kept.
                                            break;
                                        }

                                    }

                                    // Reached when an operand is missing or the divisor is 0,
                                    // leaving the result empty.
                                    _surfaceFieldItem.surfaceFieldValueChar = "";
                                }
                                // Calculation type Lookup
                                else if (_surfaceField.actionType == (int)pNums.SurfaceFormAction.Calculation && _surfaceField.action == _actionLookup.recId)
                                {
                                    // For a Lookup calculation, the source field's box is parsed
                                    // as a decimal and passed to CalculateLookup, whose text
                                    // result is stored.
                                    decimal iSum = 0;

                                    bool bResult = false;

                                    IEnumerator _getSurfaceFieldCalcEnum = _surfaceFields.GetEnumerator();

                                    while (_getSurfaceFieldCalcEnum.MoveNext())
                                    {
                                        oSurfaceField _surfaceCalcField = (oSurfaceField)_getSurfaceFieldCalcEnum.Current;

                                        if (_surfaceCalcField.recId == _surfaceField.actionSource)
                                        {
                                            TextBox _tb1 = (TextBox)pnlSurfaceForm.FindControl(_surfaceCalcField.surfaceFieldName);

                                            if (_tb1 != null)
                                            {
                                                bResult = decimal.TryParse(_tb1.Text.ToString(), out iSum);
                                            }

                                            // The scan stops at the first field matching
                                            // actionSource, whether or not its box was found.
                                            break;
                                        }
                                    }

                                    // An unparseable or missing source leaves the text column
                                    // cleared.
                                    if (bResult)
                                    {
                                        _surfaceFieldItem.surfaceFieldValueChar = CalculateLookup(_surfaceField, iSum);
                                    }
                                }
                                // Calculation type Aggregation - Sum
                                else if (_surfaceField.actionType == (int)pNums.SurfaceFormAction.Aggregation && _surfaceField.action == _actionSum.recId)
                                {
                                    // A Sum on a Calculation field fills the decimal column, while
                                    // the text column stays cleared.
                                    int _surfaceFieldInt = 0;

                                    if (Int32.TryParse(_surfaceField.actionValue, out _surfaceFieldInt))
                                        _surfaceFieldItem.surfaceFieldValueDecimal = xData.GetSurfaceAggregationSum(_surfaceFieldInt, _surfaceField.actionSource, _surfaceItem.recId);
                                }
                                // Normal Label or Socio-Economic Code (And Others)
                                else
                                {
                                    // A numeric label text goes to the decimal column, any other
                                    // text to the text column; e.g. "12.5" is stored as a decimal
                                    // and "A12" as text.
                                    decimal _decLabel = 0;

                                    if (decimal.TryParse(_lblItem.Text, out _decLabel))
                                        _surfaceFieldItem.surfaceFieldValueDecimal = _decLabel;
                                    else
                                        _surfaceFieldItem.surfaceFieldValueChar = _lblItem.Text;

                                    // For AutoGenerate fields the shown code is also placed in
                                    // session under "surfaceCodeUsed".
                                    if (_surfaceField.actionType == (int)pNums.SurfaceFormAction.AutoGenerate)
                                        Session["surfaceCodeUsed"] = _lblItem.Text;
                                }
                            }
                            break;

                        case pNums.FieldType.RichTextAreaAdv:
                            // Not yet supported
                            break;

                        // The address parts come from controls named after the field plus a suffix
                        // from 1 to 6, and are packed into one string of "~n~value~|~" segments.
                        case pNums.FieldType.Address: // Address
                            TextBox city = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "1");
                            TextBox subUrb = null;
                            DropDownList subUrbList = null;

                            // The setup code decides whether part 2 is read from a dropdown
                            // (suffix "2dd") or a TextBox (suffix "2").
                            if (handler.ReturnSetup(false).code == "STUD-1")
                                subUrbList = (DropDownList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "2dd");
                            else
                                subUrb = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "2");

                            TextBox postcode = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "3");
                            TextBox country = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "4");
                            TextBox province = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "5");
                            TextBox streetAddress = (TextBox)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "6");

                            string addrField = string.Empty;

                            // A missing part control still writes the "~|~" separator, so the
                            // positions of the remaining parts are kept.
                            if (city != null)
                                addrField += "~1~" + city.Text + "~|~";
                            else
                                addrField += "~|~";

                            if (handler.ReturnSetup(false).code == "STUD-1")
                            {
                                if (subUrbList != null)
                                    addrField += "~2~" + subUrbList.SelectedValue + "~|~";
                                else
                                    addrField += "~|~";
                            }
                            else
                            {
                                if (subUrb != null)
                                    addrField += "~2~" + subUrb.Text + "~|~";
                                else
                                    addrField += "~|~";
                            }

                            if (postcode != null)
                                addrField += "~3~" + postcode.Text + "~|~";
                            else
                                addrField += "~|~";

                            if (country != null)
                                addrField += "~4~" + country.Text + "~|~";
                            else
                                addrField += "~|~";

                            // An empty province box stores the literal default "South Africa".
                            if (province != null)
                                if (province.Text == string.Empty)
                                    addrField += "~5~South Africa~|~";
                                else
                                    addrField += "~5~" + province.Text + "~|~";
                            else
                                addrField += "~|~";

                            // The street part comes last and adds no trailing separator; without
                            // its control nothing is added.
                            if (streetAddress != null)
                                addrField += "~6~" + streetAddress.Text;

                            // When the string ends in a separator, one "~|~" is removed. E.g. only
                            // city "X" and postcode "123" present gives "~1~X~|~~|~~3~123~|~~|~".
                            // With every control missing, the 15-character string of five
                            // separators is cut to 12.
                            if (addrField.Substring(addrField.Length - 3).Equals("~|~") && addrField.Length > 4)
                                addrField = addrField.Substring(0, addrField.Length - 3);

                            _surfaceFieldItem.surfaceFieldValueChar = addrField;
                            break;

                        case pNums.FieldType.CheckboxMulti:
                            // alternateView fields use a CheckBoxList, and each selected value
                            // contributes "value~R~~|~", e.g. values 4 and 9 give
                            // "4~R~~|~9~R~~|~".
                            if (_surfaceField.alternateView)
                            {
                                CheckBoxList _cbl = (CheckBoxList)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                                if (_cbl != null)
                                {
                                    string cbktick = "";

                                    IEnumerator _getSurfaceFieldCheckboxListEnum = _cbl.Items.GetEnumerator();

                                    while (_getSurfaceFieldCheckboxListEnum.MoveNext())
                                    {
                                        ListItem _item = (ListItem)_getSurfaceFieldCheckboxListEnum.Current;

                                        if (_item.Selected)
                                        {
                                            cbktick += _item.Value.ToString() + "~R~~|~";
                                        }
                                    }
                                    _surfaceFieldItem.surfaceFieldValueChar = cbktick;
                                }
                            }
                            else
                            {
                                // Otherwise the field is a Panel of individual CheckBoxes, each
                                // with an optional companion TextBox.
                                Panel _pnl = (Panel)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                                if (_pnl != null)
                                {
                                    string cbktick = "";

                                    IEnumerator _getSurfaceFieldCheckboxMultiEnum = _pnl.Controls.GetEnumerator();

                                    while (_getSurfaceFieldCheckboxMultiEnum.MoveNext())
                                    {
                                        Control _ctrl = (Control)_getSurfaceFieldCheckboxMultiEnum.Current;

                                        // Only direct children whose type is exactly CheckBox are
                                        // read; subclasses and nested controls are skipped.
                                        if (_ctrl.GetType() == typeof(CheckBox))
                                        {
                                            CheckBox _item = (CheckBox)_ctrl;

                                            if (_item.Checked)
                                            {
                                                string itemId = "";
                                                string itemValue = "";

                                                // The item id is the part of the checkbox ID after
                                                // its last underscore, and the companion text comes
                                                // from a box whose ID is the checkbox ID plus
                                                // "Text". An ID without an underscore after its
                                                // first character gives an empty id and no text.
                                                if (_item.ID.LastIndexOf("_") > 0)
                                                {
                                                    itemId = _item.ID.Substring(_item.ID.LastIndexOf("_") + 1);

                                                    TextBox itembox = (TextBox)_item.Parent.FindControl(_item.ID + "Text");

                                                    if (itembox != null)
                                                    {
                                                        itemValue += itembox.Text;
                                                    }
                                                }

                                                // E.g. checkbox "opt_4" ticked with text "left"
                                                // followed by unticked "opt_9" gives
                                                // "4~R~left~|~~R~~|~".
                                                cbktick += itemId + "~R~" + itemValue + "~|~";
                                            }
                                            else
                                            {
                                                // Unticked boxes add an empty "~R~~|~" segment, so
                                                // each checkbox keeps its position in the string.
                                                cbktick += "~R~~|~";
                                            }
                                        }
                                    }
                                    _surfaceFieldItem.surfaceFieldValueChar = cbktick;
                                }
                            }
                            break;

                        case pNums.FieldType.PicturePicker:
                            // Each uploaded file with an image extension is saved under a new GUID
                            // name, resized and referenced from the record.
                            RadAsyncUpload _rau = (RadAsyncUpload)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName);

                            if (_rau != null)
                            {
                                // For an item not yet saved this id is 0, so files go into the "0"
                                // folder and are linked through session instead.
                                int surfaceItemIdInt = _surfaceFieldItem.surfaceItemId;

                                if (_rau.UploadedFiles.Count > 0)
                                {
                                    IEnumerator _getFileMulti = _rau.UploadedFiles.GetEnumerator();

                                    while (_getFileMulti.MoveNext())
                                    {
                                        UploadedFile _uploadedFile = (UploadedFile)_getFileMulti.Current;

                                        string UploadedFileExtension = _uploadedFile.GetExtension();

                                        // Files whose extension no installed image decoder claims
                                        // are skipped silently.
                                        if (!IsImageExtension(UploadedFileExtension)) continue;

                                        Guid strFileAuto = Guid.NewGuid();

                                        string ExactFileName = strFileAuto + UploadedFileExtension;

                                        string path = Server.MapPath(tempPath) + ExactFileName;

                                        // Files end up under /upload/surface/ in a folder named
                                        // after the item id, created here if needed along with the
                                        // temp folder.
                                        string upPath = Server.MapPath("~/upload/surface/" + surfaceItemIdInt.ToString() + "/");

                                        utils.validateFolder(Server.MapPath(tempPath));
                                        utils.validateFolder(upPath);

                                        // With several images, each one overwrites this value, so
                                        // the record references the last file processed.
                                        _surfaceFieldItem.surfaceFieldValueChar = surfaceItemIdInt + "/" + ExactFileName;

                                        // The upload is first saved to the temp folder; the resize
                                        // step then writes the final copy at most 800 pixels wide
                                        // into the item's folder.
                                        _uploadedFile.SaveAs(path);

                                        // Resize the Photo only
                                        utils.ResizeImageMaxWidth(path, upPath, ExactFileName, true, true, 800);

                                        // For an unsaved item each image is appended to a session
                                        // string of "folder|file|fieldId" entries separated by
                                        // ";".
                                        if (surfaceItemIdInt == 0)
                                        {
                                            if (utils.verifySession("SurfaceItemImagesNotLinked"))
                                                Session["SurfaceItemImagesNotLinked"] = Session["SurfaceItemImagesNotLinked"] + ";" + upPath.TrimEnd('/') + "|" + ExactFileName + "|" + _surfaceFieldItem.surfaceFieldID;
                                            else
                                                Session["SurfaceItemImagesNotLinked"] = upPath.TrimEnd('/') + "|" + ExactFileName + "|" + _surfaceFieldItem.surfaceFieldID;
                                        }
                                        else
                                        {
                                            // For a saved item, the preview div (field name plus
                                            // "Div") gets the new file as its background image so
                                            // it shows after the postback.
                                            HtmlGenericControl divPhoto = (HtmlGenericControl)pnlSurfaceForm.FindControl(_surfaceField.surfaceFieldName + "Div");

                                            if (divPhoto != null)
                                            {
                                                string photoLink = "/upload/surface/" + surfaceItemIdInt.ToString() + "/" + ExactFileName;

                                                divPhoto.Style.Add("background-image", "url(" + photoLink + ")");
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        // The field's module is looked up using controlledValue as the module's
                        // recId; if several rows come back, the last one sets the names.
                        case pNums.FieldType.AJAX:

                            string _ObjModule = string.Empty;
                            string _ObjModuleControlField = string.Empty;

                            IEnumerator _getSurfaceFieldControlObject = xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", _surfaceField.controlledValue, "", "pal_").GetEnumerator();

                            while (_getSurfaceFieldControlObject.MoveNext())
                            {
                                oModule _Module = (oModule)_getSurfaceFieldControlObject.Current;
                                _ObjModule = _Module.module;
                                _ObjModuleControlField = _Module.objectName + _surfaceField.surfaceFieldName;
                            }

                            // For the BodyMap module nothing is read on the server; a startup
                            // script calls formSaveClick with the item and field ids, and the
                            // record keeps its stored values.
                            if (_ObjModule == "BodyMap")
                            {
                                string surfaceItemIdStr = _surfaceFieldItem.surfaceItemId.ToString();
                                string surfaceFieldIDStr = _surfaceFieldItem.surfaceFieldID.ToString();

                                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "formSaveClick", "formSaveClick(" + surfaceItemIdStr + "," + surfaceFieldIDStr + ");", true);
                            }
                            else
                            {
                                // Other modules are found by module object name plus field name
                                // through this control's FindControl, not the panel's.
                                // SaveControlData is bound at run time, so a control without it
                                // throws and ends in the catch.
                                dynamic ctrl = FindControl(_ObjModuleControlField);
                                if (ctrl != null)
                                {
                                    // The control fills the _surfaceFieldItem with the content of its
                                    // modal dialog.
                                    ctrl.SaveControlData(ref _surfaceFieldItem);
                                }
                            }

                            break;
                    }

                    // The record is added even when the field's control was missing, in which case
                    // it carries only its stored values and the ids.
                    surfaceData.Add(_surfaceFieldItem);
                }
            }

            // The email goes only to client users, under that setup code, when the email-sent flag
            // is not already set. mailSent is a member, not a local, so without the email-sent
            // checkbox it keeps whatever value it already held.
            if (_user.userType == (int)pNums.UserType.ClientUser && handler.ReturnSetup(false).code == "SHOU-1" && !mailSent)
            {
                if (fEmail != string.Empty)
                {
                    // An empty email address skips the send and leaves mailSent false; otherwise
                    // the send result decides it.
                    mailSent = SendRegistrationEmail(fName, sName, fEmail, fileNo, fMobile, dtarrive);
                }
            }
            // The stored checkbox value reflects whether the email has gone out, replacing the
            // posted state read earlier.
            if (emailSentItem != null) emailSentItem.surfaceFieldValueBool = mailSent;

            // With linkUser set on the surface app, an item saved by a client user is linked to
            // that user.
            if (SurfaceApp.linkUser && (_user.userType == (int)pNums.UserType.ClientUser)) _surfaceItem.userLink = _user.recId;

            return true;
        }
        catch (Exception ex)
        {
            // The exception is logged with the session user before the redirect.
            exception.HandleException("surface:", MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            // Passing false does not end the response, so execution continues and the method still
            // returns false.
            Response.Redirect("/error", false);
            return false;
        }
    }

    /// <summary>
    /// Compares the extension against the patterns of the installed GDI+ image decoders, ignoring
    /// case and whitespace. It returns false for null or empty input.
    /// </summary>
    private static bool IsImageExtension(string extension)
    {
        if (string.IsNullOrEmpty(extension)) return false;

        // A leading "*" is added to match the decoder pattern format, so ".jpg" becomes "*.JPG";
        // an extension given without its dot, such as "jpg", becomes "*JPG" and matches nothing.
        string pattern = "*" + extension.Trim().ToUpperInvariant();

        foreach (System.Drawing.Imaging.ImageCodecInfo codec in System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders())
        {
            if (string.IsNullOrEmpty(codec.FilenameExtension)) continue;

            // A decoder can list several patterns separated by ";", and each is trimmed and
            // upper-cased before the comparison.
            foreach (string codecExtension in codec.FilenameExtension.Split(';'))
            {
                if (codecExtension.Trim().ToUpperInvariant() == pattern) return true;
            }
        }

        return false;
    }
}
