<%@ Page Language="C#" MasterPageFile="~/_layouts/site.master" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- The list's settings: its columns, each linked to its edit page, and the new-column page. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">List settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <% SPList list = SPContext.Current.List; %>
    <h2><a href="<%= list.DefaultViewUrl %>"><%= HttpUtility.HtmlEncode(list.Title) %></a> &gt; List settings</h2>
    <table id="Columns" border="1" cellpadding="4">
        <tr><th>Column</th><th>Type</th></tr>
        <% foreach (SPField field in list.Fields.Cast<SPField>().Where(f => !f.Hidden)) { %>
        <tr><td><a href="fldedit.aspx?List=<%= list.ID.ToString("B") %>&amp;Field=<%= field.InternalName %>"><%= HttpUtility.HtmlEncode(field.Title) %></a></td><td><%= field.TypeAsString %></td></tr>
        <% } %>
    </table>
    <p><a id="CreateColumn" href="fldnew.aspx?List=<%= list.ID.ToString("B") %>">Create column</a></p>
</asp:Content>
