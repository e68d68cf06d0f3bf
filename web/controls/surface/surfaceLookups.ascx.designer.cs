public partial class controls_surface_surfaceLookups
{
    protected global::System.Web.UI.WebControls.Label lblSurfaceLookups;
    protected global::System.Web.UI.WebControls.GridView gvSurfaceLookups;
}
