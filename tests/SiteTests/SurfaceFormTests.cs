/*
 * Drives the "patients" surface app as a signed-in staff user. OpenApp signs in and opens the
 * canvas, and New clicks the grid's New link and confirms the form's modal script is in the
 * answer. Each test then posts form fields by short id and reads the grid rows or form inputs back
 * through Browser. The last two tests check that a signed-out visitor and a postback without
 * cookies both end on the sign-in page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace SiteTests
{
    /// <summary>The surface app "patients" on its canvas: the grid of its items, a new item saved and edited, a required field.</summary>
    public class SurfaceFormTests
    {
        private static Browser OpenApp()
        {
            var browser = new Browser().SignIn("staff@example.com", "staff-pass").Get("/pages/patients");
            Assert.Equal(HttpStatusCode.OK, browser.Status);
            // The path check catches a redirect to sign-in, which would otherwise still answer OK.
            Assert.Equal("/pages/patients", browser.Path);
            return browser;
        }

        private static Browser New(Browser browser)
        {
            // New is an event-target link, so it is posted by target, not as a named button.
            browser.PostBack(null, null, browser.Target("[^&]*\\$btnNew"));
            Assert.Contains("$('#modSurfaceFormpatients').modal();", browser.Html);
            return browser;
        }

        [Fact]
        public void GridListsTheSeededItemsWithTheirValues()
        {
            // Rows come in seeded order; the last columns are the action links of each row.
            var rows = OpenApp().Rows("gridpatients");
            Assert.Equal("Mrs|Naidoo|Priya|14/05/1980|3|250.00|Yes|770.50|Edit Save|Delete Cancel", rows[0]);
            Assert.Equal("Mr|Botha|Johan|02/11/1975|1|0.00|No||Edit Save|Delete Cancel", rows[1]);
            Assert.Equal("Dr|Mokoena|Thandi|30/01/1990|7|1200.50|Yes||Edit Save|Delete Cancel", rows[2]);
        }

        [Fact]
        public void NewItemIsSavedAndListedWithItsValues()
        {
            var browser = New(OpenApp());
            // The option value for "Ms" is read from the page because it is a record id, not a
            // fixed number.
            string ms = Regex.Match(browser.Html, "<option value=\"(\\d+)\">Ms</option>").Groups[1].Value;
            browser.PostBack(new Dictionary<string, string> {
                { browser.Field("Title"), ms }, { browser.Field("Surname"), "Dlamini" }, { browser.Field("FirstNames"), "Sipho" },
                { browser.Field("DateOfBirth"), "07/08/1985" }, { browser.Field("Visits"), "2" }, { browser.Field("Balance"), "99.95" },
                { browser.Field("MedicalAid"), "on" }, { browser.Field("Remarks"), "Allergic to penicillin" } }, browser.Field("btnSaveBack"));

            // the grid reads the item's row in the query table
            Assert.Contains("Ms|Dlamini|Sipho|07/08/1985|2|99.95|Yes||Edit Save|Delete Cancel", browser.Rows("gridpatients"));

            // the form reads the item's field data
            int row = browser.Rows("gridpatients").FindIndex(r => r.Contains("|Dlamini|"));
            // Repeater items are numbered from ctl01, so row index 0 becomes "ctl01" through the
            // two-digit format.
            browser.PostBack(null, null, browser.Target("[^&]*\\$rptSurfaceGrid\\$ctl" + (row + 1).ToString("00") + "\\$lnkEdit"));
            Assert.Equal("Dlamini", browser.Input("Surname"));
            Assert.Equal("07/08/1985", browser.Input("DateOfBirth"));
            Assert.Equal("99.95", browser.Input("Balance"));
            Assert.Equal("Allergic to penicillin", browser.Input("Remarks"));
            Assert.Matches("<option selected=\"selected\" value=\"" + ms + "\">Ms</option>", browser.Html);
            // A checked checkbox shows the bool field was stored and read back as true.
            Assert.Matches("<input[^>]*name=\"[^\"]*\\$MedicalAid\"[^>]*checked", browser.Html);

            // saved again, the item is updated in place
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Visits"), "3" } }, browser.Field("btnSaveBack"));
            // Single proves the second save updated the item rather than adding another row.
            Assert.Equal("Ms|Dlamini|Sipho|07/08/1985|3|99.95|Yes||Edit Save|Delete Cancel", browser.Rows("gridpatients").Single(r => r.Contains("|Dlamini|")));
        }

        [Fact]
        public void RequiredFieldLeftEmptyIsRefused()
        {
            var browser = New(OpenApp());
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Surname"), "" }, { browser.Field("FirstNames"), "Nameless" } }, browser.Field("btnSaveBack"));
            // The required-field validator's message is rendered and the created message is
            // absent.
            Assert.Matches("<span id=\"[^\"]*patients_rfvSurname\"[^>]*>Surname is required</span>", browser.Html);
            Assert.DoesNotContain("your item was created", browser.Html);
            // A fresh page load shows nothing was saved.
            Assert.DoesNotContain("Nameless", OpenApp().Html);
        }

        [Fact]
        public void SignedOutVisitorIsSentToSignIn()
        {
            var browser = new Browser().Get("/pages/patients");
            Assert.Equal("/admin", browser.Path);
        }

        [Fact]
        public void PostbackAfterTheSessionEndedIsSentToSignIn()
        {
            // Dropping cookies ends the session while the page's postback fields stay in the
            // browser.
            var browser = OpenApp().DropCookies();
            browser.PartialPostBack("ctl00$main$patients$upHeading", "ctl00$main$patients$btnNew");
            Assert.Equal("/admin", browser.Path);
            // The redirect to sign-in is followed, so the final answer is the sign-in page with
            // status OK.
            Assert.Equal(HttpStatusCode.OK, browser.Status);
        }
    }
}
