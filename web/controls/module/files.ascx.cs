/*
 * Lists an item's active attachments, newest first, and builds each one's link. ReloadControl
 * queries only when both session keys are set; otherwise the list stays empty and the no-files
 * label shows in place of the repeater. FileUrl chooses the folder under ~/upload by attachment
 * type.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web.UI;

using framework_business;
using framework_library;

/// <summary>The active attachments of an item: the form names it in Session["moduleId"] and Session["entityId"].</summary>
public partial class controls_module_files : UserControl, IControlBase
{
    public void ReloadControl()
    {
        try
        {
            ArrayList files = new ArrayList();
            // If either key is missing, files stays an empty list, so binding still succeeds and
            // only lblNoFiles is visible.
            if (utils.verifySession("moduleId") && utils.verifySession("entityId"))
                files = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId,isActive",
                    Session["moduleId"] + "," + Session["entityId"] + ",1", "dateSaved DESC", "pal_", false);

            rptFiles.DataSource = files;
            rptFiles.DataBind();
            rptFiles.Visible = files.Count > 0;
            lblNoFiles.Visible = files.Count == 0;
        }
        catch (Exception ex)
        {
            exception.HandleException("files:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Redirecting with false lets the page finish its lifecycle rather than aborting the
            // thread mid-request.
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Where the upload code stored the file: ~/upload/{folder}/image/ for images, ~/upload/{folder}/file/ for the others.</summary>
    protected string FileUrl(oAttachment attachment)
    {
        string folder = attachment.typeId == (int)enums.eAttachmentType.Image ? "/image/" : "/file/";
        return ResolveUrl("~/upload/" + attachment.folderName + folder + attachment.fileName);
    }
}
