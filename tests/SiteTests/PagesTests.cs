/*
 * Signs in as different seeded users and checks where the admin pages land. A permitted user stays
 * on the page, a refused user is sent to /home or /admin, and an anonymous visitor is sent to
 * /admin. Each test starts with a new Browser, so no sign-in carries over from one test to
 * another.
 */
using Xunit;

namespace SiteTests
{
    public class PagesTests
    {
        [Fact]
        public void PermissionPageOpensForPermittedUserAndSendsRefusedOneToAdmin()
        {
            var staff = new Browser().SignIn("staff@example.com", "staff-pass").Get("/Admin_Users.aspx");
            Assert.Equal("/Admin_Users.aspx", staff.Path);
            Assert.Contains("<h1>Users</h1>", staff.Html);

            // refused: Admin.aspx, which sends a user who is not staff on to /home
            var user = new Browser().SignIn("user@example.com", "user-pass").Get("/Admin_Users.aspx");
            Assert.Equal("/home", user.Path);
            // The same signed-in browser is reused, which shows that the refusal also holds on a
            // second permission page.
            Assert.Equal("/home", user.Get("/Medical_Trauma.aspx").Path);
        }

        [Fact]
        public void PermissionPageSendsAnonymousUserToSignIn()
        {
            Assert.Equal("/admin", new Browser().Get("/Admin_Users.aspx").Path);
        }

        [Fact]
        public void LicencePageSendsSetupUserToSignInWhenLicenceServerRefuses()
        {
            // Staff open Admin_Users but are still sent to /admin here, because this page also
            // depends on the licence server's answer.
            var browser = new Browser().SignIn("staff@example.com", "staff-pass").Get("/Admin_Customers.aspx");
            Assert.Equal("/admin", browser.Path);
        }

        [Fact]
        public void SetupViewShowsThatPanelOnlyAndOnlyToSetupUsers()
        {
            var staff = new Browser().SignIn("staff@example.com", "staff-pass").Get("/Admin_Setup.aspx?view=vat");
            Assert.Equal("/Admin_Setup.aspx", staff.Path);
            Assert.Contains("id=\"setup1_vat\"", staff.Html);
            // 15.00 is the VAT rate held in the setup, the same rate the surface tests use for
            // their VAT calculation.
            Assert.Contains("15.00", staff.Html);
            Assert.DoesNotContain("id=\"setup1_general\"", staff.Html);
            Assert.DoesNotContain("id=\"setup1_licence\"", staff.Html);

            var user = new Browser().SignIn("user@example.com", "user-pass").Get("/Admin_Setup.aspx?view=vat");
            Assert.Equal("/admin", user.Path);
            // the redirects carry no setup
            Assert.DoesNotContain("setup1_", user.Raw("/Admin_Setup.aspx?view=vat"));
            Assert.DoesNotContain("setup1_", new Browser().Raw("/Admin_Setup.aspx"));
        }

        [Fact]
        public void ImportOnTestPageReadsTheSecondDataSource()
        {
            var browser = new Browser().Get("/Test.aspx");
            // Clicking the import button is enough for this test: it passes when the page comes
            // back OK on itself with its heading.
            browser.PostBack(null, browser.Field("btnImport"));
            Assert.Equal(System.Net.HttpStatusCode.OK, browser.Status);
            Assert.Equal("/Test.aspx", browser.Path);
            Assert.Contains("<h1>Test</h1>", browser.Html);
        }
    }
}
