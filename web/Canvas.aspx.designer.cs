public partial class Canvas
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::System.Web.UI.ScriptManager smCanvas;
    protected global::System.Web.UI.WebControls.PlaceHolder phModule;
    protected global::System.Web.UI.WebControls.PlaceHolder plcChildAppSub;
}
