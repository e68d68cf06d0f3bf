public partial class controls_surface_surfaceLookups
{
    protected global::System.Web.UI.WebControls.Panel pnlCategories;
    protected global::System.Web.UI.WebControls.GridView gvCategories;
    protected global::System.Web.UI.WebControls.TextBox txtCategory;
    protected global::System.Web.UI.WebControls.CheckBox chkCategoryActive;
    protected global::System.Web.UI.WebControls.Panel pnlEntries;
    protected global::System.Web.UI.WebControls.DropDownList ddCategory;
    protected global::System.Web.UI.WebControls.GridView gvSurfaceLookups;
    protected global::System.Web.UI.WebControls.TextBox txtEntry;
    protected global::System.Web.UI.WebControls.TextBox txtSequence;
    protected global::System.Web.UI.WebControls.CheckBox chkWantsReason;
    protected global::System.Web.UI.WebControls.CheckBox chkEntryActive;
}
