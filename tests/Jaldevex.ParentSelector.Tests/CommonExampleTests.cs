/*
 * Checks the host's common library example page over HTTP. It covers the breadcrumb and the
 * required List parameter, web settings, list settings kept in two stores, the tool pane's input
 * check, the image, script and style output, and column validation. The constructor builds the
 * page URL from the first list id on the list overview page. Post reloads a page before posting it
 * back, so each post carries that page's current HTML. Tests share one host through the class
 * fixture, so values saved by one test stay saved for the others.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// J12: the Common library's calls on the host's example page, on the example list.
    /// </summary>
    public class CommonExampleTests : IClassFixture<ExampleHost>
    {
        const string Page = "ctl00$PlaceHolderMain$";

        readonly ExampleHost host;
        readonly string url;

        public CommonExampleTests(ExampleHost host)
        {
            this.host = host;
            url = "/_layouts/commonexample.aspx?List=" + Regex.Match(host.Get("/_layouts/viewlsts.aspx"), "List=(\\{[^}]+\\})").Groups[1].Value;
        }

        /// <summary>
        /// Fetches the page fresh and posts it back with the fields. The tool pane test calls
        /// host.PostBack directly when a post must carry an earlier response instead.
        /// </summary>
        string Post(string path, params string[] fields)
        {
            return host.PostBack(path, host.Get(path), fields);
        }

        [Fact]
        public void PageOfAListShowsTheSettingsTrailAndNeedsTheList()
        {
            string page = host.Get(url);
            // The List id appears URL-encoded in the List Settings link, with %7b and %7d for the
            // braces.
            Assert.Matches(">Example</a></span><span> &gt; </span><span><a href=\"/_layouts/listedit.aspx\\?List=%7b[^\"]+%7d\"[^>]*>List Settings</a></span><span> &gt; </span><span>Common library example</span>", page);

            // Without a List parameter, Get throws a WebException for the error response, and the
            // response body still holds the page's message.
            WebException missing = Assert.Throws<WebException>(() => host.Get("/_layouts/commonexample.aspx"));
            using (System.IO.StreamReader reader = new System.IO.StreamReader(missing.Response.GetResponseStream()))
            {
                Assert.Contains("The query string parameter List is missing or not valid.", reader.ReadToEnd());
            }
        }

        [Fact]
        public void WebSettingsShowTheirDefaultsThenWhatIsSaved()
        {
            Assert.Contains("Read back: Greeting Hello, tree shown, page size 10<", host.Get(url));
            // The tree checkbox is not posted, and an unchecked box sends nothing, so the tree
            // reads back as hidden.
            Post(url, Page + "Greeting=Good day", Page + "PageSize=25", Page + "SaveWebSettings=Save");
            Assert.Contains("Read back: Greeting Good day, tree hidden, page size 25<", host.Get(url));
        }

        [Fact]
        public void ListSettingsAreSavedInTheRootFolderAndInAFile()
        {
            Assert.Contains("File: (nothing saved)", host.Get(url));
            // The first save goes to the root folder property, and the second adds InFile and goes
            // to the file. Both must then read back with their own values, so the second save does
            // not overwrite the first.
            Post(url, Page + "Owner=Anna", Page + "Columns=3", Page + "SaveListSettings=Save");
            Post(url, Page + "Owner=Ben", Page + "Columns=4", Page + "InFile=on", Page + "SaveListSettings=Save");
            string page = host.Get(url);
            Assert.Contains("Root folder property: Owner Anna, 3 columns<", page);
            Assert.Contains("File: Owner Ben, 4 columns<", page);
        }

        [Fact]
        public void ToolPaneRefusesInvalidInputAndAppliesValidInput()
        {
            // The starting item count 5 is written, HTML-encoded as JSON, into the client script's
            // $create call.
            Assert.Contains("$create(Jaldevex.Example.Part, {&quot;items&quot;:5}, null, null, $get(&quot;ctl00_PlaceHolderMain_ExamplePart&quot;));", host.Get(url));
            string edit = url + "&Edit=1";
            // 500 is outside 1 to 100, so the pane shows the validation message and keeps showing
            // 5.
            string page = Post(edit, Page + "ToolPart0$Items=500", Page + "ApplyToolPane=Apply");
            Assert.Contains("<span class=\"ms-formvalidation\">The number of items must be a whole number from 1 to 100.</span>", page);
            Assert.Contains("Shows 5 items.", page);

            // Posts back the page that showed the error. 7 is valid, so the message span is empty,
            // and both the text and the script take 7.
            page = host.PostBack(edit, page, Page + "ToolPart0$Items=7", Page + "ApplyToolPane=Apply");
            Assert.Contains("<span class=\"ms-formvalidation\"></span>", page);
            page = host.Get(url);
            Assert.Contains("Shows 7 items.", page);
            Assert.Contains("{&quot;items&quot;:7}", page);

            // A non-number is refused with the same message, and the stored 7 is kept.
            page = Post(edit, Page + "ToolPart0$Items=seven", Page + "ApplyToolPane=Apply");
            Assert.Contains("The number of items must be a whole number from 1 to 100.</span>", page);
            Assert.Contains("Shows 7 items.", host.Get(edit));
        }

        [Fact]
        public void ImageScriptAndStylesAreWritten()
        {
            string page = host.Get(url);
            Assert.Contains("<img src=\"/_layouts/example.png\" id=\"ctl00_PlaceHolderMain_Image\" alt=\"\" title=\"The example&#39;s image\" />", page);
            host.Get("/_layouts/example.png");
            // Only this request sends an IE 6 user agent. For it, the page must write the
            // AlphaImageLoader filter for the PNG.
            using (WebClient ie6 = new WebClient())
            {
                ie6.Headers[HttpRequestHeader.UserAgent] = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
                Assert.Contains("filter:progid:DXImageTransform.Microsoft.AlphaImageLoader(src=&#39;/_layouts/example.png&#39;,sizingMethod=scale);", ie6.DownloadString(host.BaseUrl + url));
            }
            Assert.Contains("<style type=\"text/css\">.example-note { color: #060; }</style>", page);
            Assert.Contains("<link rel=\"stylesheet\" type=\"text/css\" href=\"/_layouts/example.css\" />", page);
        }

        [Fact]
        public void ColumnValidationIsSavedAndReadBack()
        {
            // Before any validation is saved, the page holds a hidden div, and after saving it
            // must be gone.
            Assert.Contains("<div style=\"display:none\">", host.Get(url));
            // The formula value itself starts with =, so the field reads VldFormula==LEN(...). The
            // first = separates the name from the value.
            Post(url, Page + "ctl00$ifsColumnValidation$ctl00$VldFormula==LEN([Title])>2", Page + "ctl00$ifsColumnValidation$ctl01$VldMessage=Too short", Page + "SaveValidation=Save");
            string page = host.Get(url);
            // The > of the formula is HTML-encoded as &gt; in the read-back.
            Assert.Contains("Read back: =LEN([Title])&gt;2 / Too short<", page);
            Assert.Contains("value=\"Too short\"", page);
            Assert.DoesNotContain("<div style=\"display:none\">", page);
        }
    }
}
