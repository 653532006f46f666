/*
 * Runs the common library's settings classes in process against the SharePoint object model of the
 * /sites/projects root web, with no HTTP. Settings is a small WebCustomSettings subclass with
 * three defaults under the key prefix Rules.; it is used to see how stored web properties are
 * parsed. Stored is a one-property type saved and loaded with ListPropertySaver on a newly added
 * list.
 */
using System;
using System.Collections.Generic;
using Jaldevex.ParentSelectorCommon;
using Jaldevex.ParentSelectorCommon.AD;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// The rules under J12, in process: web settings and list settings read back from what is
    /// stored.
    /// </summary>
    public class CommonLibraryRuleTests
    {
        /// <summary>
        /// Reads Flag, Count and Name through the base class's typed getters. With the KEY prefix,
        /// the web property for Flag is Rules.Flag.
        /// </summary>
        public class Settings : WebCustomSettings<Settings>
        {
            protected override Dictionary<string, string> DefaultValues
            {
                get { return new Dictionary<string, string> { { "Flag", "1" }, { "Count", "7" }, { "Name", "none" } }; }
            }

            protected override string KEY
            {
                get { return "Rules."; }
            }

            public bool Flag
            {
                get { return GetBoolPropertyValue("Flag"); }
            }

            public int Count
            {
                get { return GetIntPropertyValue("Count"); }
            }

            public string Name
            {
                get { return GetPropertyValue("Name"); }
            }
        }

        public class Stored
        {
            public int Number { get; set; }
        }

        /// <summary>
        /// Opens the root web of /sites/projects in the first web application each time it is read.
        /// </summary>
        static SPWeb Web
        {
            get { return SPWebService.ContentService.WebApplications[0].Sites["/sites/projects"].RootWeb; }
        }

        [Fact]
        public void WebSettingsFallBackToDefaultsAndReadOnlyOneAsTrue()
        {
            SPWeb web = Web;
            Settings defaults = Settings.GetCurrent(web);
            Assert.True(defaults.Flag);
            Assert.Equal(7, defaults.Count);
            Assert.True(defaults.IsDefault);

            // Stored values replace the defaults. The test expects "true" to read as false, a
            // non-number count to read as 0, and an empty name to fall back to none, so only "1"
            // reads as true.
            web.Properties["Rules.Flag"] = "true";
            web.Properties["Rules.Count"] = "many";
            web.Properties["Rules.Name"] = "";
            Settings read = Settings.GetCurrent(web);
            Assert.False(read.Flag);
            Assert.Equal(0, read.Count);
            Assert.Equal("none", read.Name);

            // "0" also reads as false, and a numeric string such as "12" is parsed as that number.
            web.Properties["Rules.Flag"] = "0";
            web.Properties["Rules.Count"] = "12";
            read = Settings.GetCurrent(web);
            Assert.False(read.Flag);
            Assert.Equal(12, read.Count);
        }

        [Fact]
        public void ListSettingsOfAnotherTypeReadAsTheDefault()
        {
            // The list gets a new name on each run, so an earlier list does not clash with it.
            SPList list = Web.Lists[Web.Lists.Add("Saver " + Guid.NewGuid(), "", SPListTemplateType.GenericList)];
            Stored stored = new Stored();
            stored.Number = 4;
            ListPropertySaver.SaveSettings(stored, typeof(Stored), list, "Rules", false);
            Assert.Equal(4, ListPropertySaver.LoadSettings<Stored>(list, typeof(Stored), "Rules", false).Number);

            // The root folder property vti_Rules holds the saved XML. Text that is not XML, or XML
            // with another root element, loads as null whether the last argument is false or true.
            list.RootFolder.Properties["vti_Rules"] = "not XML at all";
            Assert.Null(ListPropertySaver.LoadSettings<Stored>(list, typeof(Stored), "Rules", false));
            list.RootFolder.Properties["vti_Rules"] = "<Other><Number>4</Number></Other>";
            Assert.Null(ListPropertySaver.LoadSettings<Stored>(list, typeof(Stored), "Rules", false));
            Assert.Null(ListPropertySaver.LoadSettings<Stored>(list, typeof(Stored), "Rules", true));
        }
    }
}
