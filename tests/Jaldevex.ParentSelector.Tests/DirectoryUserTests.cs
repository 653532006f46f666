using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text.RegularExpressions;
using Jaldevex.ParentSelectorCommon.AD;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// J12, the directory user: UserWrapper on the host's example page, and in process against the
    /// host's directory server.
    /// </summary>
    public class DirectoryUserTests : IClassFixture<ExampleHost>
    {
        const string Page = "ctl00$PlaceHolderMain$";
        const string Url = "/_layouts/directoryuser.aspx";

        readonly ExampleHost host;

        public DirectoryUserTests(ExampleHost host)
        {
            this.host = host;
        }

        string Show(string login, params string[] fields)
        {
            string[] all = new string[] { Page + "Login=" + login, Page + "PropertyName=mail", Page + "Show=Show" }.Concat(fields).ToArray();
            return host.PostBack(Url, host.Get(Url), all);
        }

        static string Value(string page, string name)
        {
            return Regex.Match(page, "<tr><td>" + name + "</td><td>([^<]*)</td></tr>").Groups[1].Value;
        }

        UserWrapper Open(string login)
        {
            return new UserWrapper(new PrincipalContext(ContextType.ApplicationDirectory, "127.0.0.1:" + host.LdapPort,
                "ou=people,dc=example,dc=org", "cn=admin,dc=example,dc=org", "admin-secret"), login);
        }

        [Fact]
        public void PageShowsTheUserUnlocksAndChangesThePassword()
        {
            string ben = Show("ben");
            Assert.Equal("Ben Example", Value(ben, "Display name"));
            Assert.Equal("True", Value(ben, "Disabled"));
            Assert.Equal("True", Value(ben, "Locked out"));
            Assert.Equal("True", Value(ben, "Password expired"));
            Assert.Equal("5", Value(ben, "Bad logon count"));
            Assert.Equal("ben@example.org", Value(ben, "Property mail"));
            Assert.Contains("<p id=\"UserProperties\">nobody does not exist.</p>", Show("nobody"));

            Show("ben", Page + "Unlock=Unlock");
            Assert.Equal("False", Value(Show("ben"), "Locked out"));

            Show("carol", Page + "NewPassword=first-new", Page + "SetPassword=Set password");
            Assert.Contains("<p class=\"ms-formvalidation\"></p>", Show("carol", Page + "OldPassword=first-new", Page + "NewPassword=second-new", Page + "ChangePassword=Change password"));
            Assert.Contains("PasswordException: The specified network password is not correct.", Show("carol", Page + "OldPassword=first-new", Page + "NewPassword=third", Page + "ChangePassword=Change password"));
            using (UserWrapper carol = Open("carol"))
            {
                carol.ChangePassword("second-new", "fourth");
            }
        }

        [Fact]
        public void FlagsAndAddressesComeFromTheDirectory()
        {
            using (UserWrapper anna = Open("anna"))
            using (UserWrapper carol = Open("carol"))
            {
                Assert.False(anna.Disabled);
                Assert.False(anna.PasswordExpired);
                Assert.False(anna.PasswordNeverExpires);
                Assert.True(carol.PasswordNeverExpires);
                Assert.Equal(new[] { "anna@example.org", "anna.example@example.org" }, anna.AdditionalEmails.Cast<string>().ToArray());
                Assert.Empty(carol.AdditionalEmails);
            }
        }

        [Fact]
        public void UnknownUserHasNothingAndTakesNoChange()
        {
            using (UserWrapper nobody = Open("nobody"))
            {
                Assert.False(nobody.Exist);
                Assert.False(nobody.Disabled);
                Assert.False(nobody.PasswordNeverExpires);
                Assert.Equal(0, nobody.BadLogonCount);
                Assert.Null(nobody.Email);
                Assert.Null(nobody.LastPasswordSet);
                Assert.Empty(nobody.AdditionalEmails);
                nobody.SetPassword("any");
                nobody.ChangePassword("any", "other");
            }
        }
    }
}
