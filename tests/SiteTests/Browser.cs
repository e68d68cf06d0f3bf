using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using framework_business;

namespace SiteTests
{
    /// <summary>Tests that change the setup row (its code) run alone and put it back.</summary>
    [Xunit.CollectionDefinition("setup code", DisableParallelization = true)]
    public class SetupCodeCollection
    {
        /// <summary>Runs the test under the setup code, then puts the former code back.</summary>
        public static void Under(string code, Action test)
        {
            oSetup setup = (oSetup)xData.GetTypedByCriteriaSpecific("recId", typeof(oSetup), "isActive", "1", "recId", "pal_")[0];
            string former = setup.code;
            setup.code = code;
            xData.UpdateTyped("recId", setup.recId.ToString(), typeof(oSetup), setup, "pal_");
            try { test(); }
            finally
            {
                setup.code = former;
                xData.UpdateTyped("recId", setup.recId.ToString(), typeof(oSetup), setup, "pal_");
            }
        }
    }

    /// <summary>A browser session against the running site: cookies, redirects, and Web Forms postbacks.</summary>
    public class Browser
    {
        public static readonly string Site = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
        private readonly HttpClient client;
        private readonly CookieContainer cookies = new CookieContainer();
        public string Html { get; private set; }
        public Uri Url { get; private set; }
        public HttpStatusCode Status { get; private set; }
        private Dictionary<string, string> fields = new Dictionary<string, string>();

        public Browser()
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = true });
            client.Timeout = TimeSpan.FromSeconds(120);
        }

        public string Path { get { return Url.AbsolutePath; } }

        public Browser Get(string path)
        {
            return Read(client.GetAsync(Site + path).Result);
        }

        /// <summary>The body of the answer to a GET as it came, a redirect's too (not followed).</summary>
        public string Raw(string path)
        {
            using (var raw = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }))
                return raw.GetAsync(Site + path).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the page's form back with its current field values, the given changes, and the button or event target.</summary>
        public Browser PostBack(Dictionary<string, string> changes = null, string button = null, string eventTarget = "")
        {
            return Submit(new FormUrlEncodedContent(Form(changes, button, eventTarget)));
        }

        /// <summary>
        /// Posts back as the browser posts a control of an update panel (a partial postback): the script manager's field
        /// names the panel and the target (a button by its name, else the event target). The panels and hidden fields of
        /// the answer (Answer) take their place in the page, and a redirect in it is followed.
        /// </summary>
        public Browser PartialPostBack(string panel, string target, Dictionary<string, string> changes = null, bool button = false)
        {
            var form = Form(changes, button ? target : null, button ? "" : target);
            form["ctl00$smCanvas"] = panel + "|" + target;
            form["__ASYNCPOST"] = "true";
            var request = new HttpRequestMessage(HttpMethod.Post, FormAction) { Content = new FormUrlEncodedContent(form) };
            request.Headers.Add("X-MicrosoftAjax", "Delta=true");
            var response = client.SendAsync(request).Result;
            Status = response.StatusCode;
            Answer = response.Content.ReadAsStringAsync().Result;
            var hidden = new Dictionary<string, string>();
            string page = Html, redrawn = "";
            // the answer is a list of "length|type|id|content|"
            for (int at = 0; at < Answer.Length;)
            {
                string[] head = Answer.Substring(at).Split(new[] { '|' }, 4);
                int length = int.Parse(head[0]);
                string content = head[3].Substring(0, length);
                at += head[0].Length + head[1].Length + head[2].Length + 3 + length + 1;
                if (head[1] == "pageRedirect")
                    return Get(WebUtility.UrlDecode(content));
                if (head[1] == "hiddenField")
                    hidden[head[2]] = content;
                if (head[1] == "updatePanel")
                {
                    Match start = Regex.Match(page, "<div[^>]* id=\"" + Regex.Escape(head[2]) + "\"[^>]*>");
                    Match tag = Regex.Match(page.Substring(start.Index + start.Length), "<div\\b|</div>");
                    for (int depth = 1; (depth += tag.Value == "</div>" ? -1 : 1) > 0;) tag = tag.NextMatch();
                    page = page.Substring(0, start.Index + start.Length) + content + page.Substring(start.Index + start.Length + tag.Index);
                    redrawn += content;
                }
            }
            // the fields the answer did not draw again keep what was typed in them
            Html = page;
            fields = Parse(page);
            var drawn = Parse(redrawn);
            foreach (var name in fields.Keys.ToList())
                if (!drawn.ContainsKey(name) && form.ContainsKey(name)) fields[name] = form[name];
            foreach (var h in hidden) fields[h.Key] = h.Value;
            return this;
        }

        /// <summary>The last answer of a partial postback as it came.</summary>
        public string Answer { get; private set; }

        /// <summary>Posts the form back as multipart/form-data with a file in the file input, as a browser does.</summary>
        public Browser PostFile(Dictionary<string, string> changes, string button, string input, string fileName, byte[] file)
        {
            var content = new MultipartFormDataContent();
            foreach (var f in Form(changes, button, "")) content.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(f.Value)), "\"" + f.Key + "\"");
            var part = new ByteArrayContent(file);
            part.Headers.ContentType = new MediaTypeHeaderValue(fileName.EndsWith(".png") ? "image/png" : "text/plain");
            content.Add(part, "\"" + input + "\"", "\"" + fileName + "\"");
            return Submit(content);
        }

        /// <summary>The value the form holds for the field whose name is the id or ends with "$" + id; null when there is none.</summary>
        public string Input(string id)
        {
            string name = fields.Keys.FirstOrDefault(n => n == id || n.EndsWith("$" + id));
            return name == null ? null : fields[name];
        }

        /// <summary>The rows of the body of the table with the id, each the text of its cells joined by "|".</summary>
        public List<string> Rows(string tableId)
        {
            string body = Regex.Match(Html, "<table[^>]*id=\"" + tableId + "\">.*?<tbody>(.*?)</tbody>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(body, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(r => string.Join("|", Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(c.Groups[1].Value, "<[^>]+>", " "), "\\s+", " ").Trim())))).ToList();
        }

        /// <summary>The event target of the first postback link whose target matches the pattern (there must be one).</summary>
        public string Target(string pattern)
        {
            string target = Regex.Match(Html, "__doPostBack\\(&#39;(" + pattern + ")&#39;").Groups[1].Value;
            Xunit.Assert.NotEqual("", target);
            return target;
        }

        private Dictionary<string, string> Form(Dictionary<string, string> changes, string button, string eventTarget)
        {
            var form = new Dictionary<string, string>(fields);
            form["__EVENTTARGET"] = eventTarget;
            form["__EVENTARGUMENT"] = "";
            if (changes != null) foreach (var c in changes) form[c.Key] = c.Value;
            if (button != null) form[button] = "x";
            return form;
        }

        private Browser Submit(HttpContent content)
        {
            return Read(client.PostAsync(FormAction, content).Result);
        }

        /// <summary>Where the page's form posts.</summary>
        private Uri FormAction
        {
            get { return new Uri(Url, WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value)); }
        }

        /// <summary>Drops the cookies, as a session that ended leaves the page open with none.</summary>
        public Browser DropCookies()
        {
            foreach (Cookie cookie in cookies.GetCookies(new Uri(Site))) cookie.Expired = true;
            return this;
        }

        public Browser SignIn(string email, string password)
        {
            Get("/admin");
            return PostBack(new Dictionary<string, string> { { "txtEmail", email }, { "txtPassword", password } }, "btnSignIn");
        }

        /// <summary>The name of the first form field whose name ends with the id (server controls get prefixed names).</summary>
        public string Field(string id)
        {
            return Regex.Matches(Html, "name=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value)
                .First(n => n == id || n.EndsWith("$" + id));
        }

        private Browser Read(HttpResponseMessage response)
        {
            Status = response.StatusCode;
            Url = response.RequestMessage.RequestUri;
            Html = response.Content.ReadAsStringAsync().Result;
            fields = Parse(Html);
            return this;
        }

        /// <summary>The fields that the form of the markup posts, with their values.</summary>
        private static Dictionary<string, string> Parse(string html)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(html, "<input[^>]*>"))
            {
                string name = Attr(input.Value, "name");
                string type = Attr(input.Value, "type") ?? "text";
                if (name == null || type == "submit" || type == "button" || type == "image" || type == "file") continue;
                if ((type == "checkbox" || type == "radio") && !input.Value.Contains("checked")) continue;
                fields[name] = WebUtility.HtmlDecode(Attr(input.Value, "value") ?? (type == "checkbox" || type == "radio" ? "on" : "")); // a box without a value posts "on"
            }
            foreach (Match select in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var selected = Regex.Match(select.Groups[2].Value, "<option[^>]*selected=\"selected\"[^>]*value=\"([^\"]*)\"");
                var first = Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                if (!first.Success) continue; // a list with no options posts nothing
                fields[select.Groups[1].Value] = WebUtility.HtmlDecode((selected.Success ? selected : first).Groups[1].Value);
            }
            foreach (Match area in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                fields[area.Groups[1].Value] = WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
            return fields;
        }

        private static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }
    }
}
