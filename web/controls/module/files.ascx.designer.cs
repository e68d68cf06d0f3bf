public partial class controls_module_files
{
    protected global::System.Web.UI.WebControls.Repeater rptFiles;
    protected global::System.Web.UI.WebControls.Label lblNoFiles;
}
