public partial class controls_module_enquiry
{
    protected global::System.Web.UI.WebControls.Label lblAccount;
    protected global::System.Web.UI.WebControls.DetailsView dvAccount;
}
