/*
 * Checks the read-only view and the compare view of projects by following links through a
 * signed-in Browser and matching the HTML. Click posts back to the target that Browser.Target
 * finds by a regex pattern. View opens a grid row's view and asserts that the URL carries
 * mode=view. Values reads the name and value pairs the view lists, and Chosen reads the selected
 * option of each compare list. The tests move between grid, view, form and compare view, checking
 * the URL and the markup after each step.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace SiteTests
{
    /// <summary>
    /// The view of an item (?mode=view) and the compare view (db/14_surface_view.sql): the projects Apollo, Borealis and
    /// Cassini at /pages/projects and Apollo's milestones Design and Launch. No test saves anything.
    /// </summary>
    public class SurfaceViewTests
    {
        /// <summary>
        /// A regex-escaped prefix of the projects app's control names, joined to the patterns
        /// passed to Click.
        /// </summary>
        private const string App = "ctl00\\$main\\$projects\\$";

        private static Browser Click(Browser browser, string pattern)
        {
            // No field changes and no button are passed; only the target that matches the pattern
            // is posted.
            return browser.PostBack(null, null, browser.Target(pattern));
        }

        /// <summary>The view of the project in the grid's row (ctl01 Apollo, ctl02 Borealis).</summary>
        private static Browser View(string row = "ctl01", string email = "staff@example.com", string password = "staff-pass")
        {
            var browser = Click(new Browser().SignIn(email, password).Get("/pages/projects"), App + "rptSurfaceGrid\\$" + row + "\\$lnkView");
            // PathAndQuery is compared rather than the path because the mode sits in the query
            // string.
            Assert.Equal("/pages/projects?mode=view", browser.Url.PathAndQuery);
            return browser;
        }

        /// <summary>The values the view shows, "name: value" joined by "|".</summary>
        private static string Values(Browser browser)
        {
            // There is no Singleline option and no gap in the pattern, so each <dt> and its <dd>
            // must sit together on one line. For example, <dt>Budget</dt><dd>1000</dd> gives
            // "Budget: 1000".
            return string.Join("|", Regex.Matches(browser.Html, "<dt>(.*?)</dt><dd>(.*?)</dd>").Cast<Match>()
                .Select(m => WebUtility.HtmlDecode(m.Groups[1].Value + ": " + m.Groups[2].Value)));
        }

        /// <summary>The item chosen in each compare list of the page whose ID ends with the suffix.</summary>
        private static string[] Chosen(Browser browser, string suffix)
        {
            // An empty suffix matches the parent's compare lists, and "__Milestones" matches the
            // child grid's lists. Each list yields the first selected option after its tag.
            return Regex.Matches(browser.Html, "<select[^>]*id=\"[^\"]*ddlCompare_\\d__\\d+" + suffix + "\"[^>]*>.*?<option selected=\"selected\"[^>]*>([^<]*)<", RegexOptions.Singleline)
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void ViewShowsTheItemReadOnlyWithItsChildGridAndEditOpensItInTheForm()
        {
            var browser = View();
            Assert.Equal("Project: Apollo|Client: Acme|Budget: 1000", Values(browser));
            // Collapsing whitespace lets the single-line pattern run across the child grid's rows,
            // with Design before Launch.
            Assert.Matches("id=\"gridvMilestones\">.*Design.*01/06/2024.*Launch.*01/09/2024", Regex.Replace(browser.Html, "\\s+", " "));
            // A null input means the view renders no editable ProjectName box.
            Assert.Null(browser.Input("ProjectName"));

            // Edit fills the form with Apollo and writes the script that opens the form's modal.
            Click(browser, App + "btnViewEdit");
            Assert.Equal("Apollo", browser.Input("ProjectName"));
            Assert.Contains("$('#modSurfaceFormprojects').modal();", browser.Html);

            // Refresh goes back to the read-only values, with no form box.
            Click(browser, App + "lnkViewRefresh");
            Assert.Null(browser.Input("ProjectName"));
            Assert.Equal("Project: Apollo|Client: Acme|Budget: 1000", Values(browser));

            // Cancel leaves mode=view for the plain grid.
            Click(browser, App + "btnViewCancel");
            Assert.Equal("/pages/projects", browser.Url.PathAndQuery);
            Assert.Contains("id=\"gridprojects\"", browser.Html);
        }

        [Fact]
        public void ViewShowsEditOnlyToThoseTheGridLetsEdit()
        {
            // Row ctl02 is Borealis. The plain user sees its values but no edit button.
            var browser = View("ctl02", "user@example.com", "user-pass");
            Assert.Equal("Project: Borealis|Client: Bolt Ltd|Budget: 2500", Values(browser));
            Assert.DoesNotContain("btnViewEdit", browser.Html);
        }

        [Fact]
        public void CompareViewShowsTwoChosenItemsSideBySideAndEditsTheOneChosen()
        {
            var browser = View();
            // No compare list exists before the compare view. After it, the two lists select
            // Apollo and Borealis, and the compare link is gone.
            Assert.Empty(Chosen(browser, ""));
            Click(browser, App + "lnkCompareView");
            Assert.Equal(new[] { "Apollo", "Borealis" }, Chosen(browser, ""));
            Assert.DoesNotContain("lnkCompareView", browser.Html);

            // The edit link with _2__ belongs to the second compared item, so the form opens with
            // Borealis.
            Click(browser, App + "lnkEdit_2__\\d+");
            Assert.Equal("Borealis", browser.Input("ProjectName"));

            Click(browser, App + "lnkGridView");
            Assert.Equal("/pages/projects", browser.Url.PathAndQuery);
            Assert.Contains("id=\"gridprojects\"", browser.Html);
        }

        [Fact]
        public void ChildGridOfTheViewTurnsToItsCompareViewAndBack()
        {
            // The child's compare view replaces the gridvMilestones table, and its lists end in
            // __Milestones.
            var browser = Click(View(), App + "btnCompareViewChild_v\\d+_Milestones");
            Assert.Equal(new[] { "Design", "Launch" }, Chosen(browser, "__Milestones"));
            Assert.DoesNotContain("gridvMilestones", browser.Html);

            Click(browser, App + "btnGridViewChild_v\\d+_Milestones");
            Assert.Empty(Chosen(browser, "__Milestones"));
            Assert.Contains("gridvMilestones", browser.Html);

            // The nested Click reuses the Browser returned by the inner call. Editing the second
            // compared milestone goes to mode=form with Launch.
            Click(Click(browser, App + "btnCompareViewChild_v\\d+_Milestones"), App + "lnkEdit_2__\\d+__Milestones");
            Assert.Equal("/pages/projects?mode=form", browser.Url.PathAndQuery);
            Assert.Equal("Launch", browser.Input("Milestone"));
        }

        [Fact]
        public void ChildOfTheFormOpensInItsViewAndCancelGoesBackToTheParent()
        {
            // Opens Apollo in the form, then row ctl02 of its milestones child grid, which is
            // Launch, in the view.
            var browser = Click(new Browser().SignIn("staff@example.com", "staff-pass").Get("/pages/projects"), App + "rptSurfaceGrid\\$ctl01\\$lnkEdit");
            Click(browser, App + "rptmilestonesChild0Milestones\\$ctl02\\$lnkView");
            Assert.Equal("/pages/projects?mode=view", browser.Url.PathAndQuery);
            Assert.Equal("Milestone: Launch|Due: 01/09/2024", Values(browser));

            // Cancel of the milestones app's view returns to the projects page with Apollo's form
            // still filled.
            Click(browser, "ctl00\\$main\\$milestones\\$btnViewCancel");
            Assert.Equal("/pages/projects", browser.Url.PathAndQuery);
            Assert.Equal("Apollo", browser.Input("ProjectName"));
        }
    }
}
