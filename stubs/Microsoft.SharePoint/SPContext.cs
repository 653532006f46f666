// Stand-in for SharePoint's request context (Microsoft.SharePoint.SPContext), not the real
// product: the site collection comes from the request's path (requests under /_admin/ belong to
// Central Administration), the list and item from its List and ID values.
using System;
using System.Web;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        readonly SPSite site;

        SPContext(SPSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// The context of the current request, made once per request; null outside a request.
        /// </summary>
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null)
                {
                    return null;
                }
                SPContext context = http.Items[typeof(SPContext)] as SPContext;
                if (context == null)
                {
                    string path = http.Request.Path;
                    context = new SPContext(path.StartsWith("/_admin/", StringComparison.OrdinalIgnoreCase)
                        ? SPFarm.Local.CentralAdministration
                        : SPSite.Find(path, false));
                    http.Items[typeof(SPContext)] = context;
                }
                return context;
            }
        }

        public SPSite Site
        {
            get { return site; }
        }

        public SPWeb Web
        {
            get { return site.RootWeb; }
        }

        /// <summary>
        /// The list named by the request's List value, or null.
        /// </summary>
        public SPList List
        {
            get
            {
                string listId = HttpContext.Current.Request.QueryString["List"];
                return string.IsNullOrEmpty(listId) ? null : Web.Lists[new Guid(listId)];
            }
        }

        public Guid ListId
        {
            get { return List == null ? Guid.Empty : List.ID; }
        }

        /// <summary>
        /// The item of the list named by the request's ID value, or null.
        /// </summary>
        public SPListItem ListItem
        {
            get
            {
                string itemId = HttpContext.Current.Request.QueryString["ID"];
                return List == null || string.IsNullOrEmpty(itemId) ? null : List.GetItemById(int.Parse(itemId));
            }
        }
    }
}
