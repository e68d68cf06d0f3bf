//------------------------------------------------------------------------------
// The controls of ~/controls/surface/surface_view.ascx that the code of controls_surface_surface_view uses
// (the form's, such as pnlSurfaceForm and pnlSurfaceCompare, it has from controls_surface_surface_form).
//------------------------------------------------------------------------------

public partial class controls_surface_surface_view
{
    protected global::System.Web.UI.WebControls.LinkButton btnViewEdit;
    protected global::System.Web.UI.WebControls.LinkButton lnkCompareView;
    protected global::System.Web.UI.WebControls.LinkButton lnkGridView;
    protected global::System.Web.UI.WebControls.Literal litSurfaceView;
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceView;
}
