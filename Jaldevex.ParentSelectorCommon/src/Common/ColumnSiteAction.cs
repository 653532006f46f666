using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace Jaldevex.ParentSelectorCommon.Common
{
    /// <summary>
    /// The Site Actions entry of compatibility mode: it tells whether the mode is on for the
    /// current site, and choosing it turns the mode the other way.
    /// </summary>
    public abstract class ColumnSiteAction : WebControl, IPostBackEventHandler
    {
        protected abstract ColumnDatabaseImpl CreateDataBaseImpl();

        public void RaisePostBackEvent(string eventArgument)
        {
            TryCatch.Run(delegate
            {
                ColumnDatabaseImpl impl = CreateDataBaseImpl();
                SPWeb web = SPContext.Current.Web;
                if (impl.IsCompatibilityMode(web))
                {
                    impl.SwitchFromDatabase(web);
                }
                else
                {
                    impl.SwitchToDatabase(web);
                }
            });
        }

        protected override void Render(HtmlTextWriter writer)
        {
            bool on = CreateDataBaseImpl().IsCompatibilityMode(SPContext.Current.Web);
            writer.Write("<a id=\"{0}\" href=\"{1}\" title=\"Shows the add-on columns of this site as standard lookup columns.\">Compatibility mode: {2}. Turn it {3}</a>",
                ClientID, HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, "")), on ? "on" : "off", on ? "off" : "on");
        }
    }
}
