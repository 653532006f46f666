// Stand-in for SharePoint's base of application pages
// (Microsoft.SharePoint.WebControls.LayoutsPageBase), not the real product: a plain page.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page
    {
    }
}
