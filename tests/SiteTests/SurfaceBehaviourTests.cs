/*
 * Drives the seeded app's patient form through a signed-in Browser. OpenApp opens the page, Change
 * posts one field as its own postback so that the field's on-change behaviour runs, and Save posts
 * many fields with the Save and back button. Saved items are found again as pipe-joined grid rows
 * through Row, keyed by a surname that carries the run's tick count. Age recomputes the expected
 * age locally, so the assertions do not depend on the day the tests run. A second class runs under
 * a setup code in a shared xUnit collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SiteTests
{
    /// <summary>
    /// The fields of the app PatientInformation (db/12_surface_behaviours.sql) that react on change, are calculated on
    /// save, draw item codes, are unique or show content.
    /// </summary>
    public class SurfaceBehaviourTests
    {
        /// <summary>
        /// Field ids on the form are a panel prefix followed by the field name, so these two
        /// prefixes cover the Details and Billing panels.
        /// </summary>
        private const string Details = "PatientInformation_PatientDetails_", Billing = "PatientInformation_Billing_";
        // the values of this run (the unique ID number of one run may not be another's)
        private static readonly string Run = DateTime.Now.Ticks.ToString();

        internal static Browser OpenApp(string email = "staff@example.com", string password = "staff-pass")
        {
            // The path check fails the test at once if the sign-in or the access was refused and
            // the page redirected.
            var browser = new Browser().SignIn(email, password).Get("/pages/patientinformation");
            Assert.Equal("/pages/patientinformation", browser.Path);
            return browser;
        }

        private static string Row(Browser browser, string surname)
        {
            // Rows come back as cells joined by "|". Matching the surname plus the separator stops
            // First1 from matching First12. SingleOrDefault gives null when the item was not
            // saved, but throws when two rows share the surname.
            return browser.Rows("gridPatientInformation").SingleOrDefault(r => r.StartsWith(surname + "|"));
        }

        /// <summary>Posts the new values as a browser does when the field changes (its own postback).</summary>
        private static Browser Change(Browser browser, string id, string value)
        {
            // The field's own name is both the key of the posted value and the event target, the
            // way an auto-postback control sends it. No button is pressed.
            return browser.PostBack(new Dictionary<string, string> { { browser.Field(id), value } }, null, browser.Field(id));
        }

        private static Browser Save(Browser browser, Dictionary<string, string> values)
        {
            // Keys are field ids, which Field turns into posted names. Pressing btnSaveBack saves
            // the item and returns to the grid, where Row can then read it.
            return browser.PostBack(values.ToDictionary(v => browser.Field(v.Key), v => v.Value), browser.Field("btnSaveBack"));
        }

        [Fact]
        public void ChangedFieldsRecalculateTheirTargets()
        {
            var browser = Change(OpenApp(), Billing + "Amount", "1234.50");
            // 1234.50 × 0.15 = 185.175, which the form shows rounded to two places as 185.18.
            Assert.Equal("185.18", browser.Input(Billing + "VAT"));    // 15% of the setup
            Change(browser, Billing + "Amount", "");
            Assert.Equal("", browser.Input(Billing + "VAT"));    // an emptied amount has none

            Change(browser, Details + "IDNumber", "8505140800083");
            Assert.Equal("Female", browser.Input(Details + "Gender"));

            // a date of birth as the form writes dates (dd/MM/yyyy)
            Change(browser, Details + "DateofBirth", "25/12/1990");
            // The expected age uses the same rule as Age below, so the test holds on whatever day
            // it runs.
            Assert.Equal(Age(new DateTime(1990, 12, 25)).ToString(), browser.Input(Details + "Age"));
        }

        [Fact]
        public void ChoicesShowTheFieldsAndReasonTheyAskFor()
        {
            var browser = OpenApp();
            Assert.DoesNotContain(Details + "MedicalAidNumber", browser.Html);
            // The reason box of Referral is present in the markup but stays disabled until a
            // choice that asks for a reason is picked.
            Assert.Matches("<input[^>]*name=\"[^\"]*\\$reason" + Details + "Referral\"[^>]*disabled", browser.Html);

            // Option values are record ids, so they are read from the markup rather than written
            // into the test.
            string other = Regex.Match(browser.Html, "<option value=\"(\\d+)\">Other</option>").Groups[1].Value;
            Change(browser, Details + "Referral", other);
            Assert.DoesNotMatch("<input[^>]*name=\"[^\"]*\\$reason" + Details + "Referral\"[^>]*disabled", browser.Html);

            // Takes the value of the first radio button of MedicalAid found in the markup, matched
            // by its posted name.
            string yes = Regex.Match(browser.Html, "name=\"[^\"]*\\$" + Details + "MedicalAid\" value=\"(\\d+)\"").Groups[1].Value;
            Change(browser, Details + "MedicalAid", yes);
            Assert.Contains(Details + "MedicalAidNumber", browser.Html);

            // Finds the check box whose label reads Diabetes and keeps its posted name, because
            // the check box list names each box by its index.
            string diabetes = Regex.Match(browser.Html, "name=\"[^\"]*\\$(" + Details + "Conditions_\\d+)\"[^>]*/><label[^>]*>Diabetes<").Groups[1].Value;
            Assert.DoesNotContain(Details + "Medication", browser.Html);
            Change(browser, diabetes, "on");
            Assert.Contains(Details + "Medication", browser.Html);

            // the box shows the employer's details (shown until it first changes) and hides them when unticked
            string injury = "PatientInformation_PersonResponsibleforAccountPaymentMainMemberofMedicalAid_InjuryonDuty";
            Change(browser, injury, "on");
            Assert.Contains("EmployerDetailsInjuryonDuty_EmployerName", browser.Html);
            // An empty value is how an unticked box is posted here, and it hides the employer
            // panel again.
            Change(browser, injury, "");
            Assert.DoesNotContain("EmployerDetailsInjuryonDuty_EmployerName", browser.Html);
        }

        [Fact]
        public void AgeIsComputedFromTheDateOfBirthAndStoredOnSave()
        {
            string surname = "Age" + Run;
            // The ID number also carries the run, so the unique ID rule does not refuse it on a
            // later run.
            var browser = Save(OpenApp(), new Dictionary<string, string> { { Details + "Surname", surname }, { Details + "IDNumber", "A" + Run },
                { Details + "DateofBirth", "14/05/1985" } });
            string age = Age(new DateTime(1985, 5, 14)).ToString();
            // The grid shows the date of birth and the age as adjacent cells, so one substring
            // checks both of them.
            Assert.Contains("|14/05/1985|" + age + "|", Row(browser, surname));
        }

        [Fact]
        public void LookupAndDivideAreCalculatedOnSave()
        {
            string surname = "Bill" + Run;
            var browser = Save(OpenApp(), new Dictionary<string, string> { { Details + "Surname", surname }, { Details + "IDNumber", "B" + Run },
                { Billing + "Amount", "3000" }, { Billing + "Visits", "3" } });
            // amount, VAT, per visit (3000 / 3), band (from 2000.01 in the range surface, whose bands are not stored in order)
            Assert.EndsWith("|3000.00|450.00|1000.00|Large|Edit Save", Row(browser, surname));
        }

        [Fact]
        public void UniqueFieldRefusesAnotherItemsValueButNotItsOwn()
        {
            string id = "U" + Run;
            var browser = Save(OpenApp(), new Dictionary<string, string> { { Details + "Surname", "First" + Run }, { Details + "IDNumber", id } });
            Assert.NotNull(Row(browser, "First" + Run));

            // The same ID in lower case is refused, which shows that the uniqueness check ignores
            // case.
            Save(browser, new Dictionary<string, string> { { Details + "Surname", "Second" + Run }, { Details + "IDNumber", id.ToLower() } });
            Assert.Contains("ID number is not unique.", browser.Html);
            // A fresh browser reloads the grid to prove that the refused item was not stored.
            Assert.Null(Row(OpenApp(), "Second" + Run));

            // saved again, the item keeps its own value
            browser = OpenApp();
            // FindIndex gives the row's zero-based place in the grid, or -1 if the item is
            // missing.
            int row = browser.Rows("gridPatientInformation").FindIndex(r => r.StartsWith("First" + Run + "|"));
            // Repeater rows are numbered from ctl01 because ctl00 is the header, so row 0 maps to
            // ctl01 and row 9 maps to ctl10.
            browser.PostBack(null, null, browser.Target("[^&]*\\$rptSurfaceGrid\\$ctl" + (row + 1).ToString("00") + "\\$lnkEdit"));
            Assert.Equal(id, browser.Input(Details + "IDNumber"));
            // btnSave keeps the form open, so the success message can be read. The ID equals the
            // item's own value, yet it is accepted.
            browser.PostBack(null, browser.Field("btnSave"));
            Assert.Contains("your item was updated successfully.", browser.Html);
        }

        [Fact]
        public void NewItemsGetTheNextCodesOfTheirUser()
        {
            var browser = OpenApp("admin@example.com", "admin-pass");
            string first = browser.Input(Details + "FileNumber");
            // Codes are P followed by digits, and the form shows the next code before the item is
            // saved.
            Assert.Matches("^P\\d+$", first);
            Save(browser, new Dictionary<string, string> { { Details + "Surname", "Code" + Run }, { Details + "IDNumber", "C" + Run } });
            // After a save the form offers the following code: if P41 was shown, P42 is expected.
            Assert.Equal("P" + (int.Parse(first.Substring(1)) + 1), browser.Input(Details + "FileNumber"));
            Assert.Contains("|" + first + "|", Row(browser, "Code" + Run));
        }

        [Fact]
        public void SumOfTheChildRowsIsStoredAndListedWhenTheParentIsSaved()
        {
            // a patient of this test (saved by the New of its consultations) with two consultations, then saved again
            string surname = "Sum" + Run;
            // Opens the patients app and clicks New, posting the control's raw name as the event
            // target.
            var browser = new Browser().SignIn("staff@example.com", "staff-pass").Get("/pages/patients").PostBack(null, null, "ctl00$main$patients$btnNew");
            // The New link of the consultation child list has a varying suffix, so it is found by
            // pattern.
            string newConsultation = browser.Target("ctl00\\$main\\$patients\\$btnNewChild_[^&]*");
            // Clicking the link with a surname typed saves the parent first and then opens a new
            // consultation.
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Surname"), surname } }, null, newConsultation);
            // Each consultation is saved, and the next one is opened through the same link. The
            // final postback saves the parent and returns to its grid.
            Save(browser, new Dictionary<string, string> { { "Reason", "Check-up" }, { "Fee", "100" } }).PostBack(null, null, newConsultation);
            Save(browser, new Dictionary<string, string> { { "Reason", "Flu" }, { "Fee", "25.50" } }).PostBack(null, browser.Field("btnSaveBack"));
            // The parent's stored sum is 100 + 25.50 = 125.50. The empty and zero cells are other
            // fields of this parent that were left unset.
            Assert.EndsWith("|" + surname + "|||0|0.00|No|125.50|Edit Save|Delete Cancel", browser.Rows("gridpatients").Single(r => r.Contains("|" + surname + "|")));
        }

        [Fact]
        public void ContentFieldShowsItsContent()
        {
            // A content field renders as a span whose id joins the app, panel and field names, and
            // the span holds the field's HTML text.
            Assert.Matches("<span id=\"ctl00_main_PatientInformation_" + Billing + "Claims\"><p>We claim from your medical aid directly", OpenApp().Html);
        }

        /// <summary>
        /// Whole years of age: the difference of the calendar years, minus one when this year's
        /// birthday is still ahead. A 29 February birthday becomes 28 February in other years,
        /// through AddYears.
        /// </summary>
        private static int Age(DateTime born)
        {
            int years = DateTime.Today.Year - born.Year;
            return born.AddYears(years) > DateTime.Today ? years - 1 : years;
        }
    }

    /// <summary>Under STUD-1 a user who holds no codes is told so when he opens a new item of an app that draws them.</summary>
    [Collection("setup code")]
    public class SurfaceBehaviourSetupTests
    {
        [Fact]
        public void UserWithoutCodesGetsTheNoticeUnderStud1()
        {
            // The body runs inside Under with the setup code. Sharing the xUnit collection keeps
            // tests that switch setup codes from running in parallel.
            SetupCodeCollection.Under("STUD-1", () =>
            {
                var browser = SurfaceBehaviourTests.OpenApp();
                browser.PostBack(null, null, browser.Target("[^&]*\\$btnNew"));
                // The page opens the modal with a script it writes, so the test looks for that
                // call and for the notice text.
                Assert.Contains("$('#modCleanPatientInformation').modal();", browser.Html);
                Assert.Contains("All Exam Numbers used", browser.Html);
            });
        }
    }
}
