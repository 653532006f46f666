/*
 * Backs the settings page of a lookup column type. Derived classes supply the concrete controls
 * through the abstract properties, and this base fills those controls from the column and writes
 * them back. The host calls the explicit IFieldEditor members, which forward to
 * InitializeWithField when the page is built and to OnSaveChange when it is saved.
 * InitializeWithField stores the column in _lookupField, which FillFieldsPicker(webId, listId)
 * later reads, and it forces CreateChildControls so that the relationships editor exists before it
 * is initialised. Control values are set only on the first request, but visibility, the columns
 * picker and the conversion section are rebuilt on every request, and OnPreRender then hides the
 * areas whose check box is off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// The column editor of a lookup column type: the derived view hands its controls over, this
    /// class fills them from the column and writes every setting back, with the relationship
    /// settings and the conversion from and to a standard lookup.
    /// </summary>
    public abstract class CommonLookupFieldEditor : UserControl, IFieldEditor
    {
        /// <summary>
        /// Set by InitializeWithField and read by FillFieldsPicker(webId, listId) to choose the
        /// columns shown at first; it stays null for a new column.
        /// </summary>
        private CommonLookupField _lookupField;
        /// <summary>
        /// Created in CreateChildControls; InitializeWithField calls EnsureChildControls so that
        /// this is set before it is initialised.
        /// </summary>
        private CommonLookupRelationshipsEditor _relationshipsEditor;

        #region controls of the view
        /// <summary>
        /// Each property returns a control owned by the derived view, and the base never creates
        /// them. Most of them are read without a null check, so they must exist once child controls
        /// are built.
        /// </summary>
        protected abstract HtmlButton AddButtonControl { get; }
        protected abstract Label AvailableListColumnsControl { get; }
        protected abstract HtmlButton ButtonDownControl { get; }
        protected abstract HtmlButton ButtonUpControl { get; }
        protected abstract HtmlControl CellListViewFilterControl { get; }
        protected abstract HtmlControl CellSubFoldersFilterControl { get; }
        protected abstract CheckBox CheckAllowMultiValueControl { get; }
        protected abstract CheckBoxList CheckListDependentLookupFieldsControl { get; }
        protected abstract CheckBox CheckUseFilterByFoldersControl { get; }
        protected abstract CheckBox CheckUseFilterByViewControl { get; }
        protected abstract CheckBox CheckUsePickerDialogControl { get; }
        protected abstract RadioButtonList DatabaseModeControl { get; }
        protected abstract RadioButtonList DocumentRadioItemTypesControl { get; }
        protected abstract DropDownList DropDownFieldControl { get; }
        protected abstract DropDownList DropDownFoldersControl { get; }
        protected abstract DropDownList DropDownViewControl { get; }
        protected abstract InputFormControl FormDocumentItemTypesControl { get; }
        protected abstract InputFormControl FormFilterBySubFolderControl { get; }
        protected abstract InputFormControl FormLabelDependentLookupFieldsControl { get; }
        protected abstract Label LabelRowLimitControl { get; }
        protected abstract Literal LiteralItemsTypeControl { get; }
        protected abstract HtmlControl PickerDialogAreaControl { get; }
        protected abstract GroupedItemPicker PickerShowFieldsPickerControl { get; }
        protected abstract HtmlButton RemoveButtonControl { get; }
        protected abstract SPHtmlSelect SelectCandidateControl { get; }
        protected abstract SPHtmlSelect SelectResultControl { get; }
        protected abstract Label ShowInPickerDialogControl { get; }
        protected abstract HtmlGenericControl SpanDocLibWarningControl { get; }
        protected abstract HtmlGenericControl SpanLengthWarningControl { get; }
        protected abstract TextBox TextDefaultValueControl { get; }
        protected abstract TextBox TextRowLimitControl { get; }
        protected abstract CheckBox UnlimitedLengthInDocLibControl { get; }

        /// <summary>
        /// The texts of <see cref="DatabaseMode"/> and <see cref="LookupDocumentViewMode"/>, in
        /// the enums' order.
        /// </summary>
        protected abstract string[] STRINGS_DatabaseModes { get; }
        /// <summary>
        /// FillChoices pairs these texts with the enum names by position.
        /// </summary>
        protected abstract string[] STRINGS_DocumentViewModes { get; }
        #endregion

        /// <summary>
        /// Exposed through IFieldEditor.DisplayAsNewSection; it is false unless a derived editor
        /// overrides it.
        /// </summary>
        protected virtual bool DisplayAsNewSection
        {
            get { return false; }
        }

        /// <summary>
        /// Called from InitializeWithField only when a list is known. It supplies the texts of the
        /// conversion section and the helper that its FieldConverter uses.
        /// </summary>
        protected abstract CommonLookupConvertFieldHelper CreateLookupConverterFieldHelper(CommonLookupField field, SPList list);

        /// <summary>
        /// Called from CreateChildControls. The result is added to Controls and receives both the
        /// initialise call and the save call.
        /// </summary>
        protected abstract CommonLookupRelationshipsEditor LoadLookupRelationshipsEditor();

        /// <summary>
        /// Fills the picker of the dialog's columns for the current list.
        /// </summary>
        protected abstract void FillFieldsPicker();

        /// <summary>
        /// The column being edited; null on a new column.
        /// </summary>
        public CommonLookupField LookupField
        {
            get { return _lookupField; }
        }

        /// <summary>
        /// The content type named by the request's ctype value, whose columns a site column can
        /// show; null outside one.
        /// </summary>
        protected SPContentType CurrentContentType
        {
            get
            {
                // An absent or empty ctype gives null without reading the web's content types.
                string contentType = Request.QueryString["ctype"];
                return string.IsNullOrEmpty(contentType) ? null : SPContext.Current.Web.ContentTypes[contentType];
            }
        }

        /// <summary>
        /// The explicit members route the host's calls to the protected virtual members that
        /// derived classes override.
        /// </summary>
        bool IFieldEditor.DisplayAsNewSection
        {
            get { return DisplayAsNewSection; }
        }

        void IFieldEditor.InitializeWithField(SPField field)
        {
            // A field of another type becomes null here, and the editor then treats it as a new
            // column.
            InitializeWithField(field as CommonLookupField);
        }

        void IFieldEditor.OnSaveChange(SPField field, bool isNewField)
        {
            // Unlike initialisation, a field of another type makes this cast throw
            // InvalidCastException.
            OnSaveChange((CommonLookupField)field, isNewField);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // The relationships editor is added here, not in InitializeWithField, so that it is
            // part of the control tree on every request, including postbacks that carry its posted
            // state.
            TryCatch.Run(delegate
            {
                _relationshipsEditor = LoadLookupRelationshipsEditor();
                Controls.Add(_relationshipsEditor);
            });
        }

        /// <summary>
        /// Fills the controls from the column (the defaults on a new one) on the first request;
        /// the sections that need a list or a document library show only there.
        /// </summary>
        protected virtual void InitializeWithField(CommonLookupField fieldLookup)
        {
            // Stored first so that FillFieldsPicker, called below, can read it.
            _lookupField = fieldLookup;
            EnsureChildControls();
            // A new column has no parent list yet, so the list of the current context is used
            // instead. Either one can be null, and every list-dependent section below checks for
            // that.
            SPList list = (fieldLookup == null) ? SPContext.Current.List : fieldLookup.ParentList;
            bool isLibrary = (list != null) && (list.BaseType == SPBaseType.DocumentLibrary);

            TryCatch.Run(delegate
            {
                // On a postback the controls keep what the user posted; filling them again would
                // overwrite those entries.
                if (!IsPostBack)
                {
                    CheckAllowMultiValueControl.Checked = (fieldLookup != null) && fieldLookup.AllowMultipleValues;
                    UnlimitedLengthInDocLibControl.Checked = (fieldLookup != null) && fieldLookup.UnlimitedLengthInDocumentLibrary;
                    CheckUsePickerDialogControl.Checked = (fieldLookup != null) && fieldLookup.UsePickerDialog;
                    // A stored limit of 0 means no limit and shows as an empty box; for example,
                    // 25 shows as "25". OnSaveChange turns an empty or non-positive entry back
                    // into 0.
                    TextRowLimitControl.Text = (fieldLookup == null || fieldLookup.RowLimit == 0) ? "" : fieldLookup.RowLimit.ToString(CultureInfo.InvariantCulture);
                    TextDefaultValueControl.Text = (fieldLookup == null) ? "" : fieldLookup.DefaultValue;
                    // A new column starts in ReadOnly mode and with ItemsAndFolders.
                    FillChoices(DatabaseModeControl, STRINGS_DatabaseModes, typeof(DatabaseMode), (fieldLookup == null) ? DatabaseMode.ReadOnly : fieldLookup.DatabaseMode);
                    FillChoices(DocumentRadioItemTypesControl, STRINGS_DocumentViewModes, typeof(LookupDocumentViewMode), (fieldLookup == null) ? LookupDocumentViewMode.ItemsAndFolders : fieldLookup.DocumentViewMode);
                    FillDependentLookupFields(list, fieldLookup);
                }
                // Called on every request, outside the first-request branch, so the picker's lists
                // are rebuilt each time.
                FillFieldsPicker();
                // OnSaveChange reads these Visible flags to decide which library settings to save,
                // so outside a library they are saved as off.
                SpanDocLibWarningControl.Visible = isLibrary;
                SpanLengthWarningControl.Visible = isLibrary;
                UnlimitedLengthInDocLibControl.Visible = isLibrary;
                FormDocumentItemTypesControl.Visible = isLibrary;
                FormLabelDependentLookupFieldsControl.Visible = (list != null);
                _relationshipsEditor.InitializeWithField(fieldLookup, CheckAllowMultiValueControl.ClientID, false);

                // The conversion section is built anew on each request and added after the
                // relationships editor. Its fixed IDs keep its posted values mapped to the same
                // controls across requests.
                if (list != null)
                {
                    CommonLookupConvertFieldHelper convertHelper = CreateLookupConverterFieldHelper(fieldLookup, list);
                    InputFormSection section = new InputFormSection();
                    section.ID = "ConvertSection";
                    section.Title = convertHelper.Convert_FormSectionTitle;
                    section.Description = convertHelper.Convert_FormSectionDescription;
                    InputFormControl row = new InputFormControl();
                    row.LabelText = convertHelper.Convert_FormControlTitle;
                    FieldConverter converter = new FieldConverter(convertHelper);
                    converter.ID = "FieldConverter";
                    row.Controls.Add(converter);
                    section.Controls.Add(row);
                    Controls.Add(section);
                }
            });
        }

        /// <summary>
        /// The picker dialog's settings, the view list and the folder list show while their check
        /// box is ticked.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(delegate
            {
                // Each pair is kept in step both on the server and, through ShowWhileChecked's
                // onclick, in the browser.
                ShowWhileChecked(CheckUsePickerDialogControl, PickerDialogAreaControl);
                ShowWhileChecked(CheckUseFilterByViewControl, CellListViewFilterControl);
                ShowWhileChecked(CheckUseFilterByFoldersControl, CellSubFoldersFilterControl);
            });
        }

        private static void ShowWhileChecked(CheckBox checkBox, HtmlControl area)
        {
            // An empty display value restores the element's default display, and "none" hides it.
            area.Style["display"] = checkBox.Checked ? "" : "none";
            // The client-side handler toggles the same style when the box is clicked, so the area
            // appears or disappears without a postback.
            checkBox.Attributes["onclick"] = string.Format("document.getElementById('{0}').style.display = this.checked ? '' : 'none';", area.ClientID);
        }

        /// <summary>
        /// Writes every setting of the controls to the column; a new column keeps its settings
        /// until it is added.
        /// </summary>
        protected virtual void OnSaveChange(CommonLookupField fieldLookup, bool isNewField)
        {
            // Settings stored as custom properties go through helper.SetPropertyValue with
            // isNewField. The lookup column, multi-value flag, unlimited length, default value and
            // dependent columns are set on the field directly.
            CommonFieldHelper helper = fieldLookup.Helper;
            // If the display-column list is hidden or has no selected value, the current lookup
            // column stays unchanged.
            if (DropDownFieldControl.Visible && !string.IsNullOrEmpty(DropDownFieldControl.SelectedValue))
            {
                fieldLookup.LookupField = DropDownFieldControl.SelectedValue;
            }
            fieldLookup.AllowMultipleValues = CheckAllowMultiValueControl.Checked;
            // This box is hidden outside libraries, so a list that is not a library always saves
            // false.
            fieldLookup.UnlimitedLengthInDocumentLibrary = UnlimitedLengthInDocLibControl.Visible && UnlimitedLengthInDocLibControl.Checked;
            helper.SetPropertyValue(CommonLookupField.Property_UsePickerDialog, CheckUsePickerDialogControl.Checked, isNewField);
            // The picker's posted ids are used when present; otherwise the order of the result
            // list is used. The names are joined with ";#", for example Title and Created become
            // "Title;#Created".
            List<string> showFields = PickerShowFieldsPickerControl.SelectedIds ?? SelectResultControl.Items.Cast<ListItem>().Select(i => i.Value).ToList();
            helper.SetPropertyValue(CommonLookupField.Property_ShowFields, string.Join(";#", showFields.ToArray()), isNewField);
            int rowLimit;
            // For example, "25" saves 25, while "", "abc" and "-3" all save 0, which means no
            // limit.
            helper.SetPropertyValue(CommonLookupField.Property_RowLimit, int.TryParse(TextRowLimitControl.Text, out rowLimit) && rowLimit > 0 ? rowLimit : 0, isNewField);
            // The view id is saved only while the filter box is ticked; an empty value clears the
            // filter.
            helper.SetPropertyValue(CommonLookupField.Property_ListViewFilter, CheckUseFilterByViewControl.Checked ? DropDownViewControl.SelectedValue : "", isNewField);
            fieldLookup.DefaultValue = TextDefaultValueControl.Text;
            int folderId;
            // A folder id is kept only if the folder section is visible, its box is ticked and the
            // selected value parses. Otherwise 0 is saved, which
            // InitializeDocumentFilteringSection reads back as no filter.
            helper.SetPropertyValue(CommonLookupField.Property_SubFolderFilter,
                FormFilterBySubFolderControl.Visible && CheckUseFilterByFoldersControl.Checked && int.TryParse(DropDownFoldersControl.SelectedValue, out folderId) ? folderId : 0, isNewField);
            // The radio value is an enum name written by FillChoices, so Enum.Parse turns it back
            // into the enum. With nothing selected, the stored mode is left unchanged.
            if (FormDocumentItemTypesControl.Visible && DocumentRadioItemTypesControl.SelectedIndex >= 0)
            {
                helper.SetPropertyValue(CommonLookupField.Property_DocumentViewMode, Enum.Parse(typeof(LookupDocumentViewMode), DocumentRadioItemTypesControl.SelectedValue), isNewField);
            }
            if (DatabaseModeControl.SelectedIndex >= 0)
            {
                helper.SetPropertyValue(CommonLookupField.Property_DatabaseMode, Enum.Parse(typeof(DatabaseMode), DatabaseModeControl.SelectedValue), isNewField);
            }
            // The section is shown only when a list exists. Each ticked item's value is a column
            // internal name.
            if (FormLabelDependentLookupFieldsControl.Visible)
            {
                fieldLookup.SetDependentLookupFields(CheckListDependentLookupFieldsControl.Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value).ToList());
            }
            // The relationship settings are saved last, after all the column's own settings.
            _relationshipsEditor.OnSaveChange(fieldLookup);
        }

        /// <summary>
        /// Fills the picker of the dialog's columns: the visible columns of the list, those the
        /// column shows (or that were posted) in the result list, in their order.
        /// </summary>
        protected void FillFieldsPicker(string webId, string listId)
        {
            // webId and listId must be GUID strings, or the Guid constructor throws
            // FormatException. The opened SPWeb is disposed when the using block ends.
            using (SPWeb web = SPContext.Current.Site.OpenWeb(new Guid(webId)))
            {
                SPList list = web.Lists[new Guid(listId)];
                // Posted picker ids come first, then an existing column's ShowFields, and a new
                // column starts with Title alone.
                List<string> selected = PickerShowFieldsPickerControl.SelectedIds
                    ?? ((_lookupField == null) ? new List<string> { "Title" } : _lookupField.ShowFields);
                SelectCandidateControl.Items.Clear();
                SelectResultControl.Items.Clear();
                // Hidden columns are never offered, and a saved name that is now hidden or missing
                // is dropped from the result list.
                List<SPField> fields = list.Fields.Cast<SPField>().Where(f => !f.Hidden).ToList();
                // The result list follows the order of selected, not the list's column order; for
                // example, {Modified, Title} lists Modified first.
                foreach (string name in selected)
                {
                    SPField field = fields.Find(f => f.InternalName == name);
                    if (field != null)
                    {
                        SelectResultControl.Items.Add(new ListItem(field.Title, field.InternalName));
                    }
                }
                // Every other visible column becomes a candidate in the list's own order, so each
                // visible column appears in exactly one of the two lists.
                foreach (SPField field in fields.Where(f => !selected.Contains(f.InternalName)))
                {
                    SelectCandidateControl.Items.Add(new ListItem(field.Title, field.InternalName));
                }
            }
        }

        /// <summary>
        /// Offers the columns that can be shown in place of the item as display column, the
        /// selected one (or Title) chosen.
        /// </summary>
        protected void SetTargetColumn(SPFieldCollection fields, string selected, bool isContentType)
        {
            DropDownList dropDown = DropDownFieldControl;
            dropDown.Items.Clear();
            // The list is cleared before the null check, so null fields leave the drop-down empty,
            // and OnSaveChange then ignores it because its SelectedValue is empty.
            if (fields == null)
            {
                return;
            }
            foreach (SPField field in fields)
            {
                // Hidden columns are offered for a list but skipped for a content type.
                if (IsDisplayColumn(field) && (!isContentType || !field.Hidden))
                {
                    dropDown.Items.Add(new ListItem(field.Title, field.InternalName));
                }
            }
            // An empty selection falls back to Title. If the wanted column is not offered, the
            // drop-down keeps its default first item.
            ListItem item = dropDown.Items.FindByValue(string.IsNullOrEmpty(selected) ? "Title" : selected);
            if (item != null)
            {
                dropDown.SelectedValue = item.Value;
            }
        }

        /// <summary>
        /// Offers the list's views for the view filter, the filter's view chosen.
        /// </summary>
        protected void SetTargetListView(SPList list, string viewId)
        {
            DropDownViewControl.Items.Clear();
            if (list == null)
            {
                return;
            }
            foreach (SPView view in list.Views)
            {
                // View ids use the braced "B" format. The stored id is parsed and formatted the
                // same way before the lookup, so an id stored without braces still matches.
                DropDownViewControl.Items.Add(new ListItem(view.Title, view.ID.ToString("B")));
            }
            // The box is ticked whenever a view id is stored, even if that view is no longer in
            // the list.
            CheckUseFilterByViewControl.Checked = !string.IsNullOrEmpty(viewId);
            // A stored id that is not a GUID makes the Guid constructor throw FormatException.
            ListItem item = string.IsNullOrEmpty(viewId) ? null : DropDownViewControl.Items.FindByValue(new Guid(viewId).ToString("B"));
            if (item != null)
            {
                DropDownViewControl.SelectedValue = item.Value;
            }
        }

        /// <summary>
        /// Offers the folders of a document library for the folder filter, the filter's folder
        /// chosen; the section shows only for a library.
        /// </summary>
        protected void InitializeDocumentFilteringSection(SPList list, int subFolderFilter)
        {
            bool isLibrary = (list != null) && (list.BaseType == SPBaseType.DocumentLibrary);
            FormFilterBySubFolderControl.Visible = isLibrary;
            // Visibility is set on every request, but the folder list is filled only on the first
            // request. On postbacks the drop-down keeps the items it had.
            if (!isLibrary || IsPostBack)
            {
                return;
            }
            DropDownFoldersControl.Items.Clear();
            // Folders are queried recursively. Each option shows the folder's server-relative URL
            // and carries the item id, which OnSaveChange parses back.
            foreach (SPListItem folder in list.GetItems(QueryBuilder.BuildDocumentQuery(list, null, LookupDocumentViewMode.FoldersOnlyRecursively)))
            {
                DropDownFoldersControl.Items.Add(new ListItem(folder.Folder.ServerRelativeUrl, folder.ID.ToString(CultureInfo.InvariantCulture)));
            }
            // A value of 0 or below leaves the box unticked, which matches the 0 that OnSaveChange
            // stores when there is no filter.
            CheckUseFilterByFoldersControl.Checked = subFolderFilter > 0;
            ListItem item = DropDownFoldersControl.Items.FindByValue(subFolderFilter.ToString(CultureInfo.InvariantCulture));
            if (item != null)
            {
                DropDownFoldersControl.SelectedValue = item.Value;
            }
        }

        private void FillDependentLookupFields(SPList list, CommonLookupField fieldLookup)
        {
            CheckBoxList checkList = CheckListDependentLookupFieldsControl;
            checkList.Items.Clear();
            if (list == null)
            {
                return;
            }
            // The current dependent columns are known only for a saved column. A new column, or
            // one with an empty id, starts with nothing ticked, and an item is ticked when its
            // name matches a dependent column's LookupField.
            List<string> shown = (fieldLookup == null || fieldLookup.Id == Guid.Empty) ? new List<string>() : fieldLookup.GetDependentLookupFields().Select(f => f.LookupField).ToList();
            foreach (SPField field in list.Fields)
            {
                // Only columns that could serve as a display column are offered as dependent
                // columns.
                if (IsDisplayColumn(field))
                {
                    ListItem item = new ListItem(field.Title, field.InternalName);
                    item.Selected = shown.Contains(field.InternalName);
                    checkList.Items.Add(item);
                }
            }
        }

        private static void FillChoices(RadioButtonList radioList, string[] texts, Type enumType, object selected)
        {
            radioList.Items.Clear();
            // Options follow the enum's order: each value is an enum name and each text is the
            // caption at the same index. The loop stops at the shorter of the two arrays.
            string[] names = Enum.GetNames(enumType);
            for (int i = 0; i < names.Length && i < texts.Length; i++)
            {
                radioList.Items.Add(new ListItem(texts[i], names[i]));
            }
            // ToString gives the enum name, for example DatabaseMode.ReadOnly becomes "ReadOnly",
            // which matches that option's value.
            radioList.SelectedValue = selected.ToString();
        }

        /// <summary>
        /// A column whose value a lookup can show: text, number, counter or date.
        /// </summary>
        private static bool IsDisplayColumn(SPField field)
        {
            // Any SPFieldLookup, including derived types, is excluded first. The remaining fields
            // qualify only by type, which also admits Integer and Calculated; a Choice or Note
            // column, for example, is never offered.
            SPFieldType type = field.Type;
            return !(field is SPFieldLookup) && (type == SPFieldType.Text || type == SPFieldType.Number || type == SPFieldType.Counter
                || type == SPFieldType.Integer || type == SPFieldType.DateTime || type == SPFieldType.Calculated);
        }
    }
}
