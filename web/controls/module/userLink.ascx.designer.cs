public partial class controls_module_userLink
{
    protected global::System.Web.UI.UpdatePanel upUserLink;
    protected global::System.Web.UI.WebControls.Repeater rptUserLinks;
    protected global::System.Web.UI.WebControls.Label lblNoUserLink;
    protected global::System.Web.UI.WebControls.DropDownList ddUsers;
}
