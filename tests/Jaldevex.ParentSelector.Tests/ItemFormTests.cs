/*
 * Fills in the host's item forms for the example list and checks its Parent Selector columns. It
 * covers the drop-down parent, the refusal of a parent that would form a loop, the picker dialog
 * and typed text, and a multi-value column. Form builds form URLs; here page type 8 adds items, 6
 * edits them and 4 shows them. Create posts a new item and reads its id back from the list view by
 * title, and Row returns that item's row of the view. All tests share one list through the
 * fixture, so each test uses titles of its own.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// J4-J7: the Parent Selector columns of the example list on the host's item forms.
    /// </summary>
    public class ItemFormTests : IClassFixture<ExampleHost>
    {
        const string Title = "ctl00$PlaceHolderMain$Field_Title$TextField=";
        const string Parent = "ctl00$PlaceHolderMain$Field_Parent$Lookup=";
        /// <summary>
        /// The column's internal name encodes the space and brackets of Parent (dialog) as _x0020_,
        /// _x0028_ and _x0029_.
        /// </summary>
        const string Dialog = "ctl00$PlaceHolderMain$Field_Parent_x0020__x0028_dialog_x0029_$Picker$";
        const string Related = "ctl00$PlaceHolderMain$Field_Related$MultiLookupPicker=";
        const string Save = "ctl00$PlaceHolderMain$Save=Save";
        const string HierarchyMessage = "The parent cannot be the item itself or one of its descendants.";

        readonly ExampleHost host;
        readonly string list;

        public ItemFormTests(ExampleHost host)
        {
            this.host = host;
            list = Regex.Match(host.Get("/_layouts/viewlsts.aspx"), "List=(\\{[^}]+\\})").Groups[1].Value;
        }

        string Form(int pageType, int id)
        {
            // An id of 0 or less leaves out the ID parameter, which is how the new-item form is
            // reached.
            return "/_layouts/listform.aspx?PageType=" + pageType + "&List=" + list + (id > 0 ? "&ID=" + id : "");
        }

        string Row(int id)
        {
            // Returns the view row from the cell holding the id up to its closing tr, matched
            // across line breaks by Singleline. It is empty when no row has that id.
            return Regex.Match(host.Get("/_layouts/listview.aspx?List=" + list), "<td>" + id + "</td>.*?</tr>", RegexOptions.Singleline).Value;
        }

        int Create(string title, params string[] fields)
        {
            // Parses the id from the first view row whose title matches. int.Parse throws on the
            // empty string left when none does, so a failed save stops the test here.
            host.PostBack(Form(8, 0), host.Get(Form(8, 0)), Fields(title, fields));
            string view = host.Get("/_layouts/listview.aspx?List=" + list);
            return int.Parse(Regex.Match(view, "<td>(\\d+)</td><td>" + title + "</td>").Groups[1].Value);
        }

        string Edit(int id, string title, params string[] fields)
        {
            return host.PostBack(Form(6, id), host.Get(Form(6, id)), Fields(title, fields));
        }

        static string[] Fields(string title, string[] fields)
        {
            // Puts the title and Save first, then the caller's fields. Fields("T", [p]) gives
            // Title=T, Save, p.
            string[] all = new string[fields.Length + 2];
            all[0] = Title + title;
            all[1] = Save;
            fields.CopyTo(all, 2);
            return all;
        }

        [Fact]
        public void DropDownOffersTheOtherItemsSavesAndShowsTheParent()
        {
            int a = Create("J4 A");
            int b = Create("J4 B", Parent + a);
            int c = Create("J4 C");

            string edit = host.Get(Form(6, b));
            // The drop-down must offer (None) and the other items with A selected, and leave out
            // B, the item being edited.
            string dropDown = Regex.Match(edit, "Field_Parent\\$Lookup\".*?</select>", RegexOptions.Singleline).Value;
            Assert.Contains("<option value=\"\">(None)</option>", dropDown);
            Assert.Contains("<option selected=\"selected\" value=\"" + a + "\">J4 A</option>", dropDown);
            Assert.Contains("value=\"" + c + "\">J4 C</option>", dropDown);
            Assert.DoesNotContain(">J4 B<", dropDown);
            Assert.Contains("Lookup_RegisterItemEditMode('ctl00_PlaceHolderMain_Field_Parent_Lookup','" + host.BaseUrl + "/_layouts/listform.aspx?PageType=6&List=" + list + "', true);", edit);
            Assert.Contains("onchange=\"Lookup_UpdateEditLink(this);\"", edit);
            Assert.Contains("<tr><td>Parent</td><td>J4 A</td></tr>", host.Get(Form(4, b)));

            // Posting Parent= with no value clears the parent.
            Edit(b, "J4 B", Parent);
            Assert.Contains("<tr><td>Parent</td><td></td></tr>", host.Get(Form(4, b)));
        }

        [Fact]
        public void ParentAmongTheDescendantsIsRefusedAndNothingStored()
        {
            int a = Create("J5 A");
            int b = Create("J5 B", Parent + a);
            int c = Create("J5 C", Parent + b);

            // A would get its grandchild C as parent. The save is refused with the hierarchy
            // message, and A's row keeps its old title and empty parent.
            string refused = Edit(a, "J5 A changed", Parent + c);
            Assert.Contains("<span class=\"ms-formvalidation\">" + HierarchyMessage + "</span>", refused);
            Assert.Contains("<td>J5 A</td><td></td>", Row(a));

            int d = Create("J5 D");
            // An item outside A's descendants is accepted as its parent.
            Edit(a, "J5 A", Parent + d);
            Assert.Contains("<td>J5 A</td><td>J5 D</td>", Row(a));
        }

        [Fact]
        public void PickerDialogSearchesOtherItemsAndTheChoiceIsSaved()
        {
            int a = Create("J6 Alpha");
            int b = Create("J6 Beta");
            string edit = host.Get(Form(6, a));
            string dialogUrl = WebUtility.HtmlDecode(Regex.Match(edit, "window.open\\('([^']+)'").Groups[1].Value).Replace("\\u0026", "&");

            string dialog = host.Get(dialogUrl);
            Assert.Contains("<option value=\"Title\">Title</option>", dialog);
            // A search for J6 lists Beta as a choice but not Alpha, the item being edited.
            string results = host.PostBack(dialogUrl, dialog, "Dialog$Query$QueryBox=J6", "Dialog$Query$SearchButton=Search");
            Assert.Contains("PickerDialog_Choose('" + b + "', 'J6 Beta')", results);
            Assert.DoesNotContain("J6 Alpha", results);

            // Sends what the picker fills in: the shown text, and a keys field of id, a tab, then
            // the title.
            host.PostBack(Form(6, a), edit, Title + "J6 Alpha", Save, Dialog + "text=J6 Beta", Dialog + "keys=" + b + "\tJ6 Beta");
            Assert.Contains("<td>J6 Alpha</td><td></td><td>J6 Beta</td>", Row(a));
        }

        [Fact]
        public void PickerResolvesTypedTextFlagsUnknownTextAndRefusesALoop()
        {
            int a = Create("J6 Root");
            int b = Create("J6 Child", Dialog + "text=j6 root");
            // Text typed in another case resolves to the item with that title, which shows in the
            // third cell of the row.
            Assert.Contains("<td>J6 Child</td><td></td><td>J6 Root</td>", Row(b));

            // Text that matches no title is shown underlined in red, with a note that no exact
            // match was found.
            string unresolved = Edit(a, "J6 Root", Dialog + "text=No such item");
            Assert.Contains("<span class=\"ms-entity-unresolved\" style=\"text-decoration:underline;color:red\">No such item</span>", unresolved);
            Assert.Contains("No exact match was found.", unresolved);

            // Choosing the child as the root's parent is refused, and the root's row stays with
            // both parent cells empty.
            Assert.Contains(HierarchyMessage, Edit(a, "J6 Root", Dialog + "text=J6 Child"));
            Assert.Contains("<td>J6 Root</td><td></td><td></td>", Row(a));

            // This item is added without Create because the view shows its ampersand as &amp;, so
            // Create's title match would find no row.
            host.PostBack(Form(8, 0), host.Get(Form(8, 0)), Fields("J6 Tom & Jerry", new string[0]));
            Assert.Contains("<td>J6 Fan</td><td></td><td>J6 Tom &amp; Jerry</td>", Row(Create("J6 Fan", Dialog + "text=j6 tom & jerry")));
        }

        [Fact]
        public void SeveralParentsAreSavedAndShown()
        {
            int a = Create("J7 A");
            int b = Create("J7 B");
            // Several ids are joined with ;# in one field value.
            int c = Create("J7 C", Related + a + ";#" + b);

            Assert.Contains("<tr><td>Related</td><td>J7 A; J7 B</td></tr>", host.Get(Form(4, c)));
            string edit = host.Get(Form(6, c));
            Assert.Matches("SelectResult\"[^>]*>\\s*<option value=\"" + a + "\">J7 A</option>\\s*<option value=\"" + b + "\">J7 B</option>\\s*</select>", edit);
            Assert.Contains("ABMoveMgr_Init(", edit);

            // Posting only B's id replaces the whole set of related items, so A drops out.
            host.PostBack(Form(6, c), edit, Title + "J7 C", Save, Related + b);
            Assert.Contains("<td>J7 B</td>", Row(c));
            Assert.DoesNotContain("J7 A", Row(c));
        }
    }
}
