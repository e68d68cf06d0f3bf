using System;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>The page at /pages/{canvas-title}: shows the control of the module that the active canvas of that name names.</summary>
public partial class Canvas : System.Web.UI.Page
{
    private const string controlPath = "~/controls/", surfacePath = "~/controls/surface/";
    // the buttons after whose postback a surface grid shows its rows again (see RaisePostBackEvent)
    private static readonly string[] gridChanges = { "btnSave", "btnSaveAndNew", "btnSaveSingle", "lnkSave", "lnkRemove", "lnkSaveRow", "lnkCancel", "btnLinkUser" };

    protected void Page_Init(object sender, EventArgs e)
    {
        oCanvas foundCanvas = null;
        oModule foundModule = null;
        try
        {
            // a comma would split the criteria value: no canvas name holds one
            string name = handler.GetRoutedData("canvas-title") ?? "";
            if (name.IndexOf(',') < 0)
                foreach (oCanvas canvas in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "name,isActive", name + ",1"))
                    foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId,isActive", canvas.moduleId + ",1"))
                    {
                        foundCanvas = canvas;
                        foundModule = module;
                    }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("canvas:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
            return;
        }
        if (foundModule == null)
        {
            Response.StatusCode = 404;
            Response.Write("Not Found");
            Response.End();
        }
        Title = foundCanvas.name;
        phModule.Controls.Add(foundCanvas.surfaceId > 0 ? LoadSurfaceApp(foundCanvas.surfaceId, foundModule) : LoadControl(controlPath + foundModule.control));
    }

    /// <summary>
    /// The control of the canvas's surface app, built from the template of its module when its file is missing.
    /// A surface form that redirects here leaves the app to open in Session (its parcel; in form mode the app's
    /// name in childAppName): that app is shown, else the canvas's own app gets a parcel with a new item.
    /// </summary>
    private Control LoadSurfaceApp(int surfaceId, oModule template)
    {
        // the surface forms work for the signed-in user: the request ends here (a postback has no control to load its state into)
        if (handler.ReturnUser() == null)
        {
            Response.Redirect("/admin");
            return new LiteralControl();
        }
        oSurfaceControlParcel parcel = Session["SurfaceControlParcel"] as oSurfaceControlParcel;
        // in view mode the item's app (the canvas's or a child) shows in its view control, {app}_view.ascx: the app
        // the parcel names on the first load, kept in childAppName for the postbacks
        string mode = Request.QueryString["mode"];
        if (mode == "view" && !IsPostBack && parcel != null && parcel.SurfaceApp != null)
            Session["childAppName"] = parcel.SurfaceApp.name;
        bool formMode = (mode == "form" || mode == "view") && Session["childAppName"] != null;
        string criteria = formMode ? "name" : "recId", value = formMode ? Session["childAppName"].ToString() : surfaceId.ToString();
        if (!IsPostBack && parcel != null && parcel.SurfaceApp != null && !formMode)
            value = parcel.SurfaceApp.recId.ToString();
        foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), criteria, value, "", "pal_"))
        {
            string file = surfacePath + surface.name + (!formMode ? ".ascx" : mode == "view" ? "_view.ascx" : "_form.ascx");
            if (!File.Exists(Server.MapPath(file)))
                surfaceHandler.BuildSurfaceAppTemplate(surface, controlPath + template.control, surfacePath, false);
            if (!IsPostBack && parcel == null)
                Session["SurfaceControlParcel"] = new oSurfaceControlParcel { SurfaceApp = surface, SurfaceAppItem = new oSurfaceItem { surfaceId = surface.recId } };
            // in form mode the page is the app's form (an item reopened after a redirect): a modal app's form opens at once
            if (formMode && mode == "form" && surface.isModal)
                ScriptManager.RegisterStartupScript(this, GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + surface.name + "').modal();", true);
            // the form's validators first render in a partial update, which does not bring their script
            ClientScript.RegisterClientScriptResource(typeof(BaseValidator), "WebUIValidation_2.0.js");
            Control app = LoadControl(file);
            app.ID = surface.name;
            // known from its Init on (the form fills its content fields there), before its view state holds it
            ((ISurfaceBase)app).SurfaceApp = surface;
            return app;
        }
        return new LiteralControl();
    }

    /// <summary>
    /// The form of a child's child sits in the Sub pop-up, where its code closes the pop-up after a save or posts
    /// again to list what it saved: its saves post back in the pop-up, not the whole page as a form on its own does.
    /// Mono writes an update panel that sits in one taking its children as triggers only into that one's output, so a
    /// partial postback of a field that posts back on change (a surface field in its group's panel) or of a link in a
    /// grid's row (a child grid in its group's panel) refreshes the outermost panel of that chain.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        ScriptManager manager = ScriptManager.GetCurrent(this);
        string sourceId = manager.IsInAsyncPostBack ? manager.AsyncPostBackSourceElementID : "";
        foreach (Control form in plcChildAppSub.Controls)
        {
            // and they post for the page's panels (Mono renders no panel inside another it renders)
            UpdatePanel buttons = form.FindControl("upButtons") as UpdatePanel;
            if (buttons != null)
                buttons.ChildrenAsTriggers = false;
            foreach (string id in new[] { "btnSave", "btnSaveAndNew", "btnSaveBack" })
                if (form.FindControl(id) != null)
                    manager.RegisterAsyncPostBackControl(form.FindControl(id));
            // what the Sub saved is listed in the grid of the form beneath it (a panel inside that form's upSurface), on
            // the Sub's postbacks: its saves and the one they force (which names the form's panel by its client ID)
            if (sourceId.StartsWith(form.UniqueID + "$") || sourceId.StartsWith(form.ClientID + "_"))
                foreach (Control app in phModule.Controls)
                    (app.FindControl("upSurface") as UpdatePanel)?.Update();
        }
        Control source = manager.IsInAsyncPostBack ? FindControl(sourceId) : null;
        UpdatePanel outer = null;
        for (Control c = source is IPostBackDataHandler || source != null && source.NamingContainer is RepeaterItem ? source.Parent : null; c != null; c = c.Parent)
            if (c is UpdatePanel)
            {
                if (!((UpdatePanel)c).ChildrenAsTriggers)
                    break;
                outer = (UpdatePanel)c;
            }
        if (outer != null && outer.UpdateMode == UpdatePanelUpdateMode.Conditional)
            outer.Update();
    }

    /// <summary>
    /// A button that validates posts back only when its validators pass (as the browser checks them first).
    /// A surface grid is bound to its data source on the first load only: after a postback that saves or deletes items
    /// or ends the edit of its rows, it is bound again to show the current rows (after Cancel on a child grid's row, that child grid too).
    /// </summary>
    protected override void RaisePostBackEvent(IPostBackEventHandler sourceControl, string eventArgument)
    {
        IButtonControl button = sourceControl as IButtonControl;
        if (button != null && button.CausesValidation)
        {
            if (string.IsNullOrEmpty(button.ValidationGroup)) Validate(); else Validate(button.ValidationGroup);
            if (!IsValid)
                return;
        }
        Control source = sourceControl as Control;
        // a row of a child grid (its header holds the child app's id): while a Sub is open, the form binds that grid
        // again in Load, which makes its rows anew with the stored values; the row's link reads them as the browser posted them
        HiddenField child = source != null && source.NamingContainer is RepeaterItem ? source.NamingContainer.Parent.Controls[0].FindControl("hfChildSurfaceId") as HiddenField : null;
        if (child != null)
            LoadPostedRows(source.NamingContainer.Parent);
        base.RaisePostBackEvent(sourceControl, eventArgument);
        if (source != null && Array.IndexOf(gridChanges, source.ID) >= 0)
            for (Control form = source.Parent; form != null; form = form.Parent)
                if (form is ISurfaceBase)
                {
                    Repeater grid = form.FindControl("rptSurfaceGrid") as Repeater;
                    if (grid != null)
                        grid.DataBind();
                    // and Cancel on a child grid's row, that child grid (its own handlers bind it after a save or a delete)
                    if (child != null && source.ID == "lnkCancel" && form is controls_surface_surface_form)
                        foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", child.Value, "", "pal_"))
                            ((controls_surface_surface_form)form).BindChildGrid(surface);
                    break;
                }
    }

    /// <summary>The posted values of the shown, enabled inputs under the control loaded into them (a disabled box is not posted).</summary>
    private void LoadPostedRows(Control control)
    {
        foreach (Control c in control.Controls)
        {
            if (c is IPostBackDataHandler && c.Visible && (!(c is WebControl) || ((WebControl)c).Enabled))
                ((IPostBackDataHandler)c).LoadPostData(c.UniqueID, Request.Form);
            LoadPostedRows(c);
        }
    }
}
