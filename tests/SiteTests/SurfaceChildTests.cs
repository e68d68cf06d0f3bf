using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using framework_business;
using Xunit;

namespace SiteTests
{
    /// <summary>
    /// Child surfaces: the consultations of a patient listed in the patient's form (a Grid field), a consultation
    /// opened, saved, copied and deleted from there, and the prescriptions of a consultation in the Sub pop-up.
    /// Tests that change consultations work on a patient of their own.
    /// </summary>
    public class SurfaceChildTests
    {
        private static Browser OpenApp()
        {
            return new Browser().SignIn("staff@example.com", "staff-pass").Get("/pages/patients");
        }

        /// <summary>The rows and then the footer of a grid, each the text of its cells joined by "|".</summary>
        private static List<string> Rows(Browser browser, string gridId)
        {
            string grid = Regex.Match(browser.Html, "<table[^>]*id=\"" + gridId + "\">(.*?)</table>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(Regex.Replace(grid, "<thead>.*?</thead>", "", RegexOptions.Singleline), "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(r => string.Join("|", Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(c.Groups[1].Value, "<[^>]+>", " "), "\\s+", " ").Trim())))).ToList();
        }

        /// <summary>A new patient, saved by the New of its consultations grid, which opens the new consultation's form.</summary>
        private static Browser NewPatientsConsultation(string surname)
        {
            var browser = OpenApp();
            browser.PostBack(null, null, browser.Target("[^&]*\\$btnNew"));
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Surname"), surname } }, null, browser.Target("ctl00\\$main\\$patients\\$btnNewChild_[^&]*"));
            Assert.Equal("/pages/patients", browser.Path);
            Assert.Contains("<h2 class=\"surface-title\">Consultations</h2>", browser.Html);
            return browser;
        }

        private static Browser SaveConsultation(Browser browser, string date, string reason, string fee)
        {
            return browser.PostBack(new Dictionary<string, string> {
                { browser.Field("ConsultationDate"), date }, { browser.Field("Reason"), reason }, { browser.Field("Fee"), fee } }, browser.Field("btnSaveBack"));
        }

        /// <summary>The patient's form again, opened on the patient: the consultations Save or Cancel left.</summary>
        private static void AssertBackOnPatient(Browser browser, string surname)
        {
            Assert.Matches("<input[^>]*value=\"" + surname + "\"[^>]*name=\"ctl00\\$main\\$patients\\$Surname\"", browser.Html);
            Assert.Contains("$('#modSurfaceFormpatients').modal();", browser.Html);
        }

        [Fact]
        public void ChildRowsAreListedInTheParentFormWithTheirTotal()
        {
            var browser = OpenApp();
            browser.PostBack(null, null, browser.Target("[^&]*\\$rptSurfaceGrid\\$ctl01\\$lnkEdit"));
            Assert.Equal(new[] { "05/03/2024|Check-up|350.00|View|Edit Save|Copy|Delete Cancel", "10/04/2024|Flu|420.50|View|Edit Save|Copy|Delete Cancel", "||770.50||||" },
                Rows(browser, "gridConsultations"));
        }

        [Fact]
        public void NewChildIsSavedUnderItsParentOnly()
        {
            var browser = NewPatientsConsultation("Childnew");
            // the field that holds the parent, hidden, is not an input of the form
            Assert.DoesNotContain("$consultations$ParentSurfaceItemId\"", browser.Html);

            SaveConsultation(browser, "02/07/2024", "Sprain", "275.5");
            AssertBackOnPatient(browser, "Childnew");
            Assert.Equal(new[] { "02/07/2024|Sprain|275.50|View|Edit Save|Copy|Delete Cancel", "||275.50||||" }, Rows(browser, "gridConsultations"));

            var other = OpenApp();
            other.PostBack(null, null, other.Target("[^&]*\\$rptSurfaceGrid\\$ctl01\\$lnkEdit"));
            Assert.DoesNotContain(Rows(other, "gridConsultations"), r => r.Contains("Sprain"));
        }

        [Fact]
        public void ChildIsEditedCopiedAndCancelled()
        {
            var browser = SaveConsultation(NewPatientsConsultation("Childedit"), "03/07/2024", "Cough", "300");
            browser.PostBack(null, null, browser.Target("[^&]*rptconsultationsChild0Consultations\\$ctl01\\$lnkEdit"));
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Reason"), "Dry cough" } }, browser.Field("btnSaveBack"));
            Assert.Equal("03/07/2024|Dry cough|300.00|View|Edit Save|Copy|Delete Cancel", Rows(browser, "gridConsultations")[0]);

            // a copy opens the form filled from the consultation and saves a new one
            browser.PostBack(null, null, browser.Target("[^&]*rptconsultationsChild0Consultations\\$ctl01\\$lnkClone"));
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Fee"), "150" } }, browser.Field("btnSaveBack"));
            Assert.Equal(new[] { "03/07/2024|Dry cough|300.00|View|Edit Save|Copy|Delete Cancel", "03/07/2024|Dry cough|150.00|View|Edit Save|Copy|Delete Cancel", "||450.00||||" },
                Rows(browser, "gridConsultations"));

            browser.PostBack(null, null, browser.Target("[^&]*rptconsultationsChild0Consultations\\$ctl02\\$lnkEdit"));
            browser.PostBack(new Dictionary<string, string> { { browser.Field("Reason"), "Not kept" } }, browser.Field("btnCancel"));
            AssertBackOnPatient(browser, "Childedit");
            Assert.DoesNotContain(Rows(browser, "gridConsultations"), r => r.Contains("Not kept"));
        }

        [Fact]
        public void DeletedChildLeavesTheGridAndTheTotal()
        {
            var browser = SaveConsultation(NewPatientsConsultation("Childdelete"), "04/07/2024", "Rash", "100");
            browser.PostBack(null, null, browser.Target("ctl00\\$main\\$patients\\$btnNewChild_[^&]*"));
            SaveConsultation(browser, "05/07/2024", "Burn", "60");
            browser.PostBack(null, null, browser.Target("[^&]*rptconsultationsChild0Consultations\\$ctl01\\$lnkRemove"));
            Assert.Equal(new[] { "05/07/2024|Burn|60.00|View|Edit Save|Copy|Delete Cancel", "||60.00||||" }, Rows(browser, "gridConsultations"));
        }

        [Fact]
        public void DeletedParentTakesItsChildrenWithIt()
        {
            SaveConsultation(NewPatientsConsultation("Childgone"), "07/07/2024", "Sore throat", "90");
            int patients = SurfaceId("patients"), consultations = SurfaceId("consultations");
            int patient = (int)xData.GetSurfaceDataAll(patients, false, false).Rows.Cast<DataRow>().Single(r => Convert.ToString(r["Surname"]) == "Childgone")["itemId"];
            int consultation = (int)xData.GetChildSurfaceQueryData(consultations, patient, 0).Rows.Cast<DataRow>().Single()["itemId"];

            var browser = OpenApp();
            int row = Rows(browser, "gridpatients").FindIndex(r => r.Contains("|Childgone|"));
            browser.PostBack(null, null, browser.Target("[^&]*\\$rptSurfaceGrid\\$ctl" + (row + 1).ToString("00") + "\\$lnkRemove"));
            Assert.DoesNotContain(Rows(browser, "gridpatients"), r => r.Contains("|Childgone|"));
            Assert.Empty(xData.GetChildSurfaceQueryData(consultations, patient, 0).Rows);
            Assert.True(xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", consultation.ToString(), "", "pal_").Cast<oSurfaceItem>().Single().isDeleted);
        }

        private static int SurfaceId(string name)
        {
            return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", name, "", "pal_").Cast<oSurface>().Single().recId;
        }

        private const string Details = "ctl00$main$consultations$upConsultationDetails", Row = "ctl00$main$consultations$rptprescriptionsChild0Prescriptions$ctl01$";

        /// <summary>
        /// A consultation's form with a prescription saved in the Sub pop-up, posted as the browser posts it: New in the
        /// group's panel, the Sub's Save for the script manager, then the postback the Save forces for the Sub's form.
        /// </summary>
        private static Browser SubPrescription(string surname, string dosage)
        {
            var browser = SaveConsultation(NewPatientsConsultation(surname), "06/07/2024", "Fever", "80");
            browser.PostBack(null, null, browser.Target("[^&]*rptconsultationsChild0Consultations\\$ctl01\\$lnkEdit"));
            browser.PartialPostBack(Details, browser.Target("ctl00\\$main\\$consultations\\$btnNewChild_[^&]*"));
            Assert.Contains("$('#modChildAppSub').modal();", browser.Answer);
            browser.PartialPostBack("ctl00$smCanvas", "ctl00$main$prescriptions0$btnSave",
                new Dictionary<string, string> { { browser.Field("prescriptions0$Medicine"), "Paracetamol" }, { browser.Field("prescriptions0$Dosage"), dosage } }, true);
            Assert.Contains("forcePostBack('ctl00_main_prescriptions0_pnlSurfaceForm');", browser.Answer);
            return browser.PartialPostBack("ctl00$main$prescriptions0$upSurface", "ctl00_main_prescriptions0_pnlSurfaceForm");
        }

        [Fact]
        public void SubChildIsSavedInThePopUpAndEditedInItsRow()
        {
            // the postback the Sub's Save forces lists the prescription in the consultation's form
            var browser = SubPrescription("Childsub", "1 g");
            Assert.Equal(new[] { "Paracetamol|1 g||Edit Save|Delete Cancel", "|||" }, Rows(browser, "gridPrescriptions"));

            // its row, edited in place and saved, keeps its consultation (the form lists its grid again at each postback)
            browser.PartialPostBack(Details, Row + "lnkEdit");
            Assert.Matches("name=\"" + Regex.Escape(Row) + "Dosage\"[^>]*class=\"form-control\"", browser.Html);
            browser.PartialPostBack(Details, Row + "lnkSaveRow", new Dictionary<string, string> { { Row + "Dosage", "500 mg" } });
            Assert.Equal("Paracetamol|500 mg||Edit Save|Delete Cancel", Rows(browser, "gridPrescriptions")[0]);
        }

        [Fact]
        public void ChildRowCancelledShowsTheStoredValues()
        {
            var browser = SubPrescription("Childcancel", "200 mg");
            browser.PartialPostBack(Details, Row + "lnkEdit");
            browser.PartialPostBack(Details, Row + "lnkCancel", new Dictionary<string, string> { { Row + "Dosage", "999" } });
            Assert.Equal("Paracetamol|200 mg||Edit Save|Delete Cancel", Rows(browser, "gridPrescriptions")[0]);

            // back on the patient, the consultations grid has its own columns, not those of the prescriptions
            browser.PostBack(null, browser.Field("consultations$btnCancel"));
            AssertBackOnPatient(browser, "Childcancel");
            Assert.Equal(new[] { "06/07/2024|Fever|80.00|View|Edit Save|Copy|Delete Cancel", "||80.00||||" }, Rows(browser, "gridConsultations"));
        }
    }
}
