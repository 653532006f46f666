<%@ Page Language="C#" MasterPageFile="~/_layouts/site.master" Inherits="Jaldevex.ParentSelectorCommon.Pages.ListPageBase" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebPartPages" %>
<%@ Import Namespace="Jaldevex.ParentSelectorCommon" %>
<%@ Import Namespace="Jaldevex.ParentSelectorCommon.Common" %>
<%@ Import Namespace="Jaldevex.Example" %>
<%@ Register TagPrefix="Common" Namespace="Jaldevex.ParentSelectorCommon" Assembly="Jaldevex.ParentSelectorCommon" %>
<%@ Register TagPrefix="CommonUI" Namespace="Jaldevex.ParentSelectorCommon.Common" Assembly="Jaldevex.ParentSelectorCommon" %>
<%-- The Common library's calls that the product does not make (J12), on the list of the request:
     the settings trail, web and list settings, a web part with its tool pane (Edit=1), an image,
     a script descriptor, style registration and the column validation editor. --%>
<script runat="server">
    const string ListSettingsKey = "JaldevexExample";
    ExampleWebPart webPart;
    CommonColumnValidationEditor validation;
    SPField column;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        webPart = new ExampleWebPart();
        webPart.ID = "ExamplePart";
        webPart.Title = "Example web part";
        PartHolder.Controls.Add(webPart);
        ToolPaneArea.Visible = Request.QueryString["Edit"] == "1";
        if (ToolPaneArea.Visible)
        {
            ToolPart[] toolParts = webPart.GetToolParts();
            for (int i = 0; i < toolParts.Length; i++)
            {
                toolParts[i].ID = "ToolPart" + i;
                toolParts[i].WebPartToEdit = webPart;
                ToolPane.Controls.Add(toolParts[i]);
            }
        }
        validation = (CommonColumnValidationEditor)LoadControl("~/_controltemplates/CommonColumnValidationEditor.ascx");
        ValidationHolder.Controls.Add(validation);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        column = List.Fields.GetFieldByInternalName("Title");
        validation.InitializeWithField(column);
        if (!IsPostBack)
        {
            ExampleSettings settings = ExampleSettings.GetCurrent();
            Greeting.Text = settings.Greeting;
            ShowTree.Checked = settings.ShowTree;
            PageSize.Text = settings.PageSize.ToString();
        }
        WebResourceManager.RegisterCSSString(this, ".example-note { color: #060; }");
        WebResourceManager.RegisterCSS(this, "/_layouts/example.css");
    }

    void SaveWebSettings_Click(object sender, EventArgs e)
    {
        ExampleSettings settings = ExampleSettings.GetCurrent();
        settings.Greeting = Greeting.Text;
        settings.ShowTree = ShowTree.Checked;
        settings.PageSize = ConvertUtility.ConvertStringToInteger(PageSize.Text, settings.PageSize);
        settings.Save(Web);
    }

    void SaveListSettings_Click(object sender, EventArgs e)
    {
        ExampleListSettings settings = new ExampleListSettings();
        settings.Owner = Owner.Text;
        settings.Columns = ConvertUtility.ConvertStringToInteger(Columns.Text, 0);
        ListPropertySaver.SaveSettings(settings, typeof(ExampleListSettings), List, ListSettingsKey, InFile.Checked);
    }

    void ApplyToolPane_Click(object sender, EventArgs e)
    {
        ToolPaneError.Text = "";
        try
        {
            foreach (Control control in ToolPane.Controls)
            {
                ((ToolPart)control).ApplyChanges();
            }
        }
        catch (WebPartPageUserException ex)
        {
            ToolPaneError.Text = ex.Message;
        }
    }

    void SaveValidation_Click(object sender, EventArgs e)
    {
        validation.SaveChanges(new CommonFieldHelper(column), false);
        column.Update();
    }

    static string Describe(ExampleListSettings settings)
    {
        return settings == null ? "(nothing saved)" : "Owner " + settings.Owner + ", " + settings.Columns + " columns";
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        ExampleSettings current = ExampleSettings.GetCurrent();
        WebSettingsRead.Text = HttpUtility.HtmlEncode("Greeting " + current.Greeting + ", tree " + (current.ShowTree ? "shown" : "hidden") + ", page size " + current.PageSize);
        PropertyRead.Text = HttpUtility.HtmlEncode(Describe(ListPropertySaver.LoadSettings<ExampleListSettings>(List, typeof(ExampleListSettings), ListSettingsKey, false)));
        FileRead.Text = HttpUtility.HtmlEncode(Describe(ListPropertySaver.LoadSettings<ExampleListSettings>(List, typeof(ExampleListSettings), ListSettingsKey, true)));
        CommonScriptControlDescriptor descriptor = new CommonScriptControlDescriptor("Jaldevex.Example.Part", webPart.ClientID);
        descriptor.AddProperty("items", webPart.Items);
        ScriptText.Text = HttpUtility.HtmlEncode(descriptor.GetScript());
        ValidationRead.Text = HttpUtility.HtmlEncode(column.ValidationFormula + " / " + column.ValidationMessage);
    }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Common library example</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <Common:CommonSiteMapPath ID="Trail" runat="server" RelativeType="ListSettings" CurrentPageTitle="Common library example" />
    <h2 class="example-note">Common library example</h2>

    <div class="example-section"><h3>Web settings (WebCustomSettings)</h3>
        Greeting <asp:TextBox ID="Greeting" runat="server" />
        <asp:CheckBox ID="ShowTree" runat="server" Text="Show the tree" />
        Page size <asp:TextBox ID="PageSize" runat="server" Columns="4" />
        <asp:Button ID="SaveWebSettings" runat="server" Text="Save to the web" OnClick="SaveWebSettings_Click" />
        <p>Read back: <asp:Literal ID="WebSettingsRead" runat="server" /></p></div>

    <div class="example-section"><h3>List settings (ListPropertySaver)</h3>
        Owner <asp:TextBox ID="Owner" runat="server" /> Columns <asp:TextBox ID="Columns" runat="server" Columns="4" />
        <asp:CheckBox ID="InFile" runat="server" Text="In a file beside the list (else the root folder property)" />
        <asp:Button ID="SaveListSettings" runat="server" Text="Save to the list" OnClick="SaveListSettings_Click" />
        <p>Root folder property: <asp:Literal ID="PropertyRead" runat="server" /></p>
        <p>File: <asp:Literal ID="FileRead" runat="server" /></p></div>

    <div class="example-section"><h3>Web part (CommonWebPart, CommonToolPart)</h3>
        <asp:PlaceHolder ID="PartHolder" runat="server" />
        <a id="EditWebPart" href="?List=<%= List.ID.ToString("B") %>&amp;Edit=1">Edit web part</a>
        <asp:Panel ID="ToolPaneArea" runat="server">
            <asp:PlaceHolder ID="ToolPane" runat="server" />
            <span class="ms-formvalidation"><asp:Literal ID="ToolPaneError" runat="server" /></span>
            <asp:Button ID="ApplyToolPane" runat="server" Text="Apply" OnClick="ApplyToolPane_Click" />
        </asp:Panel></div>

    <div class="example-section"><h3>Image, script descriptor (HtmlImageEx, CommonScriptControlDescriptor)</h3>
        <CommonUI:HtmlImageEx ID="Image" runat="server" Src="/_layouts/example.png" ToolTip="The example's image" />
        <pre><asp:Literal ID="ScriptText" runat="server" /></pre></div>

    <div class="example-section"><h3>Column validation of Title (CommonColumnValidationEditor)</h3>
        <asp:PlaceHolder ID="ValidationHolder" runat="server" />
        <asp:Button ID="SaveValidation" runat="server" Text="Save validation" OnClick="SaveValidation_Click" />
        <p>Read back: <asp:Literal ID="ValidationRead" runat="server" /></p></div>
</asp:Content>
