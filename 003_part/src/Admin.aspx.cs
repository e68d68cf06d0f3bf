/*
 * Restricts the page to staff: a visitor without a verified session is redirected to /admin, and a
 * signed-in user who is not staff is redirected to /home.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!framework_library.utils.verifySession("user"))
        {
            Response.Redirect("/admin", false);
            // Redirect with false does not stop the request, so this return is what keeps the
            // session-user cast below from running.
            return;
        }
        if (((oUser)Session["user"]).userType != framework_business.pNums.UserType.Staff.GetHashCode())
            Response.Redirect("/home", false);
    }
}
