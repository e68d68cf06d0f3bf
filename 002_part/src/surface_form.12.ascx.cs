/*
 * Handles the button, link and bubbled events of a partial user control that draws a data-driven
 * form ("surface") from field records read through xData. Most handlers share state through the
 * base-class properties (SurfaceApp, SurfaceAppItem, ParentSurfaceItemId, IsChildSurface and
 * similar) and through Session. Navigation handlers put an oSurfaceControlParcel into
 * Session["SurfaceControlParcel"] before redirecting, so the page can rebuild the control after
 * the redirect. The wizard handlers save through PerformSave before they change tabs or finish.
 * Copy actions move values into form controls, either from other controls or from the parent
 * item's stored data, and bubbled "SaveParentSurfaceItem" commands save the item and write a note.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Reflection;
using System.Data.Sql;
using System.Data.SqlTypes;
using System.Data.SqlClient;

using Telerik.Web.UI;

using framework_business;
using FieldType = framework_business.pNums.FieldType;
using framework_library;

public partial class controls_surface_surface_form : ISurfaceBase
{
    #region Events

    /// <summary>
    /// Stores the item id and field id taken from the clicked link's data attributes in Session, so
    /// the upload modal knows what it is editing. A missing attribute stores null. If the sender is
    /// not a LinkButton, values left in Session from an earlier click stay in place, but the modal
    /// is still opened.
    /// </summary>
    protected void surfaceImageEdit_Click(object sender, EventArgs e)
    {
        if (sender is LinkButton)
        {
            LinkButton lb = (LinkButton)sender;
            Session["surfaceImageItemId"] = lb.Attributes["data-id"];
            Session["surfaceImageFieldId"] = lb.Attributes["data-fieldId"];
        }

        // The script runs once the response has loaded in the browser. The "modImageUpload" key
        // stops the same startup script being registered twice in one request.
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modImageUpload", "$('#modImageUpload').modal();", true);
    }

    /// <summary>
    /// The field name is the button ID minus its first three characters; for example, ID "abcPhone"
    /// gives "Phone". An ID shorter than three characters makes Substring throw.
    /// </summary>
    protected void surfaceActionButton_Click(object sender, EventArgs e)
    {
        string surfaceFieldName = ((System.Web.UI.WebControls.Button)sender).ID.Substring(3);

        #region Loop All Surface Fields

        // Every field record with this name is processed, not just one, so a name shared by
        // several surfaces triggers several copies.
        foreach (oSurfaceField tField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", surfaceFieldName, "", "pal_", false))
        {
            #region Check Copy Action

            // The field's action record is looked up by id, and only an action named exactly
            // "Copy" does anything. Indexing [0] throws when no action record matches.
            if (((oSurfaceAction)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", tField.action.ToString(), "", "pal_", false)[0]).action == "Copy")
            {
                // The button's own field is the control that gets written to. The value comes from
                // the field named by actionSource.
                string parentFieldName = tField.surfaceFieldName;
                // get FieldType for validation
                FieldType fieldTypeActual = (FieldType)Enum.ToObject(typeof(FieldType), tField.surfaceFieldTypeId);

                #region Get Source Surface Field

                // The source field record is fetched by actionSource; indexing [0] throws if it
                // does not exist.
                oSurfaceField surfaceFieldParent = (oSurfaceField)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", tField.actionSource.ToString(), "", "pal_", false)[0];

                #endregion

                // check if the field where we copy from is not part of this surface
                if (surfaceFieldParent.surfaceId != tField.surfaceId && IsChildSurface)
                {
                    #region Child Surface > Get SurfaceItemData Parent

                    // When the source field belongs to another surface and this form is a child
                    // surface, the value comes from the parent item's stored data rather than from
                    // a control. The criteria pair comma-joined columns with comma-joined values
                    // (for example "surfaceItemId,surfaceFieldId" with "42,7"). FirstOrDefault
                    // gives null when nothing is stored.
                    oSurfaceFieldData surfaceFieldData = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId,surfaceFieldId", ParentSurfaceItemId.ToString() + "," + surfaceFieldParent.recId.ToString(), "", "pal_", false).Cast<oSurfaceFieldData>().FirstOrDefault();

                    #endregion

                    #region Transfer Parent Surface Values

                    // Nothing is copied when the parent item holds no value for the source field.
                    if (surfaceFieldData != null)
                    switch (fieldTypeActual)
                    {
                        // In the stored-data cases, the target control found by name is cast to
                        // TextBox, so a control of another type makes the cast throw.
                        case FieldType.TextSingle:
                            if (pnlSurfaceForm.FindControl(parentFieldName) != null && pnlSurfaceForm.FindControl(parentFieldName) != null)
                                ((TextBox)pnlSurfaceForm.FindControl(parentFieldName)).Text = surfaceFieldData.surfaceFieldValueChar;
                            break;
                        // The integer value is converted to text with the default ToString
                        // formatting.
                        case FieldType.Num:
                            if (pnlSurfaceForm.FindControl(parentFieldName) != null && pnlSurfaceForm.FindControl(parentFieldName) != null)
                                ((TextBox)pnlSurfaceForm.FindControl(parentFieldName)).Text = surfaceFieldData.surfaceFieldValueNum.ToString();
                            break;
                        // The stored decimal is converted to a string and passed through
                        // utils.returnFormattedDecimal before it is shown.
                        case FieldType.Decimal:
                            if (pnlSurfaceForm.FindControl(parentFieldName) != null && pnlSurfaceForm.FindControl(parentFieldName) != null)
                                ((TextBox)pnlSurfaceForm.FindControl(parentFieldName)).Text = utils.returnFormattedDecimal(surfaceFieldData.surfaceFieldValueDecimal.ToString(), false);
                            break;
                        // Dates are written in day/month/year form with four-digit years, for
                        // example "05/03/2024".
                        case FieldType.Date:
                            if (pnlSurfaceForm.FindControl(parentFieldName) != null && pnlSurfaceForm.FindControl(parentFieldName) != null)
                                ((TextBox)pnlSurfaceForm.FindControl(parentFieldName)).Text = surfaceFieldData.surfaceFieldValueDate.ToString("dd/MM/yyyy");
                            break;
                        // Currency is read from the character column, not from the decimal one.
                        case FieldType.Currency:
                            if (pnlSurfaceForm.FindControl(parentFieldName) != null && pnlSurfaceForm.FindControl(parentFieldName) != null)
                                ((TextBox)pnlSurfaceForm.FindControl(parentFieldName)).Text = surfaceFieldData.surfaceFieldValueChar;
                            break;
                        case FieldType.Contact:
                            #region Set Contact Valiues

                            // A contact is stored as one string split on "~|~". Each part's
                            // 1-based position picks the control suffix, so part 3 of field
                            // "Contact" goes to control "Contact3".
                            int valCounter = 0;
                            foreach (string val in surfaceFieldData.surfaceFieldValueChar.Split(new string[] { "~|~" }, StringSplitOptions.None))
                            {
                                valCounter++;
                                // With setup code "STUD-1", part 2 goes to a drop-down named with
                                // the suffix "2dd" instead of a text box. An option is selected
                                // only if one matches the part's text from index 3 onwards.
                                if (valCounter == 2 && handler.ReturnSetup(false).code == "STUD-1")
                                {
                                    #region Title

                                    DropDownList ddlContactTitle = (DropDownList)pnlSurfaceForm.FindControl(parentFieldName + valCounter.ToString() + "dd");
                                    if (ddlContactTitle != null && ddlContactTitle.Items.FindByValue(val.Substring(3)) != null)
                                        ddlContactTitle.SelectedValue = val.Substring(3);

                                    #endregion
                                }
                                else
                                {
                                    // A text part is applied only when its second character equals
                                    // its position, and its text from index 3 onwards is written.
                                    // For example, "x3xSmith" at position 3 writes "Smith". Parts
                                    // shorter than three characters make Substring throw.
                                    TextBox txtContactControl = (TextBox)pnlSurfaceForm.FindControl(parentFieldName + valCounter.ToString());
                                    if (txtContactControl != null && val.Substring(1, 1) == valCounter.ToString())
                                        txtContactControl.Text = val.Substring(3);
                                }
                            }

                            #endregion
                            break;
                    }

                    #endregion
                }
                else
                {
                    #region Current Surface > Get Field

                    // In this branch the value is read from a control on this same form. The
                    // source field's name is looked up again by actionSource, which finds the same
                    // record as the earlier lookup.
                    string actualFieldName = ((oSurfaceField)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", tField.actionSource.ToString(), "", "pal_", false)[0]).surfaceFieldName;

                    #endregion

                    #region Transfer Current Surface Values

                    // For simple types, Text is copied between text boxes, and only when both the
                    // target and source controls are found.
                    switch (fieldTypeActual)
                    {
                        case FieldType.TextSingle:
                        case FieldType.Num:
                        case FieldType.Decimal:
                        case FieldType.Date:
                        case FieldType.Currency:
                            if (pnlSurfaceForm.FindControl(parentFieldName) != null && pnlSurfaceForm.FindControl(actualFieldName) != null)
                                ((TextBox)pnlSurfaceForm.FindControl(parentFieldName)).Text = ((TextBox)pnlSurfaceForm.FindControl(actualFieldName)).Text;
                            break;

                        // A contact spans controls with suffixes 1 to 6 on both the source and
                        // target fields. Each pair is copied only when both controls exist, so a
                        // missing control skips just that part.
                        case FieldType.Contact:
                            #region Contact Title

                            TextBox txtContactVal1 = (TextBox)pnlSurfaceForm.FindControl(actualFieldName + "1");
                            TextBox txtContactControl1 = (TextBox)pnlSurfaceForm.FindControl(parentFieldName + "1");
                            if (txtContactControl1 != null && txtContactVal1 != null)
                                txtContactControl1.Text = txtContactVal1.Text;

                            #endregion

                            #region Contact Name

                            // Under "STUD-1", part 2 is a drop-down, and it is copied by
                            // SelectedIndex rather than by value. This gives the same choice only
                            // if both lists hold their options in the same order.
                            if (handler.ReturnSetup(false).code == "STUD-1")
                            {
                                #region Title

                                DropDownList ddlContactTitle2 = (DropDownList)pnlSurfaceForm.FindControl(actualFieldName + "2dd");
                                DropDownList ddlTargetControlTitle2 = (DropDownList)pnlSurfaceForm.FindControl(parentFieldName + "2dd");
                                if (ddlTargetControlTitle2 != null && ddlContactTitle2 != null)
                                    ddlTargetControlTitle2.SelectedIndex = ddlContactTitle2.SelectedIndex;

                                #endregion
                            }
                            else
                            {
                                #region REgular

                                TextBox txtContactVal2 = (TextBox)pnlSurfaceForm.FindControl(actualFieldName + "2");
                                TextBox txtTargetControl2 = (TextBox)pnlSurfaceForm.FindControl(parentFieldName + "2");
                                if (txtTargetControl2 != null && txtContactVal2 != null)
                                    txtTargetControl2.Text = txtContactVal2.Text;

                                #endregion
                            }

                            #endregion

                            #region Contact Surname

                            TextBox txtContactVal3 = (TextBox)pnlSurfaceForm.FindControl(actualFieldName + "3");
                            TextBox txtTargetControl3 = (TextBox)pnlSurfaceForm.FindControl(parentFieldName + "3");
                            if (txtTargetControl3 != null && txtContactVal3 != null)
                                txtTargetControl3.Text = txtContactVal3.Text;

                            #endregion

                            #region Contact Cell

                            TextBox txtContactVal4 = (TextBox)pnlSurfaceForm.FindControl(actualFieldName + "4");
                            TextBox txtTargetControl4 = (TextBox)pnlSurfaceForm.FindControl(parentFieldName + "4");
                            if (txtTargetControl4 != null && txtContactVal4 != null)
                                txtTargetControl4.Text = txtContactVal4.Text;

                            #endregion

                            #region Contact Tel

                            TextBox txtContactVal5 = (TextBox)pnlSurfaceForm.FindControl(actualFieldName + "5");
                            TextBox txtTargetControl5 = (TextBox)pnlSurfaceForm.FindControl(parentFieldName + "5");
                            if (txtTargetControl5 != null && txtContactVal5 != null)
                                txtTargetControl5.Text = txtContactVal5.Text;

                            #endregion

                            #region Contact Email

                            TextBox txtContactVal6 = (TextBox)pnlSurfaceForm.FindControl(actualFieldName + "6");
                            TextBox txtTargetControl6 = (TextBox)pnlSurfaceForm.FindControl(parentFieldName + "6");
                            if (txtTargetControl6 != null && txtContactVal6 != null)
                                txtTargetControl6.Text = txtContactVal6.Text;

                            #endregion
                            break;
                    }

                    #endregion
                }
            }

            #endregion
        }

        #endregion
    }

    /// <summary>
    /// The wizard is finished only if PerformSave succeeds. The item is then marked complete, its
    /// last completed tab is reset to 0, and it is written back before any redirect. A failed save
    /// leaves the form as it is.
    /// </summary>
    protected void btnFinish_Click(object sender, EventArgs e)
    {
        try
        {
            if (PerformSave(true, false, true))
            {
                #region Wizzard Complete Status

                SurfaceAppItem.isWizardCompleted = true;
                SurfaceAppItem.lastTabCompleted = 0;
                xData.UpdateTyped("recId", SurfaceAppItem.recId.ToString(), typeof(oSurfaceItem), SurfaceAppItem, "pal_", false);

                #endregion

                #region Close Modal and Redirect

                // Without a user in Session, no redirect or modal handling happens. Only the
                // isModal check at the end still runs.
                if (utils.verifySession("user"))
                {
                    oUser user = (oUser)Session["user"];
                    oSetup _setup = handler.ReturnSetup(false);

                    // Users of type 2 or higher, or any user under setup code "GLOB-1", get the
                    // current item state cleared and are sent back to the parent, to a closed
                    // sub-modal, or to a blank form.
                    if (user.userType >= 2 || handler.ReturnSetup(false).code == "GLOB-1")
                    {
                        base.SurfaceAppItem = null;
                        base.SurfaceAppItemId = 0;
                        base.SurfaceAppGridEditTypeId = 0;
                        base.ActiveTabPanel = string.Empty;

                        #region Check If ChildSurface

                        if (base.IsChildSurface)
                        {
                            string modalSuffix = string.Empty;
                            // A sub-child form closes its "Sub" modal and empties the placeholder
                            // in the parent control, so the child control is not built again on
                            // the next postback.
                            if (base.IsSubChildSurface)
                            {
                                modalSuffix = "Sub";
                                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildClose", "$('#modChildApp" + modalSuffix + "').modal('toggle');", true);

                                #region Clear Modal Controls

                                PlaceHolder plcChildApp = this.Parent.FindControl("plcChildApp" + modalSuffix) as PlaceHolder;
                                if (plcChildApp != null)
                                    plcChildApp.Controls.Clear();

                                #endregion
                            }
                            else
                            {
                                #region Get Back Parent

                                // The two loops with breaks take only the first matching parent
                                // item and its first surface. If nothing matches, nothing is
                                // redirected.
                                foreach (oSurfaceItem parentItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", base.ParentSurfaceItemId.ToString(), "", "pal_", false))
                                {
                                    foreach (oSurface parentSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", parentItem.surfaceId.ToString(), "", "pal_", false))
                                    {
                                        oSurfaceControlParcel control = new oSurfaceControlParcel();
                                        control.SurfaceApp = parentSurface;
                                        control.SurfaceAppItem = parentItem;
                                        control.ParentSurfaceId = 0;
                                        control.ParentSurfaceItemId = 0;
                                        control.IsChildSurface = false;
                                        control.IsClone = false;
                                        Session["SurfaceControlParcel"] = control;
                                        //fire load
                                        Session["childAppName"] = parentSurface.name;
                                        // Redirecting with false does not end the response, so the
                                        // breaks are needed to stop the loops, and the rest of the
                                        // handler still runs.
                                        Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=form", false);
                                        break;
                                    }
                                    break;
                                }

                                #endregion
                            }
                        }
                        else
                        {
                            #region Else Regular Reload

                            // The parcel carries a new, empty item, so the reloaded page shows a
                            // blank form. Splitting on '?' drops the query string.
                            oSurfaceControlParcel control = new oSurfaceControlParcel();
                            control.SurfaceApp = base.SurfaceApp;
                            control.SurfaceAppItem = new oSurfaceItem();
                            control.ParentSurfaceId = base.ParentSurfaceId;
                            control.ParentSurfaceItemId = base.ParentSurfaceItemId;
                            control.IsChildSurface = base.IsChildSurface;
                            control.IsClone = base.IsClone;

                            Session["SurfaceControlParcel"] = control;

                            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false);

                            #endregion
                        }

                        #endregion
                    }
                    else if (user.userType == 1 && _setup.code != "SHOU-1")
                    {
                        // For type-1 users outside setup "SHOU-1", a child form forces a postback
                        // on the form panel and then toggles the child modal closed. A first-level
                        // child also clears ChildAppItem, while a sub-child keeps it.
                        if (base.IsChildSurface)
                        {
                            #region Close Modal

                            string modalSuffix = string.Empty;
                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "forceRefresh", "forcePostBack('" + pnlSurfaceForm.ClientID + "');", true);

                            if (base.IsSubChildSurface)
                                modalSuffix = "Sub";
                            else
                                base.ChildAppItem = null;

                            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildClose", "$('#modChildApp" + modalSuffix + "').modal('toggle');", true);

                            #endregion
                        }
                        else
                        {
                            #region Reload App

                            //rebind without updatepanel
                            oSurfaceControlParcel control = new oSurfaceControlParcel();
                            // A non-child form is reloaded with a blank item, in the same way as
                            // the other regular reloads in this control.
                            control.SurfaceApp = base.SurfaceApp;
                            control.SurfaceAppItem = new oSurfaceItem();
                            control.ParentSurfaceId = base.ParentSurfaceId;
                            control.ParentSurfaceItemId = base.ParentSurfaceItemId;
                            control.IsChildSurface = base.IsChildSurface;
                            control.IsClone = base.IsClone;

                            Session["SurfaceControlParcel"] = control;

                            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false);

                            #endregion
                        }
                    }
                    else
                    {
                        #region Sign Out and Show Thank You

                        // Any other user, such as one of type 0 or a type-1 user under "SHOU-1",
                        // is signed out and shown the completion modal.
                        utils.disposeSession("user");
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myRegModal", "$('#modCompleteReg').modal();", true);

                        #endregion
                    }
                }

                #endregion

                // This runs after every successful finish, whatever branch ran before. SurfaceApp
                // itself is never cleared above, only the item state.
                if (base.SurfaceApp.isModal)
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "hideSurfaceModal", "CloseAllModals();", true);
            }
        }
        catch (Exception exc)
        {
            // Errors are logged with the method name and the session user, then the browser is
            // sent to the error page.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnNext_Click(object sender, EventArgs e)
    {
        try
        {
            // The patient type is set from a fixed field name before the save, so the save sees
            // it.
            SetPatientType("PatientType_PatientType_PatientType");

            // set query
            ArrayList surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,isReadonly,parentId,surfaceFieldTypeId", base.SurfaceApp.recId + ",1,0,0," + (int)FieldType.Tab, "sequence", "pal_", false);


            // try save first

            if (PerformSave(false, false, true))
            {
                #region Set Current Active Tab
                // The next tab is chosen first, and custom visibility is then applied to the new
                // tab.
                SetNextTab(surfaceFields);
                SetCustomVisible();
                #endregion
                if (base.SurfaceApp.isModal)
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + base.SurfaceApp.name + "').modal();", true);
            }
            else
            {
                #region Set Validation
                // When the save fails, the current tab is kept so the user stays on the page that
                // needs correcting.
                MaintainActiveTab(surfaceFields, false);
                #endregion
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Going back does not call PerformSave, so values entered on the current tab are not saved by
    /// this handler.
    /// </summary>
    protected void btnPrevious_Click(object sender, EventArgs e)
    {
        try
        {
            // Unlike the next-button query, this one has no isReadonly filter, so read-only tabs
            // are also in the list used to choose the previous tab.
            ArrayList surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,parentId,surfaceFieldTypeId", base.SurfaceApp.recId + ",1,0," + (int)FieldType.Tab, "sequence", "pal_", false);

            #region Set Current Active Tab
            SetPreviousTab(surfaceFields);
            #endregion

            if (base.SurfaceApp.isModal)
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showSurfaceFormModal", "$('#modSurfaceForm" + base.SurfaceApp.name + "').modal();", true);
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Cancelling clears the item state and leaves the form in the same ways as the finish handler,
    /// but without saving or marking the wizard complete.
    /// </summary>
    protected void btnCancelWizzard_Click(object sender, EventArgs e)
    {
        try
        {
            #region Set Surface AppItem Params and Reset View

            base.SurfaceAppItem = null;
            base.SurfaceAppItemId = 0;
            base.SurfaceAppGridEditTypeId = 0;
            base.ActiveTabPanel = string.Empty;

            #endregion

            #region Check If ChildSurface

            // A sub-child closes its modal and clears its placeholder, a first-level child returns
            // to its parent item in form mode, and anything else reloads a blank form.
            if (base.IsChildSurface)
            {
                string modalSuffix = string.Empty;
                if (base.IsSubChildSurface)
                {
                    modalSuffix = "Sub";
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myChildClose", "$('#modChildApp" + modalSuffix + "').modal('toggle');", true);

                    #region Clear Modal Controls

                    PlaceHolder plcChildApp = this.Parent.FindControl("plcChildApp" + modalSuffix) as PlaceHolder;
                    if (plcChildApp != null)
                        plcChildApp.Controls.Clear();

                    #endregion
                }
                else
                {
                    #region Get Back Parent

                    // As in the finish handler, only the first parent item and its first surface
                    // are used, and nothing happens when no parent is found.
                    foreach (oSurfaceItem parentItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", base.ParentSurfaceItemId.ToString(), "", "pal_", false))
                    {
                        foreach (oSurface parentSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", parentItem.surfaceId.ToString(), "", "pal_", false))
                        {
                            oSurfaceControlParcel control = new oSurfaceControlParcel();
                            control.SurfaceApp = parentSurface;
                            control.SurfaceAppItem = parentItem;
                            control.ParentSurfaceId = 0;
                            control.ParentSurfaceItemId = 0;
                            control.IsChildSurface = false;
                            control.IsClone = false;
                            Session["SurfaceControlParcel"] = control;
                            //fire load
                            Session["childAppName"] = parentSurface.name;
                            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=form", false);
                            break;
                        }
                        break;
                    }

                    #endregion
                }
            }
            else
            {
                #region Else Regular Reload

                oSurfaceControlParcel control = new oSurfaceControlParcel();
                control.SurfaceApp = base.SurfaceApp;
                control.SurfaceAppItem = new oSurfaceItem();
                control.ParentSurfaceId = base.ParentSurfaceId;
                control.ParentSurfaceItemId = base.ParentSurfaceItemId;
                control.IsChildSurface = base.IsChildSurface;
                control.IsClone = base.IsClone;

                Session["SurfaceControlParcel"] = control;

                // The redirect does not end the response, and nothing after it in this handler
                // does further work.
                Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false);

                #endregion
            }

            #endregion
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnMediswitch_Click(object sender, EventArgs e)
    {
        // The modal's element id ends with the surface name, so each surface opens its own modal.
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modMediSwitchMSV", "$('#modMediSwitchMSV" + base.SurfaceApp.name + "').modal();", true);
    }

    protected void btnDebtors_Click(object sender, EventArgs e)
    {
        if (base.SurfaceApp != null)
        {
            #region Set Variables

            // The item id comes from the link's CommandArgument; a value that is not an integer
            // makes int.Parse throw, and no try block catches it here.
            int surfaceItemId = int.Parse(((LinkButton)sender).CommandArgument);
            // A new, empty oUser is used when no user is in Session.
            oUser user = new oUser();
            if (utils.verifySession("user"))
                user = (oUser)Session["user"];

            #endregion

            #region Set Note Entry Instructions

            string fieldName = "";
            // The name of the first active footer field on this surface is stored for note entry
            // on the enquiry page, or an empty string if there is none.
            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,isActive", base.SurfaceApp.recId + "," + (int)FieldType.Footer + ",1", "", "pal_", false))
            {
                fieldName = field.surfaceFieldName;
                break;
            }

            Session["noteSurfaceFieldName"] = fieldName;

            #endregion

            #region Set Session and Reditect

            // The account built for this item is put in Session. "Redirected" tells the next page
            // how it was reached.
            Session["account"] = xDebtors.SetAccountItem(surfaceItemId, base.SurfaceApp.recId, user);
            Session["loadType"] = "Redirected";
            Response.Redirect("/pages/enquiry", false);

            #endregion
        }
    }

    protected void btnComposite_Click(object sender, EventArgs e)
    {
        if (base.SurfaceApp != null)
        {
            #region Set Variables

            int surfaceItemId = int.Parse(((LinkButton)sender).CommandArgument);
            string FULL_PATH = string.Empty;

            #endregion

            #region Get Child Surface

            // The field whose name equals the link's ID points through contentId to a canvas,
            // whose name becomes the page path. If several canvases match, the last one wins.
            foreach (oSurfaceField sf in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", ((LinkButton)sender).ID, "", "pal_", false))
            {
                foreach (oCanvas canvas in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", sf.contentId.ToString(), "", "pal_", false))
                    FULL_PATH = canvas.name;

            }

            // The item id is stored even when no canvas is found and no redirect happens.
            Session["surfaceItemId"] = surfaceItemId;
            if (FULL_PATH != string.Empty)
                Response.Redirect("/pages/" + FULL_PATH, false);

            #endregion
        }
    }

    /// <summary>
    /// Always reloads this surface with a blank item, keeping the parent and clone settings from
    /// the base properties.
    /// </summary>
    protected void btnClose_Click(object sender, EventArgs e)
    {
        try
        {
            //rebind without updatepanel
            oSurfaceControlParcel control = new oSurfaceControlParcel();
            control.SurfaceApp = base.SurfaceApp;
            control.SurfaceAppItem = new oSurfaceItem();
            control.ParentSurfaceId = base.ParentSurfaceId;
            control.ParentSurfaceItemId = base.ParentSurfaceItemId;
            control.IsChildSurface = base.IsChildSurface;
            control.IsClone = base.IsClone;

            Session["SurfaceControlParcel"] = control;

            Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0], false);
        }
        catch (Exception exc)
        {
            // The error is logged under the "Master:" source, not "surface:" as in the other
            // handlers.
            exception.HandleException("Master:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Child controls raise bubbled commands to this control. Returning true stops the event going
    /// further up, and this happens for every command name once the cast succeeds.
    /// </summary>
    protected override bool OnBubbleEvent(object source, EventArgs args)
    {
        try
        {
            // Event args that are not CommandEventArgs make the cast throw; the catch below then
            // logs the error and returns false.
            CommandEventArgs ce = (CommandEventArgs)args;
            if (ce.CommandName == "SaveParentSurfaceItem")
            {
                int surfaceItemId = int.Parse(ce.CommandArgument.ToString());

                // The item is read back by id from CommandArgument. When no item is found, false
                // is returned and the event keeps bubbling.
                ArrayList surfaceItems = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", surfaceItemId.ToString(), "", "pal_", false);

                if (surfaceItems != null && surfaceItems.Count > 0)
                {
                    oSurfaceItem actualSurfaceItem = (oSurfaceItem)surfaceItems[0];

                    // The bubbled data is saved before this item becomes the control's current
                    // item.
                    SaveBubbleData(actualSurfaceItem);

                    base.SurfaceAppItem = actualSurfaceItem;
                    base.SurfaceAppItemId = actualSurfaceItem.recId;

                    #region Set New Note Instructions

                    string fieldName = "";
                    foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,isActive", base.SurfaceApp.recId + "," + (int)FieldType.Footer + ",1", "", "pal_", false))
                    {
                        fieldName = field.surfaceFieldName;
                        break;
                    }

                    // The note records that the item was created. It is attributed to the item's
                    // creator and tagged with the first active footer field's name, or an empty
                    // name if there is none.
                    oNote newnote = new oNote();
                    newnote.moduleId = 10; //common
                    newnote.typeId = 4; //surface item
                    newnote.entityId = base.SurfaceAppItemId;
                    newnote.title = "Surface Item Created";
                    newnote.caption = "A new surface item was created.";
                    newnote.dateSaved = DateTime.Now;
                    newnote.userIdSaved = actualSurfaceItem.createdBy;
                    newnote.isActive = true;
                    newnote.fieldName = fieldName;

                    // SaveTyped returns the new record's id, which is stored back on the note.
                    newnote.recId = xData.SaveTyped("recId", typeof(oNote), newnote, "pal_", false);

                    #endregion

                    // Flags in Session that a new item was just saved.
                    Session["newItem"] = "saved";
                }
                else
                    return (false);
            }
            return (true);
        }
        catch (Exception exc)
        {
            // Any failure is logged and reported as not handled.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            // Because false is returned, the event continues to bubble after a failure.
            return (false);
        }
    }

    protected void btnSales_Click(object sender, EventArgs e)
    {
        // An empty CommandArgument is skipped; any other value that is not an integer makes
        // int.Parse throw.
        if (base.SurfaceApp != null)
            if (((LinkButton)sender).CommandArgument != "")
            {
                int _salesId = int.Parse(((LinkButton)sender).CommandArgument);
                Session["sales"] = xSales.SetSalesContact(_salesId);
                Response.Redirect("/pages/sales", false);
            }
    }

    #endregion

    #region CheckBox Events

    protected void chkToggleLayout_CheckedChanged(object sender, EventArgs e)
    {
        CheckBox dbControl = (CheckBox)sender;
        // The "as"-free cast throws for a sender that is not a CheckBox, so the null check only
        // guards a null sender.
        if (dbControl != null)
            EnableInlineButtons(dbControl.Checked);
        // The update panel is refreshed so the button state changes without a full page reload.
        upSurface.Update();
    }

    #endregion

    #region Link Button Events

    protected void lnkGridView_Click(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Unlike the close handler, this keeps the current item, so the view mode shows the same
    /// record.
    /// </summary>
    protected void lnkCompareView_Click(object sender, EventArgs e)
    {
        //rebind without updatepanel
        oSurfaceControlParcel control = new oSurfaceControlParcel();
        control.SurfaceApp = base.SurfaceApp;
        control.SurfaceAppItem = base.SurfaceAppItem;
        control.ParentSurfaceId = base.ParentSurfaceId;
        control.ParentSurfaceItemId = base.ParentSurfaceItemId;
        control.IsChildSurface = base.IsChildSurface;
        control.IsClone = base.IsClone;

        Session["SurfaceControlParcel"] = control;

        Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=view", false);
    }

    protected void CheckBox_FixAutoPostBack_OnPreRender(object sender, EventArgs e)
    {
        // Adds an onclick handler to the checkbox's direct parent that posts back with the
        // checkbox's UniqueID after a zero-delay timeout. If the parent is not a Panel, the "as"
        // cast gives null and this line throws.
        CheckBox chkDB = (CheckBox)sender;

        (chkDB.Parent as Panel).Attributes.Add("onclick", "javascript:setTimeout('__doPostBack(\\'" + chkDB.UniqueID + "\\',\\'\\')', 0)");
    }

    #endregion

    /// <summary>
    /// With no current item, a new item bound to this surface is passed, and the second argument is
    /// true. Otherwise the existing item is reloaded with false, and the form panel is then shown.
    /// </summary>
    protected void lnkRefresh_Click(object sender, EventArgs e)
    {
        //repopulate surface
        PopulateSurfaceForm(base.SurfaceAppItem ?? new oSurfaceItem { surfaceId = SurfaceApp.recId }, base.SurfaceAppItem == null);

        //display panel
        TogglePanels("pnlSurfaceForm");
    }
}
