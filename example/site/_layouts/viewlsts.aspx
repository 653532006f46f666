<%@ Page Language="C#" MasterPageFile="~/_layouts/site.master" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- The site's contents: its lists, each linked to its view. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Site contents</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <h2>Site contents</h2>
    <ul>
    <% foreach (SPList list in SPContext.Current.Web.Lists) { %>
        <li><a href="<%= list.DefaultViewUrl %>"><%= HttpUtility.HtmlEncode(list.Title) %></a></li>
    <% } %>
    </ul>
</asp:Content>
