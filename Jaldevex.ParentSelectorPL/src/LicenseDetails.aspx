<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/_admin/admin.master" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>

<script runat="server">
    // Shows the ids that a license key is bound to: the farm, each server and, when one is
    // chosen (WebApp and SiteColl as the license page sends them), the site collection.
    protected void Page_Load(object sender, EventArgs e)
    {
        lblFarmId.Text = SPFarm.Local.Id.ToString();
        gvServers.DataSource = SPFarm.Local.Servers;
        gvServers.DataBind();
        string webApp = Request.QueryString["WebApp"];
        string siteColl = Request.QueryString["SiteColl"];
        tblSiteCollection.Visible = !string.IsNullOrEmpty(webApp) && webApp != "null" && !string.IsNullOrEmpty(siteColl) && siteColl != "null";
        if (tblSiteCollection.Visible)
        {
            using (SPSite site = new SPSite(webApp.TrimEnd('/') + siteColl))
            {
                lblSiteUrl.Text = site.Url;
                lblSiteId.Text = site.ID.ToString();
            }
        }
    }
</script>

<asp:Content ID="PageTitle" ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">License Details</asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <p>Farm ID: <asp:Label ID="lblFarmId" runat="server" /></p>
    <asp:GridView ID="gvServers" runat="server" AutoGenerateColumns="false">
        <Columns>
            <asp:BoundField HeaderText="Server Name" DataField="Name" />
            <asp:BoundField HeaderText="Server ID" DataField="Id" />
        </Columns>
    </asp:GridView>
    <table id="tblSiteCollection" runat="server">
        <tr><td>Site collection URL:</td><td><asp:Label ID="lblSiteUrl" runat="server" /></td></tr>
        <tr><td>Site collection ID:</td><td><asp:Label ID="lblSiteId" runat="server" /></td></tr>
    </table>
</asp:Content>
