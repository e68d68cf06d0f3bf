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
            Assert.Equal("/pages/patients", browser.Path);
            return browser;
        }

        /// <summary>The rows of the app's grid, each the text of its cells joined by "|".</summary>
        private static List<string> Rows(Browser browser)
        {
            string grid = Regex.Match(browser.Html, "<table[^>]*id=\"gridpatients\">.*?<tbody>(.*?)</tbody>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(grid, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(r => string.Join("|", Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(c.Groups[1].Value, "<[^>]+>", " "), "\\s+", " ").Trim())))).ToList();
        }

        private static string Target(Browser browser, string pattern)
        {
            return Regex.Match(browser.Html, "__doPostBack\\(&#39;(" + pattern + ")&#39;").Groups[1].Value;
        }

        private static string Input(Browser browser, string id)
        {
            string input = Regex.Match(browser.Html, "<input[^>]*name=\"[^\"]*\\$" + id + "\"[^>]*>").Value;
            return WebUtility.HtmlDecode(Regex.Match(input, " value=\"([^\"]*)\"").Groups[1].Value);
        }

        private static Browser New(Browser browser)
        {
            browser.PostBack(null, null, Target(browser, "[^&]*\\$btnNew"));
            Assert.Contains("$('#modSurfaceFormpatients').modal();", browser.Html);
            return browser;
        }

        [Fact]
        public void GridListsTheSeededItemsWithTheirValues()
        {
            var rows = Rows(OpenApp());
            Assert.Equal("Mrs|Naidoo|Priya|14/05/1980|3|250.00|Yes|770.50|Edit Save|Delete Cancel", rows[0]);
            Assert.Equal("Mr|Botha|Johan|02/11/1975|1|0.00|No||Edit Save|Delete Cancel", rows[1]);
            Assert.Equal("Dr|Mokoena|Thandi|30/01/1990|7|1200.50|Yes||Edit Save|Delete Cancel", rows[2]);
        }

        [Fact]
        public void NewItemIsSavedAndListedWithItsValues()
        {
            var browser = New(OpenApp());
            string ms = Regex.Match(browser.Html, "<option value=\"(\\d+)\">Ms</option>").Groups[1].Value;
            browser.PostBack(new Dictionary<string, string> {
                { browser.Field("Title"), ms }, { browser.Field("Surname"), "Dlamini" }, { browser.Field("FirstNames"), "Sipho" },
                { browser.Field("DateOfBirth"), "07/08/1985" }, { browser.Field("Visits"), "2" }, { browser.Field("Balance"), "99.95" },
                { browser.Field("MedicalAid"), "on" }, { browser.Field("Remarks"), "Allergic to penicillin" } }, browser.Field("btnSaveBack"));

            // the grid reads the item's row in the query table
            Assert.Contains("Ms|Dlamini|Sipho|07/08/1985|2|99.95|Yes||Edit Save|Delete Cancel", Rows(browser));

            // the form reads the item's field data
            int row = Rows(browser).FindIndex(r => r.Contains("|Dlamini|"));
            browser.PostBack(null, null, Target(browser, "[^&]*\\$rptSurfaceGrid\\$ctl" + (row + 1).ToString("00") + "\\$lnkEdit"));
            Assert.Equal("Dlamini", Input(browser, "Surname"));
            Assert.Equal("07/08/1985", Input(browser, "DateOfBirth"));
            Assert.Equal("99.95", Input(browser, "Balance"));
            Assert.Equal("Allergic to penicillin", Input(browser, "Remarks"));
            Assert.Matches("<option selected=\"selected\" value=\"" + ms + "\">Ms</option>", browser.Html);
            Assert.Matches("<input[^>]*name=\"[^\"]*\\$MedicalAid\"[^>]*checked", browser.Html);

            // saved again, the item is updated in place
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Visits"), "3" } }, browser.Field("btnSaveBack"));
            Assert.Equal("Ms|Dlamini|Sipho|07/08/1985|3|99.95|Yes||Edit Save|Delete Cancel", Rows(browser).Single(r => r.Contains("|Dlamini|")));
        }

        [Fact]
        public void RequiredFieldLeftEmptyIsRefused()
        {
            var browser = New(OpenApp());
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Surname"), "" }, { browser.Field("FirstNames"), "Nameless" } }, browser.Field("btnSaveBack"));
            Assert.Matches("<span id=\"[^\"]*patients_rfvSurname\"[^>]*>Surname is required</span>", browser.Html);
            Assert.DoesNotContain("your item was created", browser.Html);
            Assert.DoesNotContain("Nameless", OpenApp().Html);
        }

        [Fact]
        public void SignedOutVisitorIsSentToSignIn()
        {
            var browser = new Browser().Get("/pages/patients");
            Assert.Equal("/admin", browser.Path);
        }
    }
}
