/*
 * Exercises the form buttons of two seeded apps end to end. Save signs in, opens a new item, posts
 * its fields and reloads the grid; ClickRow finds a grid row by its text and fires one of its
 * links. Outcomes are read back from three places: the form markup through Value, the database
 * through xData query rows and typed records, and the mail pickup folder through Mails. Item names
 * get a random suffix, so rows and mails of earlier runs never match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using framework_business;
using Xunit;

namespace SiteTests
{
    /// <summary>
    /// The buttons of the surface form on the seeded apps "registrations" and "applicants" (db/13_surface_buttons.sql):
    /// the Button fields, the grid's Debtors button, the registration e-mail and the custom save action.
    /// Each test saves an item of its own, under a name no other test uses.
    /// </summary>
    public class SurfaceButtonsTests
    {
        private const string Patient = "PatientInformation_PatientDetails_", Applicant = "ApplicantInformation_ApplicantInformation_";

        /// <summary>The name with a suffix of this run: the database and the mail folder may hold the items and mails of earlier runs.</summary>
        internal static string Unique(string name)
        {
            // Appends eight hex characters of a new GUID, so Visitlog becomes Visitlog followed by
            // eight hex characters.
            return name + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>A new item saved on the app's page by the user, with the values (field name → value).</summary>
        internal static Browser Save(string email, string password, string app, Dictionary<string, string> values)
        {
            var browser = new Browser().SignIn(email, password).Get("/pages/" + app);
            // New is found by pattern because the control prefix in front of $btnNew depends on
            // the page.
            browser.PostBack(null, null, browser.Target("[^&]*\\$btnNew"));
            browser.PostBack(values.ToDictionary(v => browser.Field(v.Key), v => v.Value), browser.Field("btnSave"));
            // Getting the page again shows the grid with the new item, which ClickRow and the row
            // checks need.
            return browser.Get("/pages/" + app);
        }

        /// <summary>Clicks the link of the grid row that shows the text.</summary>
        internal static Browser ClickRow(Browser browser, string text, string link)
        {
            // Singleline lets a row span several lines, and the lazy match stops at each row's own
            // closing tag. Single throws when the text is in no row or in more than one, so the
            // texts must be unique.
            string row = Regex.Matches(browser.Html, "<tr>.*?</tr>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Value).Single(r => r.Contains(">" + text + "<"));
            // The link's target sits inside __doPostBack with its quotes encoded as &#39;. A link
            // that is absent yields an empty target.
            return browser.PostBack(null, null, Regex.Match(row, "__doPostBack\\(&#39;([^&]*\\$" + link + ")&#39;").Groups[1].Value);
        }

        /// <summary>The row of the app's query table whose column holds the value.</summary>
        internal static DataRow QueryRow(string app, string column, string value)
        {
            // Finds the app's surface record by its name in the pal_ tables. Single fails if the
            // name is missing or repeated.
            int surfaceId = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", app, "", "pal_").Cast<oSurface>().Single().recId;
            // Loads every data row of the app and keeps the one whose column, as a string, equals
            // the value. Convert.ToString turns DBNull into an empty string.
            return xData.GetSurfaceDataAll(surfaceId, false, false).Rows.Cast<DataRow>().Single(r => Convert.ToString(r[column]) == value);
        }

        private static int ItemId(string app, string column, string value)
        {
            // The itemId column is the id that the visit log, the enquiry page and the mail
            // subject all use.
            return (int)QueryRow(app, column, value)["itemId"];
        }

        private static List<oMedicalPatientVisitLog> Visits(int itemId)
        {
            // Returns the visit log records whose surfaceItemId is the given item.
            return xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientVisitLog), "surfaceItemId", itemId.ToString(), "recId", "pal_").Cast<oMedicalPatientVisitLog>().ToList();
        }

        private static string Value(Browser browser, string id)
        {
            // Finds the input whose posted name ends in $id, then reads its value attribute and
            // decodes it from HTML. Gives an empty string when either the input or the attribute
            // is missing.
            return WebUtility.HtmlDecode(Regex.Match(Regex.Match(browser.Html, "<input[^>]*name=\"[^\"]*\\$" + id + "\"[^>]*>").Value, " value=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>The mails in the pickup folder (web.config) that hold the text.</summary>
        internal static string[] Mails(string text)
        {
            // Reads every .eml file in the pickup folder, so mails of earlier runs are searched
            // too. Callers therefore match on a unique surname.
            return Directory.GetFiles("/tmp/site-mail", "*.eml").Select(File.ReadAllText).Where(m => m.Contains(text)).ToArray();
        }

        [Fact]
        public void StatusButtonWritesTheVisitLogAndCopyButtonsCopy()
        {
            string surname = Unique("Visitlog");
            var browser = Save("staff@example.com", "staff-pass", "registrations", new Dictionary<string, string> { { Patient + "Surname", surname } });
            int itemId = ItemId("registrations", Patient + "Surname", surname);
            ClickRow(browser, surname, "lnkEdit");

            // The status field is a button. The first click shows In Progress and opens one visit
            // with a sign-in time.
            browser.PostBack(null, browser.Field("PatientProfile_PatientStatus"));
            Assert.Equal("Status: In Progress", Value(browser, "PatientProfile_PatientStatus"));
            var visit = Visits(itemId).Single();
            // The sign-in falls within the last hour, and a sign-out year of 1900 marks the visit
            // as still open.
            Assert.True(visit.signInDate > DateTime.Now.AddHours(-1) && visit.signOutDate.Year == 1900);

            // The second click sets Pending and closes the same visit instead of adding one, as
            // Single shows.
            browser.PostBack(null, browser.Field("PatientProfile_PatientStatus"));
            Assert.Equal("Status: Pending", Value(browser, "PatientProfile_PatientStatus"));
            Assert.True(Visits(itemId).Single().signOutDate >= visit.signInDate);

            // The address is posted together with the copy button's click, so the copy reads the
            // value just typed.
            browser.PostBack(new Dictionary<string, string> { { browser.Field(Patient + "ResidentialAddress"), "12 Kloof St" } }, browser.Field(Patient + "CopyResidentialToPostal"));
            Assert.Equal("12 Kloof St", Value(browser, Patient + "PostalAddress"));
            // Copies the patient's details into the payer panel, and the surname there proves it.
            browser.PostBack(null, browser.Field("PatientInformation_PersonResponsibleforAccountPayment_CopyFromPatient"));
            Assert.Equal(surname, Value(browser, "PatientInformation_PersonResponsibleforAccountPayment_Surname"));
        }

        [Fact]
        public void CandidateReportDownloadsAsPdf()
        {
            string surname = Unique("Reportee");
            var browser = Save("staff@example.com", "staff-pass", "applicants", new Dictionary<string, string> { { Applicant + "Surname", surname } });
            ClickRow(browser, surname, "lnkEdit");
            // The report button answers with the file itself, so the body is checked for the PDF
            // signature.
            browser.PostBack(null, browser.Field(Applicant + "PRINORACandidateReport"));
            Assert.StartsWith("%PDF-", browser.Html);
        }

        [Fact]
        public void CopyActionButtonCopiesItsSourceField()
        {
            string surname = Unique("Copied");
            var browser = Save("staff@example.com", "staff-pass", "applicants", new Dictionary<string, string> { { Applicant + "Surname", surname }, { Applicant + "FirstNames", "Zanele" } });
            ClickRow(browser, surname, "lnkEdit");
            // The copy button is named btn plus the name of the field it fills.
            browser.PostBack(null, browser.Field("btn" + Applicant + "KnownAs"));
            Assert.Equal("Zanele", Value(browser, Applicant + "KnownAs"));
        }

        [Fact]
        public void DebtorsButtonOpensTheItemsAccountOnTheEnquiryPage()
        {
            string surname = Unique("Debtor");
            var browser = Save("staff@example.com", "staff-pass", "registrations", new Dictionary<string, string> { { Patient + "Surname", surname } });
            int itemId = ItemId("registrations", Patient + "Surname", surname);
            // btnDebtors is a link in the grid row and is posted back the same way as Edit.
            ClickRow(browser, surname, "btnDebtors");
            Assert.Equal("/pages/enquiry", browser.Path);
            Assert.Contains("Account " + itemId + "<", browser.Html);
            Assert.Contains("<td>" + surname + "</td>", browser.Html);
        }

        [Fact]
        public void SaveRunsTheAppsCustomSaveAction()
        {
            string surname = Unique("Customsave");
            Save("staff@example.com", "staff-pass", "applicants", new Dictionary<string, string> { { Applicant + "Surname", surname } });
            int itemId = ItemId("applicants", Applicant + "Surname", surname);
            // The custom save action mails the saved values as a table. Matching the surname cell
            // picks this item's mail, and Single fails if there is none or a duplicate.
            string mail = Mails("<th align=\"left\">Surname</th><td>" + surname + "</td>").Single();
            Assert.Contains("Subject: applicants: item " + itemId + " saved", mail);
        }
    }

    /// <summary>The registration e-mail, sent when a ClientUser saves a new patient under setup SHOU-1.</summary>
    [Collection("setup code")]
    public class SurfaceRegistrationMailTests
    {
        [Fact]
        public void ClientUserSavingANewPatientSendsTheRegistrationMailOnce()
        {
            SetupCodeCollection.Under("SHOU-1", () =>
            {
                const string patient = "PatientInformation_PatientDetails_";
                string surname = SurfaceButtonsTests.Unique("Registree");
                var browser = SurfaceButtonsTests.Save("client@example.com", "client-pass", "registrations", new Dictionary<string, string> {
                    { patient + "FirstNames", "Lerato" }, { patient + "Surname", surname }, { patient + "EmailAddress", "lerato@example.com" } });
                // The mail goes to the admin address and names the registrant with their e-mail.
                // The empty slot after the comma is a value that was not filled in.
                Assert.Contains("To: admin@example.com", SurfaceButtonsTests.Mails("<p>Lerato " + surname + " (lerato@example.com, ) registered").Single());

                // saved again, the item keeps its e-mail sent box: no second mail
                SurfaceButtonsTests.ClickRow(browser, surname, "lnkEdit");
                browser.PostBack(new Dictionary<string, string> { { browser.Field(patient + "MobileNumber"), "0831112222" } }, browser.Field("btnSave"));
                // The changed value is stored, which proves the second save happened before the
                // mails are counted.
                Assert.Equal("0831112222", SurfaceButtonsTests.QueryRow("registrations", patient + "Surname", surname)[patient + "MobileNumber"]);
                // Single over all mails with this surname shows that the second save sent none.
                Assert.Single(SurfaceButtonsTests.Mails(surname));
                // The EmailSent flag was stored as set together with the first mail.
                Assert.True(Convert.ToBoolean(SurfaceButtonsTests.QueryRow("registrations", patient + "Surname", surname)[patient + "EmailSent"]));

                // saved by Staff, to whom it does not go, no mail is stored as sent
                string walkIn = SurfaceButtonsTests.Unique("Walkin");
                SurfaceButtonsTests.Save("staff@example.com", "staff-pass", "registrations", new Dictionary<string, string> { { patient + "Surname", walkIn } });
                // A save by staff sends no mail, so the item's flag stays false.
                Assert.False(Convert.ToBoolean(SurfaceButtonsTests.QueryRow("registrations", patient + "Surname", walkIn)[patient + "EmailSent"]));
            });
        }
    }
}
