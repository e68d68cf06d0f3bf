public partial class controls_module_sales
{
    protected global::System.Web.UI.WebControls.Label lblContact;
    protected global::System.Web.UI.WebControls.DetailsView dvContact;
}
