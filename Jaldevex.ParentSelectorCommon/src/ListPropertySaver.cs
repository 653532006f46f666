/*
 * Stores a settings object as XML, either in a file beside the list or in the list root folder's
 * property bag under "vti_" plus the key. LoadSettings reads with elevated privileges and
 * deserializes to the given type. It returns default(T) when nothing is stored, a file read fails
 * or the result is not a T. SaveSettings writes through the caller's own list.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Jaldevex.ParentSelectorCommon
{
    public static class ListPropertySaver
    {
        public static T LoadSettings<T>(SPList list, Type typeListSettings, string key, bool loadFromFile)
        {
            T listSettings = default(T);
            string settings = "";
            // The elevated list is used only for reading; the text comes out through the captured
            // settings variable.
            SecurityUtility.RunWithElevatedPrivileges(list, delegate(SPList elevatedList)
            {
                if (loadFromFile)
                {
                    SPWeb web = elevatedList.ParentWeb;
                    string fileListUrl = GetFileSettingsUrl(elevatedList, key + ".xml");
                    try
                    {
                        settings = web.GetFileAsString(fileListUrl);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // A missing or non-string property yields null, which falls through to
                    // default(T).
                    settings = elevatedList.RootFolder.Properties["vti_" + key] as string;
                }
            });

            if (!string.IsNullOrEmpty(settings))
            {
                object obj = XMLSerializer.Deserialize(settings, typeListSettings);
                if (obj != null && obj is T)
                {
                    listSettings = (T)obj;
                }
            }
            return listSettings;
        }

        public static void SaveSettings(
            object listSettings, Type typeListSettings,
            SPList list, string key,
            bool saveInFile)
        {
            if (saveInFile)
            {
                SPWeb web = list.ParentWeb;
                // Lets the file changes below go through on requests, such as GET, that carry no
                // form digest.
                web.AllowUnsafeUpdates = true;

                string fileListUrl = GetFileSettingsUrl(list, key + ".xml");
                byte[] bytes = XMLSerializer.SerializeToBytes(listSettings, typeListSettings);
                SPFile file = web.GetFile(fileListUrl);
                if (!file.Exists)
                {
                    // SaveBinary replaces a file but creates none, so the first save adds it.
                    web.Files.Add(fileListUrl, bytes);
                    return;
                }
                file.SaveBinary(bytes);
                file.Update();
            }
            else
            {
                string newValue = XMLSerializer.Serialize(listSettings, typeListSettings);
                // The "vti_" prefix must match the one LoadSettings reads, and Update on the root
                // folder persists the property bag.
                list.RootFolder.Properties["vti_" + key] = newValue;
                list.RootFolder.Update();
            }
        }

        private static string GetFileSettingsUrl(SPList list, string fileName)
        {
            string serverRelBaseUrl = list.RootFolder.ServerRelativeUrl;

            // In a document library the file goes into its Forms folder: key cfg becomes
            // Forms/cfg.xml under the library's root folder, and for other lists cfg.xml sits
            // directly under the root folder.
            if (list.BaseType == SPBaseType.DocumentLibrary)
            {
                fileName = "Forms/" + fileName;
            }
            return Utility.Url.CombineUrl(serverRelBaseUrl, fileName);
        }

    }

}
