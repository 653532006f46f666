// Replacement of System.DirectoryServices.AccountManagement (PrincipalContext, ContextType,
// UserPrincipal, PasswordException), which Mono does not have; not Microsoft's code. It works over
// Mono's System.DirectoryServices against an LDAP server: a user is the entry whose sAMAccountName
// is the identity, and the account's state is read from and written to the directory attributes
// of Active Directory (userAccountControl, lockoutTime, badPwdCount, pwdLastSet, badPasswordTime).
using System.Collections.Generic;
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

        /// <summary>
        /// Mono's directory client can end the process when it closes a connection, on Dispose or
        /// when the garbage collector finalizes it (a race in Novell.Directory.Ldap's shutdown). So
        /// every entry and searcher of this replacement is kept, its connection open, for the
        /// process's lifetime.
        /// </summary>
        static readonly List<object> kept = new List<object>();

        static T Keep<T>(T connected)
        {
            lock (kept)
            {
                kept.Add(connected);
            }
            return connected;
        }

        /// <summary>
        /// The entry of a distinguished name, as the context's account sees it.
        /// </summary>
        internal DirectoryEntry Open(string distinguishedName)
        {
            return Keep(new OpenEntry("LDAP://" + Name + "/" + distinguishedName, UserName, Password));
        }

        internal DirectorySearcher Search(string filter)
        {
            return Keep(new DirectorySearcher(Open(Container), filter));
        }

        /// <summary>
        /// A kept entry, which its users' Dispose leaves open.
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
            SearchResult result = context.Search("(sAMAccountName=" + Escape(identityValue) + ")").FindOne();
            if (result == null)
            {
                return null;
            }
            string distinguishedName = result.Path.Substring(result.Path.IndexOf('/', "ldap://".Length) + 1);
            return new UserPrincipal(context, context.Open(distinguishedName));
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
        /// Sets a new password once the old one is the stored one. It is compared rather than
        /// bound with: under load, Mono's directory client crashed the host around failed binds.
        /// </summary>
        public void ChangePassword(string oldPassword, string newPassword)
        {
            entry.RefreshCache(new[] { "userPassword" });
            if (Text("userPassword") != oldPassword)
            {
                throw new PasswordException("The specified network password is not correct.");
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
