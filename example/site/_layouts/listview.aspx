<%@ Page Language="C#" MasterPageFile="~/_layouts/site.master" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%-- The list's view: its items with their visible columns and links to their forms. --%>
<script runat="server">
    static string Text(object value)
    {
        if (value is SPFieldLookupValueCollection)
        {
            return string.Join("; ", ((SPFieldLookupValueCollection)value).Select(v => v.LookupValue).ToArray());
        }
        SPFieldLookupValue lookupValue = value as SPFieldLookupValue;
        return lookupValue != null ? lookupValue.LookupValue : Convert.ToString(value);
    }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= HttpUtility.HtmlEncode(SPContext.Current.List.Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <% SPList list = SPContext.Current.List;
       SPField[] fields = list.Fields.Cast<SPField>().Where(f => !f.Hidden).ToArray(); %>
    <h2><%= HttpUtility.HtmlEncode(list.Title) %></h2>
    <p><a id="NewItem" href="<%= list.DefaultNewFormUrl %>">New item</a>
        <a id="ListSettings" href="listedit.aspx?List=<%= list.ID.ToString("B") %>">List settings</a>
        <a id="CommonExample" href="commonexample.aspx?List=<%= list.ID.ToString("B") %>">Common library example</a></p>
    <table id="Items" border="1" cellpadding="4">
        <tr><% foreach (SPField field in fields) { %><th><%= HttpUtility.HtmlEncode(field.Title) %></th><% } %><th></th></tr>
        <% foreach (SPListItem item in list.GetItems(new SPQuery())) { %>
        <tr>
            <% foreach (SPField field in fields) { %><td><%= HttpUtility.HtmlEncode(Text(item[field.InternalName])) %></td><% } %>
            <td><a href="<%= list.DefaultDisplayFormUrl %>&amp;ID=<%= item.ID %>">View</a> <a href="<%= list.DefaultEditFormUrl %>&amp;ID=<%= item.ID %>">Edit</a></td>
        </tr>
        <% } %>
    </table>
</asp:Content>
