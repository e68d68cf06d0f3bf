/*
 * Gates the page on load. Without a session the visitor is redirected to /admin, and without
 * permission for this path on the first request the user is redirected to Admin.aspx. Exceptions
 * are logged and sent to /error.
 */
using System;
using System.Reflection;

public partial class Medical_Trauma : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!framework_library.utils.verifySession("user"))
                Response.Redirect("/admin", false);
            else
            {
                // Postbacks skip the permission lookup; only the initial load runs it.
                if (!Page.IsPostBack)
                {
                    if (!framework_business.handler.ValidatePermission(Page.AppRelativeVirtualPath))
                        Response.Redirect("Admin.aspx", false);
                }
            }

        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Medical_Trauma:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
