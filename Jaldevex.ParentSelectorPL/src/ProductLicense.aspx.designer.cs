namespace Jaldevex.ParentSelectorPL.Layouts.Jaldevex.ParentSelectorPL
{
    public partial class ProductLicense
    {
        protected global::System.Web.UI.WebControls.Label lblProductName;

        protected global::System.Web.UI.WebControls.Label lblVersion;

        protected global::System.Web.UI.WebControls.Label lblDescription;

        protected global::System.Web.UI.WebControls.GridView gvServers;

        protected global::System.Web.UI.WebControls.GridView gvSiteCollections;

        protected global::System.Web.UI.WebControls.GridView gvFarm;

        protected global::System.Web.UI.WebControls.Label lblStatus;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.DropDownList ddlLicenseType;

        protected global::System.Web.UI.WebControls.HyperLink link;

        protected global::System.Web.UI.HtmlControls.HtmlTable tblSitecollections;

        protected global::System.Web.UI.WebControls.DropDownList ddlWebApplication;

        protected global::System.Web.UI.WebControls.DropDownList ddlSiteCollection;

        protected global::System.Web.UI.WebControls.HyperLink link1;

        protected global::System.Web.UI.WebControls.TextBox txtLicenseKey;

        protected global::System.Web.UI.WebControls.Button btnActivate;

        protected global::System.Web.UI.WebControls.Label Label1;
    }
}
