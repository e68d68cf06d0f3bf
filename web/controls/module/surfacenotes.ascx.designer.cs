public partial class controls_module_surfacenotes
{
    protected global::System.Web.UI.WebControls.Label lblNoteTitle;
    protected global::System.Web.UI.WebControls.Repeater rptNotes;
    protected global::System.Web.UI.WebControls.Panel pnlModal;
    protected global::Telerik.Web.UI.RadEditor radSurfaceNote;
    protected global::Telerik.Web.UI.RadAsyncUpload radUploadSurfaceNotes;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSurfaceNoteFiles;
}
