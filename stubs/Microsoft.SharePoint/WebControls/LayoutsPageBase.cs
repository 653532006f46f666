// Stand-in for SharePoint's base of application pages
// (Microsoft.SharePoint.WebControls.LayoutsPageBase), not the real product: a plain page with the
// web of the request and the object the page works on.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page
    {
        public SPWeb Web
        {
            get { return SPContext.Current.Web; }
        }

        public object PageTarget { get; set; }
    }
}
