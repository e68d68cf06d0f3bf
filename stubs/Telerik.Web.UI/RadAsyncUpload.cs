// Stand-in for Telerik.Web.UI.RadAsyncUpload, written from its callers (surface_form.5/.14, surfacenotes):
// a file input; on postback UploadedFiles holds each file really posted under its name, and FileUploaded
// is raised once for each of them.
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// Renders a plain file input and takes its files from the page's own multipart postback,
    /// setting the form's enctype itself, then raises FileUploaded once for each posted file. The
    /// real Telerik control instead sends files in the background to a temporary folder before the
    /// postback, and it can reject files by extension or size. This stub makes no such checks.
    /// </summary>
    public class RadAsyncUpload : WebControl, IPostBackDataHandler
    {
        private UploadedFileCollection uploadedFiles;

        public RadAsyncUpload() : base(HtmlTextWriterTag.Input) { }

        public event FileUploadedEventHandler FileUploaded;

        /// <summary>The files posted under this control's name in the current request.</summary>
        public UploadedFileCollection UploadedFiles
        {
            get
            {
                if (uploadedFiles == null)
                {
                    uploadedFiles = new UploadedFileCollection();
                    HttpContext context = HttpContext.Current;
                    if (context != null && context.Request.HttpMethod == "POST")
                    {
                        HttpFileCollection files = context.Request.Files;
                        for (int i = 0; i < files.Count; i++)
                            if (files.GetKey(i) == UniqueID && !string.IsNullOrEmpty(files[i].FileName))
                                uploadedFiles.Add(new UploadedFile(files[i]));
                    }
                }
                return uploadedFiles;
            }
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
                if (Page.Form != null) Page.Form.Enctype = "multipart/form-data";
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute("multiple", "multiple");
            base.AddAttributesToRender(writer);
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            return UploadedFiles.Count > 0;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            if (FileUploaded == null) return;
            foreach (UploadedFile file in UploadedFiles)
                FileUploaded(this, new FileUploadedEventArgs(file));
        }
    }

    /// <summary>The files of a RadAsyncUpload, in the order they were posted.</summary>
    public class UploadedFileCollection : IEnumerable
    {
        private readonly ArrayList files = new ArrayList();

        internal void Add(UploadedFile file)
        {
            files.Add(file);
        }

        public int Count
        {
            get { return files.Count; }
        }

        public void Clear()
        {
            files.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return files.GetEnumerator();
        }
    }
}
