/*
 * Admits a verified session user flagged isSetup only when the setup code is the literal EVOL-1
 * and the licence fetched with the setup's licence key reports that code. Every other case
 * redirects to /admin, and exceptions are logged and sent to /error.
 */
using System;
using System.Reflection;

public partial class Admin_Releases : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!framework_library.utils.verifySession("user"))
                Response.Redirect("/admin", false);
            else
            {
                oUser oUserSession = (oUser)Session["user"];
                oSetup setups = framework_business.handler.ReturnSetup(false);
                if (setups.code == "EVOL-1" && oUserSession.isSetup == true)
                {
                    pCustomers oCustomers = framework_business.licenceHandler.GetLicence(setups.licenceKey);
                    // For example, setup code EVOL-1 with licence customerCode EVOL-1 passes; a
                    // mismatch redirects even a setup user.
                    if (oCustomers.customerCode != setups.code)
                        Response.Redirect("/admin", false);
                }
                else
                    Response.Redirect("/admin", false);
            }
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("Admin_Content:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
