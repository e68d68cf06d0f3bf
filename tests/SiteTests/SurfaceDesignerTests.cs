/*
 * Drives the surface field designer as an administrator. Designer signs in and ticks the layout
 * toggle, NewField opens the new-field modal and picks a type, and Select, Options and Option read
 * drop-down lists out of the returned markup. Option values are record ids, so the tests look them
 * up by text before posting. Changes are checked in the page the designer writes back and, for the
 * calculated field, in the stored pal_ field records. Field names get a tick-based suffix, so
 * repeated runs add distinct fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using framework_business;
using Xunit;

namespace SiteTests
{
    /// <summary>
    /// The field designer of a surface app as an Administrator uses it. The tests that change fields, picklists and grid
    /// options do so on the app "suppliers" (db/11_surface_designer.sql), which no other test reads.
    /// </summary>
    public class SurfaceDesignerTests
    {
        /// <summary>The app's page with the designer turned on (Edit layout).</summary>
        private static Browser Designer(string app)
        {
            var browser = new Browser().SignIn("admin@example.com", "admin-pass").Get("/pages/" + app);
            // The toggle is both posted as on and used as the event target, the way its
            // auto-postback sends it.
            return browser.PostBack(new Dictionary<string, string> { { browser.Field("chkToggleLayout"), "on" } }, null, browser.Field("chkToggleLayout"));
        }

        /// <summary>The markup of the list whose name ends with $list.</summary>
        private static string Select(Browser browser, string list)
        {
            // Regex.Escape keeps any special characters in the list name literal. Singleline lets
            // the lazy match run across lines up to the first closing select tag. No match gives
            // an empty string.
            return Regex.Match(browser.Html, "<select name=\"[^\"]*\\$" + Regex.Escape(list) + "\".*?</select>", RegexOptions.Singleline).Value;
        }

        /// <summary>The texts of the options of the list whose name ends with $list.</summary>
        private static List<string> Options(Browser browser, string list)
        {
            string select = Select(browser, list);
            // Only plain option texts are read; an option with markup inside it would not match.
            return Regex.Matches(select, "<option[^>]*>([^<]*)</option>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>The value of the option of that text.</summary>
        private static string Option(Browser browser, string list, string text)
        {
            string select = Select(browser, list);
            // The value attribute must come right before the closing bracket and hold only digits.
            // When the text is not offered the result is an empty string, and the test would then
            // post an empty choice.
            return Regex.Match(select, "<option[^>]*value=\"(\\d+)\">" + Regex.Escape(text) + "</option>").Groups[1].Value;
        }

        /// <summary>New field with the type chosen (the modal shows that type's options).</summary>
        private static Browser NewField(Browser browser, string type)
        {
            browser.PostBack(null, browser.Field("btnNewField"));
            // The modal id is modField followed by the app name, and the script call shows the
            // page asked for that modal to open.
            Assert.Contains("$('#modFieldsuppliers').modal();", browser.Html);
            // Choosing the type posts back on its own, and the reply shows the options of that
            // type.
            return browser.PostBack(new Dictionary<string, string> { { browser.Field("ddFieldTypes"), Option(browser, "ddFieldTypes", type) } }, null, browser.Field("ddFieldTypes"));
        }

        [Fact]
        public void DesignerShowsForAnAdministratorNotForStaff()
        {
            var staff = new Browser().SignIn("staff@example.com", "staff-pass").Get("/pages/patients");
            // For staff, neither the toggle nor the field modal appears anywhere in the markup.
            Assert.DoesNotContain("chkToggleLayout", staff.Html);
            Assert.DoesNotContain("modFieldpatients", staff.Html);

            var admin = Designer("patients");
            // These controls are written only in designer mode, including the per-field edit,
            // delete and add links of Surname and the Patient Details panel.
            foreach (string id in new[] { "btnNewField", "btnManagePicklists", "btnLookCat", "btnGrid", "btnSavePositions", "lnkInEdSurname", "lnkInDelSurname", "lnkInAdPatientDetails" })
                Assert.Contains("id=\"ctl00_main_patients_" + id + "\"", admin.Html);
            admin.PostBack(null, admin.Field("btnNewField"));
            Assert.Contains("$('#modFieldpatients').modal();", admin.Html);
            Assert.Contains("id=\"modFieldpatients\"", admin.Html);
        }

        [Fact]
        public void TextFieldAddedShowsOnTheFormAndInTheGrid()
        {
            var browser = NewField(Designer("suppliers"), "Text");
            // Ticks % 1000000 gives up to six digits, so each run adds a field with a different
            // name.
            string display = "Phone" + DateTime.Now.Ticks % 1000000;
            browser.PostBack(new Dictionary<string, string> {
                { browser.Field("txtDisplay"), display }, { browser.Field("ddParentFields"), Option(browser, "ddParentFields", "Details") },
                { browser.Field("chkActiveField"), "on" }, { browser.Field("chkGridActive"), "on" } }, browser.Field("btnSaveSurfaceField"));

            // the form is written again and opens anew, the designer still on
            Assert.Contains("name=\"ctl00$main$suppliers$Supplier_Details_" + display + "\"", browser.Html);
            // The grid's header row is ctl00 of the repeater, and the new column's header shows
            // the display text.
            Assert.Matches("<th id=\"ctl00_main_suppliers_rptSurfaceGrid_ctl00_thSupplier_Details_" + display + "\">" + display + "</th>", browser.Html);
            Assert.Contains("id=\"ctl00_main_suppliers_lnkInEdSupplier_Details_" + display + "\"", browser.Html);
        }

        [Fact]
        public void FieldRemovedLeavesTheForm()
        {
            var browser = Designer("suppliers");
            Assert.Contains("name=\"ctl00$main$suppliers$Supplier_Details_Fax\"", browser.Html);
            // The delete link is posted as an event target, not as a button.
            browser.PostBack(null, null, "ctl00$main$suppliers$lnkInDelSupplier_Details_Fax");
            // Another field's edit link proves the designer is still on after the removal.
            Assert.Contains("id=\"ctl00_main_suppliers_lnkInEdSupplier_Details_Name\"", browser.Html);
            Assert.DoesNotContain("Supplier_Details_Fax", browser.Html);
        }

        [Fact]
        public void PicklistEntryAddedIsOfferedOnTheForm()
        {
            var browser = Designer("suppliers");
            browser.PostBack(null, browser.Field("btnManagePicklists"));
            Assert.Contains("$('#modLoookupssuppliers').modal();", browser.Html);
            // Choosing the category posts back and lists the category's existing entries.
            browser.PostBack(new Dictionary<string, string> { { browser.Field("ddCategory"), Option(browser, "ddCategory", "Supplier kinds") } }, null, browser.Field("ddCategory"));
            Assert.Contains("<td>Retail</td>", browser.Html);

            // Sequence 3 places the new entry after the seeded ones.
            browser.PostBack(new Dictionary<string, string> { { browser.Field("txtEntry"), "Online" }, { browser.Field("txtSequence"), "3" } }, browser.Field("btnSaveEntry"));
            Assert.Contains("<td>Online</td><td>3</td>", browser.Html);
            // Distinct drops repeated texts and keeps their first places. The order follows the
            // sequences, with the Select prompt first.
            Assert.Equal(new[] { "Select", "Wholesale", "Retail", "Online" }, Options(browser.Get("/pages/suppliers"), "Supplier_Details_Kind").Distinct());
        }

        [Fact]
        public void GridOptionSavedIsFollowedByTheGrid()
        {
            var browser = Designer("suppliers");
            browser.PostBack(null, browser.Field("btnGrid"));
            Assert.Contains("$('#modGridOptionssuppliers').modal();", browser.Html);
            // Edit is already allowed on the seeded grid before any option is saved.
            Assert.Matches("<input[^>]*name=\"ctl00\\$main\\$suppliers\\$surfaceGrids1\\$chkAllowEdit\"[^>]*checked", browser.Html);

            // View, from Administrators up
            browser.PostBack(new Dictionary<string, string> { { browser.Field("chkAllowView"), "on" }, { browser.Field("ddViewAccess"), "4" } }, browser.Field("btnSaveGridOptions"));
            Assert.Contains("<th id=\"ctl00_main_suppliers_rptSurfaceGrid_ctl00_thView\">View</th>", browser.Html);
            var staff = new Browser().SignIn("staff@example.com", "staff-pass").Get("/pages/suppliers");
            // Staff fall below the chosen access level, so they lose the View column but keep
            // Edit.
            Assert.DoesNotContain("thView", staff.Html);
            Assert.Contains("<th id=\"ctl00_main_suppliers_rptSurfaceGrid_ctl00_thEdit\">Edit</th>", staff.Html);
        }

        [Fact]
        public void FieldEditedOpensWithItsPositionAndActionSource()
        {
            // Age (position 6) takes its years from the date of birth
            var browser = Designer("patientinformation");
            browser.PostBack(null, null, browser.Target("[^&]*\\$lnkInEdPatientInformation_PatientDetails_Age"));
            // The sequence list opens on the field's stored position.
            Assert.Contains("<option selected=\"selected\" value=\"6\">6</option>", Select(browser, "ddSequence"));
            Assert.Matches("<option selected=\"selected\" value=\"\\d+\">Date of birth</option>", Select(browser, "ddActionSource"));
        }

        [Fact]
        public void CalculatedFieldIsSavedWithTheSourceItsActionOffers()
        {
            var browser = NewField(Designer("suppliers"), "Calculation");
            // Choosing an action type loads the actions that belong to that type.
            browser.PostBack(new Dictionary<string, string> { { browser.Field("ddActionTypes"), Option(browser, "ddActionTypes", "Calculation") } }, null, browser.Field("ddActionTypes"));
            // For each action, lists the sources it must offer. Subset checks that they are all
            // among the listed options; other sources may be listed too.
            foreach (var offered in new Dictionary<string, string[]> { { "Age", new[] { "Date of birth", "Contact ID number" } }, { "Gender", new[] { "Contact ID number" } }, { "VAT", new[] { "Price" } } })
            {
                browser.PostBack(new Dictionary<string, string> { { browser.Field("ddActions"), Option(browser, "ddActions", offered.Key) } }, null, browser.Field("ddActions"));
                Assert.Subset(new HashSet<string>(Options(browser, "ddActionSource")), new HashSet<string>(offered.Value));
            }

            string display = "Vat" + DateTime.Now.Ticks % 1000000;
            // The action left selected by the loop is saved with the field, and Price is picked as
            // its source. The check below expects VAT.
            browser.PostBack(new Dictionary<string, string> {
                { browser.Field("txtDisplay"), display }, { browser.Field("ddParentFields"), Option(browser, "ddParentFields", "Details") },
                { browser.Field("chkActiveField"), "on" }, { browser.Field("ddActionSource"), Option(browser, "ddActionSource", "Price") } }, browser.Field("btnSaveSurfaceField"));
            Assert.Contains("name=\"ctl00$main$suppliers$Supplier_Details_" + display + "\"", browser.Html);

            // Reads the stored field back by its full name. Single fails if the save wrote no
            // record or two.
            oSurfaceField saved = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", "Supplier_Details_" + display, "", "pal_").Cast<oSurfaceField>().Single();
            oSurfaceField price = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", "Supplier_Details_Price", "", "pal_").Cast<oSurfaceField>().Single();
            // actionSource holds the recId of the source field.
            Assert.Equal(price.recId, saved.actionSource);
            // action holds the recId of an oSurfaceAction, whose action text names the
            // calculation.
            Assert.Equal("VAT", xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", saved.action.ToString(), "", "pal_").Cast<oSurfaceAction>().Single().action);
        }
    }
}
