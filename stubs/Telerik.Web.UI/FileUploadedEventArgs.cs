// Stand-in for Telerik.Web.UI.FileUploadedEventArgs, written from its callers (the FileUploaded handlers of
// surface_form.14 and surfacenotes): the file that RadAsyncUpload raises its FileUploaded event for.
using System;

namespace Telerik.Web.UI
{
    public delegate void FileUploadedEventHandler(object sender, FileUploadedEventArgs e);

    public class FileUploadedEventArgs : EventArgs
    {
        public FileUploadedEventArgs(UploadedFile file)
        {
            File = file;
        }

        public UploadedFile File { get; private set; }
    }
}
