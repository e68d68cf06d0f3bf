/*
 * Guards an admin setup page: visitors without a session user, or whose user lacks setup rights,
 * are redirected to the admin area. On first load, a "view" query value picks the panel that the
 * setup1 control shows. Any exception is logged with the session user and the request is
 * redirected to the error page.
 */
using System;
using System.Reflection;
using Microsoft.CSharp.RuntimeBinder;

public partial class Admin_Setup : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!framework_library.utils.verifySession("user"))
                Response.Redirect("/admin", false);
            else
            {
                if (!Page.IsPostBack)
                {
                    if (((oUser)Session["user"]).isSetup == false)
                        Response.Redirect("/admin", false);
                    else if (Request.QueryString["view"] != null)
                    {
                        string getPanel = Request.QueryString["view"].ToString();
                        // Members are bound at run time, so a missing ActivePanel or ReloadControl
                        // throws at run time and ends on the error page.
                        dynamic setupControl = setup1;
                        // The panel is set before the reload so the reload can use it.
                        setupControl.ActivePanel = getPanel;
                        setupControl.ReloadControl();
                    }
                }
            }
            // a redirected request sends no page
            Visible = Response.RedirectLocation == null;
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Admin_Content:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
