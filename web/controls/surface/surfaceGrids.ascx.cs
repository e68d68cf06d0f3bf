using System;
using System.Reflection;
using System.Web.UI;

using framework_business;
using framework_library;

/// <summary>The grid options of the current surface; the form puts the surface in Session["surface"] before it reloads this control.</summary>
public partial class controls_surface_surfaceGrids : UserControl
{
    public void ReloadControl()
    {
        try
        {
            oSurface surface = Session["surface"] as oSurface;
            lblSurfaceGrids.Text = surface != null ? surface.name : "";
            dvSurfaceGrids.DataSource = surface != null
                ? xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", surface.recId.ToString(), "", "pal_", false)
                : new System.Collections.ArrayList();
            dvSurfaceGrids.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceGrids:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
