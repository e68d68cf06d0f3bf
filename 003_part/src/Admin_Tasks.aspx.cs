/*
 * The load handler wraps an empty try in the usual catch, which logs and redirects to /error. No
 * session or permission check runs here.
 */
using System;
using System.Reflection;

public partial class Admin_Tasks : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Admin_Content:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
