<%@ Page Language="C#" MasterPageFile="~/_layouts/site.master" %>
<%@ Import Namespace="System.Configuration" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Text" %>
<%@ Import Namespace="System.DirectoryServices.AccountManagement" %>
<%@ Import Namespace="Jaldevex.ParentSelectorCommon.AD" %>
<%-- The directory user (J12): UserWrapper over the example directory server of web.config; the
     user's properties, and unlock, set password and change password. --%>
<script runat="server">
    static PrincipalContext OpenContext()
    {
        return new PrincipalContext(ContextType.ApplicationDirectory, ConfigurationManager.AppSettings["DirectoryServer"],
            ConfigurationManager.AppSettings["DirectoryContainer"], ConfigurationManager.AppSettings["DirectoryUser"], ConfigurationManager.AppSettings["DirectoryPassword"]);
    }

    void Run(Action<UserWrapper> action)
    {
        Message.Text = "";
        try
        {
            using (PrincipalContext context = OpenContext())
            using (UserWrapper user = new UserWrapper(context, Login.Text))
            {
                action(user);
            }
        }
        catch (Exception ex)
        {
            Message.Text = HttpUtility.HtmlEncode(ex.GetType().Name + ": " + ex.Message);
        }
    }

    void Unlock_Click(object sender, EventArgs e)
    {
        Run(user => user.Unlock());
    }

    void SetPassword_Click(object sender, EventArgs e)
    {
        Run(user => user.SetPassword(NewPassword.Text));
    }

    void ChangePassword_Click(object sender, EventArgs e)
    {
        Run(user => user.ChangePassword(OldPassword.Text, NewPassword.Text));
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        if (Login.Text.Length == 0)
        {
            return;
        }
        using (PrincipalContext context = OpenContext())
        using (UserWrapper user = new UserWrapper(context, Login.Text))
        {
            if (!user.Exist)
            {
                Properties.Text = "<p id=\"UserProperties\">" + HttpUtility.HtmlEncode(Login.Text) + " does not exist.</p>";
                return;
            }
            string[,] rows = {
                { "Exists", user.Exist.ToString() },
                { "Login name", user.LoginName },
                { "Display name", user.Name },
                { "E-mail", user.Email },
                { "Additional e-mails", string.Join("; ", user.AdditionalEmails.Cast<string>().ToArray()) },
                { "Disabled", user.Disabled.ToString() },
                { "Locked out", user.Lockout.ToString() },
                { "Locked out on a bad password attempt", user.LockoutOnBadPasswordAttempt.ToString() },
                { "Bad logon count", user.BadLogonCount.ToString() },
                { "Password last set", user.LastPasswordSet.HasValue ? user.LastPasswordSet.Value.ToString("u") : "" },
                { "Password expired", user.PasswordExpired.ToString() },
                { "Password never expires", user.PasswordNeverExpires.ToString() },
                { "Property " + PropertyName.Text, PropertyName.Text.Length == 0 ? "" : user.GetProperty(PropertyName.Text) } };
            StringBuilder html = new StringBuilder("<table id=\"UserProperties\" border=\"1\" cellpadding=\"4\">");
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                html.Append("<tr><td>" + HttpUtility.HtmlEncode(rows[i, 0]) + "</td><td>" + HttpUtility.HtmlEncode(rows[i, 1]) + "</td></tr>");
            }
            Properties.Text = html.Append("</table>").ToString();
        }
    }
</script>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Directory user</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
    <h2>Directory user</h2>
    <p>Login name <asp:TextBox ID="Login" runat="server" /> Property by name <asp:TextBox ID="PropertyName" runat="server" />
        <asp:Button ID="Show" runat="server" Text="Show" /></p>
    <asp:Literal ID="Properties" runat="server" />
    <p><asp:Button ID="Unlock" runat="server" Text="Unlock" OnClick="Unlock_Click" /></p>
    <p>Old password <asp:TextBox ID="OldPassword" runat="server" /> New password <asp:TextBox ID="NewPassword" runat="server" />
        <asp:Button ID="SetPassword" runat="server" Text="Set password" OnClick="SetPassword_Click" />
        <asp:Button ID="ChangePassword" runat="server" Text="Change password" OnClick="ChangePassword_Click" /></p>
    <p class="ms-formvalidation"><asp:Literal ID="Message" runat="server" /></p>
</asp:Content>
