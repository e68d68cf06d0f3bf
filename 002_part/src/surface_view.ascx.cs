/*
 * Handles the postback events of a surface view control: navigation buttons, the patient status
 * button, and the events of the child-surface grids drawn inside the view. Most handlers end in
 * one of two ways. Either they store an oSurfaceControlParcel in Session["SurfaceControlParcel"]
 * and redirect to the current URL with its query string removed, so the surface state travels in
 * session and not in the URL. Or, when this control is itself a child surface, they load a child
 * "_form.ascx" control into the parent's "Sub" placeholder and open its modal with a startup
 * script. Records are read through fwb.xData.GetTypedByCriteriaSpecific, filtered by recId or
 * surfaceId. The handlers share the inherited properties such as SurfaceApp, SurfaceAppItemId,
 * IsChildSurface and the Child* flags. EditChild chooses how an item is edited from the grid
 * options of its surface.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using fwb = framework_business;
using flb = framework_library;

public partial class controls_surface_surface_view : controls_surface_surface_form
{
    #region Events

    /// <summary>
    /// Cancels the wizard and returns to the surface one level up. A sub-child closes its modal in
    /// place, a child reopens its parent item as a top-level form, and a top-level surface reloads
    /// with a blank item.
    /// </summary>
    protected void btnCancelWizzard_Click(Object sender, EventArgs e)
    {
        try
        {
            // Current item, id, edit type and active tab are cleared before branching, so no path
            // keeps pointing at the record being cancelled.
            SurfaceAppItem = null;
            SurfaceAppItemId = 0;
            SurfaceAppGridEditTypeId = 0;
            ActiveTabPanel = string.Empty;

            if (IsChildSurface)
            {
                string childTag = string.Empty;
                // A sub-child lives inside the parent page's modal, so it is closed with script
                // and its placeholder emptied; no redirect is made.
                if (IsSubChildSurface)
                {
                    childTag = "Sub";

                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildClose",
                        "$('#modChildApp" + childTag + "').modal('toggle');", true);

                    // The cast with "as" yields null when the parent has no such control or it is
                    // not a PlaceHolder, which the next line guards.
                    PlaceHolder ph = this.Parent.FindControl("plcChildApp" + childTag) as PlaceHolder;
                    if (ph != null) ph.Controls.Clear();
                }
                else
                {
                    // Looks up the parent item by ParentSurfaceItemId and then its surface. The
                    // breaks below mean at most the first item and its first surface are used. If
                    // nothing matches, no redirect happens and the request ends with the state
                    // already cleared.
                    foreach (oSurfaceItem item in
                        // surface types - forms
                        fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", ParentSurfaceItemId.ToString(), "", "pal_", false))
                    {
                        foreach (oSurface surface in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", item.surfaceId.ToString(), "", "pal_", false))
                        {
                            // Send parcel via session cache
                            oSurfaceControlParcel scp = new oSurfaceControlParcel();
                            scp.SurfaceApp = surface;
                            scp.SurfaceAppItem = item;
                            // Zero parent ids and IsChildSurface false make the parent surface
                            // open as an ordinary top-level form, not as someone's child.
                            scp.ParentSurfaceId = 0;
                            scp.ParentSurfaceItemId = 0;
                            scp.IsChildSurface = false;
                            scp.IsClone = false;
                            Session["SurfaceControlParcel"] = scp;
                            Session["childAppName"] = surface.name;

                            // Splitting at '?' keeps only the part before the query, so a URL
                            // ending in "?mode=form" reloads without it. Passing false as
                            // endResponse lets the rest of the page run instead of aborting the
                            // thread.
                            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false); // Removes query param after redirect on postback

                            // Leaves the surface loop after the redirect has been set up; the
                            // outer break does the same for the item loop.
                            break;
                        }
                        break;
                    }
                }
            }
            else
            {
                // Send parcel via session cache
                oSurfaceControlParcel scp = new oSurfaceControlParcel();
                scp.SurfaceApp = SurfaceApp;
                // A fresh empty item, not null, is sent, so the reloaded surface starts without a
                // selected record.
                scp.SurfaceAppItem = new oSurfaceItem();
                scp.ParentSurfaceId = ParentSurfaceId;
                scp.ParentSurfaceItemId = ParentSurfaceItemId;
                scp.IsChildSurface = IsChildSurface;
                scp.IsClone = IsClone;
                Session["SurfaceControlParcel"] = scp;

                Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false); // Removes query param after redirect on postback
            }
        }
        catch (Exception ex)
        {
            // Logs the error with the method name taken through reflection, then sends the user to
            // the error page.
            flb.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }
    }

    /// <summary>
    /// Opens the claims modal whose element id is "modMediSwitchMSV" followed by the surface name,
    /// so the markup id must carry the same name.
    /// </summary>
    protected void btnMediswitch_Click(Object sender, EventArgs e)
    {
        // Launch Claims Popup Window
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modMediSwitchMSV",
            "$('#modMediSwitchMSV" + SurfaceApp.name + "').modal();", true);

    }

    /// <summary>
    /// Opens the enquiry page for the debtor account whose id is the clicked LinkButton's
    /// CommandArgument. Int32.Parse throws on an empty or non-numeric argument, and this handler
    /// has no catch.
    /// </summary>
    protected void btnDebtors_Click(Object sender, EventArgs e)
    {
        if (SurfaceApp != null)
        {
            int acccntId = Int32.Parse((sender as LinkButton).CommandArgument);

            // Falls back to a new empty oUser when there is no verified user in session.
            var user = new oUser();
            if (flb.utils.verifySession("user"))
                user = (oUser)Session["user"];

            // select field to automatically filter by
            var fieldname = "";
            // Picks the first active field of this surface whose field type id is 21. The criteria
            // are a comma list of columns matched by a comma list of values; for surface recId 5
            // the values are "5,21,1". When no field matches, an empty name is stored.
            foreach (oSurfaceField field in
                fwb.xData.GetTypedByCriteriaSpecific(
                "recId",
                typeof(oSurfaceField),
                "surfaceId,surfaceFieldTypeId,isActive",
                SurfaceApp.recId + "," + 21 + ",1",
                "", "pal_", false))
            {
                fieldname = field.surfaceFieldName;
                break;
            }
            Session["noteSurfaceFieldName"] = fieldname;

            // The account item, load type and field name are all put in session before the
            // redirect to the enquiry page.
            Session["account"] = fwb.xDebtors.SetAccountItem(acccntId, SurfaceApp.recId, user);
            Session["loadType"] = "Redirected";
            Response.Redirect("/pages/enquiry", false);
        }
    }

    /// <summary>
    /// Sends the user to the canvas page linked to the clicked field. The field is found by its
    /// surfaceFieldName equal to the button ID, and the canvas by the field's contentId.
    /// </summary>
    protected void btnComposite_Click(Object sender, EventArgs e)
    {
        if (SurfaceApp != null)
        {
            int surfaceItemId = Int32.Parse((sender as LinkButton).CommandArgument);
            string linkage = string.Empty;

            foreach (oSurfaceField field in
            fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", (sender as LinkButton).ID, "", "pal_", false))
            {

                // Each matching canvas overwrites linkage, so the last one returned wins.
                foreach (oCanvas canvas in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", field.contentId.ToString(), "", "pal_", false))
                    linkage = canvas.name;
            }

            // The item id is stored in session even when no canvas is found and no redirect
            // follows.
            Session["surfaceItemId"] = surfaceItemId;

            if (linkage != string.Empty)
                Response.Redirect(@"/pages/" + linkage, false);
        }

    }

    /// <summary>
    /// Reloads the surface with a blank item, keeping the parent ids and child and clone flags.
    /// Unlike the cancel handler, it leaves the current item properties as they are.
    /// </summary>
    protected void btnClose_Click(object sender, EventArgs e)
    {
        try
        {
            // Send parcel via session cache
            oSurfaceControlParcel scp = new oSurfaceControlParcel();
            scp.SurfaceApp = SurfaceApp;
            scp.SurfaceAppItem = new oSurfaceItem();
            scp.ParentSurfaceId = ParentSurfaceId;
            scp.ParentSurfaceItemId = ParentSurfaceItemId;
            scp.IsChildSurface = IsChildSurface;
            scp.IsClone = IsClone;
            Session["SurfaceControlParcel"] = scp;

            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false); // Removes query param after redirect on postback
        }
        catch (Exception ex)
        {
            flb.exception.HandleException("Master:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }

    }

    /// <summary>
    /// The empty CommandArgument check stops the parse for rows without a contact id; a non-empty,
    /// non-numeric value still throws.
    /// </summary>
    protected void btnSales_Click(object sender, EventArgs e)
    {
        if ((SurfaceApp != null) && ((sender as LinkButton).CommandArgument != ""))
        {
            int id = Int32.Parse((sender as LinkButton).CommandArgument);
            Session["sales"] = fwb.xSales.SetSalesContact(id);
            Response.Redirect("/pages/sales", false);
        }
    }

    /// <summary>
    /// Returns to the grid by reloading the same surface with a blank item, the same parcel as the
    /// close button but without a try/catch.
    /// </summary>
    protected void lnkGridView_Click(object sender, EventArgs e)
    {
        // Send parcel via session cache
        oSurfaceControlParcel scp = new oSurfaceControlParcel();
        scp.SurfaceApp = SurfaceApp;
        scp.SurfaceAppItem = new oSurfaceItem();
        scp.ParentSurfaceId = ParentSurfaceId;
        scp.ParentSurfaceItemId = ParentSurfaceItemId;
        scp.IsChildSurface = IsChildSurface;
        scp.IsClone = IsClone;
        Session["SurfaceControlParcel"] = scp;

        Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false); // Removes query param after redirect on postback

    }

    /// <summary>
    /// Shows the compare panel and swaps which of the two view links is visible, so only the link
    /// for the other view is offered.
    /// </summary>
    protected void lnkCompareView_Click(object sender, EventArgs e)
    {
        TogglePanels("pnlSurfaceCompare");
        lnkCompareView.Visible = false;
        lnkGridView.Visible = true;

        if (SurfaceApp != null)
            BindCompareDropdowns(SurfaceApp, "");
    }

    /// <summary>
    /// Maps the clicked link to its dropdown by ID, for example "lnkClone_3" to "ddlCompare_3". A
    /// non-numeric selected value makes Convert.ToInt32 throw, which the catch handles.
    /// </summary>
    protected void lnkCloneCompare_Click(object sender, EventArgs e)
    {
        try
        {
            // The exact type check means a subclass of LinkButton does nothing here.
            if (sender.GetType() == typeof(LinkButton))
            {
                var lnkDelete = sender as LinkButton;
                var tbxControlNameClone = lnkDelete.ID.Replace("lnkClone", "ddlCompare");
                if (pnlSurfaceView.FindControl(tbxControlNameClone) != null)
                    Convert.ToInt32(((DropDownList)pnlSurfaceView.FindControl(tbxControlNameClone)).SelectedValue);
            }
        }
        catch (Exception ex)
        {
            flb.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }
    }

    /// <summary>
    /// Makes a click anywhere on the checkbox's surrounding Panel post back as the checkbox itself,
    /// using its UniqueID as the event target. setTimeout with 0 delays the postback until the
    /// current click has been handled. The "\\'" in C# becomes \' in the script, quoting the
    /// arguments inside the single-quoted setTimeout string. The cast throws if the parent is not a
    /// Panel.
    /// </summary>
    protected void CheckBox_FixAutoPostBack_OnPreRender(object sender, EventArgs e)
    {
        var chkbx = (CheckBox)sender;
        ((Panel)chkbx.Parent).Attributes.Add("onclick",
                                            "javascript:setTimeout('__doPostBack(\\'" + chkbx.UniqueID + "\\',\\'\\')', 0)");
    }

    /// <summary>
    /// Rebuilds the view of the current item, then makes the view panel the visible one.
    /// </summary>
    protected void lnkRefresh_Click(object sender, EventArgs e)
    {
        PopulateSurfaceView(SurfaceAppItem, false);
        TogglePanels("pnlSurfaceView");
    }

    /// <summary>
    /// Handles the patient status button, identified only by its control ID. The button text serves
    /// as the state. "Status: Pending" starts a visit; any other text ends the latest visit.
    /// </summary>
    protected void surfaceButton_Click(object sender, EventArgs e)
    {
        Button oButton = sender as Button;
        string bID = ((Control)sender).ID;

        if (bID == "PatientProfile_PatientStatus")
        {
            if(oButton.Text == "Status: Pending")
            {
                // Save as Visit Log 
                oMedicalPatientVisitLog vl = new oMedicalPatientVisitLog();
                // A new visit log records sign-in at the server's local time against the current
                // item id.
                vl.signInDate = DateTime.Now;
                vl.surfaceItemId = SurfaceAppItemId;
                fwb.xData.SaveTyped("recId", typeof(oMedicalPatientVisitLog), vl, "pal_", false);

                // Change Button CSS Class
                oButton.AddCssClass("btn-success");
                oButton.RemoveCssClass("btn-warning");
                oButton.RemoveCssClass("btn-danger");

                // Change Button CSS Text
                oButton.Text = "Status: In Progress";
            }
            else
            {
                // Update Visit Log 
                foreach (oMedicalPatientVisitLog vl in
                    fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientVisitLog), "surfaceItemId", SurfaceAppItemId.ToString(), "signInDate DESC", "pal_", false))
                {
                    vl.signOutDate = DateTime.Now;
                    fwb.xData.UpdateTyped("recId", vl.recId.ToString(), typeof(oMedicalPatientVisitLog), vl, "pal_", false);
                    break;
                }
                
                // Change Button CSS Class
                oButton.AddCssClass("btn-warning");
                oButton.RemoveCssClass("btn-success");
                oButton.RemoveCssClass("btn-danger");

                // Change Button CSS Text
                oButton.Text = "Status: Pending";
            }
        }
    }

    #endregion

    /// <summary>
    /// Sets which header and footer columns of a child grid are shown, from that surface's grid
    /// options and the current user's type. Data rows are not changed here.
    /// </summary>
    protected void rptSurfaceChildGrid_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            // The repeater's first child is its first created item, the header when a
            // HeaderTemplate exists, and the hidden field holding the child surface id is read
            // from it.
            HiddenField hfChildSurfaceId = (HiddenField)((Repeater)sender).Controls[0].Controls[0].FindControl("hfChildSurfaceId");

            // The user is fetched for every bound item, though only header and footer items use
            // it.
            var user = fwb.handler.ReturnUser(); // get current user profile

            if (e.Item.ItemType == ListItemType.Header)
            {
                // get grid settings to determine which columns to show
                var gridSettings = (oSurfaceGridOptions)fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", hfChildSurfaceId.Value.ToString(), "", "pal_", false)[0];
                // hide/show status column
                if (e.Item.FindControl("thStatus") != null) ((HtmlTableCell)e.Item.FindControl("thStatus")).Visible = gridSettings.showWizardStatus;
                // hide/show edit column
                if (e.Item.FindControl("thEdit") != null) ((HtmlTableCell)e.Item.FindControl("thEdit")).Visible = ((gridSettings.allowEdit) && (user.userType >= gridSettings.editAccessType)) ? true : false;
                // hide/show view column
                if (e.Item.FindControl("thView") != null) ((HtmlTableCell)e.Item.FindControl("thView")).Visible = ((gridSettings.allowView) && (user.userType >= gridSettings.viewAccessType)) ? true : false;
                // hide/show remove column
                if (e.Item.FindControl("thRemove") != null) ((HtmlTableCell)e.Item.FindControl("thRemove")).Visible = ((gridSettings.allowRemove) && (user.userType >= gridSettings.removeAccessType)) ? true : false;
                // hide/show clone column
                if (e.Item.FindControl("thClone") != null) ((HtmlTableCell)e.Item.FindControl("thClone")).Visible = ((gridSettings.allowClone) && (user.userType >= gridSettings.cloneAccessType)) ? true : false;
            }

            // The footer repeats the header rules with "tf" ids, so header and footer show the
            // same columns.
            if (e.Item.ItemType == ListItemType.Footer)
            {
                // get grid settings to determine which columns to show
                var gridSettings = (oSurfaceGridOptions)fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", hfChildSurfaceId.Value.ToString(), "", "pal_", false)[0];
                // hide/show status column
                if (e.Item.FindControl("tfStatus") != null) ((HtmlTableCell)e.Item.FindControl("tfStatus")).Visible = gridSettings.showWizardStatus;
                // hide/show edit column
                if (e.Item.FindControl("tfEdit") != null) ((HtmlTableCell)e.Item.FindControl("tfEdit")).Visible = ((gridSettings.allowEdit) && (user.userType >= gridSettings.editAccessType)) ? true : false;
                // hide/show view column
                if (e.Item.FindControl("tfView") != null) ((HtmlTableCell)e.Item.FindControl("tfView")).Visible = ((gridSettings.allowView) && (user.userType >= gridSettings.viewAccessType)) ? true : false;
                // hide/show remove column
                if (e.Item.FindControl("tfRemove") != null) ((HtmlTableCell)e.Item.FindControl("tfRemove")).Visible = ((gridSettings.allowRemove) && (user.userType >= gridSettings.removeAccessType)) ? true : false;
                // hide/show clone column
                if (e.Item.FindControl("tfClone") != null) ((HtmlTableCell)e.Item.FindControl("tfClone")).Visible = ((gridSettings.allowClone) && (user.userType >= gridSettings.cloneAccessType)) ? true : false;
            }
        }
        catch (Exception ex)
        {
            flb.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }
    }

    protected void rptSurfaceChildGrid_PreRender(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Wires the SBF report button of each grid row. ItemCreated runs again when items are
    /// recreated on postback, which is why the handler is attached here.
    /// </summary>
    protected void rptSurfaceGrid_ItemCreated(object sender, RepeaterItemEventArgs e)
    {
        ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);
        LinkButton btnApplicantInfoSBFReport = e.Item.FindControl("ApplicantInfo_ApplicantInformation_SBFCanididateReport") as LinkButton;

        if (btnApplicantInfoSBFReport != null)
        {
            btnApplicantInfoSBFReport.Click += new System.EventHandler(this.surfaceButton_Click);
            // Registering the button as an async postback control makes its click a partial
            // postback inside the UpdatePanel.
            scriptManager.RegisterAsyncPostBackControl(btnApplicantInfoSBFReport);
        }
    }

    /// <summary>
    /// Switches one child grid back from compare to grid view. The panels are found by swapping the
    /// button prefix, for example "btnGridViewChild_v12" gives "pnlSurfaceGrid_v12" and
    /// "pnlSurfaceCompare_v12".
    /// </summary>
    protected void btnGridViewChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var btn = sender as LinkButton;
                var pnlGridName = btn.ID.Replace("btnGridViewChild_v", "pnlSurfaceGrid_v");
                var pnlCompareName = btn.ID.Replace("btnGridViewChild_v", "pnlSurfaceCompare_v");

                if (pnlSurfaceView.FindControl(pnlGridName) != null) ((Panel)pnlSurfaceView.FindControl(pnlGridName)).Visible = true;
                if (pnlSurfaceView.FindControl(pnlCompareName) != null) ((Panel)pnlSurfaceView.FindControl(pnlCompareName)).Visible = false;
            }
        }
        catch (Exception ex)
        {
            flb.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }
    }

    /// <summary>
    /// The reverse of btnGridViewChild_Click: hides the child grid panel and shows its compare
    /// panel, with the names mapped the same way.
    /// </summary>
    protected void btnCompareViewChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var btn = sender as LinkButton;
                var pnlGridName = btn.ID.Replace("btnCompareViewChild_v", "pnlSurfaceGrid_v");
                var pnlCompareName = btn.ID.Replace("btnCompareViewChild_v", "pnlSurfaceCompare_v");

                if (pnlSurfaceView.FindControl(pnlGridName) != null) ((Panel)pnlSurfaceView.FindControl(pnlGridName)).Visible = false;
                if (pnlSurfaceView.FindControl(pnlCompareName) != null) ((Panel)pnlSurfaceView.FindControl(pnlCompareName)).Visible = true;
            }
        }
        catch (Exception ex)
        {
            flb.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }
    }

    /// <summary>
    /// Opens a blank form for a new child item of the current record, taking the child surface id
    /// from the button ID.
    /// </summary>
    protected void btnNewChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int surfaceId = 0;
                LinkButton btn = (LinkButton)sender;
                string surfaceIdVar;

                // The longer prefixes are tested first, because "btnNewChild_" is contained in
                // both of them and would leave "Compare" or "Form" behind.
                if (btn.ID.Contains("btnNewChild_Compare"))
                    surfaceIdVar = btn.ID.Replace("btnNewChild_Compare", "");
                else if (btn.ID.Contains("btnNewChild_Form"))
                    surfaceIdVar = btn.ID.Replace("btnNewChild_Form", "");
                else 
                    surfaceIdVar = btn.ID.Replace("btnNewChild_", "");

                // Cuts at the first underscore: "btnNewChild_Form37_4" becomes "37_4" and then
                // "37". An ID with no underscore left makes IndexOf return -1, and Remove throws
                // into the catch.
                surfaceIdVar = surfaceIdVar.Remove(surfaceIdVar.IndexOf("_"));
                // On a failed parse surfaceId stays 0, which the check below treats as nothing to
                // do.
                int.TryParse(surfaceIdVar, out surfaceId);

                // The current record must already have an id, because the new child is tied to it
                // as its parent item.
                if ((SurfaceAppItemId > 0) && (surfaceId > 0))
                {
                    foreach (oSurface surface in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false))
                    {
                        oSurfaceItem newChildItem = new oSurfaceItem();
                        newChildItem.surfaceId = surfaceId;

                        // The form control is generated from the surface definition when its file
                        // does not exist yet, so LoadControl below has a file to load.
                        if (!File.Exists(Server.MapPath(surfacePath + surface.name + "_form.ascx")))
                            BuildControl(surface);

                        // A child surface opens the new child in the parent page's "Sub" modal. A
                        // top-level surface hands over through a session parcel and a redirect in
                        // form mode.
                        if (IsChildSurface)
                        {
                            fwb.ISurfaceBase childSurfaceApp = (fwb.ISurfaceBase)LoadControl(surfacePath + surface.name + "_form.ascx");
                            // The ID is the surface name followed by 0, for example "Invoice0".
                            // The placeholder is cleared before adding, so the same ID is reused
                            // without a clash.
                            childSurfaceApp.ID = surface.name + 0;
                            childSurfaceApp.SurfaceApp = surface;
                            childSurfaceApp.ParentSurfaceItemId = SurfaceAppItemId;
                            childSurfaceApp.ParentSurfaceId = SurfaceApp.recId;
                            childSurfaceApp.SurfaceAppItem = newChildItem;
                            childSurfaceApp.SurfaceAppItemId = newChildItem.recId;
                            childSurfaceApp.IsChildSurface = true;

                            // set nested panels to hidden
                            Panel pnlSurfaceFieldModal = (Panel)childSurfaceApp.FindControl("pnlSurfaceFieldModal");
                            // The loaded control's own field modal panel is hidden so it is not
                            // shown inside the child modal.
                            if (pnlSurfaceFieldModal != null) pnlSurfaceFieldModal.Visible = false;

                            // determine child window placement
                            string childTag = string.Empty;
                            // The placement tag is set to "Sub", so the placeholder, title and
                            // update panel used are the "Sub" ones.
                            childTag = "Sub";
                            childSurfaceApp.IsSubChildSurface = true;

                            var placeHolder = this.Parent.FindControl("plcChildApp" + childTag) as PlaceHolder;
                            var childTitle = this.Parent.FindControl("lblChildAppTitle" + childTag) as Label;
                            var childView = this.Parent.FindControl("upChildApp" + childTag) as UpdatePanel;

                            // The title label and update panel are touched only when the
                            // placeholder was found.
                            if (placeHolder != null)
                            {
                                placeHolder.Controls.Clear();
                                placeHolder.Controls.Add(childSurfaceApp);
                                childTitle.Text = surface.surface;

                                // The Child* properties are set first and then passed to
                                // ReloadControl, so the stored state and the loaded control agree:
                                // not view, new, not clone.
                                ChildAppItem = newChildItem;
                                ChildIsView = false;
                                ChildIsNew = true;
                                ChildIsClone = false;
                                childSurfaceApp.ReloadControl(ChildAppItem, ChildIsView,ChildIsNew, false);

                                // Refreshes the child UpdatePanel so the new control is sent back
                                // in the partial postback.
                                childView.Update();
                            }

                            // Opens the "#modChildAppSub" modal once the page script runs.
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildAppEdit",
                                "$('#modChildApp" + childTag + "').modal();", true);
                        }
                        else
                        {
                            // Send parcel via session cache
                            oSurfaceControlParcel scp = new oSurfaceControlParcel();
                            scp.SurfaceApp = surface;
                            scp.SurfaceAppItem = newChildItem;
                            scp.ParentSurfaceId = SurfaceApp.recId;
                            scp.ParentSurfaceItemId = SurfaceAppItemId;
                            scp.IsChildSurface = true;
                            scp.IsClone = false;
                            Session["SurfaceControlParcel"] = scp;
                            Session["childAppName"] = surface.name;

                            // Form mode is added back after the old query is removed, so the
                            // redirected page opens the child form.
                            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=form", false); // Removes query param after redirect on postback
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            flb.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }
    }

    /// <summary>
    /// Shows an existing child item read-only, with the item id taken from the CommandArgument. It
    /// follows the same modal or redirect paths as btnNewChild_Click.
    /// </summary>
    protected void lnkViewChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var surfaceItemId = Int32.Parse((sender as LinkButton).CommandArgument);

                if (surfaceItemId > 0)
                {
                    foreach (oSurfaceItem surfaceItem in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", surfaceItemId.ToString(), "", "pal_", false))
                    {

                        foreach (oSurface surface in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceItem.surfaceId.ToString(), "", "pal_", false))
                        {
                            // The view is shown below through the _form file (a child) or the _view
                            // file, so both are built when either is missing.
                            if (!File.Exists(Server.MapPath(surfacePath + surface.name + "_view.ascx")) || !File.Exists(Server.MapPath(surfacePath + surface.name + "_form.ascx")))
                                BuildControl(surface);

                            if (IsChildSurface)
                            {
                                // The modal path loads the "_form" control even for viewing; the
                                // view flag passed to ReloadControl makes it read-only.
                                fwb.ISurfaceBase childSurfaceApp = (fwb.ISurfaceBase)LoadControl(surfacePath + surface.name + "_form.ascx");
                                childSurfaceApp.ID = surface.name + 0;
                                childSurfaceApp.SurfaceApp = surface;
                                childSurfaceApp.ParentSurfaceItemId = SurfaceAppItemId;
                                childSurfaceApp.ParentSurfaceId = SurfaceApp.recId;
                                childSurfaceApp.SurfaceAppItem = surfaceItem;
                                childSurfaceApp.SurfaceAppItemId = surfaceItem.recId;
                                childSurfaceApp.IsChildSurface = true;

                                // set nested panels to hidden
                                Panel pnlSurfaceFieldModal = (Panel)childSurfaceApp.FindControl("pnlSurfaceFieldModal");
                                if (pnlSurfaceFieldModal != null) pnlSurfaceFieldModal.Visible = false;

                                // determine child window placement
                                string childTag = string.Empty;
                                childTag = "Sub";
                                childSurfaceApp.IsSubChildSurface = true;

                                var placeHolder = this.Parent.FindControl("plcChildApp" + childTag) as PlaceHolder;
                                var childTitle = this.Parent.FindControl("lblChildAppTitle" + childTag) as Label;
                                var childView = this.Parent.FindControl("upChildApp" + childTag) as UpdatePanel;

                                if (placeHolder != null)
                                {
                                    placeHolder.Controls.Clear();
                                    placeHolder.Controls.Add(childSurfaceApp);
                                    childTitle.Text = surface.surface;

                                    // Flags for this path: view, not new, not clone.
                                    ChildAppItem = surfaceItem;
                                    ChildIsView = true;
                                    ChildIsNew = false;
                                    ChildIsClone = false;
                                    childSurfaceApp.ReloadControl(ChildAppItem, ChildIsView, ChildIsNew, false);

                                    childView.Update();
                                }

                                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildAppEdit",
                                    "$('#modChildApp" + childTag + "').modal();", true);
                            }
                            else
                            {
                                // Send parcel via session cache
                                oSurfaceControlParcel scp = new oSurfaceControlParcel();
                                scp.SurfaceApp = surface;
                                scp.SurfaceAppItem = surfaceItem;
                                scp.ParentSurfaceId = SurfaceApp.recId;
                                scp.ParentSurfaceItemId = SurfaceAppItemId;
                                scp.IsChildSurface = true;
                                scp.IsClone = false;
                                Session["SurfaceControlParcel"] = scp;
                                Session["childAppName"] = surface.name;

                                // View mode is added after the old query is removed; the parcel
                                // carries the existing item.
                                Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=view", false); // Removes query param after redirect on postback
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            flb.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }
    }

    /// <summary>
    /// Edits the child item chosen in a compare dropdown, found by renaming "lnkEdit" to
    /// "ddlCompare" in the link ID. No repeater row is passed, so row and grid edit types do
    /// nothing in EditChild.
    /// </summary>
    protected void lnkEditCompareChild_Click(object sender, EventArgs e)
    {
        var lnkEdit = sender as LinkButton;
        var tbxControlName = lnkEdit.ID.Replace("lnkEdit", "ddlCompare");
        if (pnlSurfaceView.FindControl(tbxControlName) != null)
        {
            var ctrlString = Convert.ToInt32(((DropDownList)pnlSurfaceView.FindControl(tbxControlName)).SelectedValue);
            EditChild(ctrlString);
        }
    }

    /// <summary>
    /// Edits the child item of the clicked grid row.
    /// </summary>
    protected void lnkEditChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                var surfaceItemId = Int32.Parse((sender as LinkButton).CommandArgument);

                if (surfaceItemId > 0)
                {
                    // The link sits one container below its RepeaterItem, hence Parent.Parent. The
                    // direct cast throws if the markup nesting changes, which the catch handles.
                    RepeaterItem currItem = (RepeaterItem)((LinkButton)sender).Parent.Parent;

                    EditChild(surfaceItemId, currItem);
                }
            }
        }
        catch (Exception ex)
        {
            flb.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect(@"/error", false);
        }

    }

    /// <summary>
    /// Edits a child item in the way its surface's grid options choose. ChildForm opens the form as
    /// in btnNewChild_Click, RowEdit toggles the row in place, and GridEdit toggles the whole
    /// repeater. Each options row found for the surface is handled in turn. isClone reaches only
    /// the redirect parcel.
    /// </summary>
    private void EditChild(int itemId, RepeaterItem rptItem = null, bool isClone = false)
    {
        foreach (oSurfaceItem surfaceItem in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
        {
            foreach (oSurfaceGridOptions surfaceOptions in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", surfaceItem.surfaceId.ToString(), "", "pal_", false))
            {
                // Enum.ToObject does not validate the number, so an id with no matching case falls
                // through the switch and does nothing.
                switch ((fwb.pNums.SurfaceGridEditType)Enum.ToObject(typeof(fwb.pNums.SurfaceGridEditType), surfaceOptions.surfaceGridEditTypeId))
                {
                    case fwb.pNums.SurfaceGridEditType.ChildForm:
                        {
                            foreach (oSurface surface in fwb.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceItem.surfaceId.ToString(), "", "pal_", false))
                            {
                                // Only the "_form" file is needed here, so it alone is checked
                                // before building.
                                if (!File.Exists(Server.MapPath(surfacePath + surface.name + "_form.ascx")))
                                    BuildControl(surface);

                                if (IsChildSurface)
                                {
                                    fwb.ISurfaceBase childSurfaceApp = (fwb.ISurfaceBase)LoadControl(surfacePath + surface.name + "_form.ascx");
                                    childSurfaceApp.ID = surface.name + 0;
                                    childSurfaceApp.SurfaceApp = surface;
                                    childSurfaceApp.ParentSurfaceItemId = SurfaceAppItemId;
                                    childSurfaceApp.ParentSurfaceId = SurfaceApp.recId;
                                    childSurfaceApp.SurfaceAppItem = surfaceItem;
                                    childSurfaceApp.SurfaceAppItemId = surfaceItem.recId;
                                    childSurfaceApp.IsChildSurface = true;

                                    // set nested panels to hidden
                                    Panel pnlSurfaceFieldModal = (Panel)childSurfaceApp.FindControl("pnlSurfaceFieldModal");
                                    if (pnlSurfaceFieldModal != null) pnlSurfaceFieldModal.Visible = false;

                                    // determine child window placement
                                    string childTag = string.Empty;
                                    childTag = "Sub";
                                    childSurfaceApp.IsSubChildSurface = true;

                                    var placeHolder = this.Parent.FindControl("plcChildApp" + childTag) as PlaceHolder;
                                    var childTitle = this.Parent.FindControl("lblChildAppTitle" + childTag) as Label;
                                    var childView = this.Parent.FindControl("upChildApp" + childTag) as UpdatePanel;

                                    if (placeHolder != null)
                                    {
                                        placeHolder.Controls.Clear();
                                        placeHolder.Controls.Add(childSurfaceApp);
                                        childTitle.Text = surface.surface;

                                        ChildAppItem = surfaceItem;
                                        ChildIsView = false;
                                        ChildIsNew = false;
                                        ChildIsClone = false;
                                        // Editing opens the form neither as view nor as new, and
                                        // the clone flag is false on this path.
                                        childSurfaceApp.ReloadControl(ChildAppItem, ChildIsView, ChildIsNew, false);

                                        childView.Update();
                                    }

                                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildAppEdit",
                                        "$('#modChildApp" + childTag + "').modal();", true);
                                }
                                else
                                {
                                    // Send parcel via session cache
                                    oSurfaceControlParcel scp = new oSurfaceControlParcel();
                                    scp.SurfaceApp = surface;
                                    scp.SurfaceAppItem = surfaceItem;
                                    scp.ParentSurfaceId = SurfaceApp.recId;
                                    scp.ParentSurfaceItemId = SurfaceAppItemId;
                                    scp.IsChildSurface = true;
                                    // The caller's clone flag is carried only in the parcel sent
                                    // to the redirected form.
                                    scp.IsClone = isClone;
                                    Session["SurfaceControlParcel"] = scp;
                                    Session["childAppName"] = surface.name;

                                    Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=form", false); // Removes query param after redirect on postback
                                }
                            }
                            break;
                        }
                    case fwb.pNums.SurfaceGridEditType.RowEdit:
                        // Row editing needs the repeater row, so a call without one skips it.
                        if (rptItem != null)
                            ToggleRowEdit(itemId, surfaceItem, true, rptItem);
                        break;
                    case fwb.pNums.SurfaceGridEditType.GridEdit:
                        // The row's parent is the Repeater that owns it, passed so the whole grid
                        // can switch to edit mode.
                        if (rptItem != null)
                            ToggleGridEdit(true, (Repeater)rptItem.Parent, itemId, surfaceItem.surfaceId);
                        break;
                }
            }
        }
    }
}
