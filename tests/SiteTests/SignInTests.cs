/*
 * Checks where sign-in sends each kind of visitor: anonymous and failed sign-ins land on /admin,
 * staff on Admin.aspx, other users on /home.
 */
using Xunit;

namespace SiteTests
{
    public class SignInTests
    {
        [Fact]
        public void AnonymousUserIsSentToSignIn()
        {
            var browser = new Browser().Get("/Admin.aspx");
            Assert.Equal("/admin", browser.Path);
        }

        [Fact]
        public void StaffUserSignsInAndSeesAdmin()
        {
            var browser = new Browser().SignIn("staff@example.com", "staff-pass");
            Assert.Equal("/Admin.aspx", browser.Path);
            Assert.Contains("<h1>Administration</h1>", browser.Html);
        }

        [Fact]
        public void UserWhoIsNotStaffIsSentHome()
        {
            var browser = new Browser().SignIn("user@example.com", "user-pass");
            Assert.Equal("/home", browser.Path);
        }

        [Fact]
        public void WrongPasswordStaysOnSignInWithMessage()
        {
            var browser = new Browser().SignIn("staff@example.com", "wrong");
            Assert.Equal("/admin", browser.Path);
            Assert.Contains("The email or password is not right.", browser.Html);
            // A failed sign-in leaves no session, so the admin page still redirects.
            Assert.Equal("/admin", browser.Get("/Admin.aspx").Path);
        }
    }
}
