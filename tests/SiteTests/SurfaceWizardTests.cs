/*
 * Walks the enrolment wizard through a signed-in Browser and checks which tabs and buttons the
 * page renders at each step. Post fills fields given as alternating names and values, then posts
 * with a named button. Click posts to a target matched by a pattern. Tabs lists the visible tab
 * labels, and Buttons lists the wizard buttons in markup order. Some tests run inside
 * SetupCodeCollection.Under with SHOU-1 or GLOB-1, which changes what staff get. Being in an xUnit
 * collection keeps these tests from running in parallel with the other classes of that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SiteTests
{
    /// <summary>
    /// The wizard app "enrolment" (db/09_surface_wizard.sql): its tabs are the steps that New, Next, Previous, Finish and
    /// Cancel walk; an item left half-way opens at its last tab. The wizard follows the setup code, so these tests run in
    /// the setup-code collection.
    /// </summary>
    [Collection("setup code")]
    public class SurfaceWizardTests
    {
        private static Browser OpenApp(string user = "user")
        {
            var browser = new Browser().SignIn(user + "@example.com", user + "-pass").Get("/pages/enrolment");
            Assert.Equal("/pages/enrolment", browser.Path);
            return browser;
        }

        private static Browser Post(Browser browser, string button, params string[] fieldValues)
        {
            var changes = new Dictionary<string, string>();
            // fieldValues alternates field names and values. Each name goes through Field to get
            // the name the form posts under.
            for (int i = 0; i < fieldValues.Length; i += 2)
                changes[browser.Field(fieldValues[i])] = fieldValues[i + 1];
            return browser.PostBack(changes, browser.Field(button));
        }

        private static Browser Click(Browser browser, string pattern)
        {
            return browser.PostBack(null, null, browser.Target(pattern));
        }

        /// <summary>The labels of the tabs shown (those without display: none).</summary>
        private static string Tabs(Browser browser)
        {
            // A tab counts only when its li id ends in _li_f plus word characters and its tag
            // holds no display: none. The label is taken from the span inside the tab's link.
            return string.Join(",", Regex.Matches(browser.Html, "<li id=\"[^\"]*_li_f\\w+\"(?![^>]*display: none)[^>]*><a[^>]*><span[^>]*>([^<]*)</span>")
                .Cast<Match>().Select(m => m.Groups[1].Value));
        }

        private static string Buttons(Browser browser)
        {
            // An optional naming-container prefix is allowed before enrolment$btn. The names come
            // out in the order the markup renders them.
            return string.Join(",", Regex.Matches(browser.Html, "name=\"(?:[^\"]*\\$)?enrolment\\$btn(CancelWizzard|Previous|Next|Finish|Save)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void NextIsRefusedOnAnEmptyRequiredFieldAndCancelLeavesTheItem()
        {
            // A new item opens at step 1 with only Cancel and Next.
            var browser = Click(OpenApp(), "[^&]*\\$btnNew");
            Assert.Equal("Applicant (Step 1 of 3)", Tabs(browser));
            Assert.Equal("CancelWizzard,Next", Buttons(browser));

            // An empty Surname shows the required validator's message, and the wizard stays on
            // step 1.
            Post(browser, "btnNext", "Surname", "", "FirstNames", "Nemo");
            Assert.Matches("<span id=\"[^\"]*_rfvSurname\"[^>]*>Surname is required</span>", browser.Html);
            Assert.Equal("Applicant (Step 1 of 3)", Tabs(browser));

            // Cancel comes back with an empty form and no trace of Nemo, so nothing typed was
            // kept.
            Post(browser, "btnCancelWizzard");
            Assert.Equal("", browser.Input("FirstNames"));
            Assert.DoesNotContain("Nemo", browser.Html);
        }

        [Fact]
        public void NextPreviousAndFinishWalkTheTabsAndStoreOneCompletedItem()
        {
            // The tick count makes the surname unique for each run, so Single finds only this
            // run's row among rows stored by earlier runs.
            string surname = "Stepper" + DateTime.Now.Ticks;
            var browser = Click(OpenApp(), "[^&]*\\$btnNew");
            Post(browser, "btnNext", "Surname", surname, "FirstNames", "Sam");
            Assert.Equal("Contact (Step 2 of 3)", Tabs(browser));
            Assert.Contains("setCurrentTab(1);", browser.Html); // the page's startup scripts run as one block
            Assert.Equal("Previous,Next", Buttons(browser));

            Post(browser, "btnNext", "Email", "sam@example.com");
            Assert.Equal("Declaration (Step 3 of 3)", Tabs(browser));
            Assert.Equal("Previous,Finish", Buttons(browser));

            // Previous goes back a step with the typed email kept.
            Post(browser, "btnPrevious");
            Assert.Equal("Contact (Step 2 of 3)", Tabs(browser));
            Assert.Equal("sam@example.com", browser.Input("Email"));

            Post(browser, "btnNext");
            Post(browser, "btnFinish", "Agreed", "on");
            // The finished row shows the agreed box as Yes and its status as Completed.
            Assert.Equal(surname + "|Sam|sam@example.com|Yes|Completed|Edit Save", browser.Rows("gridenrolment").Single(r => r.StartsWith(surname + "|")));
        }

        [Fact]
        public void HalfDoneItemOpensAtItsLastTab()
        {
            var browser = OpenApp();
            // The first grid row is the half-done Halfway item, with empty email and agreed cells.
            Assert.Equal("Halfway|Hana|||In progress|Edit Save", browser.Rows("gridenrolment")[0]);

            // Editing it opens at step 2, where it was left, instead of at step 1.
            Click(browser, "[^&]*\\$rptSurfaceGrid\\$ctl01\\$lnkEdit");
            Assert.Equal("Contact (Step 2 of 3)", Tabs(browser));
            Assert.Equal("Previous,Next", Buttons(browser));
            Assert.Equal("Halfway", browser.Input("Surname"));
        }

        [Fact]
        public void UnderShou1StaffOpenTheFormAtTheTabOfTheMasterPage()
        {
            // Under SHOU-1, staff get hfTabIndex 2 on the grid page. Editing shows all three tabs
            // without step numbers, only Save, and the first tab of fsurfaceTabsenrolment
            // selected.
            SetupCodeCollection.Under("SHOU-1", () =>
            {
                var browser = OpenApp("staff");
                Assert.Matches("<input type=\"hidden\" id=\"hfTabIndex\" name=\"[^\"]*\" value=\"2\" />", browser.Html);

                Click(browser, "[^&]*\\$rptSurfaceGrid\\$ctl01\\$lnkEdit");
                Assert.Equal("Applicant,Contact,Declaration", Tabs(browser));
                Assert.Equal("Save", Buttons(browser));
                Assert.Contains("setCurrentTab(0,'fsurfaceTabsenrolment');", browser.Html);
                Assert.Contains("id=\"fsurfaceTabsenrolment\"", browser.Html);
            });
        }

        [Fact]
        public void UnderGlob1StaffWalkTheWizard()
        {
            // Under GLOB-1, staff get the wizard as a user does, opening at the item's last tab.
            SetupCodeCollection.Under("GLOB-1", () =>
            {
                var browser = Click(OpenApp("staff"), "[^&]*\\$rptSurfaceGrid\\$ctl01\\$lnkEdit");
                Assert.Equal("Contact (Step 2 of 3)", Tabs(browser));
                Assert.Equal("Previous,Next", Buttons(browser));
            });
        }

        [Fact]
        public void UnderShou1AUserWhoFinishesIsSignedOutAndThanked()
        {
            // Under SHOU-1, finishing shows the modCompleteReg modal. The next request for the
            // page lands on /admin, where the page sends requests that have no signed-in user.
            SetupCodeCollection.Under("SHOU-1", () =>
            {
                var browser = Click(OpenApp(), "[^&]*\\$btnNew");
                Post(browser, "btnNext", "Surname", "Finisher" + DateTime.Now.Ticks);
                Post(browser, "btnNext", "Email", "done@example.com");
                Post(browser, "btnFinish");
                Assert.Contains("$('#modCompleteReg').modal();", browser.Html);
                Assert.Contains("id=\"modCompleteReg\"", browser.Html);
                Assert.Equal("/admin", browser.Get("/pages/enrolment").Path);
            });
        }
    }
}
