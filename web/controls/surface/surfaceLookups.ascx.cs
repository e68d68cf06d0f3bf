using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web.UI;

using framework_business;
using framework_library;

/// <summary>
/// The picklists of the current surface: the active entries of each lookup category that an active field of the
/// surface uses. The form keeps the surface it shows in Session["InlineApp"].
/// </summary>
public partial class controls_surface_surfaceLookups : UserControl
{
    public void ReloadControl()
    {
        try
        {
            oSurface surface = Session["InlineApp"] as oSurface;
            DataTable lookups = new DataTable();
            lookups.Columns.Add("lookupCategory", typeof(string));
            lookups.Columns.Add("display", typeof(string));
            lookups.Columns.Add("wantsReason", typeof(bool));

            if (surface != null)
            {
                lblSurfaceLookups.Text = surface.name;
                List<int> categories = new List<int>();
                foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive", surface.recId + ",1", "sequence", "pal_", false))
                {
                    if (field.lookupCategory <= 0 || categories.Contains(field.lookupCategory)) continue;
                    categories.Add(field.lookupCategory);

                    foreach (oSurfaceLookupCategory category in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "recId", field.lookupCategory.ToString(), "", "pal_", false))
                        foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,isActive", category.recId + ",1", "sequence", "pal_", false))
                            lookups.Rows.Add(category.lookupCategory, lookup.display, lookup.wantsReason);
                }
            }

            gvSurfaceLookups.DataSource = lookups;
            gvSurfaceLookups.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
