/*
 * Drives the host's new-column and edit-column pages over HTTP and checks three things: that a
 * Parent Selector column's settings read back, that its relationship behaviour is saved, and that
 * a standard lookup converts to it and back. The constructor scrapes one list id from the list
 * overview page. NewColumn, EditColumn and Create build their URLs on that id, and Create posts
 * the new-column form back together with the All Items view id it scraped from the same page.
 * Assertions match the returned HTML with literal strings and regular expressions, so they depend
 * on the host's exact markup. All tests in the class share one ExampleHost through the xUnit class
 * fixture, so columns and items added by one test are still in the list when another runs.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// J8-J10: the Parent Selector column editor on the host's new and edit column pages.
    /// </summary>
    public class ColumnEditorTests : IClassFixture<ExampleHost>
    {
        /// <summary>
        /// Prefixes of the ASP.NET form field names on the column pages. Each nested control's name
        /// adds its container's id and a dollar sign, so Settings expands to
        /// ctl00$PlaceHolderMain$Editor$ifsLookupColumnSettings$.
        /// </summary>
        const string Page = "ctl00$PlaceHolderMain$";
        const string Editor = Page + "Editor$";
        const string Settings = Editor + "ifsLookupColumnSettings$";
        /// <summary>
        /// Field names inside the conversion section. Its drop-down is reached further down by the
        /// generated id ctl02.
        /// </summary>
        const string Convert = Editor + "ConvertSection$ctl00$";

        readonly ExampleHost host;
        readonly string list;

        public ColumnEditorTests(ExampleHost host)
        {
            this.host = host;
            // Takes the first braced List= id linked from the overview page. If nothing matches,
            // Groups[1].Value is an empty string and every URL built from it carries an empty List
            // parameter.
            list = Regex.Match(host.Get("/_layouts/viewlsts.aspx"), "List=(\\{[^}]+\\})").Groups[1].Value;
        }

        string NewColumn
        {
            get { return "/_layouts/fldnew.aspx?List=" + list; }
        }

        string EditColumn(string name)
        {
            return "/_layouts/fldedit.aspx?List=" + list + "&Field=" + name;
        }

        /// <summary>
        /// Loads the new-column page first because PostBack is given that page's HTML, and because
        /// the id of the All Items view must come from the same page. For Create("X", a, b) the
        /// posted fields are ColumnName=X, DropDownView=&lt;view id&gt;, OK=OK, a and b, in that
        /// order. The page the host answers with is returned.
        /// </summary>
        string Create(string name, params string[] fields)
        {
            string page = host.Get(NewColumn);
            string view = Regex.Match(page, "<option value=\"(\\{[^}]+\\})\">All Items").Groups[1].Value;
            string[] all = new string[fields.Length + 3];
            all[0] = Page + "ColumnName=" + name;
            all[1] = Settings + "DropDownView=" + view;
            all[2] = Page + "OK=OK";
            fields.CopyTo(all, 3);
            return host.PostBack(NewColumn, page, all);
        }

        /// <summary>
        /// Returns the whole input tag whose id ends in an underscore plus the given id, or an
        /// empty string when there is none. So a Contains check on a missing input fails, and a
        /// DoesNotContain check on it passes.
        /// </summary>
        static string Input(string page, string id)
        {
            return Regex.Match(page, "<input id=\"[^\"]*_" + id + "\"[^>]*>").Value;
        }

        [Fact]
        public void NewColumnShowsTheTrialAndEverySettingReadsBack()
        {
            string page = host.Get(NewColumn);
            Assert.Contains("Your trial license for the product will expire in 30 day(s).", page);
            Assert.Contains("href='" + host.BaseUrl + "/_admin/Jaldevex.ParentSelectorPL/ProductLicense.aspx?fid=1b42a1b1-0b9d-4cea-a181-a0f914c0e47f&sid=8a95b8f9-b060-4147-8bd3-e5123b537695&sv=817e2a10-531a-4a8c-b642-52d840607e4d'", page);
            // The display-field drop-down must not carry a disabled attribute on a new column.
            Assert.DoesNotContain("disabled", Regex.Match(page, "<select name=\"[^\"]*DropDownField\"[^>]*>").Value);

            // Sets the options in one post. The returned list settings page must list the column
            // as a Parent Selector column and must also list a J8 Boss:ID lookup column.
            string settings = Create("J8 Boss", Settings + "ifcDisplayColumn$DropDownField=Title", Settings + "CheckUsePickerDialog=on",
                Settings + "PickerShowFieldsPicker=Title;#ID", Settings + "TextRowLimit=5", Settings + "CheckUseFilterByView=on",
                Settings + "ifcDefaultValue$TextDefaultValue=1", Settings + "ifcLabelDependentLookupFields$CbxlDependentLookupFields$0=ID",
                Editor + "ifsCompatibilityMode$FormDatabaseMode$listDatabaseMode=Edit", Settings + "CheckHierarchicalIntegrity=on");
            Assert.Contains(">J8 Boss</a></td><td>Jaldevex.ParentSelector<", settings);
            Assert.Contains(">J8 Boss:ID</a></td><td>Lookup<", settings);

            // The internal name encodes the space as _x0020_, so J8 Boss is edited as
            // J8_x0020_Boss.
            string edit = host.Get(EditColumn("J8_x0020_Boss"));
            Assert.Contains("<option selected=\"selected\" value=\"Title\">Title</option>", edit);
            Assert.Contains("checked", Input(edit, "CheckUsePickerDialog"));
            Assert.Contains("value=\"Title;#ID\"", edit);
            // The chosen picker fields must come back in the posted order, Title then ID.
            Assert.Matches("SelectResult\"[^>]*>\\s*<option value=\"Title\">Title</option>\\s*<option value=\"ID\">ID</option>", edit);
            Assert.Contains("value=\"5\"", Regex.Match(edit, "<input[^>]*TextRowLimit\"[^>]*>").Value);
            Assert.Contains("checked", Input(edit, "CheckUseFilterByView"));
            Assert.Matches("<option selected=\"selected\" value=\"\\{[^}]+\\}\">All Items", edit);
            Assert.Contains("value=\"1\"", Regex.Match(edit, "<input[^>]*TextDefaultValue\"[^>]*>").Value);
            Assert.Contains("checked", Input(edit, "CbxlDependentLookupFields_0"));
            // listDatabaseMode_1 is the second radio button of the list, the one the posted value
            // Edit is expected to select.
            Assert.Contains("checked", Input(edit, "listDatabaseMode_1"));
            Assert.Contains("checked", Input(edit, "CheckHierarchicalIntegrity"));

            // Both multi-value and hierarchical integrity are posted, yet the edit page must show
            // the integrity box unchecked, so the two options are not kept on together.
            Create("J8 Many", Settings + "CheckAllowMultiValue=on", Settings + "CheckHierarchicalIntegrity=on");
            edit = host.Get(EditColumn("J8_x0020_Many"));
            Assert.Contains("checked", Input(edit, "CheckAllowMultiValue"));
            Assert.DoesNotContain("checked", Input(edit, "CheckHierarchicalIntegrity"));
        }

        [Fact]
        public void NewFormStartsAColumnAtItsDefaultValue()
        {
            string form = "/_layouts/listform.aspx?PageType=8&List=" + list;
            // Adds an item through the form used here for new items. Its id then becomes the new
            // column's default value.
            host.PostBack(form, host.Get(form), Page + "Field_Title$TextField=J8 Default", Page + "Save=Save");
            // Reads the id from the first view row whose title cell matches, so two items with the
            // same title would give the first one's id.
            string id = Regex.Match(host.Get("/_layouts/listview.aspx?List=" + list), "<td>(\\d+)</td><td>J8 Default</td>").Groups[1].Value;
            Create("J8 Defaulted", Settings + "ifcDefaultValue$TextDefaultValue=" + id);

            string page = host.Get(form);
            Assert.Contains("<option selected=\"selected\" value=\"" + id + "\">J8 Default</option>", Regex.Match(page, "Field_J8_x0020_Defaulted\\$Lookup\".*?</select>", RegexOptions.Singleline).Value);
            // The existing Parent column has no default, so nothing in its drop-down may be
            // selected.
            Assert.DoesNotContain("selected", Regex.Match(page, "Field_Parent\\$Lookup\".*?</select>", RegexOptions.Singleline).Value);
            // The child is saved without posting the defaulted column, so it keeps the value the
            // form started with.
            host.PostBack(form, page, Page + "Field_Title$TextField=J8 Child", Page + "Save=Save");
            string child = Regex.Match(host.Get("/_layouts/listview.aspx?List=" + list), "<td>(\\d+)</td><td>J8 Child</td>").Groups[1].Value;
            // PageType=4 with the child's id shows the item's values, where the defaulted column
            // must show the default item's title.
            Assert.Contains("<tr><td>J8 Defaulted</td><td>J8 Default</td></tr>", host.Get("/_layouts/listform.aspx?PageType=4&List=" + list + "&ID=" + child));
        }

        [Fact]
        public void RelationshipBehaviourIsSavedWithTheColumn()
        {
            // The relationship fields are posted without the page prefix, under the names the host
            // gives them.
            Create("J9 Owner", "EnforceRI=on", "ChooseRelationshipDeleteBehavior=Cascade");
            string edit = host.Get(EditColumn("J9_x0020_Owner"));
            Assert.Contains("name=\"EnforceRI\" id=\"EnforceRI\" checked=\"checked\"", edit);
            Assert.Contains("value=\"Cascade\" checked=\"checked\"", edit);

            // Posts the edit page again with Restrict. The reloaded page must show only Restrict
            // checked, not Cascade.
            host.PostBack(EditColumn("J9_x0020_Owner"), edit, "EnforceRI=on", "ChooseRelationshipDeleteBehavior=Restrict", Page + "OK=OK");
            edit = host.Get(EditColumn("J9_x0020_Owner"));
            Assert.Contains("value=\"Restrict\" checked=\"checked\"", edit);
            Assert.DoesNotContain("value=\"Cascade\" checked", edit);
        }

        [Fact]
        public void StandardLookupIsConvertedAndBackWithItsValues()
        {
            string form = "/_layouts/listform.aspx?PageType=8&List=" + list;
            host.PostBack(form, host.Get(form), Page + "Field_Title$TextField=J10 Top", Page + "Save=Save");
            string top = Regex.Match(host.Get("/_layouts/listview.aspx?List=" + list), "<td>(\\d+)</td><td>J10 Top</td>").Groups[1].Value;
            // The second item points at the first through the list's standard lookup column, so
            // there is a stored value to carry through the conversion.
            host.PostBack(form, host.Get(form), Page + "Field_Title$TextField=J10 Below", Page + "Field_Standard_x0020_parent$Lookup=" + top, Page + "Save=Save");

            string page = host.Get(NewColumn);
            // Convert is escaped because its dollar signs are regex anchors. ctl02 is the
            // drop-down of columns offered for conversion.
            string choices = Regex.Match(page, "<select name=\"" + Regex.Escape(Convert) + "ctl02\".*?</select>", RegexOptions.Singleline).Value;
            // A selected first option must be followed by Standard parent as the only other
            // choice.
            Assert.Matches("<option selected=\"selected\" value=\"[^\"]+\">[^<]+</option>\\s*<option value=\"Standard_x0020_parent\">Standard parent</option>\\s*</select>", choices);

            // Converting from the new-column page turns the standard column into a Parent Selector
            // column. The view row must still show J10 Top in its column, so the stored value
            // survives.
            host.PostBack(NewColumn, page, Convert + "ctl02=Standard_x0020_parent", Convert + "BtnConvert=Convert");
            Assert.Contains(">Standard parent</a></td><td>Jaldevex.ParentSelector<", host.Get("/_layouts/listedit.aspx?List=" + list));
            Assert.Contains("<td>J10 Below</td><td></td><td></td><td></td><td>J10 Top</td>", host.Get("/_layouts/listview.aspx?List=" + list));

            // Converting from the column's edit page turns it back into a lookup, again with the
            // value kept.
            host.PostBack(EditColumn("Standard_x0020_parent"), host.Get(EditColumn("Standard_x0020_parent")), Convert + "BtnConvert=Convert");
            Assert.Contains(">Standard parent</a></td><td>Lookup<", host.Get("/_layouts/listedit.aspx?List=" + list));
            Assert.Contains("<td>J10 Below</td><td></td><td></td><td></td><td>J10 Top</td>", host.Get("/_layouts/listview.aspx?List=" + list));
        }
    }
}
