/*
 * Checks the Central Administration license page served by the example host. It covers the product
 * details and empty license lists, activation with no key or with a key that is not valid, and the
 * site collection choice with its link to the license details. Each post starts from a page just
 * fetched. The drop-down changes are posted with __EVENTTARGET naming the drop-down, so the page
 * handles them as that control's postback. The second of those posts sends the page the first one
 * returned.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// J1, J2: the Central Administration license page of Jaldevex.ParentSelectorPL, as the
    /// example host serves it.
    /// </summary>
    public class LicensePageTests : IClassFixture<ExampleHost>
    {
        const string Activate = "ctl00$PlaceHolderMain$btnActivate=Activate";
        const string Key = "ctl00$PlaceHolderMain$txtLicenseKey=";

        readonly ExampleHost host;

        public LicensePageTests(ExampleHost host)
        {
            this.host = host;
        }

        [Fact]
        public void PageShowsTheProductAndTheEmptyLicenseLists()
        {
            string page = host.Get(ExampleHost.LicensePage);

            Assert.Contains("lblProductName\">Jaldevex Parent Selector<", page);
            Assert.Contains("lblVersion\">2.0<", page);
            Assert.Contains("lblDescription\">A lookup column to the same list", page);
            Assert.Contains("No farm license is activated.", page);
            Assert.Contains("No server license is activated.", page);
            Assert.Contains("No site collection license is activated.", page);
            Assert.Matches("<option value=\"Farm\">Farm</option>\\s*<option value=\"Server\">Server</option>\\s*<option value=\"Site Collection\">", page);
            Assert.Contains("txtLicenseKey", page);
            Assert.Contains("value=\"Activate\"", page);
        }

        [Fact]
        public void ActivatingWithoutAKeyAsksForOne()
        {
            // Posts the Activate button with the key field present but empty.
            string page = host.PostBack(ExampleHost.LicensePage, host.Get(ExampleHost.LicensePage), Activate, Key);

            Assert.Contains("Please enter license key", page);
            // No message('...') script call is written when the key is missing.
            Assert.DoesNotContain("message('", page);
        }

        /// <summary>
        /// Both a short word and a padded Base64-style string must be reported as not registered,
        /// with still no farm license listed.
        /// </summary>
        [Theory]
        [InlineData("abc")]
        [InlineData("aGVsbG8gd29ybGQ=")]
        public void AKeyThatIsNotValidHereIsNotRegistered(string key)
        {
            string page = host.PostBack(ExampleHost.LicensePage, host.Get(ExampleHost.LicensePage), Activate, Key + key);

            Assert.Contains("message('NotRegistered')", page);
            Assert.Contains("NotRegistered: \"The license key is not valid", page);
            Assert.Contains("No farm license is activated.", page);
        }

        [Fact]
        public void SiteCollectionChoiceListsTheSitesAndLinksTheirDetails()
        {
            // Choosing Site Collection must list the web applications with the host's root
            // selected, and its site collections with / selected.
            string page = host.PostBack(ExampleHost.LicensePage, host.Get(ExampleHost.LicensePage),
                "__EVENTTARGET=ctl00$PlaceHolderMain$ddlLicenseType", "ctl00$PlaceHolderMain$ddlLicenseType=Site Collection");
            Assert.Contains("<option selected=\"selected\" value=\"" + host.BaseUrl + "/\">", page);
            Assert.Contains("<option selected=\"selected\" value=\"/\">/</option>", page);
            Assert.Contains("<option value=\"/sites/projects\">/sites/projects</option>", page);

            // Posts the page just returned, so the web application chosen there is kept when
            // /sites/projects is picked.
            page = host.PostBack(ExampleHost.LicensePage, page,
                "__EVENTTARGET=ctl00$PlaceHolderMain$ddlSiteCollection", "ctl00$PlaceHolderMain$ddlSiteCollection=/sites/projects");
            // The link's href runs ShowDialog with an HTML-encoded URL holding two query
            // parameters. The regex takes it from between the &#39; quotes, and HtmlDecode turns
            // &amp; back into &.
            string link = WebUtility.HtmlDecode(Regex.Match(page, "id=\"ctl00_PlaceHolderMain_link1\" href=\"javascript: ShowDialog\\(&#39;([^&]+&amp;[^&]+)&#39;\\)").Groups[1].Value);
            Assert.Equal(host.BaseUrl + "/_admin/Jaldevex.ParentSelectorPL/LicenseDetails.aspx?WebApp=" + host.BaseUrl + "/&SiteColl=/sites/projects", link);

            // Get takes paths, so the details link is fetched without its BaseUrl part. The page
            // must show the farm, server and site ids.
            string details = host.Get(link.Substring(host.BaseUrl.Length));
            Assert.Contains("lblFarmId\">ff7d0a30-4d61-48d3-b350-21a29777f9b0<", details);
            Assert.Contains("<td>localhost</td><td>817e2a10-531a-4a8c-b642-52d840607e4d</td>", details);
            Assert.Contains("lblSiteUrl\">" + host.BaseUrl + "/sites/projects<", details);
            Assert.Contains("lblSiteId\">7526d6ca-fd9d-44be-983f-e1d01a36de25<", details);
        }
    }
}
