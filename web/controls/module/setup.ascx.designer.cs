public partial class controls_module_setup
{
    protected global::System.Web.UI.WebControls.Panel general;
    protected global::System.Web.UI.WebControls.Label lblCode;
    protected global::System.Web.UI.WebControls.Panel licence;
    protected global::System.Web.UI.WebControls.Label lblLicenceKey;
    protected global::System.Web.UI.WebControls.Panel vat;
    protected global::System.Web.UI.WebControls.Label lblVatRate;
    protected global::System.Web.UI.WebControls.Label lblVatRegistered;
}
