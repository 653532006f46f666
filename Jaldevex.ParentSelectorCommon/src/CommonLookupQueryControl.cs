/*
 * Runs the search of the lookup picker dialog. The dialog fills SearchColumnNames, OnPreRender
 * turns them into the column drop-down, and IssueQuery builds a CAML query from the typed text,
 * the picker data's conditions and view filter, an ordering and the row limit. Matching items
 * become rows of a DataTable, assigned to the dialog's Results, with an ID column plus one column
 * for each shown column and the display column. GetEntity turns a chosen row into a resolved
 * entity keyed by the item ID, which CommonLookupFieldWithPicker.Value parses back into a lookup
 * value. The picker data comes from the owning CommonLookupPickerDialog, so the cast fails inside
 * any other dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// The search of the lookup picker dialog: the text in one of the search columns, among the
    /// items the picker data lets through; the rows hold the columns shown.
    /// </summary>
    public class CommonLookupQueryControl : SimpleQueryControl
    {
        /// <summary>
        /// The reference is readonly, so the dialog adds names to this same list, which is read on
        /// every render and every search.
        /// </summary>
        private readonly ArrayList _searchColumnNames = new ArrayList();

        /// <summary>
        /// The titles of the columns that can be searched, filled by the dialog.
        /// </summary>
        public ArrayList SearchColumnNames
        {
            get { return _searchColumnNames; }
        }

        private CommonLookupPickerData PickerData
        {
            get { return ((CommonLookupPickerDialog)PickerDialog).PickerData; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The posted choice is read from the form before the items are rebuilt, because
            // clearing the list drops its selection. It is restored only if that column is still
            // offered.
            string selected = Page.Request.Form[ColumnList.UniqueID];
            ColumnList.Items.Clear();
            foreach (string name in _searchColumnNames)
            {
                ColumnList.Items.Add(name);
            }
            if (selected != null && ColumnList.Items.FindByValue(selected) != null)
            {
                ColumnList.SelectedValue = selected;
            }
        }

        protected override int IssueQuery(string search, string groupName, int pageIndex, int pageSize)
        {
            int count = 0;
            TryCatch.Run(delegate
            {
                CommonLookupPickerData pickerData = PickerData;
                count = CommonLookupField.OpenLookupWebWithParams<int>(pickerData, delegate(SPWeb web, SPList list, SPField field, object param)
                {
                    // When no group is named, the first search column is used; if there are no
                    // search columns, the empty group name is passed on.
                    string column = string.IsNullOrEmpty(groupName) && _searchColumnNames.Count > 0 ? (string)_searchColumnNames[0] : groupName;
                    Dictionary<List<string>, string> criteries = new Dictionary<List<string>, string>();
                    // A single criterion maps the chosen column to the search text, with null
                    // treated as empty.
                    criteries.Add(new List<string> { column }, search ?? "");
                    SPQuery query = new SPQuery();
                    string where = new SearchQueryBuilder(criteries, list).BuildQueryWhereContent();
                    // The search condition comes first; the picker data's conditions and view
                    // filter are then added with And, and the ordering by the given field is added
                    // last.
                    QueryBuilder.AppendQueryOperandToQuery(query, where, QueryBuilder.ArithmeticOperator.And);
                    pickerData.AppendFilterConditions(query, list);
                    QueryBuilder.AppendQueryOrder(query, field, true);
                    // A limit of 0 returns all matching items, while 25, for example, caps the
                    // rows at 25.
                    if (pickerData.RowLimit > 0)
                    {
                        query.RowLimit = (uint)pickerData.RowLimit;
                    }

                    DataTable results = new DataTable();
                    results.Columns.Add("ID");
                    List<string> columns = new List<string>(pickerData.ShowFields);
                    // The display column goes after the shown columns. The Contains check avoids a
                    // duplicate-column exception when it is also shown; for example, Title in both
                    // gives a single Title column.
                    columns.Add(pickerData.FieldName);
                    foreach (string name in columns)
                    {
                        if (!results.Columns.Contains(name))
                        {
                            results.Columns.Add(name);
                        }
                    }
                    foreach (SPListItem item in list.GetItems(query))
                    {
                        DataRow row = results.NewRow();
                        row["ID"] = item.ID;
                        foreach (string name in columns)
                        {
                            row[name] = CommonLookupPickerDialog.GetFieldValue(item, name);
                        }
                        results.Rows.Add(row);
                    }
                    // The rows go to the dialog, and their count becomes IssueQuery's return
                    // value.
                    PickerDialog.Results = results;
                    return results.Rows.Count;
                }, null);
            });
            return count;
        }

        public override PickerEntity GetEntity(DataRow dr)
        {
            PickerEntity entity = new PickerEntity();
            // The key is the item ID as text, and the display text comes from the display column
            // that IssueQuery added.
            entity.Key = Convert.ToString(dr["ID"]);
            entity.DisplayText = Convert.ToString(dr[PickerData.FieldName]);
            entity.IsResolved = true;
            return entity;
        }
    }
}
