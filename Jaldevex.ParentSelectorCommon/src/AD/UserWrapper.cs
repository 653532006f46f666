/*
 * Wraps one Active Directory user, found by identity in a given principal context, and exposes its
 * account state and password operations. The constructor keeps both the UserPrincipal and its
 * underlying DirectoryEntry. Many members check IsInitialized, which is true only when both were
 * obtained. When it is false, those members return a default (zero, false, null or an empty
 * collection) or do nothing. Account flags come from two raw directory attributes read off the
 * entry, while the other values come from the principal. Dispose releases both objects.
 */
namespace Jaldevex.ParentSelectorCommon.AD
{
    using System;
    using System.Collections.Specialized;
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;

    public class UserWrapper : IDisposable
    {
        /// <summary>
        /// Constructed attribute holding flags computed by the directory; UserAccountComputedFlags
        /// reads it to detect an expired password.
        /// </summary>
        private const string c_sADProperty_MSDSUserAccountControlComputed = "msDS-User-Account-Control-Computed";

        /// <summary>
        /// Stored flag attribute; UserAccountFlags reads it to detect a disabled account.
        /// </summary>
        private const string c_sADProperty_UserAccountControl = "userAccountControl";

        /// <summary>
        /// Directory object behind m_principal, used for raw attribute reads. It stays null when
        /// the user isn't found or the underlying object isn't a DirectoryEntry.
        /// </summary>
        private DirectoryEntry m_entry;

        private UserPrincipal m_principal;


        public UserWrapper(PrincipalContext ctx, string sUserName)
        {
            // FindByIdentity returns null when nothing matches, which leaves both fields null and
            // IsInitialized false.
            m_principal = UserPrincipal.FindByIdentity(ctx, sUserName);
            if (m_principal != null)
            {
                m_entry = m_principal.GetUnderlyingObject() as DirectoryEntry;
            }
        }

        public void ChangePassword(string sOldPassword, string sNewPassword)
        {
            if (IsInitialized)
            {
                m_principal.ChangePassword(sOldPassword, sNewPassword);
                // Save is called after the password change. When the wrapper isn't initialized,
                // nothing happens and no error is raised.
                m_principal.Save();
            }
        }

        public void Dispose()
        {
            if (m_entry != null)
            {
                m_entry.Dispose();
            }
            if (m_principal != null)
            {
                m_principal.Dispose();
            }
        }

        /// <summary>
        /// Returns an empty string when the entry lacks the attribute or its value is null, so
        /// callers can't tell a missing value from an empty one.
        /// </summary>
        public string GetProperty(string fieldName)
        {
            string output = "";
            if (m_entry.Properties.Contains(fieldName))
            {
                object value = m_entry.Properties[fieldName].Value;
                if (value != null)
                {
                    output = value.ToString();
                }
            }
            return output;
        }

        public void SetPassword(string sNewPassword)
        {
            if (IsInitialized)
            {
                m_principal.SetPassword(sNewPassword);
                m_principal.Save();
            }
        }

        public void Unlock()
        {
            // Only an initialized account that is currently locked out is unlocked; otherwise no
            // directory call is made.
            if (IsInitialized && Lockout)
            {
                m_principal.UnlockAccount();
            }
        }

        public StringCollection AdditionalEmails
        {
            get
            {
                StringCollection emails = new StringCollection();
                if (IsInitialized)
                {
                    PropertyValueCollection property = m_entry.Properties["proxyaddresses"];
                    // An absent or empty proxyaddresses attribute returns the empty collection
                    // early.
                    if ((property == null) || (0 >= property.Count))
                    {
                        return emails;
                    }
                    foreach (string address in property)
                    {
                        // The prefix is matched case-insensitively, so both "SMTP:" and "smtp:"
                        // entries pass. Substring(5) drops the five-character prefix, e.g.
                        // "SMTP:abc" gives "abc".
                        if (!string.IsNullOrEmpty(address) && address.ToLowerInvariant().StartsWith("smtp:"))
                        {
                            emails.Add(address.Substring(5));
                        }
                    }
                }
                return emails;
            }
        }

        public int BadLogonCount
        {
            get
            {
                int badLogonCount = 0;
                if (IsInitialized)
                {
                    badLogonCount = m_principal.BadLogonCount;
                }
                return badLogonCount;
            }
        }

        public bool Disabled
        {
            get
            {
                // A nonzero bitwise AND with ACCOUNTDISABLE means disabled. An uninitialized
                // wrapper yields flags 0, so the result is false.
                return ((UserAccountFlags & UserAccountFlag.ACCOUNTDISABLE) != UserAccountFlag.NONE);
            }
        }

        public string Email
        {
            get
            {
                string emailAddress = null;
                if (IsInitialized)
                {
                    emailAddress = m_principal.EmailAddress;
                }
                return emailAddress;
            }
        }

        public bool Exist
        {
            get
            {
                return IsInitialized;
            }
        }

        /// <summary>
        /// True only when both the principal and its DirectoryEntry were obtained; Exist exposes
        /// the same value publicly.
        /// </summary>
        internal bool IsInitialized
        {
            get
            {
                return ((m_principal != null) && (null != m_entry));
            }
        }

        public DateTime? LastPasswordSet
        {
            get
            {
                DateTime? lastPasswordSet = null;
                if (IsInitialized)
                {
                    lastPasswordSet = m_principal.LastPasswordSet;
                }
                return lastPasswordSet;
            }
        }

        public bool Lockout
        {
            get
            {
                return m_principal.IsAccountLockedOut();
            }
        }

        public bool LockoutOnBadPasswordAttempt
        {
            get
            {
                bool lockedOutRecently = false;
                // True only while locked out and when the last bad attempt is under one minute
                // old. An attempt 30 seconds ago gives true, 90 seconds gives false, and a null
                // attempt time gives false.
                if (Lockout)
                {
                    DateTime? lastBadPasswordAttempt = m_principal.LastBadPasswordAttempt;
                    if (lastBadPasswordAttempt.HasValue)
                    {
                        DateTime utcNow = DateTime.UtcNow;
                        TimeSpan span = utcNow.Subtract(lastBadPasswordAttempt.Value);
                        if (TimeSpan.FromMinutes(1.0) > span)
                        {
                            lockedOutRecently = true;
                        }
                    }
                }
                return lockedOutRecently;
            }
        }

        public string LoginName
        {
            get
            {
                return m_principal.SamAccountName;
            }
        }

        public string Name
        {
            get
            {
                return m_principal.Name;
            }
        }

        public bool PasswordExpired
        {
            get
            {
                // Tested against the computed flags rather than userAccountControl, so each read
                // refreshes that attribute from the directory.
                return ((UserAccountComputedFlags & UserAccountFlag.PASSWORD_EXPIRED) != UserAccountFlag.NONE);
            }
        }

        public bool PasswordNeverExpires
        {
            get
            {
                bool passwordNeverExpires = false;
                if (IsInitialized)
                {
                    passwordNeverExpires = m_principal.PasswordNeverExpires;
                }
                return passwordNeverExpires;
            }
        }

        private UserAccountFlag UserAccountComputedFlags
        {
            get
            {
                int flags = 0;
                if (IsInitialized)
                {
                    // The constructed attribute isn't part of the default property cache, so it is
                    // requested explicitly. This makes every read a directory round trip.
                    m_entry.RefreshCache(new[] { c_sADProperty_MSDSUserAccountControlComputed });
                    PropertyValueCollection property = m_entry.Properties[c_sADProperty_MSDSUserAccountControlComputed];
                    if ((property != null) && (null != property.Value))
                    {
                        flags = Convert.ToInt32(property.Value);
                    }
                }
                return ((UserAccountFlag) flags);
            }
        }

        private UserAccountFlag UserAccountFlags
        {
            get
            {
                PropertyValueCollection property = null;
                int flags = 0;
                // Reads userAccountControl from the entry's cache without refreshing it. The
                // result is 0 (no flags) when uninitialized or when the value is null.
                if ((IsInitialized) && (((property = m_entry.Properties[c_sADProperty_UserAccountControl]) != null) && (null != property.Value)))
                {
                    flags = Convert.ToInt32(property.Value);
                }
                return (UserAccountFlag) flags;
            }
        }
    }
}
