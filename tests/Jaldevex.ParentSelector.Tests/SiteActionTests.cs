/*
 * Drives the compatibility-mode site action through the example host's pages and through
 * CommonLookupDatabaseImpl directly. The first test creates two items with the new-item form,
 * toggles the mode by posting the site action from the list view, and checks column types, forms
 * and the rendered row in each mode. The second switches a web's columns in process and checks
 * that every stored setting comes back while a standard lookup stays byte for byte.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Jaldevex.ParentSelectorCommon;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// J11: the Site Actions entry of compatibility mode, on the host's master page, and the rule
    /// of switching in process.
    /// </summary>
    public class SiteActionTests : IClassFixture<ExampleHost>
    {
        /// <summary>
        /// Prefix of the form control names on the layouts pages; each posted field appends its
        /// control path to it.
        /// </summary>
        const string Page = "ctl00$PlaceHolderMain$";
        /// <summary>
        /// Posting this event target runs the first Site Actions entry, the mode toggle.
        /// </summary>
        const string Action = "__EVENTTARGET=ctl00$SiteAction0";

        /// <summary>
        /// One host serves both tests through xUnit's class fixture.
        /// </summary>
        readonly ExampleHost host;

        public SiteActionTests(ExampleHost host)
        {
            this.host = host;
        }

        [Fact]
        public void CompatibilityModeSwitchesTheColumnsAndBack()
        {
            // The first braced list ID found on the lists page; PageType=8 below opens the
            // new-item form and 6 the edit form.
            string list = Regex.Match(host.Get("/_layouts/viewlsts.aspx"), "List=(\\{[^}]+\\})").Groups[1].Value;
            string view = "/_layouts/listview.aspx?List=" + list;
            string settings = "/_layouts/listedit.aspx?List=" + list;
            string form = "/_layouts/listform.aspx?PageType=8&List=" + list;
            host.PostBack(form, host.Get(form), Page + "Field_Title$TextField=J11 A", Page + "Save=Save");
            // J11 B takes J11 A, item 1, as both its Parent and its Related value.
            host.PostBack(form, host.Get(form), Page + "Field_Title$TextField=J11 B", Page + "Field_Parent$Lookup=1", Page + "Field_Related$MultiLookupPicker=1", Page + "Save=Save");
            const string row = "<td>J11 B</td><td>J11 A</td><td></td><td>J11 A</td>";

            // Each toggle posts back the page last returned, so the event carries that page's form
            // state.
            string page = host.PostBack(view, host.Get(view), Action);
            Assert.Contains(">Compatibility mode: on. Turn it off</a>", page);
            Assert.Contains(row, page);
            string columns = host.Get(settings);
            Assert.Contains(">Parent</a></td><td>Lookup<", columns);
            Assert.Contains(">Parent (dialog)</a></td><td>Lookup<", columns);
            Assert.Contains(">Related</a></td><td>LookupMulti<", columns);
            // In compatibility mode the edit form of item 2 no longer renders the custom Parent
            // control.
            Assert.DoesNotContain("Field_Parent", host.Get("/_layouts/listform.aspx?PageType=6&List=" + list + "&ID=2"));

            page = host.PostBack(view, page, Action);
            Assert.Contains(">Compatibility mode: off. Turn it on</a>", page);
            columns = host.Get(settings);
            Assert.Contains(">Parent</a></td><td>Jaldevex.ParentSelector<", columns);
            Assert.Contains(">Related</a></td><td>Jaldevex.ParentSelectorMulti<", columns);
            // After switching back, the edit form still selects J11 A, so the stored value
            // survived both switches.
            Assert.Contains("<option selected=\"selected\" value=\"1\">J11 A</option>", host.Get("/_layouts/listform.aspx?PageType=6&List=" + list + "&ID=2"));
            Assert.Contains(row, host.Get(view));

            // The same post on the projects site collection leaves its link reading off.
            string projects = host.PostBack("/sites/projects/_layouts/viewlsts.aspx", host.Get("/sites/projects/_layouts/viewlsts.aspx"), Action);
            Assert.Contains(">Compatibility mode: off. Turn it on</a>", projects);
        }

        [Fact]
        public void SwitchedColumnsKeepTheirSettingsAndOtherColumnsStay()
        {
            SPWeb web = SPWebService.ContentService.WebApplications[0].Sites["/sites/projects"].RootWeb;
            SPList list = web.Lists[web.Lists.Add("Switch " + Guid.NewGuid(), "", SPListTemplateType.GenericList)];
            ParentSelectorField field = (ParentSelectorField)list.Fields.CreateNewField("Jaldevex.ParentSelector", "Parent");
            // Braced ID form; it is compared back through a parsed Guid, so the format does not
            // matter.
            field.LookupList = list.ID.ToString("B");
            field.UsePickerDialog = true;
            field.DatabaseMode = DatabaseMode.Edit;
            field.ValidateHierarchicalIntegrity = false;
            list.Fields.Add(field);
            string standard = list.Fields.AddLookup("Standard", list.ID, false);
            // Schema of a standard lookup, kept to show the switch leaves columns of other types
            // untouched.
            string standardSchema = list.Fields.GetFieldByInternalName(standard).SchemaXml;

            CommonLookupSiteAction.CommonLookupDatabaseImpl impl = new CommonLookupSiteAction.CommonLookupDatabaseImpl();
            impl.SwitchToDatabase(web);
            SPField switched = list.Fields.GetField("Parent");
            Assert.Equal("Lookup", switched.TypeAsString);
            Assert.False(switched.ReadOnlyField);
            Assert.False(switched.Hidden);
            Assert.True(impl.IsCompatibilityMode(web));
            Assert.Equal(standardSchema, list.Fields.GetFieldByInternalName(standard).SchemaXml);

            impl.SwitchFromDatabase(web);
            ParentSelectorField back = (ParentSelectorField)list.Fields.GetField("Parent");
            Assert.True(back.UsePickerDialog);
            Assert.Equal(DatabaseMode.Edit, back.DatabaseMode);
            Assert.False(back.ValidateHierarchicalIntegrity);
            Assert.Equal(list.ID, new Guid(back.LookupList));
            Assert.False(impl.IsCompatibilityMode(web));
            // Joins the root element's attribute names into one string and requires the custom
            // type's prefix to be absent from all of them.
            Assert.DoesNotContain("Jaldevex", XElement.Parse(back.SchemaXml).Attributes().Select(a => a.Name.LocalName).Aggregate("", string.Concat));
            Assert.Equal(standardSchema, list.Fields.GetFieldByInternalName(standard).SchemaXml);
        }
    }
}
