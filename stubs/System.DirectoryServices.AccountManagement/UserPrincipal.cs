// Replacement of System.DirectoryServices.AccountManagement (PrincipalContext, ContextType,
// UserPrincipal, PasswordException), which Mono does not have; not Microsoft's code. It works over
// Mono's System.DirectoryServices against an LDAP server: a user is the entry whose sAMAccountName
// is the identity, and the account's state is read from and written to the directory attributes
// of Active Directory (userAccountControl, lockoutTime, badPwdCount, pwdLastSet, badPasswordTime).
using System.Globalization;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    /// <summary>
    /// The directory server, the container of the users and the account that binds to it.
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
        {
            Name = name;
            Container = container;
            UserName = userName;
            Password = password;
        }

        public string Name { get; private set; }

        public string Container { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        internal DirectoryEntry Open(string distinguishedName, string userName, string password)
        {
            return new OpenEntry("LDAP://" + Name + "/" + distinguishedName, userName, password);
        }

        /// <summary>
        /// Mono's directory client fails now and then when it closes a connection (a race in
        /// Novell.Directory.Ldap's shutdown that ends the process), so the entries of this
        /// replacement leave their connection open.
        /// </summary>
        sealed class OpenEntry : DirectoryEntry
        {
            public OpenEntry(string path, string userName, string password)
                : base(path, userName, password, AuthenticationTypes.None)
            {
            }

            protected override void Dispose(bool disposing)
            {
            }
        }

        public void Dispose()
        {
        }
    }

    public class PasswordException : Exception
    {
        public PasswordException(string message)
            : base(message)
        {
        }
    }

    public class UserPrincipal : IDisposable
    {
        const int DontExpirePassword = 0x10000;

        readonly PrincipalContext context;
        readonly DirectoryEntry entry;

        UserPrincipal(PrincipalContext context, DirectoryEntry entry)
        {
            this.context = context;
            this.entry = entry;
        }

        /// <summary>
        /// The user whose sAMAccountName is the identity, or null when there is none.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            // The searcher is left undisposed, as the entries are, for its connection's sake.
            DirectorySearcher searcher = new DirectorySearcher(context.Open(context.Container, context.UserName, context.Password), "(sAMAccountName=" + Escape(identityValue) + ")");
            {
                SearchResult result = searcher.FindOne();
                if (result == null)
                {
                    return null;
                }
                string distinguishedName = result.Path.Substring(result.Path.IndexOf('/', "ldap://".Length) + 1);
                return new UserPrincipal(context, context.Open(distinguishedName, context.UserName, context.Password));
            }
        }

        public object GetUnderlyingObject()
        {
            return entry;
        }

        public string SamAccountName
        {
            get { return Text("sAMAccountName"); }
        }

        public string Name
        {
            get { return Text("cn"); }
        }

        public string EmailAddress
        {
            get { return Text("mail"); }
        }

        public int BadLogonCount
        {
            get { return (int)Number("badPwdCount"); }
        }

        public DateTime? LastPasswordSet
        {
            get { return Time("pwdLastSet"); }
        }

        public DateTime? LastBadPasswordAttempt
        {
            get { return Time("badPasswordTime"); }
        }

        public bool PasswordNeverExpires
        {
            get { return (Number("userAccountControl") & DontExpirePassword) != 0; }
        }

        public bool IsAccountLockedOut()
        {
            return Number("lockoutTime") != 0;
        }

        /// <summary>
        /// Clears the lockout and the bad logon count at once.
        /// </summary>
        public void UnlockAccount()
        {
            entry.Properties["lockoutTime"].Value = "0";
            entry.Properties["badPwdCount"].Value = "0";
            entry.CommitChanges();
        }

        public void SetPassword(string newPassword)
        {
            entry.Properties["userPassword"].Value = newPassword;
            entry.Properties["pwdLastSet"].Value = DateTime.UtcNow.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets a new password once the user binds with the old one.
        /// </summary>
        public void ChangePassword(string oldPassword, string newPassword)
        {
            try
            {
                string distinguishedName = entry.Path.Substring(("LDAP://" + context.Name + "/").Length);
                using (DirectoryEntry asUser = context.Open(distinguishedName, distinguishedName, oldPassword))
                {
                    asUser.RefreshCache(new[] { "cn" });
                }
            }
            catch (Exception ex)
            {
                throw new PasswordException("The specified network password is not correct. " + ex.Message);
            }
            SetPassword(newPassword);
        }

        public void Save()
        {
            entry.CommitChanges();
        }

        public void Dispose()
        {
            entry.Dispose();
        }

        string Text(string attribute)
        {
            object value = entry.Properties[attribute].Value;
            return value == null ? null : value.ToString();
        }

        long Number(string attribute)
        {
            string text = Text(attribute);
            return string.IsNullOrEmpty(text) ? 0 : Convert.ToInt64(text, CultureInfo.InvariantCulture);
        }

        DateTime? Time(string attribute)
        {
            long fileTime = Number(attribute);
            return fileTime == 0 ? (DateTime?)null : DateTime.FromFileTimeUtc(fileTime);
        }

        static string Escape(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }
    }
}
