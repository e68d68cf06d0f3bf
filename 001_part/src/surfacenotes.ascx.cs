/*
 * Shows and edits the notes attached to one field of a surface item. ReloadControl stores the
 * surface, item and field ids in ViewState, then binds the newest active notes into a repeater;
 * each repeater row renders its own attachment links. The New and Edit buttons reset or load the
 * current note and open a client-side modal through a startup script. Files arriving through the
 * Telerik upload event are written to disk and saved as an attachment record held in ViewState.
 * Save then inserts or updates the note and links that pending attachment to it. Every handler
 * depends on the ids ReloadControl put in ViewState; on error each one logs and redirects to
 * /error without ending the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Collections;
using System.Text;
using System.IO;
using System.Web.UI.HtmlControls;

using framework_business;
using framework_library;
using Telerik.Web.UI;

using System.Drawing;
using System.Reflection;
using System.Drawing.Imaging;
using System.Configuration;

public partial class controls_module_surfacenotes : System.Web.UI.UserControl, ISurfaceControlBase
{
    #region public methods
    /// <summary>
    /// Entry point used by the hosting surface to set up the control; it must run before any
    /// postback event, because those events read the ids it stores in ViewState.
    /// </summary>
    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false)
    {
        try
        {
            this.SurfaceId = controlFieldData.surfaceId;
            this.SurfaceItemId = controlFieldData.surfaceItemId;

            // The last matching field record wins; if none matches, SurfaceFieldId and the title
            // keep whatever values they held before.
            foreach (oSurfaceField sField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", controlFieldData.surfaceFieldID.ToString(), "", "pal_", false))
            {
                this.SurfaceFieldId = sField.recId;
                this.lblNoteTitle.Text = sField.surfaceFieldDisplay;
            }

            // Nothing here resets the limit, so a later call with alternateView false keeps a
            // limit of 3 already stored in ViewState; when unset, RecordLimit reads as 0.
            if (alternateView) this.RecordLimit = 3;

            BindNotes();
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Passing false means the response is not ended, so the rest of the page lifecycle
            // still runs after the redirect is set.
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Left empty because notes are persisted by btnSave_Click, not through the surface save path.
    /// </summary>
    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
    }
    #endregion
    #region private methods
    /// <summary>
    /// Loads the note chosen by NoteId into the editor and lists its files; if no record matches,
    /// the editor keeps its previous content.
    /// </summary>
    private void PopulateSurfaceNote()
    {
        try
        {
            foreach (oNote nfile in xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", this.NoteId.ToString(), "", "pal_", false))
            {
                radSurfaceNote.Content = nfile.caption;

                BindAttachments(nfile.recId, divSurfaceNoteFiles);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Builds list-group markup for one note's attachments and replaces the target div's InnerHtml;
    /// with no attachments it writes an empty string, which clears any earlier list.
    /// </summary>
    private void BindAttachments(int recId, HtmlGenericControl filesDiv)
    {
        try
        {
            StringBuilder files = new StringBuilder();
            // The two criteria columns are paired with a comma-joined value string, module id
            // first and then the note's recId.
            ArrayList notefiles = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", ((int)pNums.Module.surfaceNote).ToString() + "," + recId.ToString(), "", "pal_", false);

            if (notefiles.Count > 0)
            {
                files.AppendLine("<div class=\"list-group\">");
                foreach (oAttachment nfile in notefiles)
                {
                    string user = "";
                    // Only the first matching user is used; if none matches, the name stays empty
                    // and the caption reads like "( - date)".
                    foreach (ovUserShared usr in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", nfile.userIdSaved.ToString(), "", "pal_", false))
                    {
                        user = usr.name;
                        break;
                    }

                    string userinfo = "(" + user + " - " + utils.fixDate(nfile.dateSaved) + ")";

                    string filename = "";
                    string path = "";
                    string html = "";
                    // Plain files are looked up under the file subfolder first and otherwise fall
                    // back to the item folder itself, e.g. a URL ending
                    // ".../upload/surface/7/file/3_ab.pdf" becomes
                    // ".../upload/surface/7/3_ab.pdf".
                    if (nfile.typeId == (int)pNums.AttachmentType.attachment)
                    {
                        filename = Server.MapPath("/upload/" + nfile.folderName + "/file/" + nfile.fileName);
                        path = nfile.sourcePath + "/upload/" + nfile.folderName + "/file/" + nfile.fileName;
                        if (!File.Exists(filename))
                        {
                            filename = filename.Replace("/file", "");
                            path = path.Replace("/file", "");
                        }
                        // Every value is attribute- or HTML-encoded before it is put into the
                        // markup; the link opens the file in a new tab.
                        html = ("<a class=\"list-group-item\" href=\"" + HttpUtility.HtmlAttributeEncode(path) + "\"" + " target=\"_blank\"><img  height=\"20px\" width=\"20px\" src=\"" + HttpUtility.HtmlAttributeEncode(GetFileTypeImage(path)) + "\" />" + HttpUtility.HtmlEncode(nfile.display) + "</a>");
                    }
                    else
                    {
                        // Images are not checked on disk; the link instead opens the
                        // #image-preview modal, which reads its title, caption and image URL from
                        // the data attributes.
                        filename = Server.MapPath("/upload/" + nfile.folderName + "/image/" + nfile.fileName);
                        path = nfile.sourcePath + "/upload/" + nfile.folderName + "/image/" + nfile.fileName;
                        html = ("<a class=\"palette-preview list-group-item\"" + " href=\"#\"" + " data-toggle=\"modal\"" + " data-title=\"" + HttpUtility.HtmlAttributeEncode(nfile.display) + "\"" + " data-caption=\"" + HttpUtility.HtmlAttributeEncode(userinfo) + "\"" + " data-target=\"#image-preview\"" + " data-image=\"" + HttpUtility.HtmlAttributeEncode(path) + "\"><img  height=\"20px\" width=\"20px\" src=\"" + HttpUtility.HtmlAttributeEncode(GetFileTypeImage(path)) + "\" />" + HttpUtility.HtmlEncode(nfile.display) + "</a>");
                    }

                    files.AppendLine(html);
                }
                files.AppendLine("</div>");
            }

            filesDiv.InnerHtml = files.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Returns the shell icon of the file as a PNG data URI, or "/images/doc.png" when no icon is
    /// produced.
    /// </summary>
    private string GetFileTypeImage(string fileLocation)
    {
        string base64Image = "/images/doc.png";
        try
        {
            string filename = string.Empty;
            if (fileLocation.Contains("http")) filename = Server.MapPath("~/" + new Uri(fileLocation).AbsolutePath.TrimStart('/')); else filename = Server.MapPath(fileLocation);

            // get the icon associated with the file
            var icon = System.Drawing.Icon.ExtractAssociatedIcon(filename);
            // Icon.ExtractAssociatedIcon throws for a file that does not exist; the catch then
            // logs and redirects, yet the default image path is still returned.
            if (icon != null)
            {
                var image = icon.ToBitmap();
                byte[] imageBytes;
                using (var ms = new MemoryStream())
                {
                    image.Save(ms, ImageFormat.Png);
                    // MemoryStream.ToArray still returns the written bytes after the stream is
                    // closed, so this order works.
                    ms.Close();
                    imageBytes = ms.ToArray();
                }

                string base64String = Convert.ToBase64String(imageBytes);
                base64Image = string.Format("data:image/png;base64,{0}", base64String);
                image.Dispose(); icon.Dispose();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        return base64Image;
    }

    /// <summary>
    /// Fetches at most RecordLimit notes, newest first, and keeps the table in ViewState as well as
    /// binding it to the repeater.
    /// </summary>
    private void BindNotes()
    {
        // Criteria values are positional: for item 12 and field 5 the string is "1,1,12,5",
        // meaning typeId 1, active, entityId 12, fieldName "5".
        this.SurfaceNotes = xData.GetTypedByCriteriaSpecificTableTop("recId", typeof(ovNoteDetail), "typeId,isActive,entityId,fieldName", "1,1," + this.SurfaceItemId.ToString() + "," + this.SurfaceFieldId.ToString(), "dateSaved DESC", this.RecordLimit, "pal_", false);
        rptNotes.DataSource = SurfaceNotes;
        rptNotes.DataBind();
    }
    #endregion
    #region eventss

    protected void Page_Init(object sender, EventArgs e)
    {
    }

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Clears the editor and pending uploads and sets NoteId to 0, so the next Save inserts a new
    /// note; the Attachment property is left as it is.
    /// </summary>
    protected void btnNew_Click(object sender, EventArgs e)
    {
        try
        {
            radSurfaceNote.Content = "";
            radUploadSurfaceNotes.UploadedFiles.Clear();
            this.NoteId = 0;

            // Opens the modal by finding the .modSurfaceNote element inside the div that encloses
            // pnlModal.
            ScriptManager.RegisterStartupScript(this.Page, Page.GetType(), "mySurfaceNoteModal", "$('#" + this.pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Inserts when NoteId is 0, otherwise updates the caption; either way it then links any
    /// pending attachment, rebinds the list and closes the modal.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            oUser user = new oUser();
            // Without a session user, the recId of a blank oUser is recorded as the saver.
            if (utils.verifySession("user")) user = (oUser)Session["user"];

            if (this.NoteId == 0)
            {
                // add a new note
                oNote sNote = new oNote();
                // GetHashCode on an int-backed enum returns its numeric value, so these store the
                // enum numbers.
                sNote.moduleId = pNums.Module.surface.GetHashCode();
                sNote.typeId = pNums.NoteType.noteByUser.GetHashCode();
                sNote.entityId = this.SurfaceItemId;
                sNote.title = "Surface Item Note";
                sNote.isActive = true;
                sNote.caption = radSurfaceNote.Content;
                sNote.dateSaved = DateTime.Now;
                sNote.userIdSaved = user.recId;
                // The field id is stored as text in fieldName; BindNotes filters on this value.
                sNote.fieldName = this.SurfaceFieldId.ToString();

                // Keeping the new key in NoteId means a second Save in the same modal updates this
                // note instead of inserting another.
                this.NoteId = xData.SaveTyped("recId", typeof(oNote), sNote, "pal_", false);
            }
            else
            {
                // update the note 
                foreach (oNote onote in xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "recId", this.NoteId.ToString(), "", "pal_", false))
                {
                    onote.caption = radSurfaceNote.Content;
                    onote.dateUpdated = DateTime.Now;
                    onote.userIdUpdated = user.recId;
                    xData.UpdateTyped("recId", this.NoteId.ToString(), typeof(oNote), onote, "pal_", false);
                }
            }

            // link the attachment if new note
            if (this.Attachment != null && this.Attachment.entityId == 0)
            {
                this.Attachment.entityId = this.NoteId;
                xData.UpdateTyped("recId", this.Attachment.recId.ToString(), typeof(oAttachment), this.Attachment, "pal_", false);
            }

            this.BindNotes();

            //-- close modal
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "mySurfaceNoteModalClose", "TaskFileUploadCancel(); $('#" + this.pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal('hide');$('body').removeClass('modal-open');", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only closes the modal; the editor and NoteId keep their values until New or Edit resets
    /// them.
    /// </summary>
    protected void btnCancelSurfaceNote_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "mySurfaceNoteModalClose", "TaskFileUploadCancel(); $('#" + this.pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal('toggle');", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// The LinkButton's CommandArgument carries the note id; a non-numeric value makes int.Parse
    /// throw, which ends in the error redirect.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                this.NoteId = int.Parse(((LinkButton)sender).CommandArgument);
                this.PopulateSurfaceNote();

                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "mySurfaceNoteModal", "$('#" + this.pnlModal.ClientID + "').closest('div').find('.modSurfaceNote').modal();", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("notes:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Runs for every repeater row; the two checks skip header, footer and separator rows.
    /// </summary>
    protected void rptNotes_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            if (e.Item.ItemIndex != -1) if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    Label lblNoteId = (Label)e.Item.FindControl("lblNoteId");
                    Label lblEditUser = (Label)e.Item.FindControl("lblEditUser");
                    Label lblNoteHeaderEdit = (Label)e.Item.FindControl("lblNoteHeaderEdit");

                    // The edit header appears only when the row shows an editing user's name.
                    if (lblEditUser.Text.Length > 0) lblNoteHeaderEdit.Visible = true;

                    int nId = Convert.ToInt32(lblNoteId.Text);
                    HtmlGenericControl divNoteFiles = (HtmlGenericControl)e.Item.FindControl("divSurfaceNoteFiles");
                    // Each row gets its own attachment list, so one query runs per note displayed.
                    this.BindAttachments(nId, divNoteFiles);

                }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Runs once for each uploaded file; each call replaces the pending Attachment, so only the
    /// last file in a postback gets linked by Save.
    /// </summary>
    protected void radUploadSurfaceNotes_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        // Created before the session check, so an aborted upload still leaves a fresh, unsaved
        // attachment in ViewState.
        this.Attachment = new oAttachment();
        try
        {
            oUser user = new oUser();
            if (utils.verifySession("user")) user = (oUser)Session["user"];
            else { ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true); return; }


            this.Attachment.entityId = this.NoteId;
            this.Attachment.moduleId = (int)pNums.Module.surfaceNote;
            this.Attachment.isActive = true;
            // Any content type beginning with "image" goes down the image path; everything else is
            // stored as a plain file.
            this.Attachment.typeId = (e.File.ContentType.StartsWith("image")) ? (int)pNums.AttachmentType.image : (int)pNums.AttachmentType.attachment;

            string folderName = "surface/";
            folderName += this.SurfaceItemId.ToString();

            this.Attachment.folderName = folderName;
            this.Attachment.userIdSaved = user.recId;
            this.Attachment.dateSaved = DateTime.Now;
            this.Attachment.display = Path.GetFileNameWithoutExtension(e.File.FileName);
            // Stored name is entity id, underscore, nine random characters and the original
            // extension with its dot, e.g. "0_XXXXXXXXX.pdf" for a note not yet saved.
            this.Attachment.fileName = this.Attachment.entityId + "_" + utils.RandomString(9, true) + Path.GetExtension(e.File.FileName);

            string imgPath = Server.MapPath("~/upload/" + this.Attachment.folderName + "/image/");
            string thmPath = Server.MapPath("~/upload/" + this.Attachment.folderName + "/thumb/");
            string tmpPath = Server.MapPath("~/upload/" + this.Attachment.folderName + "/temp/");
            string flePath = Server.MapPath("~/upload/" + this.Attachment.folderName + "/file/");

            // Ensures all four upload subfolders exist for this item before anything is written.
            utils.validateFolder(imgPath);
            utils.validateFolder(thmPath);
            utils.validateFolder(tmpPath);
            utils.validateFolder(flePath);

            this.Attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];

            // Images are saved to temp, resized into the image folder, and the thumbnail is cut
            // from that resized copy; this order is needed because the thumbnail reads the image
            // folder file.
            if (this.Attachment.typeId == pNums.AttachmentType.image.GetHashCode())
            {
                e.File.SaveAs(tmpPath + this.Attachment.fileName);
                utils.ResizeImage(tmpPath + this.Attachment.fileName, imgPath, this.Attachment.fileName, 400, true);
                utils.ResizeCropImagePrecise(imgPath + this.Attachment.fileName, thmPath, this.Attachment.fileName, 383, 264, false);
            }
            else
            {
                e.File.SaveAs(flePath + this.Attachment.fileName);
            }

            // Keeping the returned recId lets Save update this same attachment row when it links
            // it.
            this.Attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), this.Attachment, "pal_", false);

        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
    #region properties

    /// <summary>
    /// All state below lives in ViewState, so it survives postbacks but only for this control
    /// instance; stored objects such as oAttachment must be serializable for ViewState.
    /// </summary>
    private DataTable SurfaceNotes
    {
        get
        {
            if (ViewState["surfaceNotes"] != null) return (DataTable)ViewState["surfaceNotes"];
            else return null;
        }
        set
        {
            ViewState["surfaceNotes"] = value;
        }
    }

    private int SurfaceItemId
    {
        get
        {
            if (ViewState["noteSurfaceItemId"] != null) return (int)ViewState["noteSurfaceItemId"];
            else return 0;
        }
        set
        {
            ViewState["noteSurfaceItemId"] = value;
        }
    }

    private int SurfaceFieldId
    {
        get
        {
            if (ViewState["noteSurfaceFieldId"] != null) return Convert.ToInt32(ViewState["noteSurfaceFieldId"]);
            else return 0;
        }
        set
        {
            ViewState["noteSurfaceFieldId"] = value;
        }
    }

    private int SurfaceId
    {
        get
        {
            if (ViewState["noteSurfaceId"] != null) return Convert.ToInt32(ViewState["noteSurfaceId"]);
            else return 0;
        }
        set
        {
            ViewState["noteSurfaceId"] = value;
        }
    }

    private int NoteId
    {
        get
        {
            if (ViewState["noteId"] != null) return (int)ViewState["noteId"];
            else return 0;
        }
        set
        {
            ViewState["noteId"] = value;
        }
    }

    private int RecordLimit
    {
        get
        {
            // Reads 0 until ReloadControl sets a limit; BindNotes passes this value through as the
            // row limit.
            return ViewState["recordLimit"] == null ? 0 : (int)ViewState["recordLimit"];
        }
        set
        {
            ViewState["recordLimit"] = value;
        }
    }

    private oAttachment Attachment
    {
        get
        {
            if (ViewState["attachment"] != null) return (oAttachment)ViewState["attachment"]; else return null;
        }
        set
        {
            ViewState["attachment"] = value;
        }
    }

    #endregion
}
