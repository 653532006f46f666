/*
 * Picker dialog for a lookup field that shows items as a table and lets the user search them. In
 * OnInit it calls CommonLookupField.OpenLookupWebWithParams and passes InitializePickerDialog as
 * the callback. That callback fills the result columns and the search columns from the picker
 * data's show fields, using the list it receives. The picker data is parsed from the dialog's
 * custom property on first use and reused afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Jaldevex.ParentSelectorCommon.Common;

namespace Jaldevex.ParentSelectorCommon
{
    public class CommonLookupPickerDialog : PickerDialog
    {
        private CommonLookupPickerData _pickerData;

        internal CommonLookupPickerData PickerData
        {
            get
            {
                // Parsed once per dialog instance; later reads return the same object.
                if (_pickerData == null)
                {
                    _pickerData = CommonLookupEntityEditor.GetCustomProperty(base.CustomProperty);
                }
                return _pickerData;
            }
        }

        public CommonLookupPickerDialog()
            : base(new CommonLookupQueryControl(), 
                   new TableResultControl(), new CommonLookupEntityEditor())
        {
        }
        private void AddSearchColumn(ArrayList searchColumns, SPList list, string fieldInternalName)
        {
            // A column is added only if the list has the field, the field supports search and its
            // title is not already listed. Duplicates are detected by display title, so two fields
            // with the same title yield one entry.
            SPField field = Utility.GetFieldByInternalName(list.Fields, fieldInternalName);
            if (null != field && SearchQueryBuilder.IsFieldSupportSearch(field) && !searchColumns.Contains(field.Title))
            {
                searchColumns.Add(field.Title);
            }
        }
        private void BuildSearchColumns(ArrayList searchColumns, SPList list)
        {
            // The search list is rebuilt from scratch each time: the lookup field comes first when
            // shown, then the first Title variant present, then every other show field in order.
            // Example: show fields Created, Title, Code with lookup field Code give Code, Title,
            // Created, provided each supports search.
            searchColumns.Clear();

            List<string> showFields = PickerData.ShowFields;
            if (showFields.Contains(PickerData.FieldName))
            {
                AddSearchColumn(searchColumns, list, PickerData.FieldName);
            }
            if (showFields.Contains("Title"))
            {
                AddSearchColumn(searchColumns, list, "Title");
            }
            else if (showFields.Contains("LinkTitle"))
            {
                AddSearchColumn(searchColumns, list, "LinkTitle");
            }
            else if (showFields.Contains("LinkTitleNoMenu")) //LinkTitle的衍生类
            {
                AddSearchColumn(searchColumns, list, "LinkTitleNoMenu");
            }
            for (int i = 0; i < showFields.Count; i++)
            {
                AddSearchColumn(searchColumns, list, showFields[i]);
            }
        }

        internal static string GetFieldValue(SPListItem item, string fieldName)
        {
            string val = "";
            // Returns an empty string when the item's fields lack the name or the value is null.
            if (!item.Fields.ContainsField(fieldName) || item[fieldName] == null)
            {
                return val;
            }
            val = item[fieldName].ToString();
            SPFieldType type = item.Fields.GetFieldByInternalName(fieldName).Type;
            switch (type)
            {
                case SPFieldType.Lookup:
                    // A lookup value is stored together with its item ID, and only the display
                    // text is returned.
                    return new SPFieldLookupValue(val).LookupValue;

                case SPFieldType.Calculated:
                    // The raw value is parsed as a multi-choice value, and its entry at index 1 is
                    // returned.
                    return new SPFieldMultiChoiceValue(val)[1];

                case SPFieldType.User:
                    // A group has no user object; its name is the lookup value.
                    SPFieldUserValue userValue = new SPFieldUserValue(item.Web, val);
                    return userValue.User != null ? userValue.User.Name : userValue.LookupValue;
            }
            return val;
        }

        private bool InitializePickerDialog(SPWeb web, SPList list, SPField field, object param)
        {
            TableResultControl resultControl = (TableResultControl)base.ResultControl;
            CommonLookupQueryControl entityQueryControl = (CommonLookupQueryControl)base.QueryControl;
            ArrayList columnDisplayNames = resultControl.ColumnDisplayNames;
            ArrayList columnNames = resultControl.ColumnNames;
            // Both lists are cleared and filled together, so index i of the display names matches
            // index i of the internal names; show fields absent from the list are skipped.
            columnDisplayNames.Clear();
            columnNames.Clear();

            for (int i = 0; i < this.PickerData.ShowFields.Count; i++)
            {
                string internalName = this.PickerData.ShowFields[i];
                SPField showField = Utility.GetFieldByInternalName(list.Fields, internalName);
                if (null != showField)
                {
                    columnDisplayNames.Add(showField.Title);
                    columnNames.Add(showField.InternalName);
                }
            }
            BuildSearchColumns(entityQueryControl.SearchColumnNames, list);
            return true;
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            TryCatch.Run(delegate
            {
                CommonLookupField.OpenLookupWebWithParams(this.PickerData,
                    new CommonLookupField.OpenLookupWebWithParamsDelegate<bool>(InitializePickerDialog), null);

                //设置宽度的
                ArrayList columnWidths = ((TableResultControl)base.ResultControl).ColumnWidths;
                // One empty width is added per show field.
                columnWidths.Clear();

                string emptyWidth = "";
                for (int i = 0; i < PickerData.ShowFields.Count; i++)
                {
                    columnWidths.Add(emptyWidth);
                }
            });
        }
    }
}
