using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// How a column shows in compatibility mode, when it stands as a standard lookup.
    /// </summary>
    public enum DatabaseMode
    {
        ReadOnly,
        Edit
    }

    /// <summary>
    /// Which entries of a document library a lookup offers.
    /// </summary>
    public enum LookupDocumentViewMode
    {
        ItemsAndFolders,
        ItemsAndFoldersRecursively,
        ItemsOnly,
        ItemsOnlyRecursively,
        FoldersOnly,
        FoldersOnlyRecursively
    }

    /// <summary>
    /// A lookup column of its own type. Its settings are kept in its schema through
    /// <see cref="CommonFieldHelper"/>.
    /// </summary>
    public abstract class CommonLookupField : SPFieldLookup
    {
        public const string Property_UsePickerDialog = "UsePickerDialog";
        public const string Property_ShowFields = "ShowFields";
        public const string Property_RowLimit = "RowLimit";
        public const string Property_ListViewFilter = "ListViewFilter";
        public const string Property_SubFolderFilter = "SubFolderFilter";
        public const string Property_DocumentViewMode = "DocumentViewMode";
        public const string Property_DatabaseMode = "DatabaseMode";
        public const string Property_LookupEditItem = "LookupEditItem";

        public delegate void OpenLookupWebDelegate(SPWeb web, SPList list, SPField field);
        public delegate T OpenLookupWebWithParamsDelegate<T>(SPWeb web, SPList list, SPField field, object param);

        /// <summary>
        /// What narrows the items offered, besides the column's own settings.
        /// </summary>
        public class FilterParam
        {
            public string ViewId { get; set; }
        }

        private CommonFieldHelper _helper;
        private List<string> _newDependentLookupFields;

        public CommonLookupField(SPFieldCollection fields, string fieldName) : base(fields, fieldName)
        {
            Initialize();
        }

        public CommonLookupField(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName)
        {
            Initialize();
        }

        private void Initialize()
        {
            _helper = new CommonFieldHelper(this);
            RegisterFieldCustomProperties();
        }

        public CommonFieldHelper Helper
        {
            get { return _helper; }
        }

        protected abstract string LookupFieldTypeName { get; }

        protected abstract string LookupMultiFieldTypeName { get; }

        protected virtual void RegisterFieldCustomProperties()
        {
            Helper.RegisterFieldProperty(Property_UsePickerDialog, false, false);
            Helper.RegisterFieldProperty(Property_ShowFields, false, "");
            Helper.RegisterFieldProperty(Property_RowLimit, false, 0);
            Helper.RegisterFieldProperty(Property_ListViewFilter, false, "");
            Helper.RegisterFieldProperty(Property_SubFolderFilter, false, 0);
            Helper.RegisterFieldProperty(Property_DocumentViewMode, false, LookupDocumentViewMode.ItemsAndFolders);
            Helper.RegisterFieldProperty(Property_DatabaseMode, false, DatabaseMode.ReadOnly);
            Helper.RegisterFieldProperty(Property_LookupEditItem, false, true);
        }

        /// <summary>
        /// Several values make the column of the multi-value type.
        /// </summary>
        public override bool AllowMultipleValues
        {
            get { return base.AllowMultipleValues; }
            set
            {
                base.AllowMultipleValues = value;
                Helper.SetFieldAttributeValue("Type", value ? LookupMultiFieldTypeName : LookupFieldTypeName);
            }
        }

        public bool UsePickerDialog
        {
            get { return (bool)Helper.GetPropertyValue(Property_UsePickerDialog, false); }
            set { Helper.SetPropertyValue(Property_UsePickerDialog, value, false); }
        }

        /// <summary>
        /// The columns of the picker dialog, in order; the display column when none is set.
        /// </summary>
        public List<string> ShowFields
        {
            get
            {
                string fields = (string)Helper.GetPropertyValue(Property_ShowFields, "");
                List<string> result = fields.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (result.Count == 0)
                {
                    result.Add(LookupField);
                }
                return result;
            }
            set { Helper.SetPropertyValue(Property_ShowFields, string.Join(";#", value.ToArray()), false); }
        }

        /// <summary>
        /// The most rows a picker dialog search gives; 0 for all.
        /// </summary>
        public int RowLimit
        {
            get { return (int)Helper.GetPropertyValue(Property_RowLimit, 0); }
            set { Helper.SetPropertyValue(Property_RowLimit, value, false); }
        }

        /// <summary>
        /// The id of the lookup list's view whose filter applies, or empty.
        /// </summary>
        public string ListViewFilter
        {
            get { return (string)Helper.GetPropertyValue(Property_ListViewFilter, ""); }
            set { Helper.SetPropertyValue(Property_ListViewFilter, value, false); }
        }

        /// <summary>
        /// The item id of the folder whose entries are offered; 0 for none.
        /// </summary>
        public int SubFolderFilter
        {
            get { return (int)Helper.GetPropertyValue(Property_SubFolderFilter, 0); }
            set { Helper.SetPropertyValue(Property_SubFolderFilter, value, false); }
        }

        public LookupDocumentViewMode DocumentViewMode
        {
            get { return (LookupDocumentViewMode)Helper.GetPropertyValue(Property_DocumentViewMode, LookupDocumentViewMode.ItemsAndFolders); }
            set { Helper.SetPropertyValue(Property_DocumentViewMode, value, false); }
        }

        public DatabaseMode DatabaseMode
        {
            get { return (DatabaseMode)Helper.GetPropertyValue(Property_DatabaseMode, DatabaseMode.ReadOnly); }
            set { Helper.SetPropertyValue(Property_DatabaseMode, value, false); }
        }

        /// <summary>
        /// Whether the drop-down offers a link to edit the chosen item.
        /// </summary>
        public bool LookupEditItem
        {
            get { return (bool)Helper.GetPropertyValue(Property_LookupEditItem, true); }
            set { Helper.SetPropertyValue(Property_LookupEditItem, value, false); }
        }

        /// <summary>
        /// Stores the settings that were given while the field was new.
        /// </summary>
        public override void OnAdded(SPAddFieldOptions op)
        {
            base.OnAdded(op);
            if (Helper.StoreNewFieldValues())
            {
                Update();
            }
            if (_newDependentLookupFields != null)
            {
                SetDependentLookupFields(_newDependentLookupFields);
            }
        }

        /// <summary>
        /// The dependent lookups of this column: the lookup list's other columns shown beside it.
        /// </summary>
        internal List<SPFieldLookup> GetDependentLookupFields()
        {
            return ParentList.Fields.Cast<SPField>().OfType<SPFieldLookup>()
                .Where(f => f.IsDependentLookup && new Guid(f.PrimaryFieldId) == Id).ToList();
        }

        /// <summary>
        /// Adds a dependent lookup for each of these columns and deletes the others; a new field
        /// keeps them until it is added.
        /// </summary>
        internal void SetDependentLookupFields(List<string> showFields)
        {
            if (Id == Guid.Empty)
            {
                _newDependentLookupFields = showFields;
                return;
            }
            SPFieldCollection fields = ParentList.Fields;
            List<SPFieldLookup> dependents = GetDependentLookupFields();
            foreach (SPFieldLookup dependent in dependents.Where(d => !showFields.Contains(d.LookupField)))
            {
                fields.Delete(dependent.InternalName);
            }
            OpenLookupWeb(this, delegate(SPWeb web, SPList list, SPField field)
            {
                foreach (string showField in showFields.Where(f => !dependents.Any(d => d.LookupField == f)))
                {
                    string name = fields.AddDependentLookup(Title + ":" + list.Fields.GetFieldByInternalName(showField).Title, Id);
                    SPFieldLookup dependent = (SPFieldLookup)fields.GetFieldByInternalName(name);
                    dependent.LookupField = showField;
                    dependent.Update();
                }
            });
        }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                BaseFieldControl fieldControl;
                if (UsePickerDialog)
                {
                    fieldControl = new CommonLookupFieldWithPicker();
                }
                else if (AllowMultipleValues)
                {
                    fieldControl = new CommonMultipleLookupFieldControl();
                }
                else
                {
                    fieldControl = new CommonLookupFieldControl();
                }
                fieldControl.FieldName = InternalName;
                return fieldControl;
            }
        }

        /// <summary>
        /// The query of the items offered: the document view mode and folder, the view's filter,
        /// ordered by the display column.
        /// </summary>
        public virtual SPQuery GetFilterQuery(SPWeb web, SPList list, SPField field, FilterParam param)
        {
            SPFolder folder = null;
            if (SubFolderFilter > 0)
            {
                folder = list.GetItemById(SubFolderFilter).Folder;
            }
            SPQuery query = QueryBuilder.BuildDocumentQuery(list, folder, DocumentViewMode);

            AppendViewFilter(query, list, param == null ? null : param.ViewId);
            QueryBuilder.AppendQueryOrder(query, field, true);
            return query;
        }

        /// <summary>
        /// Adds the filter of the list's view of that id, if any, to the query's conditions.
        /// </summary>
        internal static void AppendViewFilter(SPQuery query, SPList list, string viewId)
        {
            if (!string.IsNullOrEmpty(viewId))
            {
                SPView view = list.Views[new Guid(viewId)];
                XElement where = view == null ? null : XElement.Parse("<Query>" + view.Query + "</Query>").Element("Where");
                if (where != null && where.HasElements)
                {
                    string operand = string.Concat(where.Elements().Select(e => e.ToString(SaveOptions.DisableFormatting)).ToArray());
                    QueryBuilder.AppendQueryOperandToQuery(query, operand, QueryBuilder.ArithmeticOperator.And);
                }
            }
        }

        [Obsolete("User GetFilterQuery( SPWeb, SPList, SPField, FilterParam) instead.")]
        public virtual SPQuery GetFilterQuery(SPWeb web, SPList list, SPField field, string viewId)
        {
            FilterParam param = new FilterParam();
            param.ViewId = viewId;
            return GetFilterQuery(web, list, field, param);
        }

        /// <summary>
        /// Hands each item that the column offers, its ID and display text, to the code: the
        /// lookup list's items by the filter query, with the column's view filter.
        /// </summary>
        internal void GetOfferedItems(Action<string, string> code)
        {
            OpenLookupWeb(this, delegate(SPWeb web, SPList list, SPField field)
            {
                FilterParam param = new FilterParam();
                param.ViewId = ListViewFilter;
                foreach (SPListItem item in list.GetItems(GetFilterQuery(web, list, field, param)))
                {
                    code(item.ID.ToString(CultureInfo.InvariantCulture), Convert.ToString(item[field.InternalName], CultureInfo.InvariantCulture));
                }
            });
        }

        /// <summary>
        /// What the picker dialog needs to search the lookup list.
        /// </summary>
        public virtual CommonLookupPickerData ToPickerData()
        {
            CommonLookupPickerData pickerData = new CommonLookupPickerData();
            pickerData.FieldName = LookupField;
            pickerData.ShowFields = ShowFields;
            pickerData.RowLimit = RowLimit;
            pickerData.ViewId = ListViewFilter;
            OpenLookupWeb(this, delegate(SPWeb web, SPList list, SPField field)
            {
                pickerData.WebId = web.ID;
                pickerData.ListId = list.ID;
            });
            return pickerData;
        }

        /// <summary>
        /// Runs code with the web, list and display column that a column looks up.
        /// </summary>
        public static void OpenLookupWeb(CommonLookupField lookupField, OpenLookupWebDelegate code)
        {
            SPWeb fieldWeb = lookupField.ParentList.ParentWeb;
            Guid webId = lookupField.LookupWebId == Guid.Empty ? fieldWeb.ID : lookupField.LookupWebId;
            using (SPWeb web = fieldWeb.Site.OpenWeb(webId))
            {
                SPList list = web.Lists[new Guid(lookupField.LookupList)];
                code(web, list, Utility.GetFieldByInternalName(list.Fields, lookupField.LookupField));
            }
        }

        /// <summary>
        /// Runs code with the web, list and display column that picker data names, in the
        /// current site collection.
        /// </summary>
        public static T OpenLookupWebWithParams<T>(CommonLookupPickerData pickerData, OpenLookupWebWithParamsDelegate<T> code, object param)
        {
            using (SPWeb web = SPContext.Current.Site.OpenWeb(pickerData.WebId))
            {
                SPList list = web.Lists[pickerData.ListId];
                return code(web, list, Utility.GetFieldByInternalName(list.Fields, pickerData.FieldName), param);
            }
        }
    }
}
