using System.Linq;
using Microsoft.SharePoint;

namespace Jaldevex.ParentSelectorCommon.AD
{
    /// <summary>
    /// Base for all web custom settings.
    /// </summary>
    /// <typeparam name="T">
    /// Inheritors class
    /// </typeparam>
    public abstract class WebCustomSettings<T> : WebCustomSettings where T : WebCustomSettings, new()
    {
        private string _errorMessage;
        private bool _isValid;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebCustomSettings{T}"/> class.
        /// </summary>
        public WebCustomSettings()
        {
            _errorMessage = "";
        }

        /// <summary>
        /// Ensures the web custom settings.
        /// </summary>
        public static T EnsureSettings(SPWeb web, bool loadWithPrivileges, bool force)
        {
            // The force argument is not used; both branches load a fresh instance every time.
            if (loadWithPrivileges)
            {
                return LoadWithPrivileges(web);
            }
            else
            {
                return Load(web);
            }
        }

        /// <summary>
        /// Gets the current WebAppFeature settings. Using SPContext.Current.Web
        /// </summary>
        public static T GetCurrent()
        {
            return GetCurrent(SPContext.Current.Web);
        }

        /// <summary>
        /// Gets the current WebAppFeature settings.
        /// </summary>
        /// <param name="web">Specific web instance.</param>
        /// <returns>Web application feature settings.</returns>
        public static T GetCurrent(SPWeb web)
        {
            // Users lacking ViewFormPages on the web get the settings loaded with elevated
            // privileges.
            bool bHasRights = web.DoesUserHavePermissions(SPBasePermissions.ViewFormPages);

            return GetCurrent(web, !bHasRights);
        }

        /// <summary>
        /// Gets the current WebAppFeature settings.
        /// </summary>
        /// <param name="web">Specific web instance.</param>
        /// <param name="loadWithPrivileges">If <c>true</c> than elevated privileges would be used for loading properties.</param>
        /// <returns>Web application feature settings.</returns>
        public static T GetCurrent(SPWeb web, bool loadWithPrivileges)
        {
            return EnsureSettings(web, loadWithPrivileges, false);
        }

        private static T Load(SPWeb web)
        {
            SPSecurity.CodeToRunElevated solutionCode = null;
            T settings = default(T);

            // Settings always live on the root web of the site collection; a subweb opens its site
            // again under elevation to reach the root.
            if (web.IsRootWeb)
            {
                settings = LoadSettings(web);
            }
            else
            {
                solutionCode = new SPSecurity.CodeToRunElevated(
                    delegate
                    {
                        // The site is opened by ID inside the elevated delegate so the root web
                        // carries the elevated identity; the using block disposes it once loading
                        // is done.
                        using (SPSite site = new SPSite(web.Site.ID))
                        {
                            SPWeb rootWeb = site.RootWeb;
                            settings = LoadSettings(rootWeb);
                        }
                    }
                );
                SecurityUtility.RunWithElevatedPrivileges(solutionCode);
            }

            return settings;
        }

        private static T LoadSettings(SPWeb web)
        {
            T settings = new T();
            settings.LoadData(web);

            return settings;
        }

        private static T LoadWithPrivileges(SPWeb web)
        {
            T settings = default(T);

            var code = new SPSecurity.CodeToRunElevated(
                    delegate
                    {
                        // Load then finds the root web and reads it directly without a further
                        // elevation.
                        using (SPSite site = new SPSite(web.Site.ID))
                        {
                            SPWeb rootWeb = site.RootWeb;
                            settings = Load(rootWeb);
                        }
                    });

            SecurityUtility.RunWithElevatedPrivileges(code);
            
            return settings;
        }

        /// <summary>
        /// Saves the current settings.
        /// </summary>
        /// <param name="web">The web.</param>
        public void Save(SPWeb web)
        {
            SaveData(web);
            // Both Properties.Update and Web.Update are called so the property bag changes are
            // persisted.
            web.Properties.Update();
            web.Update();

            // Reloads the settings after saving, but the returned instance is discarded and this
            // object is not refreshed.
            EnsureSettings(web, false, true);
        }

        /// <summary>
        /// Performs validation of current instance.
        /// </summary>
        public virtual void Validate()
        {
            // The base validation always succeeds; derived classes set IsValid and ErrorMessage to
            // report failures.
            IsValid = true;
        }

        /// <summary>
        /// Gets a value indicating whether this validation succedded.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get
            {
                return _isValid;
            }

            protected set
            {
                _isValid = value;
            }
        }

        /// <summary>
        /// Gets or sets the error message derived from validation.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            protected set
            {
                _errorMessage = value;
            }
        }
    }
}
