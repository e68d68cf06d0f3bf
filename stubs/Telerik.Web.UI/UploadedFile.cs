// Stand-in for Telerik.Web.UI.UploadedFile, written from its callers (surface_form.5/.14, surfacenotes):
// one file posted with the form, over the HttpPostedFile that carries it.
using System.IO;
using System.Web;

namespace Telerik.Web.UI
{
    public class UploadedFile
    {
        private readonly HttpPostedFile posted;

        public UploadedFile(HttpPostedFile posted)
        {
            this.posted = posted;
        }

        /// <summary>The MIME type the browser sent with the file.</summary>
        public string ContentType
        {
            get { return posted.ContentType; }
        }

        /// <summary>The file's name on the client, without its folder.</summary>
        public string FileName
        {
            get { return Path.GetFileName(posted.FileName.Replace('\\', '/')); }
        }

        /// <summary>The extension of the file name with its leading dot (".jpg"), or "".</summary>
        public string GetExtension()
        {
            return Path.GetExtension(FileName);
        }

        /// <summary>Writes the posted bytes to the file at the path.</summary>
        public void SaveAs(string fileName)
        {
            posted.SaveAs(fileName);
        }
    }
}
