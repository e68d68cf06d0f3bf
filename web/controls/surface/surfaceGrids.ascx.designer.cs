public partial class controls_surface_surfaceGrids
{
    protected global::System.Web.UI.WebControls.Label lblSurfaceGrids;
    protected global::System.Web.UI.WebControls.DetailsView dvSurfaceGrids;
}
