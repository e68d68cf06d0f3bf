/*
 * Signs a user in: it looks up active users with the typed email and compares each user's stored
 * password with the typed one. On a match, the user goes into session and the browser moves to
 * Admin.aspx; otherwise a message shows.
 */
using System;
using System.Reflection;
using framework_business;

/// <summary>The sign-in page at /admin: puts the user whose email and password match into Session["user"].</summary>
public partial class Login : System.Web.UI.Page
{
    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        try
        {
            // The two criteria fields take the two comma-joined values in order: email gets the
            // trimmed text and isActive gets 1, so inactive users never match.
            foreach (oUser user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "email,isActive", txtEmail.Text.Trim() + ",1"))
            {
                if (user.password != txtPassword.Text)
                    continue;
                Session["user"] = user;
                // With false the response is not ended here, so the return is what stops the
                // message below from being set.
                Response.Redirect("~/Admin.aspx", false);
                return;
            }
            lblMessage.Text = "The email or password is not right.";
        }
        catch (Exception ex)
        {
            framework_library.exception.HandleException("login:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
