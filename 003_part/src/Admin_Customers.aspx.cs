/*
 * Admits a verified session user flagged isSetup only when the setup code is the literal EVOL-1
 * and the licence fetched by the setup's licence key has that same customer code. All other cases
 * redirect to /admin, and exceptions are logged and sent to /error.
 */
using System;
using System.Reflection;

public partial class Admin_Customers : System.Web.UI.Page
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
                oSetup oSetup = framework_business.handler.ReturnSetup(false);
                // Both conditions must hold; otherwise the user goes straight to /admin and no
                // licence lookup is made.
                if (oSetup.code == "EVOL-1" && oUserSession.isSetup == true)
                {
                    pCustomers oCustomers = framework_business.licenceHandler.GetLicence(oSetup.licenceKey);
                    // Example: setup code EVOL-1 and licence customerCode EVOL-1 keep the page;
                    // any other licence code redirects.
                    if (oCustomers.customerCode != oSetup.code)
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
