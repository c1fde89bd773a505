/*
 * Drives the running site over HTTP as one user. Open fetches a page and remembers its URL, and
 * each later Post sends the form back to that URL, rebuilding the fields from the last response's
 * HTML with regular expressions. Choose and Click are Posts with an event target or a button value
 * set. Html keeps the latest response, which Options, Grid and Text read. Any non-success status
 * fails the test with the page's text as the message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace DBantlr.Tests
{
    // A user's browser on one page of the running site: posts the page's form back with its hidden fields.
    public class Browser
    {
        /// <summary>
        /// The shared cookie container sends cookies set by one response with the following
        /// requests.
        /// </summary>
        readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        /// <summary>
        /// Open sets this and every Post reuses it, so postbacks keep returning to the last opened
        /// page.
        /// </summary>
        string url;
        public string Html;

        public Browser Open(string path)
        {
            url = SiteFixture.Url + path;
            return Answer(client.GetAsync(url).Result);
        }

        // Posts the form: its hidden fields and selections, the given fields, and files under FileUpload1.
        public Browser Post(Dictionary<string, string> fields, params string[] files)
        {
            // Hidden inputs such as view state are copied back. The pattern needs type before name
            // and value after name, so inputs written in another attribute order are skipped.
            Dictionary<string, string> form = Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            foreach (Match select in Regex.Matches(Html, "<select name=\"(\\w+)\".*?</select>", RegexOptions.Singleline))
            {
                // Matches an option with selected either before or after its value. Only one of
                // the two groups is filled, so joining them gives the value.
                Match selected = Regex.Match(select.Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option value=\"([^\"]*)\"[^>]*selected");
                // With no selected option, the first option's value is posted, as a browser would
                // post it.
                form[select.Groups[1].Value] = selected.Success ? WebUtility.HtmlDecode(selected.Groups[1].Value + selected.Groups[2].Value) : Options(select.Groups[1].Value).FirstOrDefault();
            }
            foreach (var field in fields)
            {
                // Given fields override the scraped ones, for example a new selection or a button
                // name.
                form[field.Key] = field.Value;
            }
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (var field in form)
            {
                content.Add(new StringContent(field.Value ?? ""), field.Key);
            }
            // files alternates name and content, so { "a.sql", text } is one file; an odd trailing
            // entry is ignored.
            for (int i = 0; i + 1 < files.Length; i += 2)
            {
                ByteArrayContent file = new ByteArrayContent(Encoding.UTF8.GetBytes(files[i + 1]));
                file.Headers.Add("Content-Disposition", "form-data; name=\"FileUpload1\"; filename=\"" + files[i] + "\"");
                content.Add(file);
            }
            return Answer(client.PostAsync(url, content).Result);
        }

        public Browser Choose(string list, string value)
        {
            // Posting __EVENTTARGET as the list makes the page treat the request as a change of
            // that list, as an auto-postback would.
            return Post(new Dictionary<string, string> { { "__EVENTTARGET", list }, { list, value } });
        }

        public Browser Click(string button, string label)
        {
            // A submit button is identified by posting its name with its label as the value.
            return Post(new Dictionary<string, string> { { button, label } });
        }

        public List<string> Options(string list)
        {
            // The list name goes into the pattern unescaped. An absent list matches nothing, so
            // the result is an empty list.
            Match select = Regex.Match(Html, "<select name=\"" + list + "\".*?</select>", RegexOptions.Singleline);
            return Regex.Matches(select.Value, "value=\"([^\"]*)\"").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        }

        // The grid's rows, each as its cells' text joined by " | ".
        public List<string> Grid()
        {
            Match grid = Regex.Match(Html, "<table.*?</table>", RegexOptions.Singleline);
            // Only the first table is read, and Skip(1) drops its header row. Cells are trimmed,
            // so an empty cell shows as nothing between separators, as in "1 |  | 0 | ".
            return Regex.Matches(grid.Value, "<tr.*?</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1)
                .Select(row => string.Join(" | ", Regex.Matches(row.Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(cell => WebUtility.HtmlDecode(cell.Groups[1].Value).Trim()))).ToList();
        }

        /// <summary>
        /// Tags become spaces and whitespace runs collapse to one space, so a phrase can be matched
        /// across markup.
        /// </summary>
        public string Text => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Html, "<[^>]+>", " "), "\\s+", " "));

        Browser Answer(HttpResponseMessage response)
        {
            Html = response.Content.ReadAsStringAsync().Result;
            // Html is stored before the check, and the page text becomes the failure message, so a
            // server error page's message shows in the test output.
            Assert.True(response.IsSuccessStatusCode, Text);
            return this;
        }
    }
}
