using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// Finds columns and items without throwing: a missing one is null.
    /// </summary>
    public static class Utility
    {
        public static SPField GetFieldByInternalName(SPFieldCollection fields, string internalName)
        {
            try
            {
                return fields.GetFieldByInternalName(internalName);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// The column of that internal name, or else of that display name.
        /// </summary>
        public static SPField GetFieldByName(SPFieldCollection fields, string name)
        {
            return GetFieldByInternalName(fields, name) ?? (fields.ContainsField(name) ? fields.GetField(name) : null);
        }

        public static SPField GetFieldById(SPFieldCollection fields, Guid id)
        {
            try
            {
                return fields[id];
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Compares two strings as SharePoint does its own values: ignoring case.
        /// </summary>
        public static bool StsCompareStrings(string value1, string value2)
        {
            return string.Equals(value1, value2, StringComparison.OrdinalIgnoreCase);
        }

        public static void GoToAllFields(SPFieldCollection fields, Action<SPField> code)
        {
            foreach (SPField field in fields)
            {
                code(field);
            }
        }

        public static SPListItem GetItemById(SPListItemCollection items, int id)
        {
            foreach (SPListItem item in items)
            {
                if (item.ID == id)
                {
                    return item;
                }
            }
            return null;
        }

        public static class Url
        {
            /// <summary>
            /// The URL of a list's form, absolute or server-relative.
            /// </summary>
            public static string GetListFormUrl(SPWeb web, SPList list, PAGETYPE pageType, bool absolute)
            {
                string url = pageType == PAGETYPE.PAGE_EDITFORM ? list.DefaultEditFormUrl
                    : pageType == PAGETYPE.PAGE_NEWFORM ? list.DefaultNewFormUrl
                    : list.DefaultDisplayFormUrl;
                return absolute ? new Uri(new Uri(web.Url), url).ToString() : url;
            }

            /// <summary>
            /// Joins two parts of a URL with one slash between them.
            /// </summary>
            public static string CombineUrl(string baseUrl, string relativeUrl)
            {
                return baseUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
            }
        }
    }

    public static class FieldUtility
    {
        /// <summary>
        /// The id of SharePoint's built-in Content Type column.
        /// </summary>
        public static readonly Guid FieldID_contentType = new Guid("c042a256-787d-4a6f-8a8a-cf6ab767f12d");
    }

    public static class ConvertUtility
    {
        public static string ConvertIntegerToString(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The integer that a text holds, or the default when it holds none.
        /// </summary>
        public static int ConvertStringToInteger(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }
    }

    public static class ControlUtility
    {
        /// <summary>
        /// A value of the view state, or the default when it holds none.
        /// </summary>
        public static T GetViewStateValue<T>(StateBag viewState, string key, T defaultValue)
        {
            object value = viewState[key];
            return value == null ? defaultValue : (T)value;
        }

        /// <summary>
        /// Keeps a value in the view state; the default is not kept.
        /// </summary>
        public static void SetViewStateValue<T>(StateBag viewState, string key, T value, T defaultValue)
        {
            if (Equals(value, defaultValue))
            {
                viewState.Remove(key);
            }
            else
            {
                viewState[key] = value;
            }
        }
    }

    public static class SecurityUtility
    {
        public static void RunWithElevatedPrivileges(SPSecurity.CodeToRunElevated code)
        {
            SPSecurity.RunWithElevatedPrivileges(code);
        }

        /// <summary>
        /// Runs code with the list as the elevated identity opens it.
        /// </summary>
        public static void RunWithElevatedPrivileges(SPList list, Action<SPList> code)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(list.ParentWeb.Site.ID))
                {
                    using (SPWeb web = site.OpenWeb(list.ParentWeb.ID))
                    {
                        code(web.Lists[list.ID]);
                    }
                }
            });
        }
    }

    public static class BrowserCompatibility
    {
        /// <summary>
        /// Whether the request comes from Internet Explorer 6.
        /// </summary>
        public static bool IsIE6(HttpContext context)
        {
            HttpBrowserCapabilities browser = context.Request.Browser;
            return browser != null && browser.Browser == "IE" && browser.MajorVersion == 6;
        }
    }

    public static class ResourceUtility
    {
        /// <summary>
        /// One of SharePoint's own texts.
        /// </summary>
        public static string GetResourceString(string key)
        {
            return SPResource.GetString(key);
        }
    }
}
