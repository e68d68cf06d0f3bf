/*
 * Drives a data-defined edit form for stored surface items and the child surfaces nested under it,
 * inside a partial of an `ISurfaceBase` control. On the first load, Page_Load takes its state from
 * a session parcel. Every later postback first calls PersistChildApp and then rebuilds the button
 * layout for wizard or plain forms. Most handlers do one of two things. Some fill the form in
 * place and refresh an update panel. Others store a new parcel in
 * `Session["SurfaceControlParcel"]` and redirect to the same address without its query string, so
 * the next Page_Load reads that parcel. Child surfaces are loaded as controls into the parent's
 * placeholders and shown in modals through startup scripts. Grid totals and averages are
 * accumulated into shared dictionaries by sumDataTable and read back by getTotalFor and
 * getAverageFor.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using framework_business;
using framework_library;

public partial class controls_surface_surface_form : ISurfaceBase
{
    /// <summary>
    /// Method finds the saving surface item, builds that control & supplies the databind method with the
    /// save item
    /// </summary>
    /// <param name="itemId">the item edited</param>
    private void PersistChildEdit(int itemId)
    {
        // Ids of zero or less do nothing, so no lookup runs and no modal is opened.
        if (itemId > 0)
        {
            // The loop body runs once for each item row with this recId. When no row matches, the
            // method ends without effect.
            foreach (oSurfaceItem surItm in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_"))
            {
                // Only the grid options of the item's own surface are examined. Any option row
                // whose edit type is not Modal is passed over.
                foreach (oSurfaceGridOptions surOpt in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions),
                "surfaceId", surItm.surfaceId.ToString(), "", "pal_"))
                {
                    // Enum.ToObject does not check that the stored number is a defined member. An
                    // unknown number simply fails the Modal comparison below.
                    pNums.SurfaceGridEditType editType = (pNums.SurfaceGridEditType)Enum.ToObject(typeof(pNums.SurfaceGridEditType), surOpt.surfaceGridEditTypeId);
                    if (editType == pNums.SurfaceGridEditType.Modal)
                    {
                        foreach (oSurface surApp in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surItm.surfaceId.ToString(), "", "pal_"))
                        {
                            // LoadControl needs the .ascx file on disk, so BuildControl is called
                            // first when the file for this surface name is absent.
                            if (!File.Exists(Server.MapPath(surfacePath + surApp.name + ".ascx"))) BuildControl(surApp);
                            ISurfaceBase surForm = (ISurfaceBase)LoadControl(surfacePath + surApp.name + ".ascx");
                            // The ID joins the surface name and item recId. For example, a surface
                            // named "Orders" with item 42 gives "Orders42".
                            surForm.ID = surApp.name + surItm.recId.ToString();
                            surForm.SurfaceApp = surApp;
                            // The child receives this control's current item id and surface id as
                            // its parent values, and IsChildSurface marks it as nested.
                            surForm.ParentSurfaceItemId = SurfaceAppItemId;
                            surForm.ParentSurfaceId = SurfaceApp.recId;
                            surForm.SurfaceAppItem = surItm;
                            surForm.SurfaceAppItemId = surItm.recId;
                            surForm.IsChildSurface = true;

                            // The child's own field-definition modal panel is hidden when the
                            // child has one. If FindControl returns null, that step is skipped.
                            Panel chModal = (Panel)surForm.FindControl("pnlSurfaceFieldModal");
                            if (chModal != null) chModal.Visible = false;

                            // The "Sub" suffix is used when this control is itself a child. It
                            // selects the second-level controls, for example "plcChildAppSub",
                            // "upChildAppSub" and "#modChildAppSub". It also flags the loaded
                            // form, which btnCancel_Click reads to close the modal instead of
                            // redirecting.
                            string childNumber = string.Empty;
                            if (IsChildSurface)
                            {
                                childNumber = "Sub";
                                surForm.IsSubChildSurface = true;
                            }

                            // Only the placeholder is null-checked. When it exists, the label and
                            // update panel with the same suffix must also exist in Parent, because
                            // they are used without a check.
                            PlaceHolder plcAppPlaceHolder = Parent.FindControl("plcChildApp" + childNumber) as PlaceHolder;
                            Label lblChildAppTitle = Parent.FindControl("lblChildAppTitle" + childNumber) as Label;
                            UpdatePanel upChildApp = Parent.FindControl("upChildApp" + childNumber) as UpdatePanel;
                            if (plcAppPlaceHolder != null)
                            {
                                // Clearing first leaves exactly one child form in the placeholder.
                                plcAppPlaceHolder.Controls.Clear();
                                plcAppPlaceHolder.Controls.Add(surForm);
                                lblChildAppTitle.Text = surApp.surface;
                                // The child item and its edit flags are stored on this control and
                                // then passed to ReloadControl. Both flags are false, meaning the
                                // existing item is opened for editing rather than shown read-only
                                // or as new.
                                ChildAppItem = surItm;
                                ChildIsView = false;
                                ChildIsNew = false;
                                surForm.ReloadControl(ChildAppItem, ChildIsView, ChildIsNew, false);
                                // Update refreshes the child update panel, so the newly added form
                                // reaches the browser during an async postback.
                                upChildApp.Update();
                            }
                            // The script key is fixed, so within one request only the first
                            // registration with this key is emitted. The modal is asked to open
                            // even when no placeholder was found.
                            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myChildAppEdit", "$('#modChildApp" + childNumber + "').modal();", true);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// When the field has no key, TryGetValue sets the out value to 0, so an unknown field renders
    /// as a zero. For example, 1234.5 with "N2" renders as 1,234.50, with separators depending on
    /// the current culture.
    /// </summary>
    protected string getTotalFor(string field, string formatString)
    {
        decimal i = 0;
        SurfaceGridTotals.TryGetValue(field, out i);
        return i.ToString(formatString);
    }

    /// <summary>
    /// This works the same way as getTotalFor but reads the averages dictionary that sumDataTable
    /// fills.
    /// </summary>
    protected string getAverageFor(string field, string formatString)
    {
        decimal i = 0;
        SurfaceGridAverages.TryGetValue(field, out i);
        return i.ToString(formatString);
    }

    /// <summary>
    /// Row values are added onto whatever the totals already hold; nothing here resets them. For
    /// example, with Amount at 0 and rows 10, 20 and an empty cell, the total becomes 30 and the
    /// average becomes 30 / 3 = 10. Rows with empty cells still count in the divisor.
    /// </summary>
    private void sumDataTable(DataTable dt)
    {
        try
        {
            if (dt.Rows.Count > 0)
            {
                //fill in sum columns
                List<string> totalColumns = new List<string>(SurfaceGridTotals.Keys);
                // The keys are copied into a list before the loops because changing a Dictionary
                // value through its indexer while enumerating its Keys collection throws in .NET
                // Framework.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    foreach (string field in totalColumns)
                    {
                        // Configured total keys with no matching column in this table are skipped
                        // and keep their current value, as are empty cells.
                        if (dt.Columns.Contains(field) && dt.Rows[i][field] != DBNull.Value)
                            SurfaceGridTotals[field] += Convert.ToDecimal(dt.Rows[i][field]);
                    }
                }
                //fill in avg columns
                List<string> avgColumns = new List<string>(SurfaceGridAverages.Keys);
                // Every average key must also be a total key. Otherwise the lookup throws
                // KeyNotFoundException and the catch below sends the user to the error page.
                foreach (string field in avgColumns)
                {
                    // The Rows.Count > 0 guard above keeps this division from ever dividing by
                    // zero.
                    SurfaceGridAverages[field] = SurfaceGridTotals[field] / (decimal)dt.Rows.Count;
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged through the shared handler. Passing false to Redirect lets the
            // request finish normally instead of aborting the thread.
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

    }
    private void PerformCustomPopulateAddOn()
    {
        try
        {
            oSetup setup = handler.ReturnSetup();
            // The save-and-back caption changes only when both the setup code and the surface name
            // match these literals.
            if (setup.code == "STUD-1" && SurfaceApp.name == "Profiles")
                btnSaveBack.Text = "Profile Save";
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    private bool PerformCustomSaveAddOn()
    {
        bool leave = false;
        try
        {
            oSetup setup = handler.ReturnSetup();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        return leave;
    }

    /// <summary>
    /// This runs at Init, ahead of Page_Load. When a surface is known but no item is, it hands
    /// PopulateSurfaceFormContentType a blank item that carries only the surface id.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
        if (SurfaceApp != null && SurfaceAppItem == null)
        {
            oSurfaceItem NewSurfaceItem = new oSurfaceItem();
            NewSurfaceItem.surfaceId = SurfaceApp.recId;
            PopulateSurfaceFormContentType(NewSurfaceItem);
        }
    }
    /// <summary>
    /// Method loads the edit items, binds the fields and prepares the surface for a save/edit/delete
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // `leave` is reused here to hold whether the wizard item is already completed. The
        // postback branch near the end reads it again.
        bool leave = false;
        try
        {
            // On the first request the state must come from the session parcel. The parcel is
            // disposed once read, so each parcel drives exactly one initial load.
            if (!Page.IsPostBack)
            {
                if (utils.verifySession("SurfaceControlParcel"))
                {
                    oSurfaceControlParcel surfaceControlParcel = (oSurfaceControlParcel)Session["SurfaceControlParcel"];
                    SurfaceApp = surfaceControlParcel.SurfaceApp;
                    SurfaceAppItem = surfaceControlParcel.SurfaceAppItem;
                    // The parcel's item is dereferenced directly, so the redirects in this file
                    // store a blank oSurfaceItem rather than null.
                    SurfaceAppItemId = surfaceControlParcel.SurfaceAppItem.recId;
                    ParentSurfaceItemId = surfaceControlParcel.ParentSurfaceItemId;
                    ParentSurfaceId = surfaceControlParcel.ParentSurfaceId;
                    IsChildSurface = surfaceControlParcel.IsChildSurface;
                    IsClone = surfaceControlParcel.IsClone;

                    utils.disposeSession("SurfaceControlParcel");
                }
                else
                {
                    // Splitting on '?' drops the query string. For example, "form.aspx?mode=view"
                    // becomes "form.aspx".
                    Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false);
                    // The return is needed because Redirect with false does not stop execution,
                    // and the rest of the method would otherwise still run.
                    return;
                }
            }
            else
            {
                //persist child surface entry
                PersistChildApp();
            }

            oUser user = handler.ReturnUser();

            if (SurfaceApp != null)
            {
                //if its a wizzward
                if (SurfaceApp.isWizzard)
                {
                    oSetup setup = handler.ReturnSetup();
                    ArrayList tabs = new ArrayList();
                    if (SurfaceAppItem != null)
                        leave = SurfaceAppItem.isWizardCompleted;

                    //if not in modify, activate tab 1
                    //if in modify, active tab 2
                    if (!leave)
                    {
                        // Admins, or any user when the setup code matches "GLOB-1", get the
                        // step-by-step wizard for incomplete items. Other users take the modify
                        // layout below.
                        if (user.userType == (int)pNums.Role.Admin || setup.code == "GLOB-1")
                        {
                            // The comma-separated values line up with the listed columns. They
                            // select active top-level wizard-type fields of this surface that are
                            // not hidden from the wizard, ordered by sequence.
                            tabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId,isHiddenFromWizzard",
                                SurfaceApp.recId + ",1,0," + (int)pNums.SurfaceFieldTypes.wizzard + ",0", "sequence", "pal_");
                            // Wizard navigation buttons appear only with two or more tabs. With
                            // one tab or none, the form falls through to the single or regular
                            // save buttons.
                            if (tabs.Count > 1)
                            {
                                pnlWizzardButtons.Visible = true;
                                pnlFormButtons.Visible = false;
                                pnlFormButtonsSingleItem.Visible = false;
                                lnkSave.Visible = false;
                                lnkRefresh.Visible = false;
                                lnkBack.Visible = false;
                            }
                            else if (setup.code == "SHOU-1" && user.userType < (int)pNums.Role.Manager)
                            {
                                pnlFormButtons.Visible = false;
                                pnlFormButtonsSingleItem.Visible = true;
                                pnlWizzardButtons.Visible = false;
                                lnkSave.Visible = false;
                                lnkRefresh.Visible = false;
                                lnkBack.Visible = false;
                                // Clearing the validation group and setting the client script
                                // makes the button run ValidateSurfaceWizardTabs. If that returns
                                // false, the postback is cancelled.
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
                        else
                        {
                            //if not global admin, load in modify
                            tabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId",
                                SurfaceApp.recId + ",1,0," + (int)pNums.SurfaceFieldTypes.wizzard, "sequence", "pal_");
                            SetTabsVisible(tabs, false);
                            if (setup.code == "SHOU-1" && user.userType < (int)pNums.Role.Manager)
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
                        // A completed wizard item is opened the same way as the non-admin modify
                        // path: all wizard tabs are loaded and passed to SetTabsVisible with
                        // false.
                        tabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId",
                            SurfaceApp.recId + ",1,0," + (int)pNums.SurfaceFieldTypes.wizzard, "sequence", "pal_");
                        SetTabsVisible(tabs, false);
                        if (setup.code == "SHOU-1" && user.userType < (int)pNums.Role.Manager)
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
                    // A non-wizard surface always gets the regular button set. Its wizard-type
                    // fields are passed to SetTabsVisibleNoWizard with true.
                    pnlFormButtons.Visible = true;
                    pnlFormButtonsSingleItem.Visible = false;
                    pnlWizzardButtons.Visible = false;
                    lnkSave.Visible = true;
                    lnkRefresh.Visible = true;
                    lnkBack.Visible = true;
                    ArrayList tabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId",
                        SurfaceApp.recId + ",1,0," + (int)pNums.SurfaceFieldTypes.wizzard, "sequence", "pal_");
                    SetTabsVisibleNoWizard(tabs, true);
                }
                if (!Page.IsPostBack)
                {
                    // The form is re-enabled and filled from the stored item only on the first
                    // request. Postbacks keep the values the user entered.
                    pnlSurfaceForm.Enabled = true;
                    btnNew.Enabled = true;
                    //if there is a surface app item - show it
                    if (SurfaceAppItem != null) PopulateSurfaceForm(SurfaceAppItem, true);
                    //show surface application 
                    oSurface sApp = SurfaceApp;
                    ScriptManager scriptManager = ScriptManager.GetCurrent(Page);
                    // This fixed-ID update panel and button exist only on some surface layouts, so
                    // both lookups are null-checked.
                    UpdatePanel upApplicantInfo = (UpdatePanel)FindControl("upApplicantInfo_ApplicantInformation");
                    if (upApplicantInfo != null)
                    {
                        Button btnCandidateReport = upApplicantInfo.FindControl("ApplicantInfo_ApplicantInformation_SBFCanididateReport") as Button;
                        if (btnCandidateReport != null)
                        {
                            // RegisterPostBackControl makes this button do a full postback even
                            // though it sits inside an update panel. The click is routed to
                            // surfaceButton_Click.
                            btnCandidateReport.Click += new EventHandler(surfaceButton_Click);
                            scriptManager.RegisterPostBackControl(btnCandidateReport);
                        }
                    }
                    //if admin or super admin allow user to swap to component version
                    if (user.userType > (int)pNums.Role.Manager)
                    {
                        BindFieldTypes();
                        BindSequence();
                        BindLookupCategories();
                        BindSurfaceApps();
                        BindContent();
                        BindComposite();
                        BindActionTypes();
                        CheckBox chkBuilder = (CheckBox)pnlSurfaceForm.FindControl("chkToggleLayout");
                        if (chkBuilder != null) chkBuilder.Visible = true;
                        pnlSurfaceFieldModal.Visible = true;
                        //---Inline Editing---
                        //find session value & load appropriate surface item
                        //if the session value is returned, enable inline editing
                        if (utils.verifySession("Inline"))
                        {
                            oSurfaceItem filter = new oSurfaceItem();
                            filter.surfaceId = sApp.recId;
                            foreach (oSurfaceItem surItm in
                                xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem),
                                                                            "recId", Session["Inline"].ToString(), "", "pal_"))
                            {
                                break;
                            }

                            // The Inline session value turns on inline editing and ticks the
                            // layout toggle for this one load. It is then disposed, so the next
                            // plain load starts with inline editing off.
                            EnableInlineButtons(true);

                            chkBuilder.Checked = true;
                            utils.disposeSession("Inline");
                            //---ChildEditing---
                            if (utils.verifySession("ChildInline"))
                            {
                                int persistItemId = 0;
                                int.TryParse(Session["ChildInline"].ToString(), out persistItemId);
                                if (persistItemId > 0) PersistChildEdit(persistItemId);
                                utils.disposeSession("ChildInline");
                            }
                        }
                        else
                        {
                            EnableInlineButtons(false);
                            chkBuilder.Checked = false;
                        }
                    }
                    else
                    {
                        // Non-builder users lose the layout toggle, the inline buttons and the
                        // parent surface options.
                        chkToggleLayout.Visible = false;
                        EnableInlineButtons(false);
                        pnlParentSurfaceOptions.Visible = false;
                    }
                }
                //do this to make sure that the active tab persists correctly through post backs during the wizzard process
                else if (SurfaceApp.isWizzard)
                {
                    // This only applies when the item is not yet completed. MaintainActiveTab is
                    // used only when a tab name was stored, and btnViewEdit_Click clears that
                    // name.
                    if (!leave) //if this was a postback from moving to the next wizard section
                    {
                        if (ActiveTabPanel != null && ActiveTabPanel != string.Empty)
                        {
                            ArrayList tabs = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId",
                    SurfaceApp.recId + ",1,0," + (int)pNums.SurfaceFieldTypes.wizzard, "sequence", "pal_");
                            MaintainActiveTab(tabs, false);
                        }
                    }
                }
                // The grid edit type is read from MainGridOptions only while the stored value is
                // zero or less. btnCancel_Click resets it to 0, so it is looked up again after a
                // cancel.
                if (SurfaceAppGridEditTypeId <= 0)
                {
                    int gridEditType = (int)pNums.SurfaceGridEditType.Modal;
                    gridEditType = MainGridOptions.surfaceGridEditTypeId;
                    SurfaceAppGridEditTypeId = gridEditType;
                }
            }
            else
            {
                // With no surface set, a parcel carrying the current surface value and a blank
                // item is stored, and the page redirects to its own address without a query
                // string.
                oSurfaceControlParcel surfaceControlParcel = new oSurfaceControlParcel();
                surfaceControlParcel.SurfaceApp = SurfaceApp;
                surfaceControlParcel.SurfaceAppItem = new oSurfaceItem();
                surfaceControlParcel.ParentSurfaceId = ParentSurfaceId;
                surfaceControlParcel.ParentSurfaceItemId = ParentSurfaceItemId;
                surfaceControlParcel.IsChildSurface = IsChildSurface;
                surfaceControlParcel.IsClone = IsClone;

                Session["SurfaceControlParcel"] = surfaceControlParcel;

                Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnNew_Click(object sender, EventArgs e)
    {
        try
        {
            // A new item is started only when a surface is set. Otherwise the click has no effect.
            if (SurfaceApp != null) NewItem();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnBulkUpdate_Click(object sender, EventArgs e)
    {
        // The grid panel is made active and any earlier bulk result is cleared before the modal is
        // reopened by script.
        TogglePanels("pnlSurfaceGrid");
        lblBulkUpdateResult.Text = "";
        pnlBulkUpdateResult.Visible = false;
        upBulkUpdate.Update();
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showBulkUpdateModal", "$('#modBulkUpdate').modal('show');", true);
    }

    protected void btnSaveBulkUpdate_Click(object sender, EventArgs e)
    {
        try
        {
            // An empty bulk-update panel reports "No fields to update." and stops. The script
            // removes any leftover backdrop and the body's modal-open class before showing the
            // modal again, so that backdrops do not stack after the async postback.
            if (pnlBulkUpdate.Controls.Count <= 0)
            {
                TogglePanels("pnlSurfaceGrid");
                pnlBulkUpdateResult.Visible = true;
                lblBulkUpdateResult.Text = "No fields to update.";
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showBulkUpdateModal", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');$('#modBulkUpdate').modal('show');", true);
                return;
            }
            bool updateResult = false;
            int totalRecordsUpdated = 0;
            ArrayList records = null;
            pnlBulkUpdateResult.Visible = true;

            // The zero count is checked before the result flag. So a run that touched no records
            // reports "No items have been selected." even when the flag is true. ClearBulkUpdate
            // is reached only on success with a non-zero count.
            if (totalRecordsUpdated == 0)
                lblBulkUpdateResult.Text = "No items have been selected.";
            else if (updateResult)
            {
                ClearBulkUpdate(records);
                lblBulkUpdateResult.Text = "All selected items have been updated successfully.";
            }
            else
                lblBulkUpdateResult.Text = "Bulk update failed.";
            upBulkUpdate.Update();
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showBulkUpdateModal", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');$('#modBulkUpdate').modal('show');", true);

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }


    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        try
        {
            // The exact type comparison means only a plain LinkButton sender is handled. A
            // subclass of LinkButton would be ignored.
            if (sender.GetType() == typeof(LinkButton))
            {
                // The link must sit two levels below its RepeaterItem, or this cast throws.
                // int.Parse also throws on a non-numeric CommandArgument. Both errors land in the
                // catch and lead to the error page.
                RepeaterItem rptFooter = (RepeaterItem)((LinkButton)sender).Parent.Parent;
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (itemId > 0) EditSurface(itemId, rptFooter);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkClone_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // Even though the repeater item is not used for cloning, the cast still requires
                // the same two-level nesting as the edit link.
                RepeaterItem rptFooter = (RepeaterItem)((LinkButton)sender).Parent.Parent;
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (itemId > 0) CloneSurface(itemId);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkUserLink_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                RepeaterItem rptFooter = (RepeaterItem)((LinkButton)sender).Parent.Parent;
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (itemId > 0)
                {
                    // The item id is stored in session before the userLink control is reloaded.
                    // The modal ID ends with the surface name, for example "#modUserLinksProfiles"
                    // for the Profiles surface.
                    Session["userLinkItemId"] = itemId;
                    controls_module_userLink surfaceUserLink = (controls_module_userLink)this.FindControl("userLink");
                    surfaceUserLink.ReloadControl();
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myModalUserLink", "$('#modUserLinks" + SurfaceApp.name + "').modal();", true);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkUserLinkChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // In the child grid the link sits directly under its RepeaterItem, so only one
                // Parent step is taken here.
                RepeaterItem rptFooter = (RepeaterItem)((LinkButton)sender).Parent;
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (itemId > 0)
                {
                    Session["userLinkItemId"] = itemId;
                    controls_module_userLink surfaceUserLink = (controls_module_userLink)this.FindControl("userLink");
                    surfaceUserLink.ReloadControl();
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myModalUserLink", "$('#modUserLinks" + SurfaceApp.name + "').modal();", true);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    protected void btnViewEdit_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnkEdit = (LinkButton)sender;
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (itemId > 0)
                {
                    // The form is filled in place instead of redirecting. Clearing ActiveTabPanel
                    // stops the wizard postback branch in Page_Load from restoring a tab from an
                    // earlier item.
                    foreach (oSurfaceItem surfaceItm in xData.GetTypedByCriteriaSpecific("rcId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_"))
                    {
                        SurfaceAppItem = surfaceItm;
                        SurfaceAppItemId = surfaceItm.recId;
                        ActiveTabPanel = string.Empty;
                        PopulateSurfaceForm(surfaceItm, false);
                        // The age fields are filled from fixed date-of-birth field IDs, and the
                        // patient type is set from a fixed field ID. Surfaces that lack those
                        // fields are passed to the same helpers.
                        CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
                        CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
                        SetPatientType("PatientType_PatientType_PatientType");
                        if (SurfaceApp.isWizzard)
                        {
                            // A wizard surface reopened this way shows Next and hides Finish.
                            btnFinish.Visible = false;
                            btnNext.Visible = true;
                        }
                        TogglePanels("pnlSurfaceForm");
                        // The form modal opens only for surfaces flagged as modal. Otherwise the
                        // form panel just becomes the visible panel.
                        if (SurfaceApp.isModal) ScriptManager.RegisterStartupScript(Page, Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + SurfaceApp.name + "').modal();", true);
                    }
                }
            }
            // The surface update panel is refreshed even when no item matched the id.
            upSurface.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }



    protected void lnkView_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (itemId > 0)
                {
                    foreach (oSurfaceItem surfaceItm in xData.GetTypedByCriteriaSpecific("rcId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_"))
                    {
                        SurfaceAppItem = surfaceItm;
                        SurfaceAppItemId = surfaceItm.recId;
                        ActiveTabPanel = string.Empty;
                        // Setting isWizzard to false on the surface object placed in the parcel
                        // makes the next load take the non-wizard layout branch. The redirect then
                        // adds "?mode=view".
                        SurfaceApp.isWizzard = false;
                        oSurfaceControlParcel surfaceControlParcel = new oSurfaceControlParcel();
                        surfaceControlParcel.SurfaceApp = SurfaceApp;
                        surfaceControlParcel.SurfaceAppItem = surfaceItm;
                        surfaceControlParcel.ParentSurfaceId = ParentSurfaceId;
                        surfaceControlParcel.ParentSurfaceItemId = ParentSurfaceItemId;
                        surfaceControlParcel.IsChildSurface = IsChildSurface;
                        surfaceControlParcel.IsClone = IsClone;

                        Session["SurfaceControlParcel"] = surfaceControlParcel;

                        Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=view", false);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int itemId = int.Parse(((LinkButton)sender).CommandArgument);


                // Before the item itself is deleted, its direct children are found. These are
                // items whose "ParentSurfaceItemId" field holds this item's id as a numeric value.
                // The search goes one level deep only.
                foreach (oSurfaceField parentSurfaceFieldData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                    "surfaceFieldName", "ParentSurfaceItemId", "", "pal_"))
                {
                    foreach (oSurfaceFieldData fdata in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceFieldID,surfaceFieldValueNum",
                        parentSurfaceFieldData.recId + "," + itemId.ToString(), "", "pal_"))
                    {
                        foreach (oSurfaceItem surfaceItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem),
                            "recId", fdata.surfaceItemId.ToString(), "", "pal_"))
                        {
                            // Deletion is a soft delete that sets isDeleted. The item is removed
                            // from the query table only when the update succeeds.
                            surfaceItem.isDeleted = true;
                            if (xData.UpdateTyped("recId", surfaceItem.recId.ToString(), typeof(oSurfaceItem), surfaceItem, "pal_"))
                                xData.DeleteSurfaceItemFromQueryTable(surfaceItem.surfaceId, surfaceItem.recId);
                        }
                    }
                }

                foreach (oSurfaceItem surfaceItm in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_"))
                {
                    surfaceItm.isDeleted = true;
                    if (xData.UpdateTyped("recId", surfaceItm.recId.ToString(), typeof(oSurfaceItem), surfaceItm, "pal_"))
                    {
                        xData.DeleteSurfaceItemFromQueryTable(surfaceItm.surfaceId, surfaceItm.recId);
                        pnlResult.Visible = true;
                        // The success message is set inside the update check, so it appears only
                        // when the item's own update succeeded.
                        lblResult.Text = "the selected item was deleted successfully.";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            // Clearing the item, id and grid edit type makes the next load start without an item
            // and recompute the grid edit type.
            SurfaceAppItem = null;
            SurfaceAppItemId = 0;
            SurfaceAppGridEditTypeId = 0;
            if (IsChildSurface)
            {
                string childNumber = string.Empty;
                // A second-level child only closes its own modal and empties its placeholder; it
                // does not redirect. Because the modal is open when Cancel is clicked, 'toggle'
                // closes it.
                if (IsSubChildSurface)
                {
                    childNumber = "Sub";
                    //close modal
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myChildClose", "$('#modChildApp" + childNumber + "').modal('toggle');", true);
                    PlaceHolder plcAppPlaceHolder = Parent.FindControl("plcChildApp" + childNumber) as PlaceHolder;
                    if (plcAppPlaceHolder != null)
                    {
                        plcAppPlaceHolder.Controls.Clear();
                    }
                }
                else
                {
                    //load parent app
                    foreach (oSurfaceItem surfaceItm in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", ParentSurfaceItemId.ToString(), "", "pal_"))
                    {
                        foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceItm.surfaceId.ToString(), "", "pal_"))
                        {
                            //Setting the SurfaceControlParcel to the parent surface. Parent surface will now reload.
                            oSurfaceControlParcel surfaceControlParcel = new oSurfaceControlParcel();
                            surfaceControlParcel.SurfaceApp = surface;
                            surfaceControlParcel.SurfaceAppItem = surfaceItm;
                            // Zeroed parent ids and IsChildSurface set to false make the parent
                            // load as a top-level surface.
                            surfaceControlParcel.ParentSurfaceId = 0;
                            surfaceControlParcel.ParentSurfaceItemId = 0;
                            surfaceControlParcel.IsChildSurface = false;
                            surfaceControlParcel.IsClone = false;

                            Session["SurfaceControlParcel"] = surfaceControlParcel;

                            // The parent surface's name is kept in `Session["childAppName"]`, and
                            // the redirect adds "?mode=form".
                            Session["childAppName"] = surface.name;
                            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=form", false);
                            // The breaks keep only the first matching item and surface, so
                            // Redirect, which does not end the request here, is called at most
                            // once.
                            break;
                        }
                        break;
                    }
                }
            }
            else
            {
                // A top-level surface is reset with a blank item in a fresh parcel and a redirect,
                // which reopens it empty.
                oSurfaceControlParcel surfaceControlParcel = new oSurfaceControlParcel();
                surfaceControlParcel.SurfaceApp = SurfaceApp;
                surfaceControlParcel.SurfaceAppItem = new oSurfaceItem();
                surfaceControlParcel.ParentSurfaceId = ParentSurfaceId;
                surfaceControlParcel.ParentSurfaceItemId = ParentSurfaceItemId;
                surfaceControlParcel.IsChildSurface = IsChildSurface;
                surfaceControlParcel.IsClone = IsClone;

                Session["SurfaceControlParcel"] = surfaceControlParcel;

                Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }


    //------------- Compare area----------//
    protected void ddlCompare_SelectedIndexChanged(object sender, EventArgs e)
    {

        try
        {
            DropDownList ddlCompare = (DropDownList)sender;

            // Exactly one character after the first underscore is read. For example, ID
            // "ddlCompare_3__date" gives 3, and "ddl_12" gives 1. A non-digit character throws
            // FormatException, which is handled by the catch.
            int startPoint = Convert.ToInt32(ddlCompare.ID.Substring((ddlCompare.ID.IndexOf('_') + 1), 1));
            string sItemId = ddlCompare.SelectedValue;
            // Each "__" removed shortens the ID by two characters, so a difference above two means
            // at least two occurrences. For example, "ddl_1__a__date" loses four characters and
            // yields "date" as the text after the last "__".
            if ((ddlCompare.ID.Length - ddlCompare.ID.Replace("__", "").Length) > 2)
            {
                string dataType = ddlCompare.ID.Substring((ddlCompare.ID.LastIndexOf("__") + 2));
            }

            foreach (oSurfaceItem surveyItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", sItemId, "", "pal_"))
            {
                break;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

    }

}
