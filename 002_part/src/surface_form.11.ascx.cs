using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Web.UI;

using framework_business;
using framework_library;

public partial class controls_surface_surface_form : ISurfaceBase
{
    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            Control btn = (Control)sender;
            if (btn == null) { return; }

            // The button ID chooses the flags: btnSaveDraft sets the second argument and
            // btnSaveBack the third, while other buttons pass both as false. Nothing further runs
            // if PerformSave returns false.
            if (this.PerformSave(false, (btn.ID == "btnSaveDraft" ? true : false), (btn.ID == "btnSaveBack" ? true : false)))
            {
                this.pnlResult.Visible = true;
                if (btn.ID == "btnSaveBack" || btn.ID == "btnSaveDraft")
                {
                    // Clear the current item so no saved record id stays in this control's state.
                    this.SurfaceAppItem = null;
                    this.SurfaceAppItemId = 0;
                    this.SurfaceAppGridEditTypeId = 0;

                    if (this.IsChildSurface)
                    {
                        string divId = string.Empty;
                        if (this.IsSubChildSurface)
                        {
                            divId = "Sub";
                            // A sub child runs in the modChildAppSub modal. Closing it on the
                            // client is all this path does; there is no redirect.
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildClose", "$('#modChildApp" + divId + "').modal('toggle');", true);
                        }
                        else
                        {
                            // Open the wizard with the parent item.
                            foreach (oSurfaceItem si in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", ParentSurfaceItemId.ToString()))
                            {
                                // Response.Redirect with false does not end the request, so these
                                // breaks stop after the first surface and the first parent item.
                                // Without them, later matches would overwrite the Session parcel
                                // and redirect again. If no parent item or surface is found,
                                // nothing redirects and the result panel simply stays visible.
                                foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", si.surfaceId.ToString()))
                                {
                                    //Create the surface control parcel linked via the Session.
                                    oSurfaceControlParcel surfaceControlParcel = new oSurfaceControlParcel();
                                    surfaceControlParcel.SurfaceApp = surface;
                                    surfaceControlParcel.SurfaceAppItem = si;
                                    // The parent item opens as a top-level form: parent ids are 0
                                    // and IsChildSurface is false.
                                    surfaceControlParcel.ParentSurfaceId = 0;
                                    surfaceControlParcel.ParentSurfaceItemId = 0;
                                    surfaceControlParcel.IsChildSurface = false;
                                    surfaceControlParcel.IsClone = false;

                                    // The parcel goes through Session because the redirect starts
                                    // a new request.
                                    this.Session["SurfaceControlParcel"] = surfaceControlParcel;

                                    this.Session["childAppName"] = surface.name;

                                    //Update the URL to send the user to the selected Wizard for editing.
                                    this.Response.Redirect(this.Request.Url.AbsoluteUri.Split('?')[0] + "?mode=form", false);
                                    
                                    //There should be only one surface.
                                    break;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        //Create the surface control parcel linked via the Session.
                        oSurfaceControlParcel surfaceControlParcel = new oSurfaceControlParcel();
                        surfaceControlParcel.SurfaceApp = this.SurfaceApp;
                        // A new empty item goes with the parcel, and the query string is dropped,
                        // so the mode parameter is not carried over.
                        surfaceControlParcel.SurfaceAppItem = new oSurfaceItem();
                        surfaceControlParcel.ParentSurfaceId = this.ParentSurfaceId;
                        surfaceControlParcel.ParentSurfaceItemId = this.ParentSurfaceItemId;
                        surfaceControlParcel.IsChildSurface = this.IsChildSurface;
                        surfaceControlParcel.IsClone = this.IsClone;

                        this.Session["SurfaceControlParcel"] = surfaceControlParcel;

                        //Reset the URL to send the user back to the parent of this surface.
                        this.Response.Redirect(this.Request.Url.AbsoluteUri.Split('?')[0], false);

                    }
                }
                else if (btn.ID == "btnSaveAndNew")
                {
                    // A sub child also forces a client postback of the form panel before the new
                    // item is prepared.
                    if(this.IsSubChildSurface) ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "forceRefresh", "forcePostBack('" + pnlSurfaceForm.ClientID  +"');", true);
                    this.NewItem();
                }
                else if (btn.ID == "btnSaveNext")
                {
                    // Only the client moves to the next tab; the saved item stays current.
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setNextTab", "ActivateNextTab();", true);
                }
                else
                {
                    if (this.IsSubChildSurface)
                    {
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "forceRefresh", "forcePostBack('" + pnlSurfaceForm.ClientID + "');", true);
                        this.upSurface.Update();
                    }

                    // Make sure the modal window is made visible
                    if (this.SurfaceApp.isModal) ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + this.SurfaceApp.name + "').modal();", true);

                    // Criteria values pair with the comma list of names by position: this surface,
                    // isActive 1, parentId 0 and surfaceFieldTypeId 1, sorted by sequence.
                    ArrayList alSurfaceField = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", this.SurfaceApp.recId +",1,0,"+ 1, "sequence");
                    this.MaintainActiveTab(alSurfaceField, false);
                    this.SetTabsVisible(alSurfaceField,false);
                }

                // Only the sales canvas bubbles ReloadContacts up to the parent controls.
                if (handler.GetRoutedData("canvas-title") == "sales") { 
                    this.RaiseBubbleEvent(null, new CommandEventArgs("ReloadContacts", "" )); 
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, this.Session["user"], true);
            // Redirect with false lets the current request finish instead of aborting the thread.
            this.Response.Redirect("/error", false);
        }
    }

    #region Field Manipulation on Item Data Bound
    /// <summary>
    /// Set the visibility of the GridView columns based on permissions and data rows
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void rptSurfaceGrid_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            //Get Current User
            oUser user = handler.ReturnUser();

            // Header and footer apply the same rules, so keep the th and tf blocks identical and
            // in step with the item cells.
            if (e.Item.ItemType == ListItemType.Header)
            {
                //Check if userlink needs to be visible or not
                if (e.Item.FindControl("thUserLink") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("thUserLink")).Visible = (this.SurfaceApp.linkUser && (user.userType >= 4)); }

                //Set the visibility on all GridView Columns based on the user's access level
                foreach (oSurfaceField field in this.MainFieldTable.Select("surfaceFieldTypeId=" + 22).Select(r => (oSurfaceField)utils.ConvertDataRow(r, typeof(oSurfaceField))))
                {
                    // Type 22 fields are grid columns. A column shows when userType is at least
                    // the field's accessLevel, e.g. accessLevel 3 is shown to userType 3 and
                    // hidden from 2. Cells are found as "th" plus the field name, and missing
                    // cells are skipped.
                    if (e.Item.FindControl("th" + field.surfaceFieldName) != null) { ((HtmlTableCell)e.Item.FindControl("th" + field.surfaceFieldName)).Visible = (user.userType >= field.accessLevel); }
                }

                //Check if wizard status needs to be visible or not
                if (e.Item.FindControl("thStatus") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("thStatus")).Visible = this.MainGridOptions.showWizardStatus; }
                //Check if edit needs to be visible or not
                if (e.Item.FindControl("thEdit") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("thEdit")).Visible = (this.MainGridOptions.allowEdit && (user.userType >= this.MainGridOptions.editAccessType)); }
                //Check if view needs to be visible or not
                if (e.Item.FindControl("thView") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("thView")).Visible = (this.MainGridOptions.allowView && (user.userType >= this.MainGridOptions.viewAccessType)); }
                //Check if remove needs to be visible or not
                if (e.Item.FindControl("thRemove") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("thRemove")).Visible = (this.MainGridOptions.allowRemove && (user.userType >= this.MainGridOptions.removeAccessType)); }
                //Check if clone needs to be visible or not
                if (e.Item.FindControl("thClone") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("thClone")).Visible = (this.MainGridOptions.allowClone && (user.userType >= this.MainGridOptions.cloneAccessType)); }
            }
            if (e.Item.ItemType == ListItemType.Footer)
            {
                //Check if userlink needs to be visible or not
                if (e.Item.FindControl("tfUserLink") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("tfUserLink")).Visible = (this.SurfaceApp.linkUser && (user.userType >= 4)); }

                //Set the visibility on all GridView Columns based on the user's access level
                foreach (oSurfaceField field in this.MainFieldTable.Select("surfaceFieldTypeId=" + 22).Select(r => (oSurfaceField)utils.ConvertDataRow(r, typeof(oSurfaceField))))
                {
                    // Same rule as the header, with cells found as "tf" plus the field name.
                    if (e.Item.FindControl("tf" + field.surfaceFieldName) != null) { ((HtmlTableCell)e.Item.FindControl("tf" + field.surfaceFieldName)).Visible = (user.userType >= field.accessLevel); }
                }

                //Check if wizard status needs to be visible or not
                if (e.Item.FindControl("tfStatus") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("tfStatus")).Visible = this.MainGridOptions.showWizardStatus; }
                //Check if edit needs to be visible or not
                if (e.Item.FindControl("tfEdit") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("tfEdit")).Visible = (this.MainGridOptions.allowEdit && (user.userType >= this.MainGridOptions.editAccessType)); }
                //Check if view needs to be visible or not
                if (e.Item.FindControl("tfView") != null) { ((HtmlTableCell)e.Item.FindControl("tfView")).Visible = (this.MainGridOptions.allowView && (user.userType >= this.MainGridOptions.viewAccessType)); }
                //Check if remove needs to be visible or not
                if (e.Item.FindControl("tfRemove") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("tfRemove")).Visible = (this.MainGridOptions.allowRemove && (user.userType >= this.MainGridOptions.removeAccessType)); }
                //Check if clone needs to be visible or not
                if (e.Item.FindControl("tfClone") != null) { ((System.Web.UI.HtmlControls.HtmlTableCell)e.Item.FindControl("tfClone")).Visible = (this.MainGridOptions.allowClone && (user.userType >= this.MainGridOptions.cloneAccessType)); }
            }

            //Set the visibility userlink if the user has permissions
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                if (this.SurfaceApp.linkUser)
                {
                    if (e.Item.FindControl("lnkUserLink") != null)
                    {
                        ((HtmlTableCell)e.Item.FindControl("tdUserLink")).Visible = (user.userType >= 4);
                        LinkButton lnkUserLink = (LinkButton)e.Item.FindControl("lnkUserLink");

                        // CommandArgument carries the item's recId. Non-numeric text throws and
                        // sends the user to the error page.
                        int recId = Convert.ToInt32(lnkUserLink.CommandArgument.ToString());

                        foreach (oSurfaceItem surfaceItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", recId.ToString()))
                        {
                            bool userLinked = false;
                            
                            // Clear the title first so it reflects only the lookup below.
                            lnkUserLink.Attributes.Remove("title");

                            // If several users match, the last email becomes the title.
                            foreach (ovUserShared u in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", surfaceItem.userLink.ToString()))
                            {
                                userLinked = true;
                                lnkUserLink.Attributes.Add("title", u.email);
                            }

                            // With no linked user, the title says so and the icon switches to the
                            // palette-remove class.
                            if (!userLinked) 
                            {
                                lnkUserLink.Attributes.Add("title", "no link found");
                                lnkUserLink.CssClass = "fa fa-users palette-remove"; 
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }
    }
    #endregion
    #region Btn-Event Manipulation on GridView Item Created
    /// <summary>
    /// Wire up the candidate report link button of the grid item
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void rptSurfaceGrid_ItemCreated(object sender, RepeaterItemEventArgs e)
    {
        // ItemCreated runs on every request, including postbacks where items are rebuilt from view
        // state. The Click handler must therefore be attached here; ItemDataBound runs only when
        // DataBind is called, so the click would be lost.
        ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);

        //ApplicantInformation_ApplicantInformation_SBFCandidateReport
        LinkButton lnkButton1 = e.Item.FindControl("ApplicantInformation_ApplicantInformation_SBFCandidateReport") as LinkButton;
        if (lnkButton1 != null)
        {
            lnkButton1.Click += new EventHandler(surfaceButton_Click);
            // Register the lnkButton1 as a trigger for any asynchronous post back that occurs in its containing UserControl
            scriptManager.RegisterAsyncPostBackControl(lnkButton1);
        }
    }
    #endregion

    #region Data Manipulation on GridView Post-Render
    /// <summary>
    /// Find any required controls and set their values
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void rptSurfaceGrid_PreRender(object sender, EventArgs e)
    {
        //Not used but here for basic reference
    }
    #endregion

    #region Btn-Event Manipulation on GridView Row Editing
    /// <summary>
    /// When the lnkSaveRow is clicked the edited row is saved.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void lnkSaveRow_Click(object sender, EventArgs e)
    {
        try
        {
            // This is an exact type match, so a class derived from LinkButton is ignored.
            if (sender.GetType() == typeof(LinkButton))
            {
                // The save link sits two levels below its RepeaterItem, so changing the markup
                // nesting breaks this cast.
                RepeaterItem ri = (RepeaterItem)((LinkButton)sender).Parent.Parent;

                oSurfaceItem currentItem = new oSurfaceItem();
                ArrayList al = new ArrayList();

                if (this.SurfaceApp != null)
                {
                    // Edit type 3 saves every row of the containing repeater through
                    // SaveSurfaceGrid, not just the current item.
                    if (this.SurfaceAppGridEditTypeId == 3)
                    {
                        //Special Case: Child Surface
                        this.SaveSurfaceGrid((Repeater)ri.Parent, this.SurfaceApp.recId,false, 0 );
                    }
                    else if (this.SurfaceApp != null && this.SurfaceAppItem != null)
                    {
                        //Normal Case
                        currentItem = this.SurfaceAppItem;

                        this.SaveSurfaceRow(ref currentItem, ref al, ri);

                        // Field values and the query table are written only after the item update
                        // succeeds. If it fails, the row stays in edit mode.
                        if (xData.UpdateTyped("recId", currentItem.recId.ToString(), typeof(oSurfaceItem), currentItem))
                        {
                            xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), al);

                            //Manage the saving of this item to Query Table
                            xData.SaveSurfaceItemToQueryTable(currentItem.surfaceId, currentItem.recId);

                            //Reset the current working item
                            this.SurfaceAppItem = currentItem;
                            this.SurfaceAppItemId = currentItem.recId;
                            // Leave edit mode on the saved row.
                            this.ToggleRowEdit(currentItem.recId, currentItem, false, ri);
                        }
                    }

                    // Keep the user on the same grid tab after the postback.
                    if (ri.Parent != null && ri.Parent.GetType() == typeof(System.Web.UI.WebControls.Repeater)) KeepSelectedGridTab((Repeater)ri.Parent);
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }

    }
    /// <summary>
    /// When the lnkCancel is clicked it will cancel the edit versus a save.  Grid data will be preserved.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void lnkCancel_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // Unlike the save link, the cancel link is a direct child of the RepeaterItem.
                RepeaterItem ri = (RepeaterItem)((LinkButton)sender).Parent;

                oSurfaceItem currentItem = new oSurfaceItem();
                ArrayList al = new ArrayList();

                if (this.SurfaceApp != null)
                {
                    if (this.SurfaceApp != null && this.SurfaceAppItem != null)
                    {
                        currentItem = this.SurfaceAppItem;

                        this.ToggleRowEdit(currentItem.recId, currentItem, false, ri);
                    }
                }
                if (ri.Parent.GetType() == typeof(System.Web.UI.WebControls.Repeater)) KeepSelectedGridTab((Repeater)ri.Parent);
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }

    }
   
    #endregion
    #region Data Manipulation on Textbox Change
    /// <summary>
    /// When a Surface TextBox Changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void surfaceTextBox_TextChanged(object sender, EventArgs e)
    {
        TextBox tb = (TextBox)sender;
        string surfaceFieldName, surfaceActionName;
        string newValue = string.Empty;

        // The sender's ID is the surfaceFieldName. Every field whose actionSource is this field's
        // recId is a target, and that target's action id selects the oSurfaceAction to apply.
        foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", tb.ID))
        {
            foreach (oSurfaceField surfaceFieldAction in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "actionSource", surfaceField.recId.ToString()))
            {
                surfaceFieldName = surfaceFieldAction.surfaceFieldName;
                surfaceActionName = surfaceFieldAction.action.ToString();
                // Reset for each target so a value never carries over from the previous one. An
                // unknown action name leaves the target blank.
                newValue = string.Empty;

                foreach (object o in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", "" + surfaceActionName))
                {
                    string action = ((oSurfaceAction)o).action;
                    switch (action)
                    {
                        case "VAT":
                            //Get Setup Information
                            oSetup setup = handler.ReturnSetup(false);
                            // Inside the switch, continue skips the break and moves to the next
                            // action row. With no later match, newValue stays empty, so a setup
                            // that is not VAT registered clears the target text box.
                            // Text that is not a number (an emptied box too) gives no VAT
                            // either.
                            decimal price;
                            if (setup.vatRegistered && decimal.TryParse(tb.Text, out price))
                            {
                                // N2 gives two decimals with group separators, e.g. 1234.5 becomes
                                // "1,234.50" under an en-US culture.
                                newValue = utils.CalculateVAT(setup.vatRate, price).ToString("N2");
                            }
                            else { continue; }
                            break;
                        case "Age":
                            // For field type 7 the source text is parsed as a DateTime. Any other
                            // type passes the raw text as the second argument instead.
                            if (surfaceField.surfaceFieldTypeId == 7)
                            {
                                int newIntValue = utils.CalculateAge(utils.formatStringToDate(tb.Text));
                                newValue = newIntValue.ToString();
                            }
                            else
                            {
                                int newIntValue = utils.CalculateAge(null, (tb.Text));
                                newValue = newIntValue.ToString();
                            }
                            break;
                        case "Gender":
                            newValue =  utils.formatGenderFromID(tb.Text).ToString();
                            break;
                    }
                }

                ((TextBox)this.FindControl(surfaceFieldName)).Text = newValue;
            }
        }
    }
    
    
    #endregion
    #region Data Manipulation on DropDownList Change
    /// <summary>
    /// When a Surface DropdownList Changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void surfaceDropDownList_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            //Triggers various events upon entry of data
            if (sender is DropDownList)
            {
                DropDownList ddl = (DropDownList)sender;

                //Check if I need to show a reason when a specified picklist value has been selected
                string controlId = ddl.ID;
                string txt = ddl.SelectedItem.Text.ToString();
                if (ddl.Parent.FindControl("reason" + controlId) != null)
                {
                    TextBox reason = (TextBox)ddl.Parent.FindControl("reason" + controlId);
                    // The reason box must share the drop-down's parent. The validator, named "req"
                    // plus the list ID, is searched across the whole form panel.
                    RequiredFieldValidator rfvReason = (RequiredFieldValidator)this.pnlSurfaceForm.FindControl("req" + controlId);
                    string val = ddl.SelectedItem.Value;
                    // Value "0" disables and empties the reason without a lookup. Other values
                    // enable it only when the matching lookup row wants a reason.
                    if (reason != null && val == "0")
                    {
                        reason.Enabled = false;
                        reason.Text = "";
                    }
                    else
                    {
                        foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", val))
                        {
                            if (lookup.wantsReason)
                            {
                                reason.Enabled = true;
                                // Pointing the validator at the reason box makes a reason required
                                // for this choice.
                                if (rfvReason != null) rfvReason.ControlToValidate = reason.ID;
                                reason.Focus();
                            }
                            else
                            {
                                reason.Enabled = false;
                                reason.Text = "";
                            }
                        }
                    }
                }

                //Check if we need to set the SetPatientType()
                if (ddl.ID == "PatientType_PatientType_PatientType") SetPatientType("PatientType_PatientType_PatientType");

                //Check if we need to show a child div. Used to specify toggle visibility of div
                this.SetToggleViewActionVisibilityPicklist(ddl);
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }

    }
    #endregion
    #region Data Manipulation on CheckBox Check
    /// <summary>
    /// When a Surface CheckBox is Checked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void surfaceCheckbox_OnCheckedChanged(object sender, EventArgs e)
    {
        try
        {
            //Triggers various events upon entry of data
            CheckBox cb = (CheckBox)sender;

            if (cb.ID == "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryonDuty")
            {
                Control div = this.pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                // Only this one checkbox ID drives the employer section; other checkboxes do
                // nothing here.
                if (div != null) div.Visible = cb.Checked;
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }

    }
    #endregion

    #region Data Manipulation on CheckBoxList Select
    /// <summary>
    /// When a Surface CheckBoxList is selected
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void surfaceCheckboxList_OnCheckedChanged(object sender, EventArgs e)
    {
        try
        {
            //Triggers various events upon entry of data
            //Check if CheckBox Control
            if (sender is CheckBox)
            {
                CheckBox cbl = (CheckBox)sender; ;
                //Enable the Reason Textbox
                TextBox reason = (TextBox)cbl.Parent.FindControl(cbl.ID + "Text");
                if (reason != null)
                {
                    reason.Enabled = cbl.Checked;
                    // Unchecking clears the reason so no stale text stays behind.
                    if (!reason.Enabled) reason.Text = "";
                }

                //Check if we need to show a child div. Used to specify toggle visibility of div
                this.SetToggleViewActionVisibilityCheckboxList(cbl);
            }

        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }

    }

    #endregion
    #region Data Manipulation on RadioButtonList Select
    /// <summary>
    /// When a Surface RadioButtonList is selected
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void surfaceRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            //Triggers various events upon entry of data
            RadioButtonList cbl = (RadioButtonList)sender;

            string controlId = cbl.ID;
            string txt = cbl.SelectedItem.Text.ToString();
            TextBox reason = (TextBox)cbl.Parent.FindControl("reason" + controlId);
            RequiredFieldValidator rfvReason = (RequiredFieldValidator)this.pnlSurfaceForm.FindControl("req" + controlId);
            string val = cbl.SelectedItem.Value;

            //Get the surfaceField
            foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", val))
            {
                // Unlike the drop-down handler, this also enables or disables the validator, so a
                // reason is no longer required once the answer stops wanting one. A list with no
                // reason box has none of this.
                if (reason != null && lookup.wantsReason)
                {
                    reason.Enabled = true;
                    if (rfvReason != null)
                    {
                        rfvReason.ControlToValidate = reason.ID;
                        rfvReason.Enabled = true;
                    }
                    reason.Focus();
                }
                else if (reason != null)
                {
                    reason.Text = "";
                    reason.Enabled = false;
                    if (rfvReason != null) rfvReason.Enabled = false;
                }

                //Check if child divvs needs to be visible
                if (controlId.ToLower() == "patientinformation_personresponsibleforaccountpaymentmainmemberofmedicalaid_injuryonduty")
                {
                    // This runs inside the lookup loop, so it applies only when the selected value
                    // matches a lookup row. "Yes" shows the employer section and hides the medical
                    // aid section, "No" does the reverse, and any other text hides both.
                    Control div = this.pnlSurfaceForm.FindControl("divfPatientInformation_EmployerDetailsInjuryonDuty");
                    if (div != null) div.Visible = (txt == "Yes");

                    UpdatePanel panel = (UpdatePanel)this.pnlSurfaceForm.FindControl("upPatientInformation_EmployerDetailsInjuryonDuty");
                    // Refresh the panel so the visibility change is sent back in the partial
                    // postback.
                    if (panel != null) panel.Update();

                    if (txt == "Yes")
                    {
                        DropDownList medicalAidSchemeDd = (DropDownList)this.pnlSurfaceForm.FindControl("PatientInformation_MedicalAidIfapplicable_MedicalAidSchemeName");
                        // The list must hold an item with exactly this text. Otherwise FindByText
                        // returns null and the handler goes to the error page.
                        if (medicalAidSchemeDd != null) medicalAidSchemeDd.SelectedValue = medicalAidSchemeDd.Items.FindByText("Workmans Compensation Accident").Value;                                                                                                                                 
                    }
                    
                    Control divMedicalAidPatientissponsored = this.pnlSurfaceForm.FindControl("divfPatientInformation_MedicalAidIfapplicable");
                    if (divMedicalAidPatientissponsored != null) divMedicalAidPatientissponsored.Visible = (txt == "No");

                    UpdatePanel MedicalAidPatientissponsoredPanel = (UpdatePanel)this.pnlSurfaceForm.FindControl("upPatientInformation_MedicalAidIfapplicable");
                    if (MedicalAidPatientissponsoredPanel != null) MedicalAidPatientissponsoredPanel.Update();
                }
            }

            //Check if we need to show a child div. Used to specify toggle visibility of div
            this.SetToggleViewActionVisibilityRadioButtonList(cbl);

        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, this.Session["user"], true);
            this.Response.Redirect("/error", false);
        }

    }

    #endregion
}
