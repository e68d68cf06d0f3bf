/*
 * Renders the notes and attachments shown in a surface form's note and attachment fields, and
 * handles the buttons, uploads and modals that add to them. BindSurfaceNotes and
 * BindSurfaceAttachments load the current surface app's active fields and find each field's
 * placeholder by its name plus a suffix. They hand each placeholder to BindNotes or
 * BindAttachments, which query the stored records and write HTML into the placeholder's InnerHtml.
 * Click handlers put the chosen field name into hidden fields and open client-side modals through
 * startup scripts; the upload handlers read those hidden fields back, save the file under a folder
 * keyed by the surface item, and record it through xData. A note created by the first note
 * attachment is kept in ViewState["newNote"], so later uploads and btnSaveNote_Click reuse it
 * instead of creating another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Configuration;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using framework_business;
using framework_library;
using Telerik.Web.UI;

public partial class controls_surface_surface_form : ISurfaceBase
{
    #region Method: bindSurfaceNotes(itemId)
    /// <summary>
    /// Get specific Surface Notes
    /// </summary>
    /// <param name="itemId">int containing item we're looking for</param>
    private void BindSurfaceNotes(int itemId,Boolean isView)
    {
        // Any failure is logged through exception.HandleException with the session user and
        // followed by a redirect to /error; passing false to Response.Redirect lets the request
        // finish instead of aborting the thread.
        try
        {
            // Field names and values are paired by position in the two comma-separated lists, so
            // for surface recId 7 this asks for surfaceId 7, isActive 1 and surfaceFieldTypeId
            // equal to the Notes enum value, ordered by sequence.
            ArrayList aFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId",
                             SurfaceApp.recId.ToString() + ",1," + ((int)framework_library.enums.eSurfaceFieldType.Notes).ToString(), "sequence", "pal_", false);
            foreach (oSurfaceField field in aFields)
            {
                // Edit mode looks for a placeholder named after the field plus fNotes, and view
                // mode for the field plus vNotes; a field named Budget uses BudgetfNotes or
                // BudgetvNotes.
                if (isView==false)
                {
                    var parentControl = (System.Web.UI.HtmlControls.HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "fNotes");
                    // A field whose placeholder is not on the rendered form is skipped, so only
                    // that field stays empty and the loop goes on to the next one.
                    if (parentControl == null) { continue; }
                    BindNotes(itemId, parentControl, field.surfaceFieldName);
                }
                else
                {
                    var parentControl = (System.Web.UI.HtmlControls.HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "vNotes");
                    if (parentControl == null) { continue; }
                    BindNotes(itemId, parentControl, field.surfaceFieldName);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
            return;
        }
    }
    #endregion

    #region Method: bindSurfaceAttachments(itemId)
    /// <summary>
    /// Get specific Surface Attachments
    /// </summary>
    /// <param name="itemId">int containing item we're looking for</param>
    private void BindSurfaceAttachments(int itemId,Boolean isView)
    {
        try
        {
            // This is the same lookup as the notes binding, filtered to the Attachments field
            // type; the sequence order decides the order in which placeholders are filled.
            ArrayList aFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId",
                              SurfaceApp.recId.ToString() + ",1," + ((int)framework_library.enums.eSurfaceFieldType.Attachments).ToString(), "sequence", "pal_", false);
            foreach (oSurfaceField field in aFields)
            {
                // Placeholders follow the notes naming, with fAttachments in edit mode and
                // vAttachments in view mode.
                if (isView == false)
                {
                    var parentControl = (System.Web.UI.HtmlControls.HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "fAttachments");
                    if (parentControl == null) { continue; }
                    BindAttachments(itemId, parentControl, field.surfaceFieldName);
                }
                else
                {
                    var parentControl = (System.Web.UI.HtmlControls.HtmlGenericControl)pnlSurfaceForm.FindControl(field.surfaceFieldName + "vAttachments");
                    if (parentControl == null) { continue; }
                    BindAttachments(itemId, parentControl, field.surfaceFieldName);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
            return;
        }
    }

    /// <summary>
    /// Returns the image source for a list icon. It is a base64 PNG data URI built from the icon
    /// Windows associates with the file at the given physical path, or /images/doc.png when no icon
    /// can be read.
    /// </summary>
    private string GetFileTypeImage(string fileLocation)
    {
        string Imagine="/images/doc.png";

        // Any failure, such as a path that does not exist on disk, is swallowed, so the default
        // icon is returned and the surrounding list still renders.
        try
        {
            Icon sysicon = Icon.ExtractAssociatedIcon(fileLocation);
            if (sysicon != null)
            {
                var image = sysicon.ToBitmap();
                byte[] imageBytes = new byte[0];
                using (MemoryStream stream = new MemoryStream())
                {
                    // The icon is encoded as PNG so it matches the data:image/png prefix;
                    // MemoryStream.ToArray still returns the written bytes after Close, so closing
                    // first loses nothing.
                    image.Save(stream, ImageFormat.Png);
                    stream.Close();
                    imageBytes = stream.ToArray();
                }
                string imageURL = Convert.ToBase64String(imageBytes);
                // The resulting string is placed unchanged in the src attribute of the 20px icon
                // that BindAttachments and BindNotes emit.
                Imagine= string.Format("data:image/png;base64,{0}", imageURL);
                image.Dispose(); sysicon.Dispose();
            } 
        }
        catch
        { 
        }
        return Imagine; 
    }

    /// <summary>
    /// Main goal here to bind attachments for surface item
    /// </summary>
    /// <param name="itemId">int containing item we're looking for</param>
    /// <param name="parentControl">HtmlGenericControl to build out</param>
    /// <param name="fieldName">string for the surface field name, that leverages the control being worked with</param>
    private void BindAttachments(int itemId, HtmlGenericControl parentControl, string fieldName)
    {
        try
        {
            handler.ReturnSetup(false);
            StringBuilder sbCat = new StringBuilder();
            // This loads attachments for this surface item and field, newest first. Because
            // moduleId must be the Surface module, files attached to notes, which are saved under
            // the Notes module, are not listed here.
            ArrayList aList = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId,fieldName", 
                                                               ((int)enums.eModule.Surface).ToString() + "," + itemId.ToString() + "," + fieldName, "dateSaved DESC", "pal_", false);
            // The list-group wrapper is opened and closed only when there is at least one
            // attachment, so a field with none gets an empty string as its InnerHtml.
            if (aList.Count > 0) sbCat.AppendLine("<div class=\"list-group\">");
            foreach (oAttachment attachment in aList)
            {
                string fromUser = "";
                // Only the first matching user record supplies the name; if the saving user is not
                // found, fromUser stays empty and the caption starts with a space and a dash.
                foreach (ovUserShared user in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", attachment.userIdSaved.ToString(),
                                                                   "", "pal_", false))
                {
                    fromUser = user.name; break;
                }
                // fromDate, shaped like (name - date), is used only as the caption of the image
                // preview modal.
                string fromDate = "(" + fromUser + " - " + utils.fixDate(attachment.dateSaved) + ")";
                string sLink = "";
                string sFileSrc = "";
                string sSourcePath = "";

                // Attachments with typeId 2 link straight to the file and open in a new tab; every
                // other type opens through the image-preview modal.
                if (attachment.typeId == 2)
                {
                    // The /file/ subfolder is tried first. If nothing is there, the item folder
                    // itself is used and /file is removed from the URL to match, so
                    // upload/surface/42/file/x.pdf becomes upload/surface/42/x.pdf.
                    sFileSrc = Server.MapPath("~/upload/" + attachment.folderName + "/file/" + attachment.fileName);
                    sSourcePath= attachment.sourcePath + "/upload/" + attachment.folderName + "/file/" + attachment.fileName;
                    if (!System.IO.File.Exists(sFileSrc))
                    {
                        sFileSrc = Server.MapPath("~/upload/" + attachment.folderName + "/" + attachment.fileName);
                        sSourcePath = sSourcePath.Replace("/file","");
                    }
                    // Stored values are HTML-encoded before they go into the href and link text;
                    // the icon src comes from GetFileTypeImage and is inserted as returned.
                    sLink = "<a class=\"list-group-item\" href=\"" + HttpUtility.HtmlEncode(sSourcePath)  + "\" target=\"_blank\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(sFileSrc) + "\" />" + HttpUtility.HtmlEncode(attachment.display) + "</a>";
                }
                else
                {
                    // Image attachments point at the /image/ copy written at upload time, and the
                    // modal takes its title, caption and picture URL from the data- attributes.
                    sFileSrc = Server.MapPath("~/upload/" + attachment.folderName + "/image/" + attachment.fileName);
                    sSourcePath = attachment.sourcePath + "/upload/" + attachment.folderName + "/image/" + attachment.fileName;
                    sLink = "<a class=\"palette-preview list-group-item\" href=\"#\" data-toggle=\"modal\" data-title=\"" + HttpUtility.HtmlEncode(attachment.display) +
                            "\" data-caption=\"" + HttpUtility.HtmlEncode(fromDate) +
                            "\" data-target=\"#image-preview\" data-image=\"" + HttpUtility.HtmlEncode(sSourcePath) + "\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(sFileSrc) + "\" />" + HttpUtility.HtmlEncode(attachment.display) +"</a>";
                }

                sbCat.AppendLine(sLink);
            }
            if (aList.Count > 0) sbCat.AppendLine("</div>");
            // InnerHtml is replaced, not appended to, so calling this again after an upload
            // redraws the whole list.
            parentControl.InnerHtml = sbCat.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
            return;
        }

    }

    /// <summary>
    /// Main goal here to bind notes for surface item
    /// </summary>
    /// <param name="itemId">int containing item we're looking for</param>
    /// <param name="parentControl">HtmlGenericControl to build out</param>
    /// <param name="fieldName">string for the surface field name whose notes are bound</param>
    private void BindNotes(int itemId, HtmlGenericControl parentControl, string fieldName)
    {
        try
        {
            //wipe out first
            parentControl.InnerHtml = "";
            // Notes are copied into a new list before sorting; the query itself gives no order, so
            // the sort by dateSaved below is what puts the newest note first.
            var aList = new ArrayList();

            // Only General-type notes for this surface item and field are loaded, using the same
            // comma-paired criteria as the other queries.
            foreach (oNote o in xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "moduleId,entityId,typeId,fieldName", ((int)enums.eModule.Surface).ToString() + "," + itemId.ToString() + "," + ((int)framework_library.enums.eNoteType.General).ToString() + "," + fieldName, "", "pal_", false)) aList.Add(o);

            // With no notes the method returns after the wipe above, so the placeholder is left
            // empty rather than keeping older markup.
            if (aList == null || aList.Count <= 0)
            {
                return;
            }
            var notes = aList.OfType<oNote>().OrderByDescending(n => n.dateSaved).ToArray();

            StringBuilder sbNotes = new StringBuilder();
            // Only the first note, which is the newest, is rendered expanded with collapse in; the
            // rest start collapsed.
            Boolean first = true;
            foreach (oNote note in notes)
            {
                // Ids are built from the note's recId, so for note 15 the toggle anchor's href
                // #tog15 and the collapse div's id tog15 pair up.
                sbNotes.Append("<div style=\"margin-bottom:5px\" class=\"panel panel-success\" runat=\"server\" id=\"divfNote" +note.recId+ "\" > ");
                sbNotes.AppendLine("<div style=\"padding:0px 0px 0px 5px\" class=\"panel-heading\">");
                 sbNotes.AppendLine(HttpUtility.HtmlEncode(note.title));
                sbNotes.AppendLine("<a role=\"button\" data-toggle=\"collapse\" class=\"pull-right\" data-parent=\"#accordion\" ");
                sbNotes.AppendLine (" href=\"#tog" + note.recId + "\" aria-expanded=\"true\" aria-controls=\"tog" + note.recId + "\">");
                sbNotes.AppendLine("<span class=\"glyphicon glyphicon-resize-vertical\" aria-hidden=\"true\"></span>");
                sbNotes.AppendLine("</a>");

                sbNotes.AppendLine("</div>");
                if (first) { sbNotes.AppendLine("<div id=\"tog" + note.recId + "\" class=\"panel-collapse collapse in\" role=\"tabpanel\" aria-labelledby=\"headingOne\">"); first = false; }
                else sbNotes.AppendLine("<div id=\"tog" + note.recId + "\" class=\"panel-collapse collapse\" role=\"tabpanel\" aria-labelledby=\"headingOne\">");

                sbNotes.AppendLine("<div class=\"panel-body\">");
                sbNotes.AppendLine("<div class=\"row\">");
                sbNotes.AppendLine("<div class=\"col-md-12\">");
                sbNotes.AppendLine("<div class=\"form-horizontal\">");
                sbNotes.AppendLine("<div class=\"row\">");
                // custom note
                if (note.customValue != string.Empty)
                {
                    sbNotes.AppendLine("<div style=\"padding:0px 0px 0px 10px\">");
                    foreach (oNoteType type in xData.GetTypedByCriteriaSpecific("recId", typeof(oNoteType), "recId", note.typeId.ToString(), "", "pal_", false))
                        sbNotes.AppendLine("<b>" + HttpUtility.HtmlEncode(type.customItem) + ": ");
                    sbNotes.AppendLine(HttpUtility.HtmlEncode(note.customValue) + "</b></div>");
                }
                sbNotes.AppendLine("<div style=\"padding:0px 0px 0px 10px\">" + HttpUtility.HtmlEncode(note.caption) + "</div>");

                // Files on a note are stored under the Notes module with the note's recId as
                // entityId, which is how radUploadNotes_FileUploaded saves them; they are not
                // filtered by field name.
                ArrayList aListAttach = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId", 
                                                                   ((int)enums.eModule.Notes).ToString() + "," + note.recId.ToString(), "", "pal_", false);
                if (aListAttach.Count > 0) sbNotes.AppendLine("<div class=\"list-group\">");

                foreach (oAttachment attachment in aListAttach)
                {
                    string fromUser = "";
                    foreach (ovUserShared user in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", attachment.userIdSaved.ToString(),
                                                                       "", "pal_", false))
                    {
                        fromUser = user.name; break;
                    }
                    string fromDate = "(" + fromUser + " - " + utils.fixDate(attachment.dateSaved) + ")";
                    string sLink = "";
                    string sFileSrc = "";
                    string sSourcePath = "";
                    // Links are built exactly as in BindAttachments, including the fallback from
                    // the /file/ subfolder to the item folder.
                    if (attachment.typeId == 2)
                    {
                        sFileSrc = Server.MapPath("~/upload/" + attachment.folderName + "/file/" + attachment.fileName);
                        sSourcePath = attachment.sourcePath + "/upload/" + attachment.folderName + "/file/" + attachment.fileName;
                        if (!System.IO.File.Exists(sFileSrc))
                        {
                            sFileSrc = Server.MapPath("~/upload/" + attachment.folderName + "/" + attachment.fileName);
                            sSourcePath = sSourcePath.Replace("/file", "");
                        }
                        sLink = "<a class=\"list-group-item\" href=\"" + HttpUtility.HtmlEncode(sSourcePath) + "\" target=\"_blank\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(sFileSrc) + "\" />" + HttpUtility.HtmlEncode(attachment.display) + "</a>";
                    }
                    else
                    {
                        sFileSrc = Server.MapPath("~/upload/" + attachment.folderName + "/image/" + attachment.fileName);
                        sSourcePath = attachment.sourcePath + "/upload/" + attachment.folderName + "/image/" + attachment.fileName;
                        sLink = "<a class=\"palette-preview list-group-item\" href=\"#\" data-toggle=\"modal\" data-title=\"" + HttpUtility.HtmlEncode(attachment.display) +
                                "\" data-caption=\"" + HttpUtility.HtmlEncode(fromDate) +
                                "\" data-target=\"#image-preview\" data-image=\"" + HttpUtility.HtmlEncode(sSourcePath) + "\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(sFileSrc) + "\" />" + HttpUtility.HtmlEncode(attachment.display) + "</a>";
                    }
                    sbNotes.AppendLine(sLink);
                }
                if (aListAttach.Count > 0) sbNotes.AppendLine("</div>");


                // These seven closing tags match the seven divs still open for this note: the
                // panel, collapse, panel-body, row, col-md-12, form-horizontal and inner row.
                sbNotes.AppendLine("</div>");
                sbNotes.AppendLine("</div>");
                sbNotes.AppendLine("</div>");
                sbNotes.AppendLine("</div>");
                sbNotes.AppendLine("</div>");
                sbNotes.AppendLine("</div>");
                sbNotes.AppendLine("</div>");
            }
            // All notes are written at once after the loop, so an exception part way through
            // leaves the placeholder empty from the wipe at the start.
            parentControl.InnerHtml = sbNotes.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
            return;
        }

    }
    #endregion

    /// <summary>
    /// Opens the notes modal for one field of a surface item. The LinkButton's CommandArgument
    /// carries the item id, and its ID carries the field id after the lnkNote_ prefix.
    /// </summary>
    protected void btnNotes_Click(object sender, EventArgs e)
    {
        if (SurfaceApp != null)
        {
            oSurfaceFieldData aData = new oSurfaceFieldData();
            int itemId = 0;
            int fieldId = 0;
            string lName = "lnkNote_";
            if (sender.GetType() == typeof(LinkButton))
            {
                int.TryParse(((LinkButton)sender).CommandArgument, out itemId);
                // For an ID of lnkNote_12, the text after the eight-character prefix is 12, so
                // fieldId becomes 12; text that is not a number leaves it at 0.
                int.TryParse(((LinkButton)sender).ID.Substring(lName.Length), out fieldId);
            }
            // When the button carries no item id, the item currently open on the form is used; if
            // there is neither, nothing is reloaded or shown.
            if (itemId == 0 && SurfaceAppItemId > 0) itemId = SurfaceAppItemId;
            // get/create field
            if (aData.surfaceFieldID == 0)
            {
                aData.surfaceFieldID = fieldId;
                aData.surfaceItemId = itemId;
                aData.surfaceId = SurfaceApp.recId;
            }
            if (itemId > 0)
            {
                // The notes control is held as dynamic, so ReloadControl is bound at run time;
                // whatever control has that ID must offer ReloadControl taking oSurfaceFieldData.
                dynamic notesControl = FindControl("notes");
                if (notesControl != null)
                {
                    notesControl.ReloadControl(aData);
                    // The modal id is modNotes followed by SurfaceApp.name, so the markup must
                    // give the modal exactly that id for the script to open it.
                    ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myNotesModal", "$('#modNotes" + SurfaceApp.name + "').modal();", true);
                }
            }
        }
    }

    protected void btnAttachments_Click(object sender, EventArgs e)
    {
        if (SurfaceApp != null)
        {
            int itemId = 0;
            string fieldName = string.Empty;
            if (sender.GetType() == typeof(LinkButton))
            {
                int.TryParse(((LinkButton)sender).CommandArgument, out itemId);
                // The whole button ID is stored as the field name, without stripping any prefix.
                fieldName = ((LinkButton)sender).ID;
            }
            if (itemId == 0 && SurfaceAppItemId > 0) itemId = SurfaceAppItemId;
            if (itemId > 0)
            {
                // The module, item and field are put in Session before ReloadControl is called, so
                // they are in place during that call.
                Session["moduleId"] = ((int)enums.eModule.Surface);
                Session["entityId"] = itemId;
                Session["fieldNameFile"] = fieldName;
                ((IControlBase)FindControl("files")).ReloadControl();
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myModalFiles", "$('#modFiles" + SurfaceApp.name + "').modal();", true);
            }
        }
    }

    /// <summary>
    /// Stores the clicked button's ID in hfFieldNameFile, which radUpload_FileUploaded later reads
    /// to tag the upload, then opens the add-file modal.
    /// </summary>
    protected void btnfAddFile_Click(object sender, EventArgs e)
    {
        var fieldName = ((LinkButton)sender).ID;
        hfFieldNameFile.Value = fieldName;
        // get around modal background scrollbar
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfFileModalScroll", " $(\"#modChildApp\").scrollTop(0);", true);
        // Each script uses its own key because RegisterStartupScript keeps only one script per
        // type and key; both modal containers are scrolled to the top before the add-file modal
        // opens.
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfFileModalScrollSub", " $(\"#modChildAppSub\").scrollTop(0);", true);

        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfFileModal", "$('#modAddFile" + SurfaceApp.name + "').modal();", true);
        // Updating upAddFile sends the new hidden-field value back with the partial response, so
        // it is present when the upload posts.
        this.upAddFile.Update();
    }
    /// <summary>
    /// Clears the note editor and custom label, hides the custom section, and records the field in
    /// hfFieldNameNote before opening the note modal, so a new note never starts with text from the
    /// previous one.
    /// </summary>
    protected void btnfAddNotes_Click(object sender, EventArgs e)
    {
        lblNoteTypeCustom.Text = string.Empty;
        divNoteCustom.Visible = false;
        radNewNote.Content = "";
        var fieldName = ((LinkButton)sender).ID;
        hfFieldNameNote.Value = fieldName;
        // get around modal background scrollbar
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfNoteModalScroll", " $(\"#modChildApp\").scrollTop(0);", true);
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfNoteModalScrollSub", " $(\"#modChildAppSub\").scrollTop(0);", true);

        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfNoteModal", "$('#modAddNote" + SurfaceApp.name + "').modal();", true);

        this.upAddNote.Update();
    }

    #region Page Event: radUpload_FileUploaded()
    /// <summary>       
    /// radUpload_FileUploaded Event to commit a saved file to the database
    /// </summary>
    protected void radUpload_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        oAttachment attachment = new oAttachment();
        try
        {
            oUser u = new oUser();
            // Without a user in the session the upload is refused with a browser alert and nothing
            // is saved.
            if (utils.verifySession("user")) u = (oUser)Session["user"];
            else
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }
            // An item that has not been saved yet is saved first, so the attachment has an entity
            // id; if that save fails, the upload ends without storing the file.
            if (SurfaceAppItemId == 0 && !PerformSave(false, false, false)) return;
            int eId = SurfaceAppItemId;
            attachment.entityId = eId;
            attachment.fieldName = this.hfFieldNameFile.Value;
            attachment.moduleId = ((int)enums.eModule.Surface);
            attachment.isActive = true;
            // Content types that start with image, such as image/png, are stored as Image
            // attachments; anything else, such as application/pdf, is stored as File.
            attachment.typeId = e.File.ContentType.StartsWith("image") ? (int)enums.eAttachmentType.Image : (int)enums.eAttachmentType.File;
            string folder = "surface/";
            // Files go under upload/surface/ followed by the item id, for example
            // upload/surface/42 for item 42.
            folder = folder + eId.ToString();
            attachment.folderName = folder;
            int userId = u.recId;
            if (attachment.recId > 0)
            {
                attachment.userIdUpdated = userId;
                attachment.dateUpdated = DateTime.Now;
            }
            else
            {
                attachment.userIdSaved = userId;
                attachment.dateSaved = DateTime.Now;

            }
            attachment.display = Path.GetFileNameWithoutExtension(e.File.FileName);
            // The stored name is the entity id, an underscore, a random string from
            // utils.RandomString(9, true) and the original extension, so report.pdf on item 42
            // becomes 42_, then the random part, then .pdf; the original name without extension is
            // kept in display.
            attachment.fileName = attachment.entityId + "_" + utils.RandomString(9, true) + Path.GetExtension(e.File.FileName);
            string filePath = Server.MapPath("~/upload/" + attachment.folderName + "/image/");
            string thumbPath = Server.MapPath("~/upload/" + attachment.folderName + "/thumb/");
            string tempPath = Server.MapPath("~/upload/" + attachment.folderName + "/temp/");
            string filePathNonImage = Server.MapPath("~/upload/" + attachment.folderName + "/file/");
            // All four subfolders are created up front whatever the file type, so the saves and
            // resizes below never meet a missing folder.
            utils.validateFolder(filePath);// make sure folders exist
            utils.validateFolder(thumbPath);
            utils.validateFolder(tempPath);
            utils.validateFolder(filePathNonImage);
            // sourcePath takes the WebAddy app setting, which the bind methods put in front of
            // /upload/ to build the links.
            attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];

            if (attachment.typeId == (int)enums.eAttachmentType.Image)
            {
                // The image is saved to temp first; a cropped thumbnail and a resized copy are
                // then each made from that temp file into thumb and image, and the lists link to
                // the image copy.
                e.File.SaveAs(tempPath + attachment.fileName);
                utils.ResizeCropImagePrecise(tempPath + attachment.fileName, thumbPath, attachment.fileName, 383, 264, false);
                utils.ResizeImage(tempPath + attachment.fileName, filePath, attachment.fileName, 400, true, true);
            }
            else
            {
                e.File.SaveAs(filePathNonImage + attachment.fileName);
            }
            if (attachment.recId > 0)
            {
                xData.UpdateTyped("recId", attachment.recId.ToString(), typeof(oAttachment), attachment, "pal_", false);
                utils.disposeSession("Attachment");
            }
            else
            {
                // A new record gets its recId from SaveTyped; the update branch applies only when
                // recId is already set.
                attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), attachment, "pal_", false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
            return;
        }
    }
    #endregion


    #region Page Event: btnCloseFileModal_Click()
    /// <summary>
    /// Event to close modal, and hide item attachment panel if visible
    /// </summary>
    /// <param name="sender">object containing event sender</param>
    /// <param name="e">EventArgs containing event arguments</param>
    protected void btnCloseFileModal_Click(object sender, EventArgs e)
    {
        // Nothing is refreshed for an item that has not been saved; otherwise the edit-mode
        // attachment lists are rebuilt and forcePostBack is called with the form panel's client
        // id.
        if (SurfaceAppItemId != 0)
        {
            // refresh attachments
            BindSurfaceAttachments(SurfaceAppItemId,false);
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "forceFileRefresh", "forcePostBack('" + pnlSurfaceForm.ClientID + "');", true);

        }
    }
    #endregion

    protected void radUploadNotes_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        oAttachment attachment = new oAttachment();
        try
        {
            oUser u = new oUser();
            if (utils.verifySession("user")) u = (oUser)Session["user"];
            else
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }
            // is this the first attachment?
            oNote note = new oNote();
            // The first file for a new note creates and saves the note and keeps it in
            // ViewState["newNote"]; later uploads in the same postback chain reuse it, so all the
            // files attach to one note.
            if (this.ViewState["newNote"] == null)
            {
                if (SurfaceAppItemId == 0 && !PerformSave(false, false, false)) return;
                int eId = SurfaceAppItemId;

                //save new note
                note.caption = radNewNote.Content;
                note.dateSaved = DateTime.Now;
                note.entityId = eId;
                note.fieldName = this.hfFieldNameNote.Value;
                note.isActive = true;
                note.moduleId = ((int)enums.eModule.Surface);
                note.title = u.name + " (" + utils.fixDate(DateTime.Now) + ")";
                note.typeId = (int)framework_library.enums.eNoteType.General;
                note.userIdSaved = u.recId;
                // The custom value is the dropdown's selected text, taken only when an item is
                // selected.
                if (this.ddNoteCustom.SelectedItem != null) note.customValue = this.ddNoteCustom.SelectedItem.Text;
                note.recId = xData.SaveTyped("recId", typeof(oNote), note, "pal_", false);
                this.ViewState["newNote"] = note;
            }
            else
            {
                note = (oNote)this.ViewState["newNote"];
            }

            // Note files use the note's recId as entityId and the Notes module, which is the
            // pairing BindNotes queries for.
            attachment.entityId = note.recId;
            attachment.fieldName = this.hfFieldNameNote.Value;
            attachment.moduleId = ((int)enums.eModule.Notes);
            attachment.isActive = true;
            attachment.typeId = e.File.ContentType.StartsWith("image") ? (int)enums.eAttachmentType.Image : (int)enums.eAttachmentType.File;
            string folder = "surface/";
            // The folder still uses the surface item's recId, so note files share upload/surface/
            // and the item id with the field attachments.
            folder = folder + SurfaceAppItem.recId.ToString();
            attachment.folderName = folder;
            int userId = u.recId;
            if (attachment.recId > 0)
            {
                attachment.userIdUpdated = userId;
                attachment.dateUpdated = DateTime.Now;
            }
            else
            {
                attachment.userIdSaved = userId;
                attachment.dateSaved = DateTime.Now;

            }
            attachment.display = Path.GetFileNameWithoutExtension(e.File.FileName);
            attachment.fileName = attachment.entityId + "_" + utils.RandomString(9, true) + Path.GetExtension(e.File.FileName);
            string filePath = Server.MapPath("~/upload/" + attachment.folderName + "/image/");
            string thumbPath = Server.MapPath("~/upload/" + attachment.folderName + "/thumb/");
            string tempPath = Server.MapPath("~/upload/" + attachment.folderName + "/temp/");
            string filePathNonImage = Server.MapPath("~/upload/" + attachment.folderName + "/file/");

            utils.validateFolder(filePath);// make sure folders exist
            utils.validateFolder(thumbPath);
            utils.validateFolder(tempPath);
            utils.validateFolder(filePathNonImage);
            attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];

            if (attachment.typeId == (int)enums.eAttachmentType.Image)
            {
                e.File.SaveAs(tempPath + attachment.fileName);
                // Here the resized copy is written first and the thumbnail is cut from that copy
                // in the image folder, so the resize must run before the crop.
                utils.ResizeImage(tempPath + attachment.fileName, filePath, attachment.fileName, 400, true);
                utils.ResizeCropImagePrecise(filePath + attachment.fileName, thumbPath, attachment.fileName, 383, 264, false);
            }
            else
            {
                e.File.SaveAs(filePathNonImage + attachment.fileName);
            }
            if (attachment.recId > 0)
            {
                xData.UpdateTyped("recId", attachment.recId.ToString(), typeof(oAttachment), attachment, "pal_", false);
                utils.disposeSession("Attachment");
            }
            else
            {
                attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), attachment, "pal_", false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
            return;
        }
    }

    protected void btnCancelNote_Click(object sender, EventArgs e)
    {
        // Cancelling redraws the edit-mode notes, so a note already saved by an attachment upload
        // appears in the list.
        if (SurfaceAppItemId != 0) BindSurfaceNotes(SurfaceAppItemId,false);
    }
    #region Page Event: btnSaveNote_Click()
    /// <summary>
    /// Event to save a new item note
    /// </summary>
    /// <param name="sender">object containing event sender</param>
    /// <param name="e">EventArgs containing event arguments</param>
    protected void btnSaveNote_Click(object sender, EventArgs e)
    {
        try
        {
            oUser u = new oUser();
            if (utils.verifySession("user")) u = (oUser)Session["user"];
            else
            {
                Response.Redirect("/home", false);
                return;
            }

            // If no upload has created the note yet, it is saved here from the editor content;
            // otherwise it already exists, and clearing ViewState lets the next note start fresh.
            if (ViewState["newNote"] == null)
            {
                if (SurfaceAppItemId == 0 && !PerformSave(false, false, false)) return;
                int eId = SurfaceAppItemId;
                oNote aNote = new oNote();
                aNote.caption = radNewNote.Content;
                aNote.dateSaved = DateTime.Now;
                aNote.entityId = eId;
                aNote.isActive = true;
                aNote.moduleId = ((int)enums.eModule.Surface);
                aNote.title = u.name + " (" + utils.fixDate(DateTime.Now) + ")";
                aNote.fieldName = this.hfFieldNameNote.Value;
                aNote.typeId = (int)framework_library.enums.eNoteType.General;
                aNote.userIdSaved = u.recId;
                aNote.recId = xData.SaveTyped("recId", typeof(oNote), aNote, "pal_", false);
            }
            else
            {
                ViewState["newNote"] = null;
            }
            // Notes are rebound in edit mode, and forcePostBack is called with the form panel's
            // client id under the same key used when the file modal closes.
            BindSurfaceNotes(SurfaceAppItemId, false);
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "forceFileRefresh", "forcePostBack('" + pnlSurfaceForm.ClientID + "');", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:", MethodBase.GetCurrentMethod().Name, ex, Session["attachment"], true);
            Response.Redirect("/error", false);
            return;
        }
    }
    #endregion

    /// <summary>
    /// Shows or hides the form-design buttons and, for each field, the inline edit, add, delete and
    /// move links and the inline panel, found by prefix plus field name. Controls that are not
    /// found are skipped, and nothing happens when SurfaceApp is null.
    /// </summary>
    private void EnableInlineButtons(bool show = true)
    {
        try
        {
            if (SurfaceApp != null)
            {
                btnNewField.Visible = show;
                btnManagePicklists.Visible = show;
                btnGrid.Visible = show;
                lblPipe1.Visible = show;
                lblPipe2.Visible = show;
                btnLookCat.Visible = show;

                // Every active field is loaded regardless of type, because any field may carry
                // inline controls.
                ArrayList aFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive",
                                             SurfaceApp.recId.ToString() + ",1", "sequence", "pal_", false);
                foreach (oSurfaceField field in aFields)
                {
                    var lnkEdit = (System.Web.UI.WebControls.LinkButton)pnlSurfaceForm.FindControl("lnkInEd" + field.surfaceFieldName);
                    if (lnkEdit != null) lnkEdit.Visible = show;
                    var lnkAdd = (System.Web.UI.WebControls.LinkButton)pnlSurfaceForm.FindControl("lnkInAd" + field.surfaceFieldName);
                    if (lnkAdd != null) lnkAdd.Visible = show;
                    var lnkDel = (System.Web.UI.WebControls.LinkButton)pnlSurfaceForm.FindControl("lnkInDel" + field.surfaceFieldName);
                    if (lnkDel != null) lnkDel.Visible = show;
                    var lnkMove = (System.Web.UI.HtmlControls.HtmlAnchor)pnlSurfaceForm.FindControl("lnkInMove" + field.surfaceFieldName);
                    if (lnkMove != null) lnkMove.Visible = show;
                    var pnlInline = (System.Web.UI.WebControls.Panel)pnlSurfaceForm.FindControl("pnlInline" + field.surfaceFieldName);
                    if (pnlInline != null) pnlInline.Visible = show;
                }
                // The current app is stored in Session["InlineApp"] on every call, whether the
                // controls are being shown or hidden.
                this.Session["InlineApp"] = SurfaceApp;

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
            return;
        }
    }

}
