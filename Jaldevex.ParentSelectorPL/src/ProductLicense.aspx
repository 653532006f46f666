<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ProductLicense.aspx.cs" Inherits="Jaldevex.ParentSelectorPL.Layouts.Jaldevex.ParentSelectorPL.ProductLicense" MasterPageFile="~/_admin/admin.master" %>

<asp:Content ID="PageHead" ContentPlaceHolderID="PlaceHolderAdditionalPageHead" runat="server">
    <script type="text/javascript">
        // Called by the startup script of btnActivate_Click with the outcome of an activation.
        function message(code) {
            var texts = {
                Activated: "The license key has been activated.",
                AlreadyActivated: "This license key is already activated.",
                NotRegistered: "The license key is not valid for the chosen farm, server or site collection."
            };
            document.getElementById("licenseMessage").innerHTML = texts[code] || code;
        }
        function ShowDialog(url) {
            SP.UI.ModalDialog.showModalDialog({ url: url, title: "License Details", width: 600, height: 400 });
        }
    </script>
</asp:Content>

<asp:Content ID="PageTitle" ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Product License</asp:Content>

<asp:Content ID="Main" ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <h2><asp:Label ID="lblProductName" runat="server" /> <asp:Label ID="lblVersion" runat="server" /></h2>
    <p><asp:Label ID="lblDescription" runat="server" /></p>

    <h3>Farm License</h3>
    <asp:GridView ID="gvFarm" runat="server" EmptyDataText="No farm license is activated." />
    <h3>Server Licenses</h3>
    <asp:GridView ID="gvServers" runat="server" EmptyDataText="No server license is activated." />
    <h3>Site Collection Licenses</h3>
    <asp:GridView ID="gvSiteCollections" runat="server" EmptyDataText="No site collection license is activated." OnRowDataBound="gvSiteCollections_RowDataBound" />

    <h3>Activate a License</h3>
    <asp:Label ID="lblStatus" runat="server" />
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            License type:
            <asp:DropDownList ID="ddlLicenseType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlLicenseType_SelectedIndexChanged">
                <asp:ListItem>Farm</asp:ListItem>
                <asp:ListItem>Server</asp:ListItem>
                <asp:ListItem>Site Collection</asp:ListItem>
            </asp:DropDownList>
            <asp:HyperLink ID="link" runat="server" Text="License details" />
            <table id="tblSitecollections" runat="server">
                <tr>
                    <td>Web application:</td>
                    <td><asp:DropDownList ID="ddlWebApplication" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlWebApplication_SelectedIndexChanged" /></td>
                </tr>
                <tr>
                    <td>Site collection:</td>
                    <td><asp:DropDownList ID="ddlSiteCollection" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlSiteCollection_SelectedIndexChanged" /></td>
                </tr>
                <tr>
                    <td colspan="2"><asp:HyperLink ID="link1" runat="server" Text="License details" /></td>
                </tr>
            </table>
        </ContentTemplate>
    </asp:UpdatePanel>
    <p>
        License key:
        <asp:TextBox ID="txtLicenseKey" runat="server" TextMode="MultiLine" Rows="4" Columns="60" />
        <asp:Button ID="btnActivate" runat="server" Text="Activate" OnClick="btnActivate_Click" />
    </p>
    <asp:Label ID="Label1" runat="server" />
    <div id="licenseMessage"></div>
</asp:Content>
