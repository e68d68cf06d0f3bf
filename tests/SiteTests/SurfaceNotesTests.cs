/*
 * Tests notes, attachments, the notes module and the photo field of the patients app through the
 * browser, posting files as multipart uploads with PostFile. New opens a fresh item and clicks a
 * field's link with a surname typed, and Edit opens an existing item from its grid row. Part cuts
 * one field's markup out of the page, so each assertion stays within that field. Served files are
 * fetched with a separate WebClient and compared as bytes or as UTF-8 text. New items carry a GUID
 * suffix in their surname, while the other tests use a seeded patient.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace SiteTests
{
    /// <summary>Notes, files and pictures on the items of the app "patients": its fields Photo, ClinicalNotes, Documents and NotesModule.</summary>
    public class SurfaceNotesTests
    {
        // a PNG 1000 pixels wide and 10 high
        private static readonly byte[] Picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAA+gAAAAKCAIAAACopeOnAAAASklEQVR42u3WQQ0AAAjEsJOCVKQhDRuQNKmCvZbqAQAAjosEAABg3AEAAOMOAADGHQAAMO4AAIBxBwAA4w4AABh3AADAuAMAwDcLKT25HImHWBAAAAAASUVORK5CYII=");

        private static Browser OpenApp()
        {
            return new Browser().SignIn("staff@example.com", "staff-pass").Get("/pages/patients");
        }

        /// <summary>A new item's form with the surname typed in, and the link clicked.</summary>
        private static Browser New(string surname, string link)
        {
            // btnNew is posted as an event target, not as a button.
            var browser = OpenApp().PostBack(null, null, "ctl00$main$patients$btnNew");
            // The surname is sent with the link's postback, so any save the link starts stores it.
            return browser.PostBack(new Dictionary<string, string> { { browser.Field("Surname"), surname } }, null, link);
        }

        private static Browser Edit(Browser browser, string surname)
        {
            // The label id holds the repeater row's ctl part, which is reused to build that row's
            // edit link. The surname must equal the label text exactly.
            string row = Regex.Match(browser.Html, "rptSurfaceGrid_(ctl\\d+)_lblSurname_\\d+\">" + surname + "<").Groups[1].Value;
            // An empty row part means the surname is not in the grid.
            Assert.NotEqual("", row);
            return browser.PostBack(null, null, "ctl00$main$patients$rptSurfaceGrid$" + row + "$lnkEdit");
        }

        /// <summary>The inner HTML of the element with the client id, up to the next field.</summary>
        private static string Part(Browser browser, string id)
        {
            // The lazy match ends at the next form-group div or at the end of the page, so the
            // last field still yields its markup. The result starts at id=, not at the element's
            // tag.
            return Regex.Match(browser.Html, "id=\"" + id + "\".*?(<div class=\"form-group|$)", RegexOptions.Singleline).Value;
        }

        private static byte[] Get(Browser browser, string url)
        {
            // A relative URL is resolved against the browser's current URL, and HtmlDecode turns
            // &amp; in an href back into &.
            using (var web = new WebClient())
                return web.DownloadData(new Uri(browser.Url, WebUtility.HtmlDecode(url)));
        }

        private static string Text(Browser browser, string url)
        {
            // Served files are compared as UTF-8 text.
            return Encoding.UTF8.GetString(Get(browser, url));
        }

        [Fact]
        public void NoteWithAFileIsSavedAndListedOnItsItem()
        {
            string surname = "Dube" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var browser = New(surname, "ctl00$main$patients$ClinicalNotes");
            Assert.Contains("$('#modAddNotepatients').modal();", browser.Html);

            // the new item is saved with its first note, whose file is stored beside it
            browser.PostFile(new Dictionary<string, string> { { browser.Field("radNewNote"), "Knee better after physio & rest." } },
                browser.Field("btnSaveNote"), browser.Field("radUploadNotes"), "xray.txt", Encoding.UTF8.GetBytes("x-ray report"));
            string notes = Part(browser, "ctl00_main_patients_ClinicalNotesfNotes");
            // The ampersand comes back as &amp;, so the note text is HTML-encoded on output.
            Assert.Contains("Knee better after physio &amp; rest.", notes);
            // The link text is the file name without its extension.
            Assert.Equal("x-ray report", Text(browser, Regex.Match(notes, "href=\"([^\"]*)\"[^>]*><img[^>]*>xray</a>").Groups[1].Value));

            // a second note without a file is a note of its own
            browser.PostBack(null, null, "ctl00$main$patients$ClinicalNotes");
            browser.PostBack(new Dictionary<string, string> { { browser.Field("radNewNote"), "Stairs next week." } }, browser.Field("btnSaveNote"));
            // A fresh edit from the grid shows what was stored, not what the last reply held.
            notes = Part(Edit(OpenApp(), surname), "ctl00_main_patients_ClinicalNotesfNotes");
            Assert.Equal(2, Regex.Matches(notes, "class=\"panel-heading\"").Count);
            Assert.Matches("Stairs next week\\.</div>\\s*</div>", notes);
            // The file stays with the first note; the second note has none.
            Assert.Single(Regex.Matches(notes, ">xray</a>"));
        }

        [Fact]
        public void AttachmentIsUploadedListedAndServed()
        {
            var browser = Edit(OpenApp(), "Pillay").PostBack(null, null, "ctl00$main$patients$Documents");
            Assert.Contains("$('#modAddFilepatients').modal();", browser.Html);
            browser.PostFile(null, browser.Field("btnUploadFile"), browser.Field("radUpload"), "scan.txt", Encoding.UTF8.GetBytes("scan of the knee"));

            // Close lists the field's files; each link opens its file
            browser.PostBack(null, browser.Field("btnCloseFileModal"));
            // After Close, the field's file list links to the uploaded file by its name without
            // the extension.
            string link = Regex.Match(Part(browser, "ctl00_main_patients_DocumentsfAttachments"), "href=\"([^\"]*)\"[^>]*><img[^>]*>scan</a>").Groups[1].Value;
            Assert.Equal("scan of the knee", Text(browser, link));

            // the files list of the item holds it too
            browser.PostBack(null, null, "ctl00$main$patients$btnAttachments");
            Assert.Contains("$('#modFilespatients').modal();", browser.Html);
            // The item's files list links by path only, so the absolute link is cut to its path
            // for the comparison.
            Assert.Matches("<a class=\"list-group-item\" target=\"_blank\" href=\"" + Regex.Escape(new Uri(link).AbsolutePath) + "\">scan</a>", browser.Html);
        }

        [Fact]
        public void UploadWithNoFileStoresNothing()
        {
            string surname = "Nofile" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var browser = New(surname, "ctl00$main$patients$Documents");
            // An empty file name with zero bytes is how a post with no chosen file is sent.
            browser.PostFile(null, browser.Field("btnUploadFile"), browser.Field("radUpload"), "", new byte[0]);
            browser.PostBack(null, browser.Field("btnCloseFileModal"));
            Assert.DoesNotContain("list-group-item", Part(browser, "ctl00_main_patients_DocumentsfAttachments"));
            // The new item was never saved, so its surname is missing from the grid.
            Assert.DoesNotContain(surname, OpenApp().Html);
        }

        [Fact]
        public void NotesModuleListsAddsAndEditsTheItemsNotes()
        {
            var browser = Edit(OpenApp(), "Pillay").PostBack(null, null, "ctl00$main$patients$btnNotes");
            Assert.Contains("$('#modNotespatients').modal();", browser.Html);
            browser.PostBack(null, null, "ctl00$main$patients$notes$btnNew");
            browser.PostBack(new Dictionary<string, string> { { "ctl00$main$patients$notes$radSurfaceNote", "Call back on Monday." } }, "ctl00$main$patients$notes$btnSave");
            // The tempered pattern (?:(?!card-header).)*? keeps the match inside one card, so the
            // edit link found belongs to this note.
            string card = Regex.Match(browser.Html, "card-header\">(?:(?!card-header).)*?>Call back on Monday\\.<", RegexOptions.Singleline).Value;
            string edit = Regex.Match(card, "ctl00\\$main\\$patients\\$notes\\$rptNotes\\$ctl\\d+\\$lnkEdit").Value;
            Assert.NotEqual("", edit);

            // Edit fills the note's text; Save writes it over the note
            browser.PostBack(null, null, edit);
            // The text area's markup puts a line break before its text, which is matched as \r?\n.
            Assert.Matches("name=\"ctl00\\$main\\$patients\\$notes\\$radSurfaceNote\"[^>]*>\r?\nCall back on Monday\\.</textarea>", browser.Html);
            browser.PostBack(new Dictionary<string, string> { { "ctl00$main$patients$notes$radSurfaceNote", "Call back on Tuesday." } }, "ctl00$main$patients$notes$btnSave");
            Assert.Contains(">Call back on Tuesday.<", browser.Html);
            // The edit replaced the note instead of adding a second one.
            Assert.DoesNotContain(">Call back on Monday.<", browser.Html);
        }

        [Fact]
        public void ItemWithFieldDataOpensWithItsNoteAndNotesModule()
        {
            var browser = Edit(OpenApp(), "Pillay");
            Assert.Equal("/pages/patients", browser.Path);
            Assert.Matches("<input[^>]*value=\"Pillay\"[^>]*name=\"ctl00\\$main\\$patients\\$Surname\"", browser.Html);
            string notes = Part(browser, "ctl00_main_patients_ClinicalNotesfNotes");
            Assert.Contains("Referred to the physiotherapist.", notes);
            // The referral letter is a seeded file whose text ends in a newline.
            Assert.Equal("Referral: Ravi Pillay, to the physiotherapist.\n", Text(browser, Regex.Match(notes, "href=\"([^\"]*)\"[^>]*><img[^>]*>Referral letter</a>").Groups[1].Value));
            Assert.Contains("id=\"ctl00_main_patients_notesNotesModule_btnNew\"", browser.Html);
            // the module is given its own field, whose display is its title
            Assert.Contains("id=\"ctl00_main_patients_notesNotesModule_lblNoteTitle\" class=\"font-weight-bold\">Notes</span>", browser.Html);
        }

        [Fact]
        public void PictureIsSavedWithTheItemResizedAndShownOnEdit()
        {
            string surname = "Photo" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var browser = New(surname, "ctl00$main$patients$PhotoEdit");
            // A new item without a picture shows the placeholder image, and the site serves it.
            Assert.Contains("background-image:url(/images/placeholder.png)", browser.Html);
            Assert.Equal(HttpStatusCode.OK, new Browser().Get("/images/placeholder.png").Status);
            Assert.Equal(HttpStatusCode.OK, new Browser().Get("/images/doc.png").Status);
            Assert.Contains("$('#modImageUpload').modal();", browser.Html);

            // Posting the picture in the Photo file field together with Save and back saves the
            // new item with it.
            browser.PostFile(null, browser.Field("btnSaveBack"), browser.Field("Photo"), "me.png", Picture);
            string url = Regex.Match(Edit(browser, surname).Html, "id=\"ctl00_main_patients_PhotoDiv\"[^>]*background-image:url\\((/upload/surface/\\d+/[^)]+\\.png)\\)").Groups[1].Value;
            Assert.NotEqual("", url);
            byte[] png = Get(browser, url);
            // Bytes 16 to 19 of a PNG hold the image width in the IHDR header, big-endian. A width
            // of 800 shows the 1000-pixel picture was resized.
            Assert.Equal(800, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
        }
    }
}
