/*
 * Runs the parent-selector column against real lists of the in-process farm. Each test gets a
 * fresh generic list whose Parent column looks up into that same list, adds items through Add,
 * then runs queries or the loop check and compares titles in the order returned. The settings test
 * reads columns back from the list to tell what Update stored from what only sits on the object.
 */
using System;
using System.Linq;
using Jaldevex.ParentSelectorCommon;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// The rules under J4-J7, on lists of the example farm in this process: the CAML that
    /// QueryBuilder writes, the loop check, and the settings kept in a column's schema.
    /// </summary>
    public class LookupRuleTests
    {
        /// <summary>
        /// Made anew for every test, since xUnit builds a new instance of the class per test, so no
        /// test sees another's items.
        /// </summary>
        readonly SPList list;
        readonly ParentSelectorField parent;

        public LookupRuleTests()
        {
            list = NewList(SPListTemplateType.GenericList);
            parent = AddParentSelector(list);
        }

        static SPList NewList(SPListTemplateType template)
        {
            SPWeb web = SPWebService.ContentService.WebApplications[0].Sites["/"].RootWeb;
            return web.Lists[web.Lists.Add("Rules " + Guid.NewGuid(), "", template)];
        }

        static ParentSelectorField AddParentSelector(SPList list)
        {
            ParentSelectorField field = (ParentSelectorField)list.Fields.CreateNewField("Jaldevex.ParentSelector", "Parent");
            // The column looks up into its own list, so an item's parent is another item of the
            // same list.
            field.LookupList = list.ID.ToString();
            list.Fields.Add(field);
            // Read back from the list so callers work with the column as the collection holds it,
            // not the object passed to Add.
            return (ParentSelectorField)list.Fields.GetField("Parent");
        }

        SPListItem Add(string title, SPListItem parentItem)
        {
            SPListItem item = list.Items.Add();
            item["Title"] = title;
            // The cast to object lets the conditional mix null with the int ID; a null parent
            // leaves the item at the top level.
            item["Parent"] = parentItem == null ? null : (object)parentItem.ID;
            item.Update();
            return item;
        }

        static string[] Titles(SPListItemCollection items)
        {
            return items.Cast<SPListItem>().Select(i => i.Title).ToArray();
        }

        [Fact]
        public void QueriesOfQueryBuilderSelectTheMatchingItemsInOrder()
        {
            SPListItem a = Add("Alpha", null);
            Add("Beta", a);
            Add("Gamma", a);
            Add("Delta", null);
            SPField title = list.Fields.GetField("Title");

            SPQuery query = new SPQuery();
            // With false the titles come back descending (Gamma before Beta); with true, as in the
            // last query, ascending.
            QueryBuilder.AppendQueryOrder(query, title, false);
            // The value is built from Alpha's lookup string "ID;#Title", so this first operand
            // selects Alpha's children, Beta and Gamma.
            QueryBuilder.AppendQueryOperandToQuery(query, QueryBuilder.BuildQueryOperand(parent, parent.GetFieldValue(a.ID + ";#Alpha"), QueryBuilder.ArithmeticOperator.Eq, true), QueryBuilder.ArithmeticOperator.And);
            Assert.Equal(new[] { "Gamma", "Beta" }, Titles(list.GetItems(query)));

            QueryBuilder.AppendQueryOperandToQuery(query, QueryBuilder.BuildQueryOperand(title, "Gam", QueryBuilder.ArithmeticOperator.BeginsWith), QueryBuilder.ArithmeticOperator.Nop);
            Assert.Equal(new[] { "Gamma" }, Titles(list.GetItems(query)));

            SPQuery none = new SPQuery();
            QueryBuilder.AppendQueryOperandToQuery(none, QueryBuilder.BuildQueryOperand(parent, null, QueryBuilder.ArithmeticOperator.Eq, true), QueryBuilder.ArithmeticOperator.And);
            // Or adds Gamma, whose title contains "amm", to Alpha and Delta; here the order is
            // appended after the conditions, above before them, and both work.
            QueryBuilder.AppendQueryOperandToQuery(none, QueryBuilder.BuildQueryOperand(title, "amm", QueryBuilder.ArithmeticOperator.Contains), QueryBuilder.ArithmeticOperator.Or);
            QueryBuilder.AppendQueryOrder(none, title, true);
            Assert.Equal(new[] { "Alpha", "Delta", "Gamma" }, Titles(list.GetItems(none)));
        }

        [Fact]
        public void ViewFilterLimitsTheDropDownAndThePickerDialog()
        {
            SPListItem top = Add("Top", null);
            Add("Below", top);
            // The view's CAML keeps only items with an empty Parent; the column stores the view ID
            // in braced form, and the same string is passed as the filter's view.
            parent.ListViewFilter = list.Views.Add("Top level", null, "<Where><IsNull><FieldRef Name=\"Parent\" /></IsNull></Where>", 30, true, false).ID.ToString("B");
            CommonLookupField.FilterParam param = new CommonLookupField.FilterParam();
            param.ViewId = parent.ListViewFilter;
            Assert.Equal(new[] { "Top" }, Titles(list.GetItems(parent.GetFilterQuery(list.ParentWeb, list, list.Fields.GetField("Title"), param))));

            SPQuery query = new SPQuery();
            // The picker dialog's data applies the same view to an empty query; neither path needs
            // Update on the column first.
            parent.ToPickerData().AppendFilterConditions(query, list);
            Assert.Equal(new[] { "Top" }, Titles(list.GetItems(query)));
        }

        [Fact]
        public void LoopCheckFollowsTheChainOfParents()
        {
            SPListItem a = Add("A", null);
            SPListItem b = Add("B", a);
            SPListItem c = Add("C", b);
            SPListItem d = Add("D", null);

            // The walk starts at the item with the given ID and follows its parents: C to B to A
            // reaches A, so true; giving A the parent C would close a loop.
            Assert.True(ParentSelectorField.HasChildOrLookupToSelf(c.ID, a, parent, list));
            Assert.True(ParentSelectorField.HasChildOrLookupToSelf(a.ID, a, parent, list));
            // A has no parent, so the walk from A stops without meeting C; the check does not look
            // downward.
            Assert.False(ParentSelectorField.HasChildOrLookupToSelf(a.ID, c, parent, list));
            Assert.False(ParentSelectorField.HasChildOrLookupToSelf(d.ID, a, parent, list));
            Assert.False(ParentSelectorField.HasChildOrLookupToSelf(0, a, parent, list));
        }

        [Fact]
        public void LoopCheckEndsOnALoopAlreadyInTheData()
        {
            SPListItem x = Add("X", null);
            SPListItem y = Add("Y", x);
            x["Parent"] = y.ID;
            x.Update();
            SPListItem z = Add("Z", null);

            // The walk from X circles X, Y, X without reaching Z, and must still end and return
            // false.
            Assert.False(ParentSelectorField.HasChildOrLookupToSelf(x.ID, z, parent, list));
            Assert.True(ParentSelectorField.HasChildOrLookupToSelf(y.ID, x, parent, list));
        }

        [Fact]
        public void SettingsStayInTheSchemaThroughUpdate()
        {
            Assert.True(parent.ValidateHierarchicalIntegrity);
            Assert.True(parent.LookupEditItem);

            parent.ValidateHierarchicalIntegrity = false;
            parent.AllowMultipleValues = true;
            // A fresh read still shows true: setters change only this object until Update writes
            // the schema.
            Assert.True(((ParentSelectorField)list.Fields.GetField("Parent")).ValidateHierarchicalIntegrity);
            parent.Update();
            ParentSelectorField read = (ParentSelectorField)list.Fields.GetField("Parent");
            Assert.False(read.ValidateHierarchicalIntegrity);
            Assert.True(read.AllowMultipleValues);
            // Allowing multiple values switches the type name to the multi variant and with it the
            // rendering control.
            Assert.Equal("Jaldevex.ParentSelectorMulti", read.TypeAsString);
            Assert.IsType<ParentMultipleSelectorFieldControl>(read.FieldRenderingControl);

            ParentSelectorField added = (ParentSelectorField)list.Fields.CreateNewField("Jaldevex.ParentSelector", "Second");
            added.LookupList = list.ID.ToString();
            // Settings written through Helper before Add are stored with the column and read back
            // by the typed properties.
            added.Helper.SetPropertyValue(CommonLookupField.Property_DocumentViewMode, LookupDocumentViewMode.FoldersOnly, true);
            added.Helper.SetPropertyValue(CommonLookupField.Property_UsePickerDialog, true, true);
            list.Fields.Add(added);
            ParentSelectorField second = (ParentSelectorField)list.Fields.GetField("Second");
            Assert.Equal(LookupDocumentViewMode.FoldersOnly, second.DocumentViewMode);
            Assert.IsType<ParentSelectorFieldWithPicker>(second.FieldRenderingControl);
        }

        [Fact]
        public void FilterQueryOfALibraryFollowsItsFolderAndViewMode()
        {
            SPList library = NewList(SPListTemplateType.DocumentLibrary);
            ParentSelectorField field = AddParentSelector(library);
            SPListItem folder = library.Items.Add(library.RootFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, "Folder");
            folder.Update();
            SPListItem inner = library.Items.Add(folder.Folder.ServerRelativeUrl, SPFileSystemObjectType.Folder, "Inner");
            inner.Update();
            foreach (SPFolder parentFolder in new[] { library.RootFolder, folder.Folder, inner.Folder })
            {
                SPListItem file = library.Items.Add(parentFolder.ServerRelativeUrl, SPFileSystemObjectType.File, null);
                file["Title"] = "File in " + (parentFolder.Item == null ? "Root" : parentFolder.Item.Title);
                file.Update();
            }
            SPField title = library.Fields.GetField("Title");
            // The filter takes the folder's item ID; the properties are read from this object,
            // with no Update.
            field.SubFolderFilter = folder.ID;

            field.DocumentViewMode = LookupDocumentViewMode.ItemsOnlyRecursively;
            // Recursive items only: files at any depth under Folder, so the root's file and the
            // Inner folder are left out.
            Assert.Equal(new[] { "File in Folder", "File in Inner" }, Titles(library.GetItems(field.GetFilterQuery(library.ParentWeb, library, title, new CommonLookupField.FilterParam()))));

            field.DocumentViewMode = LookupDocumentViewMode.ItemsAndFolders;
            // Items and folders, one level only: Folder's own file and the Inner folder, not the
            // file inside Inner.
            Assert.Equal(new[] { "File in Folder", "Inner" }, Titles(library.GetItems(field.GetFilterQuery(library.ParentWeb, library, title, new CommonLookupField.FilterParam()))));

            // Zero means no subfolder, so the recursive folders mode returns every folder from the
            // root down.
            field.SubFolderFilter = 0;
            field.DocumentViewMode = LookupDocumentViewMode.FoldersOnlyRecursively;
            Assert.Equal(new[] { "Folder", "Inner" }, Titles(library.GetItems(field.GetFilterQuery(library.ParentWeb, library, title, new CommonLookupField.FilterParam()))));
        }
    }
}
