<%@ Page Language="C#" MasterPageFile="~/_layouts/site.master" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%-- The item form (PageType 8 new, 6 edit, 4 display): each visible column's rendering control;
     Save validates them all and stores their values. --%>
<script runat="server">
    readonly List<BaseFieldControl> fieldControls = new List<BaseFieldControl>();

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        string pageType = Request.QueryString["PageType"];
        SPControlMode mode = pageType == "4" ? SPControlMode.Display : pageType == "6" ? SPControlMode.Edit : SPControlMode.New;
        Save.Visible = mode != SPControlMode.Display;
        foreach (SPField field in SPContext.Current.List.Fields)
        {
            if (field.Hidden || field.ReadOnlyField)
            {
                continue;
            }
            BaseFieldControl control = field.FieldRenderingControl;
            control.ID = "Field_" + field.InternalName;
            control.ControlMode = mode;
            Fields.Controls.Add(new LiteralControl("<tr><td>" + HttpUtility.HtmlEncode(field.Title) + "</td><td>"));
            Fields.Controls.Add(control);
            Fields.Controls.Add(new LiteralControl("</td></tr>"));
            fieldControls.Add(control);
        }
    }

    void Save_Click(object sender, EventArgs e)
    {
        bool valid = true;
        foreach (BaseFieldControl control in fieldControls)
        {
            control.Validate();
            valid &= control.IsValid;
        }
        if (!valid)
        {
            return;
        }
        SPList list = SPContext.Current.List;
        SPListItem item = SPContext.Current.ListItem ?? list.Items.Add();
        foreach (BaseFieldControl control in fieldControls)
        {
            item[control.FieldName] = control.Value;
        }
        item.Update();
        Response.Redirect(list.DefaultViewUrl);
    }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= HttpUtility.HtmlEncode(SPContext.Current.List.Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <table id="Form"><asp:PlaceHolder ID="Fields" runat="server" /></table>
    <asp:Button ID="Save" runat="server" Text="Save" OnClick="Save_Click" />
    <a href="<%= SPContext.Current.List.DefaultViewUrl %>">Cancel</a>
</asp:Content>
