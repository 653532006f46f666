/*
 * Posts logins to the host's directory user page and reads the user's properties from its table
 * rows, then checks unlocking, setting and changing passwords. Show posts the login, asks for the
 * mail property and presses Show, adding the caller's fields. An action button posted with it
 * therefore runs in the same request, and the page returned lists the user. Changes made here,
 * such as an unlock or a new password, stay on the host's directory server for later requests.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// J12, the directory user: UserWrapper on the host's example page, against the host's directory
    /// server.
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
            // For Show("x", a), the post carries Login=x, PropertyName=mail, Show=Show and then a,
            // on a freshly loaded page.
            string[] all = new string[] { Page + "Login=" + login, Page + "PropertyName=mail", Page + "Show=Show" }.Concat(fields).ToArray();
            return host.PostBack(Url, host.Get(Url), all);
        }

        static string Value(string page, string name)
        {
            // Returns the text of the second cell in the row whose first cell is the name, or an
            // empty string when no row matches. So an empty value and a missing row read the same.
            return Regex.Match(page, "<tr><td>" + name + "</td><td>([^<]*)</td></tr>").Groups[1].Value;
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

            // Unlock is posted along with Show, and a separate Show must then report the lockout
            // as cleared.
            Show("ben", Page + "Unlock=Unlock");
            Assert.Equal("False", Value(Show("ben"), "Locked out"));

            // Sets the password without an old one. It then changes it using the right old
            // password, then using the now-outdated first-new, which the page reports as a
            // PasswordException, and then using the current second-new.
            Show("carol", Page + "NewPassword=first-new", Page + "SetPassword=Set password");
            Assert.Contains("<p class=\"ms-formvalidation\"></p>", Show("carol", Page + "OldPassword=first-new", Page + "NewPassword=second-new", Page + "ChangePassword=Change password"));
            Assert.Contains("PasswordException: The specified network password is not correct.", Show("carol", Page + "OldPassword=first-new", Page + "NewPassword=third", Page + "ChangePassword=Change password"));
            Assert.Contains("<p class=\"ms-formvalidation\"></p>", Show("carol", Page + "OldPassword=second-new", Page + "NewPassword=fourth", Page + "ChangePassword=Change password"));
        }

        [Fact]
        public void FlagsAndAddressesComeFromTheDirectory()
        {
            string anna = Show("anna");
            string carol = Show("carol");
            Assert.Equal("False", Value(anna, "Disabled"));
            Assert.Equal("False", Value(anna, "Password expired"));
            Assert.Equal("False", Value(anna, "Password never expires"));
            Assert.Equal("True", Value(carol, "Password never expires"));
            Assert.Equal("anna@example.org; anna.example@example.org", Value(anna, "Additional e-mails"));
            Assert.Equal("", Value(carol, "Additional e-mails"));
        }

        [Fact]
        public void UnknownUserHasNothingAndTakesNoChange()
        {
            // Each action is tried for the unknown login. The page must say the user does not
            // exist and leave the error paragraph empty, so nothing is reported for the action.
            foreach (string action in new[] { Page + "Unlock=Unlock", Page + "SetPassword=Set password", Page + "ChangePassword=Change password" })
            {
                string page = Show("nobody", Page + "OldPassword=any", Page + "NewPassword=other", action);
                Assert.Contains("<p id=\"UserProperties\">nobody does not exist.</p>", page);
                Assert.Contains("<p class=\"ms-formvalidation\"></p>", page);
            }
        }
    }
}
