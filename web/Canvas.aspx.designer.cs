public partial class Canvas
{
    protected global::System.Web.UI.WebControls.PlaceHolder phModule;
    protected global::System.Web.UI.WebControls.PlaceHolder plcChildAppSub;
}
