/*
 * Handles the postback events of a modal form for adding, editing and deleting the fields of a
 * surface app, plus the dropdowns that drive it, and exposes ViewState-backed lookup properties.
 * The link-button handlers take a field name from the clicked button's ID, look the field up by
 * surface id and name through xData, fill the form with PopulateFieldFormValues and open the modal
 * through startup scripts. Session["surfaceField"] and Session["surfaceFieldId"] carry the field
 * being edited from those handlers to the save handler, which updates when a stored field is found
 * and inserts otherwise. After a successful change, BuildControl rebuilds the app,
 * Session["Inline"] (and "childInline" for child surfaces) is set, and the browser is redirected
 * to the routed canvas page. Each property returns its ViewState entry when one is present, and
 * otherwise queries the database again on every read without caching the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_library;
using framework_business;

public partial class controls_surface_surface_form : ISurfaceBase
{
    #region events


    protected void btnNewGroupField_Click(object sender, EventArgs e)
    {
        oSurface surface = new oSurface();
        ArrayList surfaceData = new ArrayList();
        try
        {
            // The type check and the null check run before any cast, so a non-LinkButton sender or
            // a missing SurfaceApp skips the lookup. The null case is handled by the redirect
            // below.
            if ((sender.GetType().Equals(typeof(LinkButton))) && (SurfaceApp != null))
            {
                // Replace strips every "lnkInAd" in the ID, not only a leading one:
                // "lnkInAdAddress" gives "Address", while an ID of exactly "lnkInAd" gives an
                // empty name that the next check rejects.
                string surfaceFieldName = ((LinkButton)sender).ID.Replace("lnkInAd", "");
                int surfaceAppId = SurfaceApp.recId;
                if (surfaceAppId > 0 && surfaceFieldName != string.Empty)
                {
                    // Criteria are passed as a comma-joined column list and a matching
                    // comma-joined value list; app 12 and name "Address" give the values
                    // "12,Address".
                    foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName", surfaceAppId.ToString() + "," + surfaceFieldName, "", "pal_", false))
                    {
                        // The field id is reset to 0 and utils.disposeSession is called on the
                        // stored field. The save handler updates only when utils.verifySession
                        // confirms that key, so otherwise a save here goes down the insert branch.
                        Session["surfaceFieldId"] = 0;
                        utils.disposeSession("surfaceField");
                        oSurfaceField newField = new oSurfaceField();
                        // The new field gets fixed type id 3 and is parented to the clicked
                        // field's recId before the form is filled from it.
                        newField.surfaceFieldTypeId = 3;
                        newField.parentId = f.recId;
                        PopulateFieldFormValues(ref newField);
                        upSurfaceFields.Update();
                        // Only the first matching field is used.
                        break;
                    }

                    // ToggleFieldTypes and the scripts run even when no field matched, so the
                    // modal opens with whatever the form already held.
                    ToggleFieldTypes();
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myNewGroupScroll", " $(\"#modChildApp\").scrollTop(0);", true);
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myNewGroupScrollSub", " $(\"#modChildAppSub\").scrollTop(0);", true);
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myEditField", "$('#modField" + SurfaceApp.name + "').modal();", true); //to show the modal only when the upd panel is created - else the scripts in the modal will not be rendered
                }
            }
            // Redirect with false does not end the response, so any code after this call in the
            // request still runs.
            if (SurfaceApp == null)
                Response.Redirect("/home", false);
        }
        catch (Exception ex)
        {
            // Errors are logged with a "surface:" prefix, the current method name and the session
            // user, then the user is sent to /error; every handler below repeats this pattern.
            framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnSaveSurfaceField_Click(object sender, EventArgs e)
    {
        oSurfaceField newField = new oSurfaceField();
        oSurface app = new oSurface();
        try
        {
            if (SurfaceApp != null)
            {
                app = SurfaceApp;
                // A field stored in session means the form is editing an existing record; without
                // one the form values become a new record.
                if (utils.verifySession("surfaceField"))
                {
                    newField = (oSurfaceField)Session["surfaceField"];
                    // Form values are written onto the session instance itself, so the stored
                    // object already carries the edits before the update call.
                    SaveFieldFormValues(ref newField);

                    // Three rules are checked before saving: type 11 cannot point at its own app,
                    // type 13 needs relationalFields other than "0", and type 13 cannot relate to
                    // its own app. The "0" check comes first, so an empty type-13 selection on the
                    // same app reports the missing selection.
                    if (newField.surfaceFieldTypeId == 11 && app.name == newField.relationalSurface)
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "The surface app " + app.name + " cannot be added as a grid field to the surface app " + app.name + ".";
                    }
                    else if (newField.surfaceFieldTypeId == 13 && newField.relationalFields == "0")
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "Please select a Surface Field.";
                    } else if (newField.surfaceFieldTypeId == 13 && app.name == newField.relationalSurface)
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "A surface field cannot relate to a field on the same surface app.";
                    }
                    else if (xData.UpdateTyped("recId", newField.recId.ToString(), typeof(oSurfaceField), newField, "pal_", false))
                    {
                        BuildControl(app);
                        Session["surfaceFieldId"] = newField.recId;
                        Session["surfaceField"] = newField;
                        pnlResultSurfaceField.Visible = true;

                        lblResultSurfaceField.Text = "your changes were updated successfully.";

                        // The canvas title comes from route data and forms the redirect target
                        // "/pages/{title}".
                        string canvasTitle = handler.GetRoutedData("canvas-title");

                        // A child surface records both the parent item and its own item id; a
                        // top-level surface sets only Session["Inline"].
                        if (IsChildSurface)
                        {
                            Session["Inline"] = ParentSurfaceItemId;
                            Session["childInline"] = SurfaceAppItemId;
                        }
                        else
                            Session["Inline"] = SurfaceAppItemId;

                        Response.Redirect("/pages/" + canvasTitle, false);
                    }
                }
                else
                {
                    SaveFieldFormValues(ref newField);

                    // Name uniqueness is checked per app with the same comma-joined criteria, so a
                    // second "Address" on app 12 is refused with the message below.
                    if (!xData.VerifyExists("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName", app.recId + "," + newField.surfaceFieldName, "", "pal_", false))
                    {
                        if (newField.surfaceFieldTypeId == 11 && app.name == newField.relationalSurface)
                        {
                            pnlResultSurfaceField.Visible = true;
                            lblResultSurfaceField.Text = "The surface app " + app.name + " cannot be added as a grid field to the surface app " + app.name + ".";
                        }
                        else if (newField.surfaceFieldTypeId == 13 && newField.relationalFields == "0")
                        {
                            pnlResultSurfaceField.Visible = true;
                            lblResultSurfaceField.Text = "Please select a Surface Field.";
                        }
                        else if (newField.surfaceFieldTypeId == 13 && app.name == newField.relationalSurface)
                        {
                            pnlResultSurfaceField.Visible = true;
                            lblResultSurfaceField.Text = "A surface field cannot relate to a field on the same surface app.";
                        }
                        else
                        {
                            // The owning surface id has to be set before SaveTyped, since the form
                            // does not supply it.
                            newField.surfaceId = app.recId;
                            // SaveTyped returns the new recId; a value of 0 or below counts as
                            // failure and leaves the form without a message.
                            newField.recId = xData.SaveTyped("recId", typeof(oSurfaceField), newField, "pal_", false);
                            if (newField.recId > 0)
                            {
                                BuildControl(app);

                                Session["surfaceFieldId"] = newField.recId;
                                Session["surfaceField"] = newField;
                                pnlResultSurfaceField.Visible = true;

                                lblResultSurfaceField.Text = "your surface field was created successfully.";

                                string canvasTitle = handler.GetRoutedData("canvas-title");

                                if (IsChildSurface)
                                {
                                    Session["Inline"] = ParentSurfaceItemId;
                                    Session["childInline"] = SurfaceAppItemId;
                                }
                                else
                                    Session["Inline"] = SurfaceAppItemId;

                                Response.Redirect("/pages/" + canvasTitle, false);
                            }
                        }
                    }
                    else
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "A surface field with this name already exists on this surface app.";
                    }
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkEditField_Click(object sender, EventArgs e)
    {
        oSurfaceField field = new oSurfaceField();
        ArrayList fieldData = new ArrayList();
        try
        {
            if ((sender.GetType().Equals(typeof(LinkButton))) && (SurfaceApp != null))
            {
                // Edit buttons use the "lnkInEd" prefix; the rest of the ID is the field name, as
                // in the add handler.
                string surfaceFieldName = ((LinkButton)sender).ID.Replace("lnkInEd", "");
                int surfaceAppId = SurfaceApp.recId;
                if (surfaceAppId > 0 && surfaceFieldName != string.Empty)
                {
                    foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName", surfaceAppId.ToString() + "," + surfaceFieldName, "", "pal_", false))
                    {
                        Session["surfaceFieldId"] = f.recId;
                        field = f;
                        // The form is filled first and the instance is then stored in session, so
                        // the save handler later updates this same record through the stored
                        // recId.
                        PopulateFieldFormValues(ref field);

                        Session["surfaceField"] = field;
                        upSurfaceFields.Update();
                        break;
                    }

                    ToggleFieldTypes();
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myEditFieldScroll", " $(\"#modChildApp\").scrollTop(0);", true);
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myEditFieldScrollSub", " $(\"#modChildAppSub\").scrollTop(0);", true);
                    // The ":first" selector opens only the first element whose id matches
                    // "modField" plus the app name.
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myEditField", "$('#modField" + SurfaceApp.name + ":first').modal();", true); //to show the modal only when the upd panel is created - else the scripts in the modal will not be rendered
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkRemoveField_Click(object sender, EventArgs e)
    {
        ArrayList surfaceData = new ArrayList();
        try
        {
            // SurfaceApp is not null-checked in this handler; a null value throws at the recId
            // read and ends in the catch block and the /error redirect.
            if ((sender.GetType().Equals(typeof(LinkButton))))
            {
                // Delete buttons use the "lnkInDel" prefix for the field name.
                string surfaceFieldName = ((LinkButton)sender).ID.Replace("lnkInDel", "");
                int surfaceAppId = SurfaceApp.recId;
                if (surfaceAppId > 0 && surfaceFieldName != string.Empty)
                {
                    foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName", surfaceAppId.ToString() + "," + surfaceFieldName, "", "pal_", false))
                    {
                        // Rebuild and redirect happen only when DeleteTyped reports success; on
                        // failure the page stays without a message.
                        if (xData.DeleteTyped("recId", f.recId.ToString(), typeof(oSurfaceField), "pal_", false))
                        {
                            BuildControl(SurfaceApp);
                            string canvasTitle = handler.GetRoutedData("canvas-title");

                            if (IsChildSurface)
                            {
                                Session["Inline"] = ParentSurfaceItemId;
                                Session["childInline"] = SurfaceAppItemId;
                            }
                            else
                                Session["Inline"] = SurfaceAppItemId;

                            Response.Redirect("/pages/" + canvasTitle, false);
                        }
                        // The loop stops after the first match whether or not the delete
                        // succeeded.
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void ddFieldTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // Changing the field type re-runs ToggleFieldTypes so the form shows the inputs for
            // the newly chosen type.
            ToggleFieldTypes();
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void ddParentFields_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void chkIsControlled_CheckedChanged(object sender, EventArgs e)
    {
        // controlledValue is visible exactly when chkIsControlled is checked; this handler has no
        // try/catch, unlike the others.
        if (chkIsControlled.Checked)
        {
            controlledValue.Visible = true;
        }
        else
        {
            controlledValue.Visible = false;
        }
    }

    protected void ddSurfaceApps_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            // The sender is cast directly, so this handler must only be attached to a
            // DropDownList; the selected value picks the app whose fields are bound.
            DropDownList d = (DropDownList)sender;
            string selectedValue = d.SelectedValue.ToString();
            BindSurfaceAppFields(selectedValue);
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("surface:", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    protected void ddActionTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        //display the sources in the ddActions
        BindActions(ddActionTypes.SelectedValue.ToString());
        actionGroup.Visible = true;
    }
    protected void ddActions_SelectedIndexChanged(object sender, EventArgs e)
    {
        //display relevant sources depending on the action selected
        switch (ddActions.SelectedItem.Text)
        {
            case "VAT":
                BindActionSource(((int)pNums.FieldType.VatAmount).ToString());
                break;
            case "Age":
                BindActionSource(((int)pNums.FieldType.Date).ToString() + "|" + ((int)pNums.FieldType.Gender).ToString());
                break;
            case "Gender":
                BindActionSource(((int)pNums.FieldType.Gender).ToString());
                break;
        }
        actionSourceGroup.Visible = true;
    }

    #region properties
    public Dictionary<string, decimal> SurfaceGridTotals
    {
        get
        {
            // With no ViewState entry a new empty dictionary is returned and not stored, so
            // changes to that instance are lost unless written back through the setter.
            if (ViewState["totalsDictionary"] == null)
                return new Dictionary<string, decimal>();
            else
                return (Dictionary<string, decimal>)ViewState["totalsDictionary"];
        }
        set
        {
            ViewState["totalsDictionary"] = value;
        }
    }

    /// <summary>
    /// Works like SurfaceGridTotals under the "averagesDictionary" key, returning an unstored empty
    /// dictionary when the key is missing.
    /// </summary>
    public Dictionary<string, decimal> SurfaceGridAverages
    {
        get
        {
            if (ViewState["averagesDictionary"] == null)
                return new Dictionary<string, decimal>();
            else
                return (Dictionary<string, decimal>)ViewState["averagesDictionary"];
        }
        set
        {
            ViewState["averagesDictionary"] = value;
        }
    }

    public oSurfaceGridOptions MainGridOptions
    {
        get
        {
            if (ViewState["mainGridOptions"] == null)
            {
                oSurfaceGridOptions mGo = new oSurfaceGridOptions();
                // Every options row for the app is iterated and the last one wins; with none, a
                // default oSurfaceGridOptions is returned. The result is not written to ViewState.
                foreach (oSurfaceGridOptions sgo in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", SurfaceApp.recId.ToString(), "", "pal_", false))
                    mGo = sgo;
                return mGo;
            }
            else
                return (oSurfaceGridOptions)ViewState["mainGridOptions"];
        }
        set { ViewState["mainGridOptions"] = value; }
    }

    /// <summary>
    /// Read-only; while the ViewState key is empty, each read queries the app's own record by
    /// recId.
    /// </summary>
    public ArrayList MainSurface
    {
        get
        {
            if (ViewState["mainSurface"] == null)
                return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", SurfaceApp.recId.ToString(), "", "pal_", false);
            else
                return (ArrayList)ViewState["mainSurface"];
        }
    }

    public DataTable MainFieldTable
    {
        get
        {
            // Active fields of the current app, ordered by sequence; "1" in the value list matches
            // isActive.
            if (ViewState["mainFieldTable"] == null)
                return xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,isActive", SurfaceApp.recId.ToString() + ",1", "sequence", "pal_", false);
            else
                return (DataTable)ViewState["mainFieldTable"];
        }
        set { ViewState["mainFieldTable"] = value; }
    }

    public DataTable ChildFieldTable
    {
        get
        {
            // Uses ParentSurfaceId in place of the current app's id, returning the parent
            // surface's active fields in sequence order.
            if (ViewState["childFieldTable"] == null)
                return xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,isActive", ParentSurfaceId + ",1", "sequence", "pal_", false);
            else
                return (DataTable)ViewState["childFieldTable"];
        }
        set { ViewState["childFieldTable"] = value; }
    }

    public DataTable SuburbTable
    {
        get
        {
            if (ViewState["suburbTable"] == null)
            {
                DataTable suburbTable = new DataTable();
                // Looks up active "Suburbs" categories; if several match, the last category's
                // lookups win, and with none an empty DataTable with no columns is returned.
                foreach (oSurfaceLookupCategory c in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "lookupCategory,isActive", "Suburbs,1", "", "pal_", false))
                    suburbTable = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup), "categoryId,isActive", c.recId.ToString() + ",1", "", "pal_", false);
                return suburbTable;
            }
            else
                return (DataTable)ViewState["suburbTable"];
        }
    }

    /// <summary>
    /// The getter reads the user through handler.ReturnUser, while the setter writes
    /// Session["user"], the same key the error handlers pass to HandleException.
    /// </summary>
    public oUser User
    {
        get { return handler.ReturnUser(); }
        set { Session["user"] = value; }
    }

    #endregion
}
