// Stand-in for SharePoint's site collections (Microsoft.SharePoint.SPSite, SPSiteCollection),
// not the real product: the site collections of farm.xml, held in memory by their web
// application, each with its root web and the web's lists, users (from the settings file),
// content types, property bag and files; new SPSite(url) opens the one that holds the URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        readonly Guid id;
        readonly string url;
        readonly string serverRelativeUrl;
        readonly SPWeb rootWeb;
        readonly SPFeatureCollection features;

        internal SPSite(Guid id, string url, string serverRelativeUrl, string title)
        {
            this.id = id;
            this.url = url;
            this.serverRelativeUrl = serverRelativeUrl;
            rootWeb = new SPWeb(this, url, serverRelativeUrl, title);
            features = new SPFeatureCollection();
        }

        /// <summary>
        /// Opens the site collection of a content web application that holds the absolute URL.
        /// </summary>
        public SPSite(string requestUrl)
            : this(Find(requestUrl, true))
        {
        }

        /// <summary>
        /// Opens the site collection of that id.
        /// </summary>
        public SPSite(Guid id)
            : this(SPWebService.ContentService.WebApplications.SelectMany(a => a.Sites).First(s => s.ID == id))
        {
        }

        SPSite(SPSite site)
        {
            id = site.id;
            url = site.url;
            serverRelativeUrl = site.serverRelativeUrl;
            rootWeb = site.rootWeb;
            features = site.features;
        }

        public Guid ID
        {
            get { return id; }
        }

        public string Url
        {
            get { return url; }
        }

        public string ServerRelativeUrl
        {
            get { return serverRelativeUrl; }
        }

        public SPWeb RootWeb
        {
            get { return rootWeb; }
        }

        public SPFeatureCollection Features
        {
            get { return features; }
        }

        /// <summary>
        /// The absolute URL of a server-relative one.
        /// </summary>
        public string MakeFullUrl(string strUrl)
        {
            return new Uri(new Uri(url), strUrl).ToString();
        }

        public SPWeb OpenWeb()
        {
            return rootWeb;
        }

        /// <summary>
        /// The web of that id; the stand-in's site collections hold their root web alone.
        /// </summary>
        public SPWeb OpenWeb(Guid webId)
        {
            if (webId != rootWeb.ID)
            {
                throw new FileNotFoundException("No web has the id " + webId);
            }
            return rootWeb;
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The site collection whose URL (absolute, or else server-relative) is the longest
        /// one that begins the given URL.
        /// </summary>
        internal static SPSite Find(string requestUrl, bool absolute)
        {
            SPSite found = null;
            int foundLength = 0;
            string wanted = requestUrl.TrimEnd('/') + "/";
            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                foreach (SPSite site in webApp.Sites)
                {
                    string siteUrl = (absolute ? site.url : site.serverRelativeUrl).TrimEnd('/') + "/";
                    if (wanted.StartsWith(siteUrl, StringComparison.OrdinalIgnoreCase) && siteUrl.Length > foundLength)
                    {
                        found = site;
                        foundLength = siteUrl.Length;
                    }
                }
            }
            if (found == null)
            {
                throw new FileNotFoundException("No site collection is found at " + requestUrl);
            }
            return found;
        }
    }

    public class SPSiteCollection : List<SPSite>
    {
        /// <summary>
        /// The site collection at a server-relative URL, or null.
        /// </summary>
        public SPSite this[string serverRelativeUrl]
        {
            get { return Find(delegate(SPSite site) { return site.ServerRelativeUrl == serverRelativeUrl; }); }
        }
    }

    public class SPWeb : IDisposable
    {
        readonly SPSite site;
        readonly string url;
        readonly string serverRelativeUrl;
        readonly string title;
        readonly Guid id = Guid.NewGuid();
        readonly SPListCollection lists;
        readonly SPUserCollection allUsers = new SPUserCollection();
        readonly SPContentTypeCollection contentTypes = new SPContentTypeCollection();
        readonly SPPropertyBag properties = new SPPropertyBag();
        internal readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        internal SPWeb(SPSite site, string url, string serverRelativeUrl, string title)
        {
            this.site = site;
            this.url = url;
            this.serverRelativeUrl = serverRelativeUrl;
            this.title = title;
            lists = new SPListCollection(this);
            contentTypes.Add(new SPContentType("Item"));
        }

        public Guid ID
        {
            get { return id; }
        }

        public SPSite Site
        {
            get { return site; }
        }

        public string ServerRelativeUrl
        {
            get { return serverRelativeUrl; }
        }

        public SPListCollection Lists
        {
            get { return lists; }
        }

        /// <summary>
        /// The stand-in's site collections hold their root web alone.
        /// </summary>
        public bool IsRootWeb
        {
            get { return true; }
        }

        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>
        /// The web's property bag, held in memory for the host's lifetime.
        /// </summary>
        public SPPropertyBag Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// The stand-in has no identities: every user has every permission.
        /// </summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return true;
        }

        public void Update()
        {
        }

        /// <summary>
        /// Adds files at server-relative URLs.
        /// </summary>
        public SPFileCollection Files
        {
            get { return new SPFileCollection(this); }
        }

        /// <summary>
        /// The file at a server-relative URL, which need not exist yet.
        /// </summary>
        public SPFile GetFile(string strUrl)
        {
            return new SPFile(this, strUrl);
        }

        public string GetFileAsString(string strUrl)
        {
            byte[] content;
            if (!files.TryGetValue(strUrl, out content))
            {
                throw new FileNotFoundException("No file is at " + strUrl);
            }
            return System.Text.Encoding.UTF8.GetString(content);
        }

        /// <summary>
        /// The users of the site, from the settings file.
        /// </summary>
        public SPUserCollection AllUsers
        {
            get { return allUsers; }
        }

        public SPContentTypeCollection ContentTypes
        {
            get { return contentTypes; }
        }

        /// <summary>
        /// The custom field types of the hive.
        /// </summary>
        public List<SPFieldTypeDefinition> FieldTypeDefinitionCollection
        {
            get { return SPFarm.Local.FieldTypes.Values.Select(t => new SPFieldTypeDefinition(t)).ToList(); }
        }

        public string Url
        {
            get { return url; }
        }

        public string Title
        {
            get { return title; }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPBasePermissions : long
    {
        ViewFormPages = 0x1000
    }

    /// <summary>
    /// A property bag; Update() keeps nothing more, the bag being the web's own in memory.
    /// </summary>
    public class SPPropertyBag : System.Collections.Specialized.StringDictionary
    {
        public void Update()
        {
        }
    }

    /// <summary>
    /// A file of a web, kept in memory by its URL.
    /// </summary>
    public class SPFile
    {
        readonly SPWeb web;
        readonly string url;
        byte[] content;

        internal SPFile(SPWeb web, string url)
        {
            this.web = web;
            this.url = url;
        }

        public bool Exists
        {
            get { return web.files.ContainsKey(url); }
        }

        /// <summary>
        /// Replaces the content of a file that exists, as SharePoint does; it creates none.
        /// </summary>
        public void SaveBinary(byte[] file)
        {
            if (!Exists)
            {
                throw new SPException("The file " + url + " does not exist.");
            }
            content = file;
        }

        public void Update()
        {
            if (content != null)
            {
                web.files[url] = content;
            }
        }
    }

    public class SPFileCollection
    {
        readonly SPWeb web;

        internal SPFileCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPFile Add(string urlOfFile, byte[] file)
        {
            web.files[urlOfFile] = file;
            return new SPFile(web, urlOfFile);
        }
    }

    public class SPContentType
    {
        readonly SPFieldCollection fields = new SPFieldCollection();

        internal SPContentType(string name)
        {
            Name = name;
            fields.AddBuiltIn("Title", "Text", new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247"), "Required='TRUE'");
        }

        public string Name { get; private set; }

        public SPFieldCollection Fields
        {
            get { return fields; }
        }
    }

    public class SPContentTypeCollection : List<SPContentType>
    {
        public SPContentType this[string name]
        {
            get { return Find(c => c.Name == name); }
        }
    }

    /// <summary>
    /// A field type of the hive's fldtypes files.
    /// </summary>
    public class SPFieldTypeDefinition
    {
        readonly XElement definition;

        internal SPFieldTypeDefinition(XElement definition)
        {
            this.definition = definition;
        }

        public string TypeName
        {
            get { return SPField.FieldTypeValue(definition, "TypeName"); }
        }

        public string TypeDisplayName
        {
            get { return SPField.FieldTypeValue(definition, "TypeDisplayName"); }
        }

        public bool UserCreatable
        {
            get { return SPField.FieldTypeValue(definition, "UserCreatable") == "TRUE"; }
        }

        public string FieldEditorUserControl
        {
            get { return SPField.FieldTypeValue(definition, "FieldEditorUserControl"); }
        }
    }
}
