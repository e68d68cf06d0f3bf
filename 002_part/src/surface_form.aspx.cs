/*
 * Code-behind for a surface form that loads an item into the form, binds its child grids and their
 * aggregate totals, chooses a starting tab, and fills content labels. ReloadControl sets what the
 * current user may edit, then populates the form. BindChildGrid and RebindChildGridBatchEdit both
 * load child rows, seed the SurfaceGridTotals and SurfaceGridAverages dictionaries through
 * SetAggregates before each repeater binds, and may open the first row for inline editing through
 * EditChild. The methods share the pnlSurfaceForm control tree, the SurfaceApp record and the
 * current item id, and find controls by ids built from field names. Each method here except
 * ReloadControl logs any exception and redirects to /error.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using framework_business;
using framework_library;
using System.Net.Mail;
using FieldType = framework_business.pNums.FieldType;

public partial class controls_surface_surface_form : ISurfaceBase
{
    #region Declarations
    /// <summary>
    /// Application-relative (~) roots for surface controls, shared controls and temporary uploads.
    /// </summary>
    protected const string surfacePath = "~/controls/surface/",
    controlPath = "~/controls/",
    tempPath = "~/upload/temp/";

    private bool mailSent = false;

    #endregion

    /// <summary>
    /// Does nothing while persisting. Otherwise it runs only for a stored item (recId above 0) or a
    /// new one. For example, recId 0 with isNew false is skipped, and recId 0 with isNew true
    /// proceeds.
    /// </summary>
    public override void ReloadControl(oSurfaceItem item, bool isView, bool isNew, bool isPersisting = false)
    {
        oUser user = handler.ReturnUser();

        // The single | evaluates both operands, but since both are plain reads the result matches
        // ||.
        if (!isPersisting && (item.recId > 0 | isNew))
        {
            // Users with userType above 2 get the designer lists bound and the layout toggle and
            // field modal shown. All others get the toggle hidden, inline buttons disabled and
            // parent options hidden.
            if (user.userType > 2)
            {
                BindFieldTypes();
                BindSequence();
                BindLookupCategories();
                BindSurfaceApps();
                BindContent();
                BindComposite();
                BindActionTypes();
                chkToggleLayout.Visible = true;
                pnlSurfaceFieldModal.Visible = true;
            }
            else
            {
                chkToggleLayout.Visible = false;
                EnableInlineButtons(false);
                pnlParentSurfaceOptions.Visible = false;
            }
            
            // The age and patient-type steps are called after the form is populated. TogglePanels
            // runs last.
            PopulateSurfaceForm(item, isNew);
            CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
            // The source and target fields come from different prefixes (Application_ and
            // ApplicantInfo_), so each pair is a date-of-birth field and the age field it feeds.
            CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
            SetPatientType("PatientType_PatientType_PatientType");
            TogglePanels("pnlSurfaceForm");
          
        }
    }

    /// <summary>
    /// Resets to zero the running total and average for each aggregate field of the given surface,
    /// then passes the rows to sumDataTable. If no grid option has showAggregate set, the
    /// dictionaries keep their entries, but sumDataTable still runs.
    /// </summary>
    private void SetAggregates(DataTable surfaceData, int surfaceId)
    {
        // On failure the error is logged, and Redirect is called with false, so the current
        // request is not ended by a thread abort.
        try
        {
            // Works on the values read from the properties and assigns them back at the end, so
            // the stored dictionaries go through the property setters.
            Dictionary<string, decimal> dictTotals = this.SurfaceGridTotals,
                                          dictAverages = this.SurfaceGridAverages;

            // Only options with showAggregate true enter the loop. The aggregate query inside is
            // filtered by surfaceId alone, so each such option yields the same fields.
            foreach (oSurfaceGridOptions o in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions),
                "surfaceId", surfaceId.ToString(), "", "pal_", false).Cast<oSurfaceGridOptions>().Where(o => o.showAggregate == true))
            {
                //get the aggregate fields
                foreach (oSurfaceGridAggregate a in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridAggregate),
                    "surfaceId", surfaceId.ToString(), "", "pal_", false))
                {
                    // Each aggregate names its field by surfaceFieldId, and this lookup turns that
                    // id into the field name used as the dictionary key.
                    foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                        "recId", a.surfaceFieldId.ToString(), "", "pal_", false))
                    {
                        //add the field name to the dictionaries
                        if (dictTotals.ContainsKey(f.surfaceFieldName))
                            dictTotals.Remove(f.surfaceFieldName);

                        // Removing first makes a repeated name reset to zero instead of throwing
                        // on a duplicate key. For example, "Cost" at 12.5 becomes 0.
                        dictTotals.Add(f.surfaceFieldName, 0);

                        if (dictAverages.ContainsKey(f.surfaceFieldName))
                            dictAverages.Remove(f.surfaceFieldName);

                        dictAverages.Add(f.surfaceFieldName, 0);
                    }
                }
            }

            this.SurfaceGridTotals = dictTotals;
            this.SurfaceGridAverages = dictAverages;

            // Runs whether or not any aggregate fields were found.
            sumDataTable(surfaceData);
        }
        catch (Exception ex)
        {
            //format the error description for sysException and log
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);

            //redirect to the error page
            Response.Redirect("/error", false);
        }
    }

    //binds the grids and forms of the fields that hold the given child surface
    public void BindChildGrid(oSurface childSurface)
    {
        // Finds every field row of type 11 whose relationalSurface equals the child surface's
        // name. For each one it locates its controls through the parent row, loads the child rows,
        // binds the grid and optional form, and refreshes an update panel.
        try
        {
            // The same field rows are scanned for each surface in MainSurface. The loop variable s
            // is used only in the form branch, to select fields of that surface.
            foreach (oSurface s in MainSurface)
            {
                //get the fields
                EnumerableRowCollection<DataRow> fields = this.MainFieldTable.AsEnumerable();

                //Loop through the fields
                foreach (DataRow child in from DataRow d in fields
                                          where Int32.Parse(d["surfaceFieldTypeId"].ToString()) == 11
                                          where d["relationalSurface"].ToString() == childSurface.name
                                          select d)
                {
                    HtmlGenericControl div = null;
                    Panel pnlSurfaceGrid = null,
                          pnlSurfaceCompare = null,
                          pnlChildSurfaceForm = null;
                    UpdatePanel up = null;
                    bool isControlled = false,
                         isReadOnly = false;
                    // Int32.Parse throws on an empty or non-numeric surfaceId or parentId, which
                    // sends the request to the catch and the error page.
                    int surfaceId = Int32.Parse(child["surfaceId"].ToString()),
                        parentId = Int32.Parse(child["parentId"].ToString());
                    string fieldName = child["surfaceFieldName"].ToString(),
                           relationalType = child["relationalSurface"].ToString(),
                           relationalValues = child["relationalValues"].ToString();
                    bool defaultToCurrent = false;
                    bool isComparable = false;
                    // TryParse leaves false for any text other than True or False, ignoring case.
                    // That includes an empty string or "1".
                    bool.TryParse(child["defaultToCurrent"].ToString(), out defaultToCurrent);
                    bool.TryParse(child["isComparable"].ToString(), out isComparable);

                    bool.TryParse(child["isControlled"].ToString(), out isControlled);
                    bool.TryParse(child["isReadOnly"].ToString(), out isReadOnly);

                    //find the parent record of the field
                    foreach (DataRow loopChild in from DataRow d in fields
                                                  where Int32.Parse(d["recId"].ToString()) == parentId
                                                  select d)
                    {
                        string loopFieldName = loopChild["surfaceFieldName"].ToString();

                        // Ids are built from the app id and the child field name. For example, app
                        // 7 and field Meds give "divMeds", "pnlSurfaceGrid_7_Meds",
                        // "pnlSurfaceCompare_7_Meds" and "pnlSurfaceForm_7_Meds".
                        if (pnlSurfaceForm.FindControl("div" + fieldName) != null)
                            div = (HtmlGenericControl)pnlSurfaceForm.FindControl("div" + fieldName);

                        if (pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + SurfaceApp.recId.ToString() + "_" + fieldName) != null)
                            pnlSurfaceGrid = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + SurfaceApp.recId.ToString() + "_" + fieldName);

                        if (pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + SurfaceApp.recId.ToString() + "_" + fieldName) != null)
                            pnlSurfaceCompare = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + SurfaceApp.recId.ToString() + "_" + fieldName);

                        if (pnlSurfaceForm.FindControl("pnlSurfaceForm_" + SurfaceApp.recId.ToString() + "_" + fieldName) != null)
                            pnlChildSurfaceForm = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceForm_" + SurfaceApp.recId.ToString() + "_" + fieldName);

                        // The update panel is named after the parent field, not the child. For
                        // example, parent Tab1 gives "upTab1". The form branch below may replace
                        // it.
                        if (pnlSurfaceForm.FindControl("up" + loopFieldName) != null)
                        {
                            up = (UpdatePanel)pnlSurfaceForm.FindControl("up" + loopFieldName);
                        }

                        // Without the field's container nothing is bound or refreshed.
                        if (div == null) { break; }

                        DataTable childGrid = new DataTable();
                        int childSurfaceId = childSurface.recId;
                        // A child surface without a positive recId stops processing here.
                        if (childSurfaceId <= 0) { break; }

                        int childId = 0;
                        // Non-numeric relationalValues give 0. The raw string is also compared to
                        // "1" below to decide whether the child form shows.
                        Int32.TryParse(relationalValues, out childId);

                        // Controlled fields get the summarized query. Other fields get the detail
                        // query, with the parentless fallback below.
                        if (isControlled)
                            childGrid = xData.GetChildSurfaceQueryDataSummarized(childSurfaceId, SurfaceAppItemId, childId);
                        else
                        {
                            childGrid = xData.GetChildSurfaceQueryData(childSurfaceId, SurfaceAppItemId, childId);
                            if (childGrid.Rows.Count == 0  & defaultToCurrent)
                            {
                                int userId = 0;
                                if (utils.verifySession("user"))
                                    userId = ((oUser)Session["user"]).recId;

                                // With no rows and defaultToCurrent set, the grid is reloaded with
                                // the child rows that have no parent (zero item and relation ids).
                                childGrid = xData.GetChildSurfaceQueryData(childSurfaceId, 0, 0);
                            }
                        }



                        //headers
                        if (pnlSurfaceGrid != null)
                        {
                            // Every Repeater directly inside the grid panel is bound, and
                            // childRepeater ends as the last one found. The session entry cleared
                            // afterwards is keyed by child surface id, for example
                            // "childButtons42".
                            Repeater childRepeater = null;
                            foreach (Control childRepeaterControl in pnlSurfaceGrid.Controls)
                                if (childRepeaterControl.GetType() == typeof(Repeater))
                                {
                                    childRepeater = (Repeater)childRepeaterControl;
                                    // Aggregates are seeded from the child surface's grid options
                                    // before the repeater binds, so the footers can read them.
                                    SetAggregates(childGrid, childSurfaceId);
                                    childRepeater.DataSource = childGrid;
                                    childRepeater.DataBind();
                                    utils.disposeSession("childButtons" + childSurfaceId);
                                }

                            // Auto-edit needs a bound repeater with items, at least one data row,
                            // an itemId column, and a field that is neither read-only nor
                            // controlled.
                            if (childRepeater != null && childRepeater.Items.Count > 0 && childGrid.Rows.Count > 0 && childGrid.Columns["itemId"] != null && !isReadOnly && !isControlled)
                            {
                                // Only the first grid option of the child surface is checked,
                                // because of the break. If it allows edit with edit type 3, the
                                // first row's itemId is opened in the first repeater item.
                                foreach (oSurfaceGridOptions lgo in xData.GetTypedByCriteriaSpecific("recId",
                                    typeof(oSurfaceGridOptions), "surfaceId", childSurface.recId.ToString(), "", "pal_", false))
                                {
                                    if (lgo.allowEdit && lgo.surfaceGridEditTypeId == 3)
                                    {
                                        // int.Parse throws if the first row's itemId is null or
                                        // empty, which ends in the catch.
                                        int id = int.Parse(childGrid.Rows[0]["itemId"].ToString());
                                        RepeaterItem child2 = childRepeater.Items[0];
                                        EditChild(id, child2, false);
                                    }
                                    break;
                                }
                            }
                        }

                        //forms, visible to start
                        if (relationalValues == "1" && pnlChildSurfaceForm != null)
                        {
                            pnlChildSurfaceForm.Visible = true;
                            if (childGrid.Rows.Count > 0)
                            {
                                // Field<int> requires the column to hold a non-null int. DataTable
                                // column lookup ignores the case difference from itemId.
                                int itemId = childGrid.Rows[0].Field<int>("itemID");
                                oSurfaceItem si = new oSurfaceItem();
                                foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem),
                                    "recId", itemId.ToString(), "", "pal_", false))
                                {
                                    si = item;
                                    break;
                                }
                                //loop through fields in the chuldgrid, bind form to updatepanel for use
                                foreach (oSurfaceField sf in xData.GetTypedByCriteriaSpecific("recId",
                                    typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", s.recId + "," + 2, "", "pal_", false))
                                {
                                    if (pnlSurfaceForm.FindControl("upv" + childSurface.recId.ToString() + sf.surfaceFieldName) != null)
                                        up = (UpdatePanel)pnlSurfaceForm.FindControl("upv" + childSurface.recId.ToString() + sf.surfaceFieldName);
                                }
                            }
                        }

                        // With no update panel found, the parent loop ends without a partial
                        // refresh.
                        if (up == null) { break; }

                        up.Update();

                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            //format the error description for sysException and log
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);

            //redirect to the error page
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// From the SurfaceApp  attempt to find the ajax tab where the first fieldname on the surface sits in
    /// </summary>
    /// <param name="surfaceId">The main surfaceId for the app</param>
    private void SetActiveTabForChild(int surfaceId)
    {
        // For the surface with recId surfaceId, takes the first active type-11 field of the app
        // (in sequence order) that points at it. It walks two parent levels up and makes that
        // grandparent's tab item the active tab panel.
        try
        {
            foreach (oSurface s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId",
                surfaceId.ToString(), "", "pal_", false))
            {
                //Get any 1st level parent fields for this surface
                foreach (oSurfaceField f in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                    "surfaceId,isActive,surfaceFieldTypeId", SurfaceApp.recId + ",1," + 11, "sequence", "pal_", false))
                {
                    if (f.relationalSurface == s.name)
                    {
                        //get its parent
                        foreach (oSurfaceField outer in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                            "recId", f.parentId.ToString(), "", "pal_", false))
                        {
                            //try and set the active tab to the found field value
                            foreach (oSurfaceField inner in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                                "recId", outer.parentId.ToString(), "", "pal_", false))
                            {
                                HtmlGenericControl li = null;

                                // Form mode looks for "li_f" and view mode for "li_v". For
                                // example, grandparent Tab1 gives "li_fTab1" while the form panel
                                // is visible.
                                if (pnlSurfaceForm.Visible)
                                    li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + inner.surfaceFieldName);
                                else
                                    li = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_v" + inner.surfaceFieldName);

                                // The breaks mean only the first match at each level is tried. A
                                // missing tab item leaves ActiveTabPanel unchanged, with no
                                // fallback to later fields.
                                if (li == null)
                                {
                                    break;
                                }
                                base.ActiveTabPanel = li.ClientID;
                                break;
                            }
                            break;
                        }
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            //format the error description for sysException and log
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);

            //redirect to the error page
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the active content-type fields of the item's surface in sequence order. For each, it
    /// copies the HTML of the content record named by contentId into two labels.
    /// </summary>
    private void PopulateSurfaceFormContentType(oSurfaceItem _surfaceItem)
    {
        try
        {
            //Get any content fields
            ArrayList childFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId",
                _surfaceItem.surfaceId + ",1," + ((int)FieldType.content).ToString(), "sequence", "pal_", false);

            //Get the surface data for this item
            xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId"
                , _surfaceItem.surfaceId + "," + _surfaceItem.recId.ToString(), "recId", "pal_", false);

            //Loop through data and set control values accordingly
            foreach (oSurfaceField cf in childFields)
            {
                //We do not want to populate certain field types, so skip past them
                if (cf.surfaceFieldTypeId == (int)FieldType.button)
                {
                    continue;
                }

                // An id not defined in FieldType still converts to a value, which then just fails
                // the content comparison.
                FieldType foundType = (FieldType)Enum.ToObject(typeof(FieldType), cf.surfaceFieldTypeId);

                if (foundType == FieldType.content)
                {
                    // A field named Intro fills both the label "Intro" and the label "lblfIntro".
                    // If several content records matched, the last one would win. A control with
                    // that id that is not a Label throws on the cast.
                    Label lblValue = (Label)pnlSurfaceForm.FindControl(cf.surfaceFieldName);
                    if (lblValue != null)
                    {
                        foreach (oContent c in xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "recId", cf.contentId.ToString(), "", "pal_", false))
                        {
                            lblValue.Text = c.contentHTML;

                        }

                    }
                    Label lblLabel = (Label)pnlSurfaceForm.FindControl("lblf" + cf.surfaceFieldName);
                    if (lblLabel != null)
                    {
                        foreach (oContent c in xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "recId", cf.contentId.ToString(), "", "pal_", false))
                        {
                            lblLabel.Text = c.contentHTML;

                        }

                    }
                }
            }
        }
        catch (Exception ex)
        {
            //format the error description for sysException and log
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);

            //redirect to the error page
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Rebinds each child grid on the app's surface whose grid options allow editing with edit type
    /// 3, and opens its first row for editing. Nothing happens unless an app item is loaded.
    /// </summary>
    private void RebindChildGridBatchEdit()
    {
        try
        {
            if (SurfaceAppItem != null)
            {
                //Get any child grid fields
                foreach (oSurfaceField childField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField),
                    "surfaceId,surfaceFieldTypeId", this.SurfaceApp.recId + "," + (int)FieldType.childGrid, "", "pal_", false))
                {
                    //Get any Surface Grid Options
                    oSurface childSurface = new oSurface();
                    // The child surface is resolved by name, and only the first match is used.
                    foreach (oSurface s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", childField.relationalSurface, "", "pal_", false))
                    { childSurface = s; break; }

                    // Unlike BindChildGrid, every grid option is checked here, with no break after
                    // the first.
                    if (childSurface.recId > 0)
                        foreach (oSurfaceGridOptions lgo in xData.GetTypedByCriteriaSpecific("recId",
                            typeof(oSurfaceGridOptions), "surfaceId", childSurface.recId.ToString(), "", "pal_", false))
                        {
                            if (lgo.allowEdit && lgo.surfaceGridEditTypeId == 3)
                            {
                                //Get the container to find the controls to bind and edit items
                                Panel pnlSurfaceGrid = null;

                                // The field query filters surfaceId to SurfaceApp.recId, so this
                                // builds the same panel id as BindChildGrid, for example
                                // "pnlSurfaceGrid_7_Meds".
                                if (pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + childField.surfaceId.ToString() + "_" + childField.surfaceFieldName) != null)
                                    pnlSurfaceGrid = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + childField.surfaceId.ToString() + "_" + childField.surfaceFieldName);

                                //if not null, we rebind
                                if (pnlSurfaceGrid != null)
                                {
                                    int surfaceId = 0;
                                    // Despite its name, this holds relationalValues parsed as the
                                    // relation id, 0 when non-numeric, the same value
                                    // BindChildGrid passes as childId.
                                    Int32.TryParse(childField.relationalValues, out surfaceId);

                                    DataTable childGrid = new DataTable();
                                    // Unlike BindChildGrid, there is no defaultToCurrent fallback
                                    // here when the detail query returns no rows.
                                    if (childField.isControlled)
                                        childGrid = xData.GetChildSurfaceQueryDataSummarized(childSurface.recId, SurfaceAppItemId, surfaceId);
                                    else
                                        childGrid = xData.GetChildSurfaceQueryData(childSurface.recId, SurfaceAppItem.recId, surfaceId);

                                    Repeater childRepeater = null;
                                    foreach (Control childRepeaterControl in pnlSurfaceGrid.Controls)
                                        if (childRepeaterControl.GetType() == typeof(Repeater))
                                        {
                                            childRepeater = (Repeater)childRepeaterControl;
                                            // Aggregates are seeded before each bind so the
                                            // footers read freshly reset totals.
                                            SetAggregates(childGrid, childSurface.recId);
                                            childRepeater.DataSource = childGrid;
                                            childRepeater.DataBind();
                                        }

                                    //If we have any rows, the second grid is not readonly, and not controlled, open the edit form to start
                                    if (childRepeater != null && childRepeater.Items.Count > 0 && !childField.isReadOnly && !childField.isControlled)
                                    {
                                        // The row to edit is taken from the lnkEdit button's
                                        // CommandArgument rather than the data row. An empty
                                        // argument makes int.Parse throw into the catch.
                                        LinkButton more = (LinkButton)childRepeater.Items[0].FindControl("lnkEdit");

                                        if (more != null)
                                        {
                                            int id = int.Parse(more.CommandArgument);
                                            RepeaterItem child = childRepeater.Items[0];
                                            EditChild(id, child, false);
                                        }
                                    }
                                }
                            }
                        }
                }
            }
        }
        catch (Exception ex)
        {
            //format the error description for sysException and log
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);

            //redirect to the error page
            Response.Redirect("/error", false);
        }
    }
}
