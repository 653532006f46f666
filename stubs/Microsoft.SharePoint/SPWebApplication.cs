// Stand-in for SharePoint's web services and web applications
// (Microsoft.SharePoint.Administration), not the real product: each web application of farm.xml
// with its Default-zone URL and its site collections with their users; Central Administration's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone
    {
        Default
    }

    public class SPAlternateUrl
    {
        readonly Uri uri;

        internal SPAlternateUrl(Uri uri)
        {
            this.uri = uri;
        }

        public Uri Uri
        {
            get { return uri; }
        }

        public SPUrlZone UrlZone
        {
            get { return SPUrlZone.Default; }
        }
    }

    public class SPService
    {
    }

    public class SPWebService : SPService
    {
        readonly List<SPWebApplication> webApplications = new List<SPWebApplication>();

        /// <summary>
        /// The service that holds the content web applications (Central Administration is not
        /// among them).
        /// </summary>
        public static SPWebService ContentService
        {
            get { return (SPWebService)SPFarm.Local.Services[0]; }
        }

        public List<SPWebApplication> WebApplications
        {
            get { return webApplications; }
        }
    }

    public class SPWebApplication
    {
        readonly List<SPAlternateUrl> alternateUrls = new List<SPAlternateUrl>();
        readonly SPSiteCollection sites = new SPSiteCollection();

        /// <summary>
        /// Reads a web application of farm.xml: its URL and its Site elements (an element
        /// without Site children, such as Central Administration, is one root site collection).
        /// </summary>
        internal SPWebApplication(XElement settings)
        {
            Uri url = new Uri((string)settings.Attribute("Url"));
            alternateUrls.Add(new SPAlternateUrl(url));
            XElement[] siteSettings = settings.Elements("Site").ToArray();
            if (siteSettings.Length == 0)
            {
                siteSettings = new XElement[] { settings };
            }
            foreach (XElement site in siteSettings)
            {
                string relativeUrl = (string)site.Attribute("RelativeUrl") ?? "/";
                SPSite newSite = new SPSite(new Guid((string)site.Attribute("Id")), url.GetLeftPart(UriPartial.Authority) + relativeUrl.TrimEnd('/'), relativeUrl, (string)site.Attribute("Title"));
                foreach (XElement user in site.Elements("User"))
                {
                    SPUser siteUser = new SPUser((string)user.Attribute("Name"));
                    siteUser.LoginName = (string)user.Attribute("Login");
                    siteUser.IsSiteAdmin = (bool?)user.Attribute("SiteAdmin") ?? false;
                    siteUser.IsDomainGroup = (bool?)user.Attribute("DomainGroup") ?? false;
                    newSite.RootWeb.AllUsers.Add(siteUser);
                }
                sites.Add(newSite);
            }
        }

        public List<SPAlternateUrl> AlternateUrls
        {
            get { return alternateUrls; }
        }

        public SPSiteCollection Sites
        {
            get { return sites; }
        }

        /// <summary>
        /// The content web application whose URL has the scheme, host and port of the given one,
        /// or null.
        /// </summary>
        public static SPWebApplication Lookup(Uri requestUri)
        {
            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                if (Uri.Compare(webApp.alternateUrls[0].Uri, requestUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return webApp;
                }
            }
            return null;
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The web application of Central Administration.
    /// </summary>
    public class SPAdministrationWebApplication : SPWebApplication
    {
        internal SPAdministrationWebApplication(XElement settings)
            : base(settings)
        {
        }

        public static SPAdministrationWebApplication Local
        {
            get { return SPFarm.Local.AdministrationWebApplication; }
        }
    }
}
