/*
 * Builds and saves the field designer for one surface. Drop-downs are filled through xData with
 * the "pal_" prefix. PopulateFieldFormValues copies an oSurfaceField into the form, and
 * SaveFieldFormValues copies the form back, deriving the field's stored name from its parent chain
 * and display text. ToggleFieldTypes shows and hides form groups for the selected type and rebinds
 * the parent list, so ddFieldTypes must be bound before it, BindParentFields or
 * PopulateFieldFormValues runs. SaveFieldPositions turns the order of controls in pnlSurfaceForm
 * into sequence numbers and writes them back in one batch. Every method catches its own
 * exceptions, hands them to exception.HandleException and redirects to the error page.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using framework_library;
using framework_business;
using FieldType = framework_business.pNums.FieldType;

public partial class controls_surface_surface_form : ISurfaceBase
{
    # region Member Methods
    /// <summary>
    /// Walks the controls of pnlSurfaceForm in their current order and gives each recognised field
    /// a sequence from that order. It then loads the matching oSurfaceField rows and updates them
    /// together. Nothing is written when SurfaceApp is null or when no control maps to a stored
    /// field.
    /// </summary>
    private void SaveFieldPositions()
    {
        try
        {
            if (SurfaceApp != null)
            {
                // The surface's record id scopes every field lookup below; a value of 0 or less
                // skips all lookups, so nothing gets saved.
                int surfaceId = SurfaceApp.recId;

                // Three separate counters give each kind of control its own running sequence. For
                // example, controls in the order divf5, li_f5, divf7 get sequences 1, 1 and 2,
                // because labels and divs are counted apart.
                int divCount = 0;
                int fieldLabelCount = 0;
                int fieldCount = 0;

                ArrayList surfaceFieldsL = new ArrayList();
                foreach (Control item in this.pnlSurfaceForm.Controls)
                {
                    if (item.ID != null)
                    {
                        // An empty fieldId marks a control that is not a field, and the lookup
                        // further down skips it.
                        string fieldId = string.Empty;
                        int sequence = 0;

                        // Label controls carry the field name after the "li_f" text, so removing
                        // that text leaves the surfaceFieldName to look up.
                        if ((item.ID.StartsWith("li_f")))
                        {
                            fieldLabelCount++;
                            fieldId = item.ID.Replace("li_f", "");
                            sequence = fieldLabelCount;
                        }
                        else
                        {
                            // Wrapper divs use the "divf" text in the same way, followed by the
                            // field name.
                            if (item.ID.StartsWith("divf"))
                            {
                                divCount++;
                                fieldId = item.ID.Replace("divf", "");
                                sequence = divCount;
                            }
                            else
                            {
                                // Any other ID that does not start with one of these helper
                                // prefixes is taken as the field name itself and counted on the
                                // third counter.
                                if ((!item.ID.StartsWith("val")) &&
                                    (!item.ID.StartsWith("lnk")) &&
                                    (!item.ID.StartsWith("up")) &&
                                    (!item.ID.StartsWith("req")) &&
                                    (!item.ID.StartsWith("pnl")) && (!item.ID.StartsWith("lbl")))
                                {
                                    fieldCount++;
                                    fieldId = item.ID;
                                    sequence = fieldCount;
                                }
                            }
                        }

                        // Matches on both surfaceId and surfaceFieldName; the criteria are passed
                        // as a comma-separated list of columns with a comma-separated list of
                        // values in the same order.
                        if ((surfaceId > 0) && (fieldId != string.Empty))
                        {
                            ArrayList r = xData.GetTypedByCriteriaSpecific("recId", typeof (oSurfaceField),
                                                                           "surfaceId,surfaceFieldName",
                                                                           string.Format("{0},{1}", surfaceId, fieldId),
                                                                           "", "pal_", false);
                            // Only the first returned record gets the sequence; the break stops at
                            // one even if several rows share the name.
                            foreach (oSurfaceField s in r)
                            {
                                s.sequence = sequence;
                                surfaceFieldsL.Add(s);
                                break;
                            }
                        }
                    }
                }
                // Skipping the update when the list is empty avoids a call with nothing to write
                // and leaves the result panel hidden.
                if (surfaceFieldsL.Count > 0)
                {
                    // The success message and the upSurface refresh only happen when the batch
                    // update reports true; on false the page shows no message.
                    if (xData.UpdateTypedCollection("recId", typeof (oSurfaceField), surfaceFieldsL, "pal_", false))
                    {
                        pnlResult.Visible = true;
                        lblResult.Text = "Layout was saved successfully.";
                        upSurface.Update();
                    }
                }
            }

        }
        catch (Exception ex)
        {
            // Passing false to Response.Redirect skips Response.End, so no ThreadAbortException is
            // raised from inside this catch block.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }

    }
    /// <summary>
    /// Loads the active field types ordered by recId into ddFieldTypes, then runs ToggleFieldTypes
    /// so the form matches the type that ends up selected.
    /// </summary>
    private void BindFieldTypes()
    {
        try
        {
            //Begin: Populate Field Types
            DataTable fieldTypesDT = xData.GetTypedByCriteriaSpecificTable("recId", typeof (oSurfaceFieldType),
                                                                           "isActive", "1", "recId",
                                                                           "pal_", false);
            // DataBind replaces the items, so the first bound type becomes the selection that
            // ToggleFieldTypes reads.
            ddFieldTypes.DataSource = fieldTypesDT;
            ddFieldTypes.DataTextField = "surfaceFieldType";
            ddFieldTypes.DataValueField = "recId";
            ddFieldTypes.DataBind();
            //End: Populate Field Types
            ToggleFieldTypes();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Fills ddParentFields with the surface's fields whose type can act as a parent for the
    /// selected type, ordered by their sequence. It reads ddFieldTypes.SelectedValue, so that list
    /// must already be bound.
    /// </summary>
    private void BindParentFields()
    {
        // Replaced by SurfaceApp before any use; when SurfaceApp is null the method does nothing.
        var surface = new oSurface();
        try
        {
            if (SurfaceApp != null)
            {
                surface = SurfaceApp;
                // Type id 2 selects parents of type 1, and every other type lists parents of type
                // 2. For example, selected value "2" sets fieldTyeId to 1, while "5" keeps it at
                // 2.
                int fieldTyeId = 2;
                if ((int.Parse(ddFieldTypes.SelectedValue) == 2))
                {
                    fieldTyeId = 1;
                }
                //Begin: Populate Parent Fields
                DataTable parentFieldsDT = xData.GetTypedByCriteriaSpecificTable("recId", typeof (oSurfaceField),
                                                                                 "surfaceId,surfaceFieldTypeId",
                                                                                 string.Format("{0},{1}", surface.recId,
                                                                                               fieldTyeId), "sequence",
                                                                                 "pal_",
                                                                                 false);
                ddParentFields.DataSource = parentFieldsDT;
                ddParentFields.DataTextField = "surfaceFieldDisplay";
                ddParentFields.DataValueField = "recId";
                ddParentFields.DataBind();
                // "None" with value "0" goes in after DataBind so the rebind cannot drop it;
                // SaveFieldFormValues stores that 0 as "no parent".
                ddParentFields.Items.Insert(0, new ListItem("None", "0"));
                //End: Populate Parent Fields
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);

        }
    }
    /// <summary>
    /// Rebinds the picklist category list and adds the module picklists, each with a "select..."
    /// entry of value "0" at the top. It runs again after the picklist and category modals close,
    /// so new entries show up.
    /// </summary>
    private void BindLookupCategories()
    {
        try
        {
            //Begin: Populate Lookups
            DataTable categories = xData.GetTypedByCriteriaSpecificTable("recId", typeof (oSurfaceLookupCategory),
                                                                         "isActive", "1", "lookupCategory",
                                                                         "pal_", false);
            // Categories bind recId as the value; SaveFieldFormValues parses it into
            // lookupCategory, so the "0" placeholder stores no category.
            ddLookupCategory.DataSource = categories;
            ddLookupCategory.DataValueField = "recId";
            ddLookupCategory.DataTextField = "lookupCategory";
            ddLookupCategory.DataBind();
            ddLookupCategory.Items.Insert(0, new ListItem("select...", "0"));

            //Begin: Populate Module (Picklist) Lookups
            DataTable modLookups = xData.GetTypedByCriteriaSpecificTable("recId", typeof (oModule),
                                                                         "isActive,isPicklist", "1,1", "module",
                                                                         "pal_", false);
            // Each module's objectName becomes the item value, and this is the string stored in
            // and matched against relationalObject.
            foreach (DataRow row in modLookups.Rows)
            {
                ddModuleLookup.Items.Add(new ListItem(row["module"].ToString(), row["objectName"].ToString()));
            }
            ddModuleLookup.Items.Insert(0, new ListItem("select...", "0"));
            //End: Populate Module Lookups
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);

        }
    }
    /// <summary>
    /// Loads active action types ordered by recId, with a "select..." entry of value "0" in front.
    /// </summary>
    private void BindActionTypes()
    {
        try
        {
            // The "select..." entry at index 0 is what ToggleFieldTypes checks with SelectedIndex
            // > 0 before it shows the action group.
            DataTable actionTypeDT = xData.GetTypedByCriteriaSpecificTable("recId", typeof (oSurfaceActionType),
                                                                           "isActive", "1", "recId",
                                                                           "pal_", false);

            ddActionTypes.DataSource = actionTypeDT;
            ddActionTypes.DataTextField = "actionType";
            ddActionTypes.DataValueField = "recId";
            ddActionTypes.DataBind();
            ddActionTypes.Items.Insert(0, new ListItem("select...", "0"));

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Loads the active actions of one action type into ddActions. PopulateFieldFormValues calls it
    /// with the stored action type before it picks the stored action.
    /// </summary>
    private void BindActions(string actionTypeId)
    {
        try
        {
            //Bind all actions of a specific type
            DataTable actionsDT = xData.GetTypedByCriteriaSpecificTable("recId", typeof (oSurfaceAction),
                                                                        "isActive,actionType",
                                                                        string.Format("1,{0}", actionTypeId), "recId",
                                                                        "pal_", false);

            ddActions.DataSource = actionsDT;
            ddActions.DataTextField = "action";
            ddActions.DataValueField = "recId";
            ddActions.DataBind();
            ddActions.Items.Insert(0, new ListItem("select...", "0"));

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Lists the fields that can feed an action: active fields whose type is among fieldTypeIds,
    /// bound with recId as the value.
    /// </summary>
    private void BindActionSource(string fieldTypeIds)
    {
        try
        {
            DataTable fieldsDT = xData.GetTypedByCriteriaSpecificTable("recId", typeof (oSurfaceField),
                                                                       "isActive,surfaceFieldTypeId",
                                                                       string.Format("1,~(){0}", fieldTypeIds), "recId",
                                                                       "pal_", false);

            ddActionSource.DataSource = fieldsDT;
            ddActionSource.DataTextField = "surfaceFieldDisplay";
            ddActionSource.DataValueField = "recId";
            // No placeholder is added here, so after binding the first matching field is the
            // selection that SaveFieldFormValues saves as actionSource.
            ddActionSource.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Adds sequence choices 0 to 49, with text equal to value. Items are appended rather than
    /// replaced.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            for (int i = 0; i < 50; i++)
            {
                // Text and value match, so SaveFieldFormValues can parse SelectedItem.Text and get
                // the same number as the value.
                ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Copies one oSurfaceField into the form controls. Each selection is only set when the stored
    /// value exists in the bound list, and dependent lists are rebound first: parents after the
    /// type, surface fields after the surface, actions after the action type, sources after the
    /// action.
    /// </summary>
    private void PopulateFieldFormValues(ref oSurfaceField _SurfaceField)
    {
        try
        {
            //Populate Form Field values
            chkActiveField.Checked = _SurfaceField.isActive;
            chkGridActive.Checked = _SurfaceField.isGrid;
            chkFilter.Checked = _SurfaceField.isFilter;
            chkRequired.Checked = _SurfaceField.required;
            chkIsAutoPostback.Checked = _SurfaceField.isAutoPostback;
            chkHiddenField.Checked = _SurfaceField.isHidden;
            chkHiddenWizzard.Checked = _SurfaceField.isHiddenFromWizzard;
            chkReadOnlyField.Checked = _SurfaceField.isReadOnly;
            chkUnique.Checked = _SurfaceField.isUnique;
            txtLength.Value = _SurfaceField.length.ToString();
            txtDisplay.Value = _SurfaceField.surfaceFieldDisplay;
            txtPlaceholder.Value = _SurfaceField.placeholder;

            // The type must be selected before BindParentFields, because the parent list depends
            // on it.
            if ((ddFieldTypes.Items.FindByValue(_SurfaceField.surfaceFieldTypeId.ToString()) != null))
            {
                ddFieldTypes.SelectedValue = _SurfaceField.surfaceFieldTypeId.ToString();
            }
            BindParentFields();

            // A sequence of 0 means not set and leaves the list as it is; one past the list's end is
            // added to it. SaveFieldFormValues reads the sequence back from SelectedItem.Text.
            if (_SurfaceField.sequence > 0)
            {
                if (ddSequence.Items.FindByValue(_SurfaceField.sequence.ToString()) == null)
                    ddSequence.Items.Add(new ListItem(_SurfaceField.sequence.ToString(), _SurfaceField.sequence.ToString()));
                // Reached only after the value has been found or added, so setting SelectedValue
                // cannot miss.
                ddSequence.SelectedValue = _SurfaceField.sequence.ToString();
            }

            //Set Lookups
            if ((ddLookupCategory.Items.FindByValue(_SurfaceField.lookupCategory.ToString()) != null))
            {
                ddLookupCategory.SelectedValue = _SurfaceField.lookupCategory.ToString();
            }
            // An empty relationalObject leaves ddModuleLookup on whatever it already shows.
            if (_SurfaceField.relationalObject.ToString().Length > 0)
            {
                if ((ddModuleLookup.Items.FindByValue(_SurfaceField.relationalObject.ToString()) != null))
                {
                    ddModuleLookup.SelectedValue = _SurfaceField.relationalObject.ToString();
                }
            }
            //end: Set Lookups

            //Set Parent Dropdown
            if (_SurfaceField.parentId > 0)
            {
                // The stored parent id must be in the list that BindParentFields just bound; a
                // missing id makes the setter throw, and the catch sends the user to the error
                // page.
                ddParentFields.SelectedValue = _SurfaceField.parentId.ToString();
            }
            //End: Set Parent Dropdown

            //Set Child application and fields
            if (ddSurfaceApps.Items.FindByValue(_SurfaceField.relationalSurface) != null)
            {
                if ((ddSurfaceApps.Items.FindByValue(_SurfaceField.relationalSurface) != null))
                {
                    ddSurfaceApps.SelectedValue = _SurfaceField.relationalSurface;
                }
                // Rebinding the field list for the stored surface lets the relationalFields check
                // below find its value.
                BindSurfaceAppFields(_SurfaceField.relationalSurface);
            }
            else
            {
                // Falls back to the "Select Surface" placeholder that BindSurfaceApps inserts with
                // value "0".
                ddSurfaceApps.SelectedValue = "0";
            }
            if (ddSurfaceAppFields.Items.FindByValue(_SurfaceField.relationalFields) != null)
            {
                ddSurfaceAppFields.SelectedValue = _SurfaceField.relationalFields;
            }
            else
            {
                // Falls back to the "Select Surface Field" placeholder, which only exists once
                // BindSurfaceApps or BindSurfaceAppFields has run.
                ddSurfaceAppFields.SelectedValue = "0";
            }

            // Set Content Dropdown
            if (_SurfaceField.contentId != 0)
            {
                if (_SurfaceField.surfaceFieldTypeId == 18 && ddContent.Items.FindByValue(_SurfaceField.contentId.ToString()) != null)
                    ddContent.SelectedValue = _SurfaceField.contentId.ToString();
                if (_SurfaceField.surfaceFieldTypeId == 24 && ddComposite.Items.FindByValue(_SurfaceField.contentId.ToString()) != null)
                    ddComposite.SelectedValue = _SurfaceField.contentId.ToString();
            }

            // Set Controlled Field
            chkIsControlled.Checked = _SurfaceField.isControlled;
            // The controlled-value panel follows the checkbox, so it appears only for fields saved
            // as controlled.
            if (chkIsControlled.Checked)
                controlledValue.Visible = true;
            else
                controlledValue.Visible = false;
            txtControlledValue.Value = _SurfaceField.controlledValue;
            txtControlText.Value = _SurfaceField.controlText;

            //Set Actions
            if ((ddActionTypes.Items.FindByValue(_SurfaceField.actionType.ToString()) != null))
            {
                ddActionTypes.SelectedValue = _SurfaceField.actionType.ToString();
                BindActions(_SurfaceField.actionType.ToString());
                actionGroup.Visible = true;
                if ((ddActions.Items.FindByValue(_SurfaceField.action.ToString()) != null))
                {
                    ddActions.SelectedValue = _SurfaceField.action.ToString();

                    // Branches on the action's display text, not its id. Actions other than these
                    // four leave ddActionSource as it was last bound.
                    switch (ddActions.SelectedItem.Text)
                    {
                        case "VAT":
                            BindActionSource(((int)FieldType.Currency).ToString());
                            break;
                        case "Age":
                            // For Age, the date type id and 3 are joined with "|", so the source
                            // list holds fields of either type.
                            BindActionSource(string.Format("{0}|{1}", (int)FieldType.Date, 3));
                            break;
                        case "Gender":
                            BindActionSource(((int)FieldType.Text).ToString());
                            break;
                        case "Copy":
                            // For Copy, the source fields must have the same type as the field
                            // being edited, taken from ddFieldTypes as set above.
                            string fieldType = ddFieldTypes.SelectedValue;
                            BindActionSource(fieldType);
                            break;
                    }
                    // The source group is shown for any matched action, even one whose text has no
                    // case above.
                    actionSourceGroup.Visible = true;
                    if ((ddActionSource.Items.FindByValue(_SurfaceField.actionSource.ToString()) != null))
                        ddActionSource.SelectedValue = _SurfaceField.actionSource.ToString();
                }
            }
            //End: Set Actions

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Copies the form back into an oSurfaceField, parsing numeric inputs and rebuilding
    /// surfaceFieldName. Type-specific values are only written for their own type ids, so other
    /// types keep what they had. It does not save the record.
    /// </summary>
    private void SaveFieldFormValues(ref oSurfaceField _SurfaceField)
    {
        try
        {
            //Populate Form Field values
            _SurfaceField.isActive = chkActiveField.Checked;
            _SurfaceField.isFilter = chkFilter.Checked;
            _SurfaceField.isGrid = chkGridActive.Checked;
            _SurfaceField.required = chkRequired.Checked;
            _SurfaceField.isAutoPostback = chkIsAutoPostback.Checked;
            _SurfaceField.isHidden = chkHiddenField.Checked;
            _SurfaceField.isHiddenFromWizzard = chkHiddenWizzard.Checked;
            _SurfaceField.isReadOnly = chkReadOnlyField.Checked;
            _SurfaceField.isUnique = chkUnique.Checked;

            // TryParse leaves 0 when the text is empty or not a number, so a blank length is
            // stored as 0.
            int length = 0;
            int.TryParse(txtLength.Value, out length);
            _SurfaceField.length = length;

            int parentId = 0;
            // The "None" entry has value "0", so choosing it stores parentId 0.
            int.TryParse(ddParentFields.SelectedValue, out parentId);
            _SurfaceField.parentId = parentId;

            int sequence = 0;
            // Reads the item text, which BindSequence and PopulateFieldFormValues set equal to the
            // value.
            int.TryParse(ddSequence.SelectedItem.Text, out sequence);
            _SurfaceField.sequence = sequence;

            _SurfaceField.surfaceFieldDisplay = txtDisplay.Value;
            _SurfaceField.placeholder = txtPlaceholder.Value;

            int fieldTypeId = 0;
            int.TryParse(ddFieldTypes.SelectedValue, out fieldTypeId);
            _SurfaceField.surfaceFieldTypeId = fieldTypeId;

            // The name depends on the type. Header and Table use only the display text, Line adds
            // the parent text, and every other type also adds the display text of the parent's own
            // parent.
            if (ddFieldTypes.SelectedValue != ((int)FieldType.Header).ToString() &&
                ddFieldTypes.SelectedValue != ((int)FieldType.Table).ToString())
            {
                if (ddFieldTypes.SelectedValue != ((int)FieldType.Line).ToString())
                {
                    int contId = 0;
                    string contName = string.Empty;
                    // Goes from the selected parent to its record, then to that record's parent,
                    // and takes that grandparent's display text.
                    if (ddParentFields.SelectedValue != null)
                    {
                        contId = int.Parse(ddParentFields.SelectedValue);
                        // Looks up the selected parent by recId; when no record comes back,
                        // contName stays empty and the name starts with an underscore, such as
                        // "_None_FirstName".
                        ArrayList c = xData.GetTypedByCriteriaSpecific("recId", typeof (oSurfaceField), "recId",contId.ToString(), "", "pal_", false);
                        foreach (oSurfaceField t in c)
                        {
                            ArrayList c2 = xData.GetTypedByCriteriaSpecific("recId", typeof (oSurfaceField), "recId",
                                                                              t.parentId.ToString(), "", "pal_", false);
                            foreach (oSurfaceField g in c2)
                                contName = g.surfaceFieldDisplay;
                        }
                    }
                    // For example, grandparent "Customer", parent "Contact Info" and display
                    // "First Name" give "Customer_ContactInfo_FirstName" once spaces are removed,
                    // assuming stripCharacters leaves those letters alone. Because the name is
                    // rebuilt on every save, changing the display or parent also changes the name
                    // that SaveFieldPositions matches control IDs against.
                    _SurfaceField.surfaceFieldName = string.Format("{0}_{1}_{2}", utils.stripCharacters(contName).Replace(" ", ""),
                                                                   utils.stripCharacters(ddParentFields.SelectedItem.Text).Replace(" ", ""),
                                                                   utils.stripCharacters(txtDisplay.Value).Replace(" ", ""));
                }
                else
                {
                    // For Line, the name is the parent text and the display joined with an
                    // underscore, without the grandparent part.
                    _SurfaceField.surfaceFieldName = string.Format("{0}_{1}",
                                                                   utils.stripCharacters(ddParentFields.SelectedItem.Text).Replace(" ", ""),
                                                                   utils.stripCharacters(txtDisplay.Value).Replace(" ", ""));
                }
            }
            else
            {
                _SurfaceField.surfaceFieldName = string.Format("{0}", utils.stripCharacters(txtDisplay.Value).Replace(" ", ""));
            }

            // Set Lookup
            _SurfaceField.lookupCategory = int.Parse(ddLookupCategory.SelectedValue);
            // Index 0 is the "select..." placeholder, so relationalObject is only replaced when a
            // real module is chosen, and choosing the placeholder keeps the old value.
            if (ddModuleLookup.SelectedIndex > 0)
                _SurfaceField.relationalObject = ddModuleLookup.SelectedValue;

            // Set Surface App / Fields (1:1 Relationship)
            string relationalSurface = "";
            // Only types 11 and 13 keep a relational surface; every other type saves an empty
            // string and so clears any earlier one.
            if (_SurfaceField.surfaceFieldTypeId == 11 || _SurfaceField.surfaceFieldTypeId == 13)
                relationalSurface = ddSurfaceApps.SelectedValue;
            _SurfaceField.relationalSurface = relationalSurface;
            // Unlike relationalSurface, the relational field is copied for every type, including
            // the "0" placeholder.
            _SurfaceField.relationalFields = ddSurfaceAppFields.SelectedValue;

            // Type 18 takes contentId from ddContent. Type 24 further down writes the same
            // property from ddComposite.
            if (_SurfaceField.surfaceFieldTypeId == 18)
            {
                int contentId = 0;
                int.TryParse(ddContent.SelectedValue, out contentId);
                _SurfaceField.contentId = contentId;
            }

            // Set Default Date
            if (_SurfaceField.surfaceFieldTypeId == 7)
            {
                // Only type 7 writes defaultToCurrent.
                _SurfaceField.defaultToCurrent = chkDefaultCurrent.Checked;
            }

            // Set Controlled Field
            if (_SurfaceField.surfaceFieldTypeId == 4)
            {
                // Only type 4 writes the controlled flag and value; for other types both keep
                // their earlier values.
                _SurfaceField.isControlled = chkIsControlled.Checked;
                _SurfaceField.controlledValue = txtControlledValue.Value;
            }
            if (_SurfaceField.surfaceFieldTypeId == 10 || _SurfaceField.surfaceFieldTypeId == 8 || _SurfaceField.surfaceFieldTypeId == 23)
            {
                // Types 10, 8 and 23 share the controlText input.
                _SurfaceField.controlText = txtControlText.Value;
            }
            if (_SurfaceField.surfaceFieldTypeId == 24)
            {
                int compositeId = 0;
                int.TryParse(ddComposite.SelectedValue, out compositeId);
                // For composites, contentId holds the canvasId that BindComposite binds as the
                // item value.
                _SurfaceField.contentId = compositeId;
            }

            //Save Actions
            if ((ddActionSource.SelectedValue != null) && ddActionSource.SelectedValue != (string.Empty))
                _SurfaceField.actionSource = Convert.ToInt32(ddActionSource.SelectedValue);
            if ((ddActions.SelectedValue != null) && ddActions.SelectedValue != (string.Empty))
                _SurfaceField.action = Convert.ToInt32(ddActions.SelectedValue);
            if ((ddActionTypes.SelectedValue != null) && ddActionTypes.SelectedValue != (string.Empty))
                _SurfaceField.actionType = Convert.ToInt32(ddActionTypes.SelectedValue);
            //End Save Actions

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Resets every optional group to a default visibility, then turns groups on or off for the
    /// selected field type. It also rebinds the parent list while keeping the chosen parent when it
    /// is still valid.
    /// </summary>
    private void ToggleFieldTypes()
    {
        try
        {
            //Toggle Fields on and off based on Field Type selected
            lookupGroup.Visible = false;
            moduleLookupGroup.Visible = false;
            validationGroup.Visible = true;
            lengthGroup.Visible = true;
            surfaceApp.Visible = false;
            surfaceAppFields.Visible = false;
            content.Visible = false;
            defaultDateCurrent.Visible = false;
            isControlled.Visible = false;
            controlledValue.Visible = false;
            controlText.Visible = false;
            isAutoPostback.Visible = false;
            parentGroup.Visible = true;

            // The current parent is saved before BindParentFields replaces the items, because the
            // new type may list a different set of parents.
            string parentId = "0";
            if (ddParentFields.SelectedItem != null)
                parentId = ddParentFields.SelectedItem.Value;

            BindParentFields();

            // If the old parent is not in the new list, no item is set here, and the "None" entry
            // at index 0 is what DataBind leaves first.
            if (ddParentFields.Items.FindByValue(parentId) != null)
                ddParentFields.Items.FindByValue(parentId).Selected = true;

            chkGridActive.Visible = true;
            chkFilter.Visible = true;
            chkHiddenField.Visible = true;
            chkHiddenWizzard.Visible = false;
            chkReadOnlyField.Visible = true;
            placeholderGroup.Visible = false;
            compositeGroup.Visible = false;
            chkUnique.Visible = false;
            actionTypeGroup.Visible = true;

            // Action groups show from the current selections; Header and Line hide them again
            // below.
            if (ddActionTypes.SelectedIndex > 0)
            {
                actionGroup.Visible = true;
                if (ddActions.SelectedIndex > 0)
                    actionSourceGroup.Visible = true;
            }

            // int.Parse needs a selected type. A value without a case, such as Table or an id the
            // enum does not name, keeps the defaults above.
            switch ((FieldType)Enum.ToObject(typeof (FieldType), int.Parse(ddFieldTypes.SelectedValue)))
            {
                case FieldType.Header:
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    chkGridActive.Visible = false;
                    chkFilter.Visible = false;
                    chkHiddenField.Visible = false;
                    chkReadOnlyField.Visible = true;
                    chkHiddenWizzard.Visible = true;
                    actionTypeGroup.Visible = false;
                    actionGroup.Visible = false;
                    actionSourceGroup.Visible = false;
                    break;
                case FieldType.Line:
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    chkGridActive.Visible = false;
                    chkFilter.Visible = false;
                    chkHiddenField.Visible = true;
                    chkReadOnlyField.Visible = false;
                    actionTypeGroup.Visible = false;
                    actionGroup.Visible = false;
                    actionSourceGroup.Visible = false;
                    break;
                case FieldType.Text:
                    isAutoPostback.Visible = true;
                    placeholderGroup.Visible = true;
                    chkUnique.Visible = true;
                    break;
                case FieldType.Boolean:
                    isAutoPostback.Visible = true;
                    isControlled.Visible = true;
                    // The controlled value only shows while its checkbox is ticked, matching what
                    // PopulateFieldFormValues does.
                    if (chkIsControlled.Checked)
                        controlledValue.Visible = true;
                    chkUnique.Visible = true;
                    break;
                case FieldType.Currency:
                    isAutoPostback.Visible = true;
                    break;
                // The three picklist-style types share the lookup and module groups and hide the
                // length input.
                case FieldType.Picklist:
                case FieldType.MultiPicklist:
                case FieldType.Lookup:
                    lookupGroup.Visible = true;
                    moduleLookupGroup.Visible = true;
                    lblLookupCat.Text = "Picklist Category";
                    lengthGroup.Visible = false;
                    isAutoPostback.Visible = true;
                    break;
                // Gets the same settings as the picklist group above.
                case FieldType.LookupAutoPostback:
                    lookupGroup.Visible = true;
                    moduleLookupGroup.Visible = true;
                    lblLookupCat.Text = "Picklist Category";
                    lengthGroup.Visible = false;
                    isAutoPostback.Visible = true;
                    break;
                case FieldType.Date:
                    isAutoPostback.Visible = true;
                    lengthGroup.Visible = false;
                    defaultDateCurrent.Visible = true;
                    break;
                case FieldType.Label:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    isAutoPostback.Visible = true;
                    break;
                // Radio-button and checkbox lists show the category group but not the module
                // lookup, and each gets its own label text.
                case FieldType.RadioButtonList:
                    isAutoPostback.Visible = true;
                    lookupGroup.Visible = true;
                    lblLookupCat.Text = "RadioButtonList Category";
                    lengthGroup.Visible = false;
                    break;
                case FieldType.List:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    validationGroup.Visible = false;
                    break;
                // Modal surfaces only need the surface list, while SurfaceInline below also shows
                // its field list.
                case FieldType.SurfaceModal:
                    lengthGroup.Visible = false;
                    surfaceApp.Visible = true;
                    validationGroup.Visible = false;
                    break;
                case FieldType.Jumpbox:
                    lengthGroup.Visible = false;
                    break;
                case FieldType.SurfaceInline:
                    lengthGroup.Visible = false;
                    surfaceApp.Visible = true;
                    surfaceAppFields.Visible = true;
                    validationGroup.Visible = false;
                    break;
                case FieldType.Content:
                    content.Visible = true;
                    lengthGroup.Visible = false;
                    validationGroup.Visible = false;
                    break;
                case FieldType.File:
                    lengthGroup.Visible = false;
                    break;
                case FieldType.TextArea:
                    isAutoPostback.Visible = false;
                    placeholderGroup.Visible = true;
                    break;
                case FieldType.ReadOnly:
                    lengthGroup.Visible = false;
                    break;
                case FieldType.TrueFalse:
                    lengthGroup.Visible = false;
                    break;
                case FieldType.Static:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    break;
                case FieldType.Composite:
                    lengthGroup.Visible = false;
                    compositeGroup.Visible = true;
                    break;
                case FieldType.CheckBoxList:
                    isAutoPostback.Visible = true;
                    lookupGroup.Visible = true;
                    lblLookupCat.Text = "CheckboxList Category";
                    lengthGroup.Visible = false;
                    break;
                case FieldType.Color:
                    lengthGroup.Visible = false;
                    break;
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Binds active surfaces by their name, not their recId, because relationalSurface stores that
    /// name. It also puts a "0" placeholder into both the surface and the surface-field lists.
    /// </summary>
    private void BindSurfaceApps()
    {
        try
        {
            ArrayList surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof (oSurface), "isActive", "1", "surface",
                                                                  "pal_", false);
            ddSurfaceApps.DataSource = surfaces;
            ddSurfaceApps.DataTextField = "surface";
            ddSurfaceApps.DataValueField = "name";
            ddSurfaceApps.DataBind();
            ddSurfaceApps.Items.Insert(0, new ListItem("Select Surface", "0"));

            // Inserted here so the "0" fallback in PopulateFieldFormValues exists before any
            // surface is chosen.
            ddSurfaceAppFields.Items.Insert(0, new ListItem("Select Surface Field", "0"));

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Loads the active fields of the surface with the given name into ddSurfaceAppFields, with
    /// recId as the value, and puts a "0" placeholder on top.
    /// </summary>
    private void BindSurfaceAppFields(string surfaceName)
    {
        try
        {
            ArrayList surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof (oSurface), "name", surfaceName, "",
                                                                  "pal_", false);
            // Each DataBind replaces the items, so when several surfaces share the name, the
            // fields of the last one remain.
            foreach (oSurface surface in surfaces)
            {
                ArrayList sflds = xData.GetTypedByCriteriaSpecific("recId", typeof (oSurfaceField), "surfaceId,isActive",
                                                                   string.Format("{0},1", surface.recId), "",
                                                                   "pal_", false);
                ddSurfaceAppFields.DataSource = sflds;
                ddSurfaceAppFields.DataTextField = "surfaceFieldDisplay";
                ddSurfaceAppFields.DataValueField = "recId";
                ddSurfaceAppFields.DataBind();
            }
            // Added after binding so DataBind does not remove it.
            ddSurfaceAppFields.Items.Insert(0, new ListItem("Select Surface Field", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("canvas:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Binds active content titles by recId; the chosen id becomes contentId for type 18.
    /// </summary>
    private void BindContent()
    {
        try
        {
            ArrayList mods = xData.GetTypedByCriteriaSpecific("recId", typeof (oContent), "isActive", "1", "title",
                                                              "pal_", false);
            ddContent.DataSource = mods;
            ddContent.DataTextField = "title";
            ddContent.DataValueField = "recId";
            ddContent.DataBind();
            ddContent.Items.Insert(0, new ListItem("Select Content", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Binds composites by their canvasId, which SaveFieldFormValues stores in contentId for type
    /// 24.
    /// </summary>
    private void BindComposite()
    {
        try
        {
            // Both criteria are empty here, unlike the other loaders, which filter on isActive.
            ArrayList mods = xData.GetTypedByCriteriaSpecific("recId", typeof (oComposite), "", "", "composite",
                                                              "pal_", false);
            ddComposite.DataSource = mods;
            ddComposite.DataTextField = "composite";
            ddComposite.DataValueField = "canvasId";
            ddComposite.DataBind();
            ddComposite.Items.Insert(0, new ListItem("Select Composite", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error",false);
        }
    }
    #endregion

    #region Form Management

    #region Box Buttons
    /// <summary>
    /// Relies on SaveFieldPositions' own catch; this outer catch only adds a second layer.
    /// </summary>
    protected void btnSavePositions_Click(object sender, EventArgs e)
    {
        try
        {
            SaveFieldPositions();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Stores the item ids in session and returns to the page named by the route's "canvas-title"
    /// value.
    /// </summary>
    protected void btnCloseField_Click(object sender, EventArgs e)
    {
        try
        {
            string returnUrl = handler.GetRoutedData("canvas-title");
            // A child surface stores its parent's item under "Inline" and its own under
            // "childInline"; a top-level surface stores only its own item under "Inline".
            if (IsChildSurface)
            {
                Session["Inline"] = ParentSurfaceItemId;
                Session["childInline"] = SurfaceAppItemId;
            }
            else
                Session["Inline"] = SurfaceAppItemId;

            Response.Redirect("/pages/" + returnUrl,false);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Rebinds the lookup lists after the picklist modal closes, then refreshes upSurfaceFields so
    /// the new entries are sent to the browser.
    /// </summary>
    protected void btnClosePicklist_Click(object sender, EventArgs e)
    {
        try
        {
            BindLookupCategories();

            upSurfaceFields.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// After a category is closed, rebinds the lists, reloads surfaceLookups1 and reopens the
    /// picklist modal. The "myPicklistModal" key is the same one btnManagePicklists_Click uses.
    /// </summary>
    protected void btnCloseCategory_Click(object sender, EventArgs e)
    {
        try
        {
            BindLookupCategories();

            surfaceLookups1.ReloadControl();
            upSurfaceFields.Update();
            // The element id includes SurfaceApp.name, so the script targets this surface's modal;
            // a null SurfaceApp throws here and goes to the catch.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myPicklistModal",
                                                string.Format("$('#modLoookups{0}').modal();", SurfaceApp.name), true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }

    }
    protected void btnManagePicklists_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myPicklistModal",
                                                string.Format("$('#modLoookups{0}').modal();", SurfaceApp.name), true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Opens the lookup-category modal for this surface; no data is rebound.
    /// </summary>
    protected void btnLookCat_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myCatModal",
                                                string.Format("$('#modLookupCategories{0}').modal();",
                                                              SurfaceApp.name), true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Session["surface"] is set before surfaceGrids1.ReloadControl is called, then the
    /// grid-options modal is opened. Nothing happens when SurfaceApp is null.
    /// </summary>
    protected void btnGrid_Click(object sender, EventArgs e)
    {
        try
        {
            if (SurfaceApp != null)
            {
                Session["surface"] = SurfaceApp;
                surfaceGrids1.ReloadControl();

                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myGridOptionsModal",
                                                    string.Format("$('#modGridOptions{0}').modal();",
                                                                  SurfaceApp.name), true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Only refreshes upSurfaceFields so changes made in the grid modal reach the page.
    /// </summary>
    protected void btnCloseGridOptions_Click(object sender, EventArgs e)
    {
        try
        {
            upSurfaceFields.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    /// <summary>
    /// Clears the stored field from session, fills the form from a new oSurfaceField so it shows
    /// its defaults, and opens the field modal scrolled to the top. Without a surface it redirects
    /// home.
    /// </summary>
    protected void btnNewField_Click(object sender, EventArgs e)
    {
        try
        {
            if (SurfaceApp != null)
            {
                // A field id of 0 and the disposed "surfaceField" session entry are set before the
                // form is filled, so the later save has no stored field to pick up.
                Session["surfaceFieldId"] = 0;
                utils.disposeSession("surfaceField");
                var surfaceField = new oSurfaceField();
                PopulateFieldFormValues(ref surfaceField);
                upSurfaceFields.Update();
                // Each script has its own key because ScriptManager registers only one script per
                // key and type; shared keys would drop the second and third scripts.
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myNewFieldScroll",
                                                    " $(\"#modChildApp\").scrollTop(0);", true);
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myNewFieldScrollSub",
                                                    " $(\"#modChildAppSub\").scrollTop(0);", true);
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myNewField",
                                                    string.Format("$('#modField{0}').modal();", SurfaceApp.name), true);
            }
            else
            {
                Response.Redirect("/home",false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error",false);
        }
    }
    #endregion
    #endregion
}
