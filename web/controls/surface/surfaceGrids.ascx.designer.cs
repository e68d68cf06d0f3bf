public partial class controls_surface_surfaceGrids
{
    protected global::System.Web.UI.WebControls.Label lblSurfaceGrids;
    protected global::System.Web.UI.WebControls.DropDownList ddEditType;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowEdit;
    protected global::System.Web.UI.WebControls.DropDownList ddEditAccess;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowView;
    protected global::System.Web.UI.WebControls.DropDownList ddViewAccess;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowRemove;
    protected global::System.Web.UI.WebControls.DropDownList ddRemoveAccess;
    protected global::System.Web.UI.WebControls.CheckBox chkAllowClone;
    protected global::System.Web.UI.WebControls.DropDownList ddCloneAccess;
    protected global::System.Web.UI.WebControls.CheckBox chkShowAggregate;
    protected global::System.Web.UI.WebControls.CheckBoxList cblAggregates;
}
