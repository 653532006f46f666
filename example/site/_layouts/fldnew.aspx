<%@ Page Language="C#" MasterPageFile="~/_layouts/site.master" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%-- The new-column page: a name, the user-creatable field types of the hive and the chosen type's
     editor control; OK lets the editor save its settings to the new column, then adds it. --%>
<script runat="server">
    IFieldEditor editor;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        SPFieldTypeDefinition[] types = SPContext.Current.Web.FieldTypeDefinitionCollection.Where(t => t.UserCreatable).ToArray();
        foreach (SPFieldTypeDefinition type in types)
        {
            FieldType.Items.Add(new ListItem(type.TypeDisplayName, type.TypeName));
        }
        FieldType.SelectedValue = Request.Form[FieldType.UniqueID] ?? types[0].TypeName;
        Control control = LoadControl(types.First(t => t.TypeName == FieldType.SelectedValue).FieldEditorUserControl);
        control.ID = "Editor";
        EditorHolder.Controls.Add(control);
        editor = (IFieldEditor)control;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        editor.InitializeWithField(null);
    }

    void OK_Click(object sender, EventArgs e)
    {
        SPList list = SPContext.Current.List;
        SPField field = list.Fields.CreateNewField(FieldType.SelectedValue, ColumnName.Text);
        editor.OnSaveChange(field, true);
        list.Fields.Add(field);
        Response.Redirect("listedit.aspx?List=" + list.ID.ToString("B"));
    }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Create column</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <h2>Create column</h2>
    <p>Column name: <asp:TextBox ID="ColumnName" runat="server" /></p>
    <p>Type: <asp:RadioButtonList ID="FieldType" runat="server" AutoPostBack="true" /></p>
    <asp:PlaceHolder ID="EditorHolder" runat="server" />
    <asp:Button ID="OK" runat="server" Text="OK" OnClick="OK_Click" />
</asp:Content>
