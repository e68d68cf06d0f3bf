/*
 * Drives the contacts, tasks and stock pages through a signed-in Browser and checks their grids by
 * matching the returned HTML with regular expressions. Open signs in and loads a page. Grid cuts
 * out the grid table. Rows flattens that table's rows into cell texts. Row finds the repeater item
 * id (ctl01, ctl02, ...) of a row from a label's text, and Click and Label build control names
 * from that id. Several tests check a change twice, on the page the postback returns and on a
 * freshly opened page, so both the redrawn grid and the stored rows are covered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace SiteTests
{
    /// <summary>
    /// The item jobs of a surface grid (db/07_surface_grid.sql): access columns, user links, clone, delete and refresh on
    /// /pages/contacts, the row edit of /pages/tasks and the whole-grid edit of /pages/stock.
    /// </summary>
    public class SurfaceGridTests
    {
        private static Browser Open(string app, string email = "staff@example.com", string password = "staff-pass")
        {
            // The sign-in and page load must end on /pages/{app}; otherwise the test fails here,
            // before any pattern runs against some other page.
            var browser = new Browser().SignIn(email, password).Get("/pages/" + app);
            Assert.Equal("/pages/" + app, browser.Path);
            return browser;
        }

        private static string Grid(Browser browser, string app)
        {
            // Lazy (.*?) with Singleline takes everything up to the first </table> after the tag
            // whose id is "grid" plus the app name. When no such table exists the result is an
            // empty string, and Rows then yields an empty list.
            return Regex.Match(browser.Html, "<table[^>]*id=\"grid" + app + "\">(.*?)</table>", RegexOptions.Singleline).Groups[1].Value;
        }

        /// <summary>The texts of the cells of each row (header and footer too), those of hidden cells left out.</summary>
        private static List<string> Rows(Browser browser, string app)
        {
            // Each <tr> becomes one string of its cells joined by "|". The negative lookahead
            // drops any th or td whose attributes hold class='noShow'. Inner tags turn into
            // spaces, whitespace runs collapse, and entities are decoded. For example, a cell
            // <td><b>Ann</b> &amp; Co</td> gives "Ann & Co". Cells holding only links or icons
            // give empty parts, but these still count in the length.
            return Regex.Matches(Grid(browser, app), "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(r => string.Join("|", Regex.Matches(r.Groups[1].Value, "<t[hd]((?:(?!class='noShow')[^>])*)>(.*?)</t[hd]>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(c.Groups[2].Value, "<[^>]+>", " "), "\\s+", " ").Trim())))).ToList();
        }

        /// <summary>The repeater item (ctl01 the first row) of the row whose first label shows the text.</summary>
        private static string Row(Browser browser, string app, string text)
        {
            // The label's text must equal the given text exactly up to the next '<', and
            // Regex.Escape keeps dots or brackets literal. The first matching label wins. When
            // nothing matches, the captured item is empty.
            return Regex.Match(browser.Html, "id=\"ctl00_main_" + app + "_rptSurfaceGrid_(ctl\\d+)_lbl[^\"]*\"(?: class=\"noShow\")?>" + Regex.Escape(text) + "<").Groups[1].Value;
        }

        private static Browser Click(Browser browser, string app, string text, string link, Dictionary<string, string> changes = null)
        {
            // The target is the link's UniqueID. For example, a row in ctl01 with lnkEdit on the
            // tasks page gives ctl00$main$tasks$rptSurfaceGrid$ctl01$lnkEdit.
            return browser.PostBack(changes, null, "ctl00$main$" + app + "$rptSurfaceGrid$" + Row(browser, app, text) + "$" + link);
        }

        private static string Label(Browser browser, string app, string row, string field)
        {
            // [^\"]* after the field lets the id go on past the field name. The decoded text up to
            // the first '<' is returned, or an empty string when there is no such label.
            return WebUtility.HtmlDecode(Regex.Match(browser.Html, "id=\"ctl00_main_" + app + "_rptSurfaceGrid_" + row + "_lbl" + field + "[^\"]*\"[^>]*>([^<]*)<").Groups[1].Value);
        }

        /// <summary>
        /// Each user type has a fixed header. Every later row, footer included, must have exactly
        /// as many visible cells as the header has.
        /// </summary>
        [Theory]
        [InlineData("user@example.com", "user-pass", "Name|Company|Calls|View|Copy")]
        [InlineData("staff@example.com", "staff-pass", "Name|Company|Calls|Report|View|Edit|Copy|Delete")]
        [InlineData("admin@example.com", "admin-pass", "Name|Company|Calls|Report|Users|View|Edit|Copy|Delete")]
        public void ColumnsShowByTheGridOptionsAndTheUserTypeInHeaderRowsAndFooter(string email, string password, string columns)
        {
            var browser = Open("contacts", email, password);
            var rows = Rows(browser, "contacts");
            Assert.Equal(columns, rows[0]);
            // Only the leading cells are compared, since the action cells differ by user. The
            // first data row is Ann Adams of Acme with 3 calls.
            Assert.StartsWith("Ann Adams|Acme|3|", rows[1]);
            Assert.All(rows.Skip(1), r => Assert.Equal(columns.Split('|').Length, r.Split('|').Length));
            // For the plain user, the edit and remove links and any name containing $Report must
            // be absent from the grid's markup, not merely hidden.
            if (email.StartsWith("user"))
                Assert.DoesNotMatch("lnkEdit|lnkRemove|\\$Report", Grid(browser, "contacts"));
        }

        [Fact]
        public void RowEditSavesTheChangedValuesOfItsRow()
        {
            // Opening the edit of one row must turn only that row into input boxes.
            var browser = Click(Open("tasks"), "tasks", "Paint fence", "lnkEdit");
            // The value of the High option is read from the page, so the test does not rely on the
            // stored id of that priority.
            string row = Row(browser, "tasks", "Paint fence"), high = Regex.Match(browser.Html, "<option value=\"(\\d+)\">High</option>").Groups[1].Value;
            Assert.Matches("name=\"ctl00\\$main\\$tasks\\$rptSurfaceGrid\\$" + row + "\\$Hours\" [^>]*class=\"form-control\"", browser.Html);
            // The other row (ctl02) keeps its Hours box hidden by noShow, so only the clicked row
            // is open for editing.
            Assert.Matches("name=\"ctl00\\$main\\$tasks\\$rptSurfaceGrid\\$ctl02\\$Hours\" [^>]*class=\"form-control noShow\"", browser.Html);

            // p is the row's UniqueID prefix. A ticked checkbox posts "on", and the postback
            // targets that row's lnkSaveRow.
            string p = "ctl00$main$tasks$rptSurfaceGrid$" + row + "$";
            browser.PostBack(new Dictionary<string, string> { { p + "Hours", "6" }, { p + "Due", "15/06/2024" }, { p + "Done", "on" }, { p + "Priority", high } },
                null, p + "lnkSaveRow");
            // Row is looked up again on each page because the item id is read from the page that
            // was just drawn.
            foreach (var page in new[] { browser, Open("tasks") })
            {
                row = Row(page, "tasks", "Paint fence");
                Assert.Equal("6|15/06/2024|High", Label(page, "tasks", row, "Hours") + "|" + Label(page, "tasks", row, "Due") + "|" + Label(page, "tasks", row, "Priority"));
                // Only the opening tag of the row's lblchkDone element is searched, and it must
                // carry checked.
                Assert.Matches("lblchkDone[^>]*checked", Regex.Match(page.Html, "id=\"ctl00_main_tasks_rptSurfaceGrid_" + row + "_lblchkDone[^>]*>").Value);
            }
        }

        [Fact]
        public void RowEditCancelledShowsTheStoredValuesAgain()
        {
            var browser = Click(Open("tasks"), "tasks", "Mow lawn", "lnkEdit");
            string p = "ctl00$main$tasks$rptSurfaceGrid$" + Row(browser, "tasks", "Mow lawn") + "$";
            // The changed Task and Hours go out with Cancel, yet the row must show its stored 1
            // hour again with its edit link back.
            browser.PostBack(new Dictionary<string, string> { { p + "Task", "Mow everything" }, { p + "Hours", "9" } }, null, p + "lnkCancel");
            string row = Row(browser, "tasks", "Mow lawn");
            Assert.Equal("1", Label(browser, "tasks", row, "Hours"));
            Assert.Matches("id=\"ctl00_main_tasks_rptSurfaceGrid_" + row + "_lnkEdit[^\"]*\" href", browser.Html);
            // Row and Label each read their own fresh page. Both pages show the stored rows, so
            // the two lookups agree.
            Assert.Equal("1", Label(Open("tasks"), "tasks", Row(Open("tasks"), "tasks", "Mow lawn"), "Hours"));
        }

        [Fact]
        public void GridEditSavesEveryRow()
        {
            // In the stock grid one edit click opens Quantity boxes in both rows.
            var browser = Click(Open("stock"), "stock", "Bolts", "lnkEdit");
            Assert.Equal(2, Regex.Matches(browser.Html, "rptSurfaceGrid\\$ctl\\d+\\$Quantity\" [^>]*class=\"form-control\"").Count);
            // A single lnkSaveRow from ctl01 must also save the Part typed in ctl02.
            browser.PostBack(new Dictionary<string, string> { { "ctl00$main$stock$rptSurfaceGrid$ctl01$Quantity", "90" }, { "ctl00$main$stock$rptSurfaceGrid$ctl02$Part", "Hex nuts" } },
                null, "ctl00$main$stock$rptSurfaceGrid$ctl01$lnkSaveRow");
            foreach (var page in new[] { browser, Open("stock") })
                Assert.Equal(new[] { "Bolts|90|", "Hex nuts|250|" }, Rows(page, "stock").Skip(1).Take(2).Select(r => string.Join("|", r.Split('|').Take(3))));
        }

        [Fact]
        public void CloneIsSavedAsANewItemAndTheOriginalIsThenEditedInPlace()
        {
            // Clone opens the form filled from Ben Brown. Saving under a new name adds Bea Brown
            // with the copied company and calls.
            var browser = Click(Open("contacts"), "contacts", "Ben Brown", "lnkClone");
            Assert.Equal("Ben Brown", browser.Input("FullName"));
            Assert.Equal("Bolt Ltd", browser.Input("Company"));
            browser.PostBack(new Dictionary<string, string> { { browser.Field("FullName"), "Bea Brown" } }, browser.Field("btnSave"));
            Assert.Contains("Bea Brown|Bolt Ltd|5", string.Join("\n", Rows(browser, "contacts")));

            // Click's result is not kept; the same Browser then reads the form it returned.
            // Editing Ben Brown must change only the original, so each name stays in exactly one
            // row, with 6 and 5 calls.
            Click(browser, "contacts", "Ben Brown", "lnkEdit");
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Calls"), "6" } }, browser.Field("btnSave"));
            var rows = Rows(Open("contacts"), "contacts");
            Assert.StartsWith("Ben Brown|Bolt Ltd|6|", Assert.Single(rows, r => r.StartsWith("Ben Brown|")));
            Assert.StartsWith("Bea Brown|Bolt Ltd|5|", Assert.Single(rows, r => r.StartsWith("Bea Brown|")));
        }

        [Fact]
        public void DeletedItemLeavesTheGridAtOnceAndForGood()
        {
            // The message and the missing row are checked both on the postback's page and on a
            // fresh page.
            var browser = Click(Open("contacts"), "contacts", "Cara Cole", "lnkRemove");
            Assert.Contains("the selected item was deleted successfully.", browser.Html);
            Assert.DoesNotContain(Rows(browser, "contacts"), r => r.StartsWith("Cara Cole"));
            Assert.DoesNotContain(Rows(Open("contacts"), "contacts"), r => r.StartsWith("Cara Cole"));
        }

        [Fact]
        public void RefreshReloadsASavedItemAndANewForm()
        {
            // Refresh sits in the form's buttons panel: the browser posts it for that panel
            var browser = Open("contacts");
            // PartialPostBack takes the update panel first and the target second. This opens Ann
            // Adams in the form.
            browser.PartialPostBack("ctl00$main$contacts$upSurface", "ctl00$main$contacts$rptSurfaceGrid$" + Row(browser, "contacts", "Ann Adams") + "$lnkEdit");
            // The typed name is posted together with Refresh, yet the form comes back with the
            // stored name.
            browser.PartialPostBack("ctl00$main$contacts$upButtons", "ctl00$main$contacts$lnkRefresh", new Dictionary<string, string> { { browser.Field("FullName"), "typed" } });
            Assert.Equal("Ann Adams", browser.Input("FullName"));

            // After New, Refresh clears typed text to the empty name of a new item.
            browser.PartialPostBack("ctl00$main$contacts$upHeading", "ctl00$main$contacts$btnNew");
            browser.PartialPostBack("ctl00$main$contacts$upButtons", "ctl00$main$contacts$lnkRefresh", new Dictionary<string, string> { { browser.Field("FullName"), "typed" } });
            Assert.Equal("", browser.Input("FullName"));
        }

        [Fact]
        public void AdministratorLinksAUserToAnItem()
        {
            // Only the admin's grid has lnkUserLink. Its postback writes a script that opens the
            // user-link modal of the contacts app.
            var browser = Click(Open("contacts", "admin@example.com", "admin-pass"), "contacts", "Dan Dube", "lnkUserLink");
            Assert.Contains("$('#modUserLinkscontacts').modal();", browser.Html);
            Assert.Contains("No user is linked to this item.", browser.Html);
            // The option value is found by the user's email, so no stored id is assumed.
            string user = Regex.Match(browser.Html, "<option value=\"(\\d+)\">user@example.com</option>").Groups[1].Value;
            browser.PostBack(new Dictionary<string, string> { { browser.Field("ddUsers"), user } }, browser.Field("btnLinkUser"));
            // The linked user's name and email appear HTML-encoded in the modal's list.
            Assert.Contains("Una User &lt;user@example.com&gt;", browser.Html);
            var page = Open("contacts", "admin@example.com", "admin-pass");
            // On a fresh page the row's link carries the fa-users class and the linked email as
            // its title.
            Assert.Matches("_lnkUserLink[^\"]*\" class=\"fa fa-users\" title=\"user@example.com\"",
                Regex.Match(page.Html, "<a id=\"ctl00_main_contacts_rptSurfaceGrid_" + Row(page, "contacts", "Dan Dube") + "_lnkUserLink[^>]*>").Value);
        }
    }
}
