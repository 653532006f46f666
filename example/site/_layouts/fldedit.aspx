<%@ Page Language="C#" MasterPageFile="~/_layouts/site.master" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%-- The edit-column page: the editor control of the column's type, if the hive gives it one; OK
     lets the editor save its settings to the column, then updates it. --%>
<script runat="server">
    IFieldEditor editor;
    SPField field;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        field = SPContext.Current.List.Fields.GetFieldByInternalName(Request.QueryString["Field"]);
        SPFieldTypeDefinition type = SPContext.Current.Web.FieldTypeDefinitionCollection.FirstOrDefault(t => t.TypeName == field.TypeAsString);
        OK.Visible = type != null;
        if (type != null)
        {
            Control control = LoadControl(type.FieldEditorUserControl);
            control.ID = "Editor";
            EditorHolder.Controls.Add(control);
            editor = (IFieldEditor)control;
        }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        if (editor != null)
        {
            editor.InitializeWithField(field);
        }
    }

    void OK_Click(object sender, EventArgs e)
    {
        editor.OnSaveChange(field, false);
        field.Update();
        Response.Redirect("listedit.aspx?List=" + SPContext.Current.List.ID.ToString("B"));
    }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Change column</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <h2>Change column: <%= HttpUtility.HtmlEncode(field.Title) %> (<%= field.TypeAsString %>)</h2>
    <% if (editor == null) { %><p>The host has no editor for this column type.</p><% } %>
    <asp:PlaceHolder ID="EditorHolder" runat="server" />
    <asp:Button ID="OK" runat="server" Text="OK" OnClick="OK_Click" />
</asp:Content>
