public partial class controls_module_search
{
    protected global::System.Web.UI.WebControls.TextBox txbSearch;
    protected global::System.Web.UI.WebControls.Label lblSearchResults;
    protected global::System.Web.UI.WebControls.Label lblPageCount;
    protected global::System.Web.UI.WebControls.Label lblProductCount;
    protected global::System.Web.UI.WebControls.Repeater rptPageResults;
    protected global::System.Web.UI.WebControls.Repeater rptProductResults;
}
