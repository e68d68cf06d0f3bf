/*
 * Handles the child-surface section of a surface form: it shows or hides the action columns of a
 * child grid, switches a child between its grid and compare panels, and opens child items to
 * create, view, edit or clone them. Opening a child follows one of two paths. If this control is
 * itself a child surface, the child's form control is loaded into the parent's "Sub" placeholder
 * and shown in a modal by a startup script. Otherwise an oSurfaceControlParcel is stored in
 * Session with "childAppName" and the page redirects to itself with mode=form or mode=view.
 * EditChild chooses between that module path and inline row or whole-grid editing, which the save,
 * cancel and remove handlers then complete and rebind. Most handlers log failures through
 * HandleException and redirect to /error.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

public partial class controls_surface_surface_form : ISurfaceBase
{
    #region child surface
    /// <summary>
    /// Acts only on Header and Footer items; data rows pass through. Both branches read the same
    /// grid options and apply the same rules to the th* or tf* cells. Any exception, such as a
    /// missing hidden field, is logged and sends the user to /error.
    /// </summary>
    protected void rptSurfaceChildGrid_ItemDataBound(Object sender, RepeaterItemEventArgs e)
    {
        try
        {
            // The surface id is read through the repeater's first item, not through e.Item. The
            // header and footer therefore both use the same hidden field, which must sit in that
            // first item's template.
            HiddenField hfChildSurfaceId = (HiddenField)((Repeater)sender).Controls[0].Controls[0].FindControl("hfChildSurfaceId");
            // The user's userType is compared with each access threshold below. A higher or equal
            // value grants the column.
            oUser user = handler.ReturnUser();
            if (e.Item.ItemType == ListItemType.Header)
            {
                DataTable dtChildButtons = new DataTable();
                // A table already in Session under "childButtons" and the surface id in the hidden
                // field is used as is. Only when it is absent is the table loaded for that surface
                // and stored for the rest of the binding.
                if (utils.verifySession("childButtons" + hfChildSurfaceId.Value))
                {
                    dtChildButtons = (DataTable)Session["childButtons" + hfChildSurfaceId.Value];
                }
                else
                {
                    dtChildButtons = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceGridOptions), "surfaceId", hfChildSurfaceId.Value.ToString(), "", "pal_");
                    Session["childButtons" + hfChildSurfaceId.Value] = dtChildButtons;
                }
                // Only the first option row is used, because the loop breaks after one pass. An
                // empty table leaves every header cell at its markup default.
                if (dtChildButtons.Rows.Count > 0)
                {
                    foreach (DataRow row in dtChildButtons.Rows)
                    {
                        // A failed TryParse leaves a threshold at 0, so an empty or non-numeric
                        // value lets any user with userType 0 or more through. A failed
                        // Boolean.TryParse gives false, which hides that column.
                        Int32 editAccessType = 0; int.TryParse(row["editAccessType"].ToString(), out editAccessType);
                        Int32 viewAccessType = 0; int.TryParse(row["viewAccessType"].ToString(), out viewAccessType);
                        Int32 removeAccessType = 0; int.TryParse(row["removeAccessType"].ToString(), out removeAccessType);
                        Int32 cloneAccessType = 0; int.TryParse(row["cloneAccessType"].ToString(), out cloneAccessType);
                        Boolean showWizardStatus = false; Boolean.TryParse(row["showWizardStatus"].ToString(), out showWizardStatus);
                        Boolean allowEdit = false; Boolean.TryParse(row["allowEdit"].ToString(), out allowEdit);
                        Boolean allowView = false; Boolean.TryParse(row["allowView"].ToString(), out allowView);
                        Boolean allowRemove = false; Boolean.TryParse(row["allowRemove"].ToString(), out allowRemove);
                        Boolean allowClone = false; Boolean.TryParse(row["allowClone"].ToString(), out allowClone);

                        // Each cell is looked up before it is cast because a template may leave
                        // some columns out. A missing cell is skipped rather than failing.
                        if (e.Item.FindControl("thStatus") != null)
                            ((HtmlTableCell)e.Item.FindControl("thStatus")).Visible = showWizardStatus;
                        if (e.Item.FindControl("thEdit") != null)
                            ((HtmlTableCell)e.Item.FindControl("thEdit")).Visible = (allowEdit && (user.userType >= editAccessType));
                        if (e.Item.FindControl("thView") != null)
                            ((HtmlTableCell)e.Item.FindControl("thView")).Visible = (allowView && (user.userType >= viewAccessType));
                        if (e.Item.FindControl("thRemove") != null)
                            ((HtmlTableCell)e.Item.FindControl("thRemove")).Visible = (allowRemove && (user.userType >= removeAccessType));
                        if ((HtmlTableCell)e.Item.FindControl("thClone") != null)
                            ((HtmlTableCell)e.Item.FindControl("thClone")).Visible = (allowClone && (user.userType >= cloneAccessType));
                        // Stops after the first row. Any later option rows for the same surface
                        // have no effect on the header.
                        break;
                    }
                }
            }
            // The footer applies the same rules to the tf* cells so that its columns line up with
            // the header's.
            if (e.Item.ItemType == ListItemType.Footer)
            {
                DataTable dtChildButtons = new DataTable();
                // Uses the same Session key as the header. On one bind, the table the header
                // loaded is normally reused here rather than fetched again.
                if (utils.verifySession("childButtons" + hfChildSurfaceId.Value))
                {
                    dtChildButtons = (DataTable)Session["childButtons" + hfChildSurfaceId.Value];
                }
                else
                {
                    dtChildButtons = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceGridOptions), "surfaceId", hfChildSurfaceId.Value.ToString(), "", "pal_");
                    Session["childButtons" + hfChildSurfaceId.Value] = dtChildButtons;
                }
                if (dtChildButtons.Rows.Count > 0)
                {
                    foreach (DataRow row in dtChildButtons.Rows)
                    {
                        Int32 editAccessType = 0; int.TryParse(row["editAccessType"].ToString(), out editAccessType);
                        Int32 viewAccessType = 0; int.TryParse(row["viewAccessType"].ToString(), out viewAccessType);
                        Int32 removeAccessType = 0; int.TryParse(row["removeAccessType"].ToString(), out removeAccessType);
                        Int32 cloneAccessType = 0; int.TryParse(row["cloneAccessType"].ToString(), out cloneAccessType);
                        Boolean showWizardStatus = false; Boolean.TryParse(row["showWizardStatus"].ToString(), out showWizardStatus);
                        Boolean allowEdit = false; Boolean.TryParse(row["allowEdit"].ToString(), out allowEdit);
                        Boolean allowView = false; Boolean.TryParse(row["allowView"].ToString(), out allowView);
                        Boolean allowRemove = false; Boolean.TryParse(row["allowRemove"].ToString(), out allowRemove);
                        Boolean allowClone = false; Boolean.TryParse(row["allowClone"].ToString(), out allowClone);

                        if (e.Item.FindControl("tfStatus") != null)
                            ((HtmlTableCell)e.Item.FindControl("tfStatus")).Visible = showWizardStatus;
                        if (e.Item.FindControl("tfEdit") != null)
                            ((HtmlTableCell)e.Item.FindControl("tfEdit")).Visible = (allowEdit && (user.userType >= editAccessType));
                        if (e.Item.FindControl("tfView") != null)
                            ((HtmlTableCell)e.Item.FindControl("tfView")).Visible = (allowView && (user.userType >= viewAccessType));
                        if (e.Item.FindControl("tfRemove") != null)
                            ((HtmlTableCell)e.Item.FindControl("tfRemove")).Visible = (allowRemove && (user.userType >= removeAccessType));
                        if ((HtmlTableCell)e.Item.FindControl("tfClone") != null)
                            ((HtmlTableCell)e.Item.FindControl("tfClone")).Visible = (allowClone && (user.userType >= cloneAccessType));
                        // As in the header, only the first option row is applied.
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Passes the method name and the Session user to the logger. Redirect with false does
            // not end the request on the spot, so the page lifecycle runs on after this.
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Empty handler; nothing is adjusted before render.
    /// </summary>
    protected void rptSurfaceChildGrid_PreRender(Object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Shows a child's grid panel and hides its compare panel. The panels are found from the
    /// button's ID suffix: "btnGridViewChild_12" maps to "pnlSurfaceGrid_12" and
    /// "pnlSurfaceCompare_12".
    /// </summary>
    protected void btnGridViewChild_Click(Object sender, EventArgs e)
    {
        try
        {
            // An exact type match is needed, so a sender whose type derives from LinkButton is
            // ignored.
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btnGridViewChild = (LinkButton)sender;
                string childGridPanelId = btnGridViewChild.ID.Replace("btnGridViewChild_", "pnlSurfaceGrid_");
                string childComparePanelId = btnGridViewChild.ID.Replace("btnGridViewChild_", "pnlSurfaceCompare_");

                // Panels are searched only under pnlSurfaceForm. A panel not found there is
                // skipped without an error.
                if (pnlSurfaceForm.FindControl(childGridPanelId) != null)
                    ((Panel)pnlSurfaceForm.FindControl(childGridPanelId)).Visible = true;
                if (pnlSurfaceForm.FindControl(childComparePanelId) != null)
                    ((Panel)pnlSurfaceForm.FindControl(childComparePanelId)).Visible = false;
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Does the reverse of btnGridViewChild_Click with the same ID mapping: it hides the grid panel
    /// and shows the compare panel.
    /// </summary>
    protected void btnCompareViewChild_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btnCompareViewChild = (LinkButton)sender;
                string childGridPanelId = btnCompareViewChild.ID.Replace("btnCompareViewChild_", "pnlSurfaceGrid_");
                string childComparePanelId = btnCompareViewChild.ID.Replace("btnCompareViewChild_", "pnlSurfaceCompare_");

                if (pnlSurfaceForm.FindControl(childGridPanelId) != null)
                    ((Panel)pnlSurfaceForm.FindControl(childGridPanelId)).Visible = false;
                if (pnlSurfaceForm.FindControl(childComparePanelId) != null)
                    ((Panel)pnlSurfaceForm.FindControl(childComparePanelId)).Visible = true;
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens an empty form for a new child item. The child surface id comes from the button ID.
    /// Before the form opens, the parent is saved if it has never been stored.
    /// </summary>
    protected void btnNewChild_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int surfaceId = 0;
                LinkButton lnk = (LinkButton)sender;
                string linkIdParsed = string.Empty;
                // The "Compare" and "Form" prefixes are tried before the bare prefix so that their
                // extra text is stripped too. "btnNewChild_Compare12_3" and "btnNewChild_12_3"
                // both become "12_3".
                if (lnk.ID.Contains("btnNewChild_Compare"))
                    linkIdParsed = lnk.ID.Replace("btnNewChild_Compare", "");
                else if (lnk.ID.Contains("btnNewChild_Form"))
                    linkIdParsed = lnk.ID.Replace("btnNewChild_Form", "");
                else
                    linkIdParsed = lnk.ID.Replace("btnNewChild_", "");

                // Keeps only the text before the first underscore, so "12_3" becomes "12". If no
                // underscore is left, IndexOf returns -1 and Remove throws, which the catch
                // handles.
                linkIdParsed = linkIdParsed.Remove(linkIdParsed.IndexOf("_"));
                // Non-numeric text leaves surfaceId at 0, so nothing opens. The parent save below
                // still runs when the parent is new.
                int.TryParse(linkIdParsed, out surfaceId);
                // A parent item id of 0 means the parent has not been stored. It is saved first so
                // the child gets a real ParentSurfaceItemId. If PerformSave reports failure, the
                // handler returns and no child opens.
                if (SurfaceAppItemId == 0)
                {
                    //if is new, save parent part then proceed
                    Boolean isValid = true;
                    if (!PerformSave(false, false, true))
                        isValid = false;
                    if (!isValid)
                        return;
                }
                if (surfaceId > 0)
                {
                    // The surface is fetched by its recId, and the body runs once for each record
                    // returned.
                    foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_"))
                    {
                        oSurfaceItem innerItem = new oSurfaceItem();
                        innerItem.surfaceId = surfaceId;
                        //checkif the control is already there
                        if (!System.IO.File.Exists(Server.MapPath(surfacePath + surface.name + "_form.ascx")))
                            BuildControl(surface);
                        // Inside a child surface, a further child opens in the parent control's
                        // modal in place of a page redirect.
                        if (IsChildSurface)
                        {
                            #region subchild surface attachments
                            //load the control
                            ISurfaceBase loadedControl = (ISurfaceBase)LoadControl(surfacePath + surface.name + "_form.ascx");
                            loadedControl.ID = surface.name + "0";
                            loadedControl.SurfaceApp = surface;
                            //set the parent item and id and lessen the params
                            loadedControl.ParentSurfaceItemId = this.SurfaceAppItemId;
                            loadedControl.ParentSurfaceId = this.SurfaceApp.recId;
                            loadedControl.SurfaceAppItem = innerItem;
                            loadedControl.SurfaceAppItemId = innerItem.recId;
                            loadedControl.IsChildSurface = true;
                            // Hides the loaded control's own field modal panel if it has one.
                            Panel childPanel = (Panel)loadedControl.FindControl("pnlSurfaceFieldModal");
                            if (childPanel != null)
                                childPanel.Visible = false;

                            // The suffix is always "Sub". The placeholder, title label, update
                            // panel and modal ids are therefore plcChildAppSub,
                            // lblChildAppTitleSub, upChildAppSub and modChildAppSub.
                            string identy = string.Empty;
                            identy = "Sub";
                            loadedControl.IsSubChildSurface = true;
                            // These controls are searched on this.Parent, so they must be in the
                            // parent's naming container. Only the placeholder is null-checked; the
                            // label and update panel are used whenever it is found.
                            PlaceHolder childApp = (PlaceHolder)this.Parent.FindControl("plcChildApp" + identy) as PlaceHolder;
                            Label childAppLabel = (Label)this.Parent.FindControl("lblChildAppTitle" + identy) as Label;
                            UpdatePanel childAppUpdatePanel = (UpdatePanel)this.Parent.FindControl("upChildApp" + identy) as UpdatePanel;
                            if (childApp != null)
                            {
                                // Clearing first keeps a single child form in the placeholder.
                                childApp.Controls.Clear();
                                childApp.Controls.Add(loadedControl);
                                childAppLabel.Text = surface.surface;
                                // Records on this control that the child is a new item, not a view
                                // or a clone, and passes the same flags to ReloadControl.
                                ChildAppItem = innerItem;
                                ChildIsView = false;
                                ChildIsNew = true;
                                ChildIsClone = false;
                                loadedControl.ReloadControl(ChildAppItem, ChildIsView, ChildIsNew, false);
                                //after appending the element, do the update
                                childAppUpdatePanel.Update();
                            }
                            // Opens the modal in the browser after the partial postback by calling
                            // jQuery's modal() on the "Sub" modal. It is registered even when the
                            // placeholder was not found. The view and edit paths use the same
                            // "myChildAppEdit" key.
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildAppEdit", "$('#modChildApp" + identy + "').modal();", true);
                            #endregion
                        }
                        else
                        {
                            // The parcel carries the child surface, the new item and the parent
                            // ids across the redirect. Together with "childAppName" it is all the
                            // target request gets about which child to open.
                            oSurfaceControlParcel controlParcelNew = new oSurfaceControlParcel();
                            controlParcelNew.SurfaceApp = surface;
                            controlParcelNew.SurfaceAppItem = innerItem;
                            controlParcelNew.ParentSurfaceId = this.SurfaceApp.recId;
                            controlParcelNew.ParentSurfaceItemId = this.SurfaceAppItemId;
                            controlParcelNew.IsChildSurface = true;
                            controlParcelNew.IsClone = false;
                            Session["SurfaceControlParcel"] = controlParcelNew;
                            Session["childAppName"] = surface.name;
                            // Split('?')[0] drops any existing query string before mode=form is
                            // appended. Passing false lets the current request finish instead of
                            // aborting it.
                            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=form", false);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens an existing child item for viewing. The item id comes from CommandArgument;
    /// Int32.Parse throws on a non-numeric value, and the catch handles it. The item is loaded
    /// first, then its surface.
    /// </summary>
    protected void lnkViewChild_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnk = (LinkButton)sender;
                Int32 itemId = Int32.Parse(lnk.CommandArgument.ToString());
                if (itemId > 0)
                {
                    foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_"))
                    {
                        foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", item.surfaceId.ToString(), "", "pal_"))
                        {
                            // BuildControl runs when this surface's _view.ascx file is missing.
                            if (!System.IO.File.Exists(Server.MapPath(surfacePath + surface.name + "_view.ascx")))
                                BuildControl(surface);
                            if (IsChildSurface)
                            {
                                #region subchild surface attachments
                                //load the control
                                ISurfaceBase loadedControl = (ISurfaceBase)LoadControl(surfacePath + surface.name + "_form.ascx");
                                loadedControl.ID = surface.name + "0";
                                loadedControl.SurfaceApp = surface;
                                //set the parent item and id and lessen the params
                                loadedControl.ParentSurfaceItemId = this.SurfaceAppItemId;
                                loadedControl.ParentSurfaceId = this.SurfaceApp.recId;
                                loadedControl.SurfaceAppItem = item;
                                loadedControl.SurfaceAppItemId = item.recId;
                                loadedControl.IsChildSurface = true;
                                Panel childPanel = (Panel)loadedControl.FindControl("pnlSurfaceFieldModal");
                                if (childPanel != null)
                                    childPanel.Visible = false;

                                string identy = string.Empty;
                                identy = "Sub";
                                loadedControl.IsSubChildSurface = true;
                                PlaceHolder childApp = (PlaceHolder)this.Parent.FindControl("plcChildApp" + identy) as PlaceHolder;
                                Label childAppLabel = (Label)this.Parent.FindControl("lblChildAppTitle" + identy) as Label;
                                UpdatePanel childAppUpdatePanel = (UpdatePanel)this.Parent.FindControl("upChildApp" + identy) as UpdatePanel;
                                if (childApp != null)
                                {
                                    childApp.Controls.Clear();
                                    childApp.Controls.Add(loadedControl);
                                    childAppLabel.Text = surface.surface;
                                    // ChildIsView true and ChildIsNew false tell ReloadControl to
                                    // show the stored item read-only.
                                    ChildAppItem = item;
                                    ChildIsView = true;
                                    ChildIsNew = false;
                                    ChildIsClone = false;
                                    loadedControl.ReloadControl(ChildAppItem, ChildIsView, ChildIsNew, false);
                                    //after appending the element, do the update
                                    childAppUpdatePanel.Update();
                                }
                                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildAppEdit", "$('#modChildApp" + identy + "').modal();", true);
                                #endregion
                            }
                            else
                            {
                                // Same parcel as the new-item path, but carrying the stored item,
                                // and the redirect asks for mode=view.
                                oSurfaceControlParcel controlParcelNew = new oSurfaceControlParcel();
                                controlParcelNew.SurfaceApp = surface;
                                controlParcelNew.SurfaceAppItem = item;
                                controlParcelNew.ParentSurfaceId = this.SurfaceApp.recId;
                                controlParcelNew.ParentSurfaceItemId = this.SurfaceAppItemId;
                                controlParcelNew.IsChildSurface = true;
                                controlParcelNew.IsClone = false;
                                Session["SurfaceControlParcel"] = controlParcelNew;
                                Session["childAppName"] = surface.name;
                                Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=view", false);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Edits the item chosen in a compare drop-down by mapping the link ID to the list ID, for
    /// example "lnkEdit_5" to "ddlCompare_5". EditChild gets no repeater item, so only a Module
    /// grid option opens anything. There is no try/catch here, so an empty or non-numeric selection
    /// throws out of the handler.
    /// </summary>
    protected void lnkEditCompareChild_Click(Object sender, EventArgs e)
    {
        LinkButton btn = (LinkButton)sender;
        string ddlId = btn.ID.Replace("lnkEdit", "ddlCompare");
        if (pnlSurfaceForm.FindControl(ddlId) != null)
        {
            int surfaceItemId = Convert.ToInt32(((DropDownList)pnlSurfaceForm.FindControl(ddlId)).SelectedValue);
            EditChild(surfaceItemId);
        }
    }
    /// <summary>
    /// Uses the same link-to-list ID mapping, but sends the selected item to EditSurface instead of
    /// the child edit path. Errors are logged and redirected.
    /// </summary>
    protected void lnkEditCompare_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;
                string ddlId = btn.ID.Replace("lnkEdit", "ddlCompare");
                if (pnlSurfaceForm.FindControl(ddlId) != null)
                {
                    int surfaceItemId = Convert.ToInt32(((DropDownList)pnlSurfaceForm.FindControl(ddlId)).SelectedValue);
                    EditSurface(surfaceItemId, null);
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Maps "lnkClone" to "ddlCompare" and sends the selected item id to CloneSurface.
    /// </summary>
    protected void lnkCloneCompare_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;
                string ddlId = btn.ID.Replace("lnkClone", "ddlCompare");
                if (pnlSurfaceForm.FindControl(ddlId) != null)
                {
                    int surfaceItemId = Convert.ToInt32(((DropDownList)pnlSurfaceForm.FindControl(ddlId)).SelectedValue);
                    CloneSurface(surfaceItemId);
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens the selected compare item as a clone through EditChild with no repeater item. Because
    /// rptItem is null, only a Module grid option has an effect.
    /// </summary>
    protected void lnkCloneCompareChild_Click(Object sender, EventArgs e)
    {
        LinkButton btn = (LinkButton)sender;
        string ddlId = btn.ID.Replace("lnkClone", "ddlCompare");
        if (pnlSurfaceForm.FindControl(ddlId) != null)
        {
            int surfaceItemId = Convert.ToInt32(((DropDownList)pnlSurfaceForm.FindControl(ddlId)).SelectedValue);
            EditChild(surfaceItemId, null, true);
        }
    }
    /// <summary>
    /// Edits a child item from its grid row. An id of 0 or less does nothing.
    /// </summary>
    protected void lnkEditChild_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnk = (LinkButton)sender;
                Int32 itemId = int.Parse(lnk.CommandArgument.ToString());
                if (itemId > 0)
                {
                    // The link is taken to sit two levels below its RepeaterItem. Any other
                    // nesting makes the cast throw, and the catch handles it.
                    RepeaterItem r = (RepeaterItem)(((LinkButton)sender).Parent.Parent);
                    EditChild(itemId, r);
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Loads the item, then every grid option row for its surface, and acts once per option row
    /// according to its edit type. An edit type value with no matching case does nothing. With
    /// isClone true, the Module path opens the stored item flagged as a clone.
    /// </summary>
    private void EditChild(Int32 itemId, RepeaterItem rptItem = null, Boolean isClone = false)
    {
        foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_"))
        {
            foreach (oSurfaceGridOptions gridOption in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", item.surfaceId.ToString(), "", "pal_"))
            {
                // The stored integer becomes pNums.SurfaceGridEditType. Module opens a full form,
                // and RowEditing and WholeGrid switch the grid into inline editing.
                switch ((pNums.SurfaceGridEditType)Enum.ToObject(typeof(pNums.SurfaceGridEditType), gridOption.surfaceGridEditTypeId))
                {
                    // Follows the same two paths as btnNewChild_Click and lnkViewChild_Click, but
                    // with the stored item and the isClone flag.
                    case pNums.SurfaceGridEditType.Module:
                        foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", item.surfaceId.ToString(), "", "pal_"))
                        {
                            if (!System.IO.File.Exists(Server.MapPath(surfacePath + surface.name + "_form.ascx")))
                                BuildControl(surface);
                            if (IsChildSurface)
                            {
                                #region subchild surface attachments
                                //load the control
                                ISurfaceBase loadedControl = (ISurfaceBase)LoadControl(surfacePath + surface.name + "_form.ascx");
                                loadedControl.ID = surface.name + "0";
                                loadedControl.SurfaceApp = surface;
                                //set the parent item and id and lessen the params
                                loadedControl.ParentSurfaceItemId = this.SurfaceAppItemId;
                                loadedControl.ParentSurfaceId = this.SurfaceApp.recId;
                                loadedControl.SurfaceAppItem = item;
                                loadedControl.SurfaceAppItemId = item.recId;
                                loadedControl.IsChildSurface = true;
                                Panel childPanel = (Panel)loadedControl.FindControl("pnlSurfaceFieldModal");
                                if (childPanel != null)
                                    childPanel.Visible = false;

                                string identy = string.Empty;
                                identy = "Sub";
                                loadedControl.IsSubChildSurface = true;
                                PlaceHolder childApp = (PlaceHolder)this.Parent.FindControl("plcChildApp" + identy) as PlaceHolder;
                                Label childAppLabel = (Label)this.Parent.FindControl("lblChildAppTitle" + identy) as Label;
                                UpdatePanel childAppUpdatePanel = (UpdatePanel)this.Parent.FindControl("upChildApp" + identy) as UpdatePanel;
                                if (childApp != null)
                                {
                                    childApp.Controls.Clear();
                                    childApp.Controls.Add(loadedControl);
                                    childAppLabel.Text = surface.surface;
                                    ChildAppItem = item;
                                    ChildIsView = false;
                                    ChildIsNew = false;
                                    // The chained assignment sets the loaded control's IsClone and
                                    // this control's ChildIsClone to the same value.
                                    loadedControl.IsClone = ChildIsClone = isClone;
                                    loadedControl.ReloadControl(ChildAppItem, ChildIsView, ChildIsNew, false);
                                    //after appending the element, do the update
                                    childAppUpdatePanel.Update();
                                }
                                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildAppEdit", "$('#modChildApp" + identy + "').modal();", true);
                                #endregion
                            }
                            else
                            {
                                oSurfaceControlParcel controlParcelNew = new oSurfaceControlParcel();
                                controlParcelNew.SurfaceApp = surface;
                                controlParcelNew.SurfaceAppItem = item;
                                controlParcelNew.ParentSurfaceId = this.SurfaceApp.recId;
                                controlParcelNew.ParentSurfaceItemId = this.SurfaceAppItemId;
                                controlParcelNew.IsChildSurface = true;
                                controlParcelNew.IsClone = isClone;
                                Session["SurfaceControlParcel"] = controlParcelNew;
                                Session["childAppName"] = surface.name;
                                // The parcel's IsClone carries the clone request across the
                                // redirect to mode=form.
                                Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=form", false);
                            }
                        }
                        break;
                    // Inline editing needs the row, so calls that pass no repeater item skip this
                    // case.
                    case pNums.SurfaceGridEditType.RowEditing:
                        if (rptItem != null)
                            ToggleRowEdit(itemId, item, true, rptItem);
                        break;
                    case pNums.SurfaceGridEditType.WholeGrid:
                        // rptItem.Parent is taken to be the child Repeater, and the whole grid is
                        // put into edit mode together with the item and surface ids.
                        if (rptItem != null)
                            ToggleGridEdit(true, (Repeater)rptItem.Parent, itemId, item.surfaceId);
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Opens a child item as a clone through EditChild. Here the RepeaterItem is taken as the
    /// link's direct parent, one level up rather than the two levels lnkEditChild_Click uses.
    /// </summary>
    protected void lnkCloneChild_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnk = (LinkButton)sender;
                Int32 itemId = int.Parse(lnk.CommandArgument.ToString());
                if (itemId > 0)
                {
                    RepeaterItem r = (RepeaterItem)(((LinkButton)sender).Parent);
                    EditChild(itemId, r, true);
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Removes a child by setting isDeleted on the stored item instead of deleting the record. The
    /// id is parsed without a positive check.
    /// </summary>
    protected void lnkRemoveChild_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnk = (LinkButton)sender;
                Int32 itemId = int.Parse(lnk.CommandArgument.ToString());
                foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_"))
                {
                    item.isDeleted = true;
                    // The query-table entry is dropped, the grid is rebound and the success
                    // message is shown only when the update reports success. A failed update
                    // leaves the grid as it was.
                    if (xData.UpdateTyped("recId", item.recId.ToString(), typeof(oSurfaceItem), item, "pal_"))
                    {
                        xData.DeleteSurfaceItemFromQueryTable(item.surfaceId, item.recId);
                        foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", item.surfaceId.ToString(), "", "pal_"))
                            BindChildGrid(surface);
                        pnlResult.Visible = true;
                        lblResult.Text = "the selected item was deleted successfully.";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Saves an inline-edited child row, or the whole grid when the surface's grid edit type id is
    /// 3. Afterwards the child grid is rebound for each option row.
    /// </summary>
    protected void lnkSaveRowChild_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // As in lnkEditChild_Click, the link is taken to sit two levels below its
                // RepeaterItem.
                RepeaterItem r = (RepeaterItem)(((LinkButton)sender).Parent.Parent);
                oSurfaceItem item = new oSurfaceItem();
                Int32 itemId = int.Parse(((LinkButton)sender).CommandArgument.ToString());
                if (itemId > 0)
                {
                    // Only the first matching item is kept. If none is found, item stays a fresh
                    // oSurfaceItem and its surfaceId drives the option lookup below.
                    foreach (oSurfaceItem current in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_"))
                    {
                        item = current;
                        break;
                    }
                    foreach (oSurfaceGridOptions gridOption in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", item.surfaceId.ToString(), "", "pal_"))
                    {
                        // Type id 3 hands the whole Repeater to SaveSurfaceGrid. Any other type
                        // saves just this row.
                        if (gridOption.surfaceGridEditTypeId == 3)
                        {
                            SaveSurfaceGrid((Repeater)r.Parent, item.surfaceId, true);
                        }
                        else
                        {
                            ArrayList togglers = new ArrayList();
                            // SaveSurfaceRow copies the row's inputs into the item and collects
                            // field-data records in togglers. They are written only after the item
                            // update succeeds, then the query table is refreshed and the row
                            // returns to display mode.
                            SaveSurfaceRow(ref item, ref togglers, r);
                            if (xData.UpdateTyped("recId", item.recId.ToString(), typeof(oSurfaceItem), item, "pal_"))
                            {
                                xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), togglers, "pal_");
                                xData.SaveSurfaceItemToQueryTable(item.surfaceId, item.recId);
                                ToggleRowEdit(item.recId, item, false, r);
                            }
                        }
                        // Rebinding after the save shows the stored values in place of the edited
                        // inputs.
                        foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", item.surfaceId.ToString(), "", "pal_"))
                            BindChildGrid(surface);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Leaves an inline edit without saving. For type id 3 the grid is rebound from stored data,
    /// which drops any edits. Otherwise just this row returns to display mode.
    /// </summary>
    protected void lnkCancelChild_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                oSurfaceItem item = new oSurfaceItem();
                var itemId = int.Parse(((LinkButton)sender).CommandArgument.ToString());
                if (itemId > 0)
                {
                    // Only the first matching item is used. If none is found, the fresh
                    // oSurfaceItem's own surfaceId and recId are used below.
                    foreach (oSurfaceItem current in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_"))
                    {
                        item = current;
                        break;
                    }
                    foreach (oSurfaceGridOptions gridOption in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", item.surfaceId.ToString(), "", "pal_"))
                    {
                        if (gridOption.surfaceGridEditTypeId == 3)
                        {
                            foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", item.surfaceId.ToString(), "", "pal_"))
                                BindChildGrid(surface);
                        }
                        else
                        {
                            RepeaterItem r = (RepeaterItem)(((LinkButton)sender).Parent.Parent);
                            // ToggleRowEdit runs only when the item's recId is positive.
                            if (item.recId > 0)
                                ToggleRowEdit(item.recId, item, false, r);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
