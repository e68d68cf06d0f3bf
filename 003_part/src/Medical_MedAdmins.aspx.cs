/*
 * Without a verified session the visitor is redirected to /admin and the handler returns. On a
 * non-postback request, a user lacking permission for this path is sent to Admin.aspx, and that
 * redirect ends the response.
 */
using System;

public partial class Medical_MedAdmins : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!framework_library.utils.verifySession("user"))
        {
            Response.Redirect("/admin", false);
            return;
        }
        if (!Page.IsPostBack)
        {
            if (!framework_business.handler.ValidatePermission(Page.AppRelativeVirtualPath))
                Response.Redirect("Admin.aspx");
        }
    }
}
