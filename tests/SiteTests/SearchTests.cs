/*
 * Posts keywords to the search page and reads its labels and result lists from the returned HTML.
 * Search checks the page loads before posting the keyword with the search button; Label pulls the
 * text of a span whose id ends with the given id. The tests cover matching pages and products, a
 * "%" taken literally, encoding of markup and an unknown canvas answering 404.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace SiteTests
{
    public class SearchTests
    {
        private static Browser Search(string keyword)
        {
            var browser = new Browser().Get("/pages/search");
            Assert.Equal(HttpStatusCode.OK, browser.Status);
            return browser.PostBack(new Dictionary<string, string> { { browser.Field("txbSearch"), keyword } }, browser.Field("btnSearch"));
        }

        private static string Label(Browser browser, string id)
        {
            // The lazy group stops at the first closing span, and an absent span yields an empty
            // string rather than an exception.
            return Regex.Match(browser.Html, "<span id=\"[^\"]*" + id + "\">(.*?)</span>").Groups[1].Value;
        }

        [Fact]
        public void KeywordFindsActivePagesAndProducts()
        {
            var browser = Search("consultation");
            Assert.Equal("Search Results for: consultation", Label(browser, "lblSearchResults"));
            // Two pages and two products match; the inactive "Old price list" must not.
            Assert.Equal("2", Label(browser, "lblPageCount"));
            Assert.Equal("2", Label(browser, "lblProductCount"));
            Assert.Matches("<li class=\"page\"><a href=\"/home\">Welcome</a></li>\\s*<li class=\"page\"><a href=\"/home\">Consultations</a></li>", browser.Html);
            Assert.Matches("<li class=\"product\">Blood pressure monitor</li>\\s*<li class=\"product\">Consultation voucher</li>", browser.Html);
            Assert.DoesNotContain("Old price list", browser.Html);
        }

        [Fact]
        public void WildcardKeywordIsTakenLiterallyAndMatchesNothing()
        {
            // "%" would match everything if it reached a LIKE pattern as a wildcard; zero counts
            // show it is taken as a plain character.
            var browser = Search("%");
            Assert.Equal("Search Results for: %", Label(browser, "lblSearchResults"));
            Assert.Equal("0", Label(browser, "lblPageCount"));
            Assert.Equal("0", Label(browser, "lblProductCount"));
            Assert.DoesNotContain("<li class=", browser.Html);
        }

        [Fact]
        public void MarkupInKeywordComesBackEncoded()
        {
            var browser = Search("\"aid\" & <3");
            // Quotes, ampersand and angle bracket all come back as entities inside the label.
            Assert.Equal("Search Results for: &quot;aid&quot; &amp; &lt;3", Label(browser, "lblSearchResults"));
            Assert.Equal("0", Label(browser, "lblPageCount"));
        }

        [Fact]
        public void UnknownCanvasIsNotFound()
        {
            Assert.Equal(HttpStatusCode.NotFound, new Browser().Get("/pages/no-such-canvas").Status);
        }
    }
}
