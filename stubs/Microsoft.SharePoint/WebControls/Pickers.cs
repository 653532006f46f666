// Stand-in for SharePoint's people-picker style controls (Microsoft.SharePoint.WebControls:
// PickerEntity, EntityEditorWithPicker, PickerDialog, SimpleQueryControl, TableResultControl),
// not the real product: plain WebForms controls. The editor is a text box of entries separated by
// ';' with a browse link; the example host's _layouts/picker.aspx shows the dialog named in its
// request (which carries the custom property in Base64), whose search fills a result table;
// choosing a row hands its entity back to the editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class PickerEntity
    {
        public string Key { get; set; }

        public string DisplayText { get; set; }

        public bool IsResolved { get; set; }
    }

    public class EntityEditorWithPicker : Control, INamingContainer
    {
        ArrayList entities = new ArrayList();

        public EntityEditorWithPicker()
        {
            IsValid = true;
        }

        public Type PickerDialogType { get; set; }

        public string CustomProperty { get; set; }

        public bool MultiSelect { get; set; }

        public bool IsValid { get; private set; }

        public string ErrorMessage { get; private set; }

        public ArrayList ResolvedEntities
        {
            get { return new ArrayList(entities.Cast<PickerEntity>().Where(e => e.IsResolved).ToList()); }
        }

        public void UpdateEntities(ArrayList newEntities)
        {
            entities = newEntities;
        }

        /// <summary>
        /// Resolves an entry typed as text; by default it stays as it is.
        /// </summary>
        public virtual PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            return needsValidation;
        }

        /// <summary>
        /// The editor is valid when every entry is resolved, and holds one entry at most unless
        /// it is multi-select.
        /// </summary>
        public void Validate()
        {
            IsValid = entities.Cast<PickerEntity>().All(e => e.IsResolved) && (MultiSelect || entities.Count <= 1);
            ErrorMessage = IsValid ? null : entities.Count > 1 && !MultiSelect ? "You are only allowed to enter one item." : "No exact match was found.";
        }

        /// <summary>
        /// Reads the posted entries: an entry chosen in the dialog comes with its key, a typed one
        /// is resolved by ValidateEntity.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string text = Page.Request.Form[UniqueID + "$text"];
            if (!Page.IsPostBack || text == null)
            {
                return;
            }
            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (string line in (Page.Request.Form[UniqueID + "$keys"] ?? "").Split('\n'))
            {
                string[] parts = line.Split('\t');
                if (parts.Length == 2)
                {
                    keys[parts[1]] = parts[0];
                }
            }
            entities = new ArrayList();
            foreach (string entry in text.Split(';').Select(t => t.Trim()).Where(t => t.Length > 0))
            {
                PickerEntity entity = new PickerEntity();
                entity.DisplayText = entry;
                entity.Key = entry;
                if (keys.ContainsKey(entry))
                {
                    entity.Key = keys[entry];
                    entity.IsResolved = true;
                }
                entities.Add(entity.IsResolved ? entity : ValidateEntity(entity));
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string dialogUrl = SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + "/_layouts/picker.aspx?PickerDialogType=" + HttpUtility.UrlEncode(PickerDialogType.AssemblyQualifiedName)
                + "&CustomProperty=" + HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(CustomProperty ?? ""))) + "&MultiSelect=" + MultiSelect + "&EditorId=" + ClientID;
            IEnumerable<PickerEntity> all = entities.Cast<PickerEntity>();
            writer.Write("<span id=\"{0}\"><input type=\"text\" name=\"{1}$text\" id=\"{0}_text\" value=\"{2}\" size=\"40\"/>", ClientID, UniqueID,
                HttpUtility.HtmlAttributeEncode(string.Join("; ", all.Select(e => e.DisplayText).ToArray())));
            writer.Write("<input type=\"hidden\" name=\"{0}$keys\" id=\"{1}_keys\" value=\"{2}\"/>", UniqueID, ClientID,
                HttpUtility.HtmlAttributeEncode(string.Join("\n", all.Where(e => e.IsResolved).Select(e => e.Key + "\t" + e.DisplayText).ToArray())));
            writer.Write(" <a href=\"#\" id=\"{0}_browse\" onclick=\"window.open('{1}', 'picker', 'width=640,height=480,scrollbars=yes'); return false;\">Browse</a>", ClientID, HttpUtility.JavaScriptStringEncode(dialogUrl));
            foreach (PickerEntity entity in all.Where(e => !e.IsResolved))
            {
                writer.Write(" <span class=\"ms-entity-unresolved\" style=\"text-decoration:underline;color:red\">{0}</span>", HttpUtility.HtmlEncode(entity.DisplayText));
            }
            writer.Write("</span><script type=\"text/javascript\">function EntityEditor_Add(id, key, text, multi) {"
                + " var t = document.getElementById(id + '_text'), k = document.getElementById(id + '_keys');"
                + " if (multi && t.value.replace(/\\s/g, '') != '') { t.value += '; ' + text; k.value += '\\n' + key + '\\t' + text; }"
                + " else { t.value = text; k.value = key + '\\t' + text; } }</script>");
        }
    }

    /// <summary>
    /// A search box over a choice of columns; a search fills the dialog's Results.
    /// </summary>
    public class SimpleQueryControl : Control, INamingContainer
    {
        readonly DropDownList columnList = new DropDownList();
        readonly TextBox queryBox = new TextBox();

        public PickerDialog PickerDialog { get; internal set; }

        protected DropDownList ColumnList
        {
            get { return columnList; }
        }

        protected override void CreateChildControls()
        {
            columnList.ID = "ColumnList";
            queryBox.ID = "QueryBox";
            Button search = new Button();
            search.ID = "SearchButton";
            search.Text = "Search";
            search.Click += delegate
            {
                string column = Page.Request.Form[columnList.UniqueID];
                IssueQuery(queryBox.Text, column, 0, 100);
            };
            Controls.Add(columnList);
            Controls.Add(queryBox);
            Controls.Add(search);
        }

        /// <summary>
        /// Searches the text in the column named by groupName and sets the dialog's Results;
        /// returns the number of rows.
        /// </summary>
        protected virtual int IssueQuery(string search, string groupName, int pageIndex, int pageSize)
        {
            return 0;
        }

        public virtual PickerEntity GetEntity(DataRow dr)
        {
            return null;
        }
    }

    /// <summary>
    /// The dialog's results as a table of the named columns; each row is chosen by a link.
    /// </summary>
    public class TableResultControl : Control
    {
        readonly ArrayList columnDisplayNames = new ArrayList();
        readonly ArrayList columnNames = new ArrayList();
        readonly ArrayList columnWidths = new ArrayList();

        public PickerDialog PickerDialog { get; internal set; }

        public ArrayList ColumnDisplayNames
        {
            get { return columnDisplayNames; }
        }

        public ArrayList ColumnNames
        {
            get { return columnNames; }
        }

        public ArrayList ColumnWidths
        {
            get { return columnWidths; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            DataTable results = PickerDialog.Results;
            if (results == null)
            {
                return;
            }
            writer.Write("<table class=\"ms-pickerresulttable\" id=\"{0}\"><tr><th></th>", ClientID);
            for (int i = 0; i < columnDisplayNames.Count; i++)
            {
                string width = i < columnWidths.Count ? Convert.ToString(columnWidths[i]) : "";
                writer.Write("<th{0}>{1}</th>", width.Length > 0 ? " style=\"width:" + width + "\"" : "", HttpUtility.HtmlEncode(columnDisplayNames[i]));
            }
            writer.Write("</tr>");
            foreach (DataRow row in results.Rows)
            {
                PickerEntity entity = PickerDialog.QueryControl.GetEntity(row);
                writer.Write("<tr><td><a href=\"#\" onclick=\"PickerDialog_Choose('{0}', '{1}'); return false;\">Choose</a></td>",
                    HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(entity.Key)), HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(entity.DisplayText)));
                foreach (string name in columnNames)
                {
                    writer.Write("<td>{0}</td>", HttpUtility.HtmlEncode(Convert.ToString(row[name])));
                }
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }
    }

    /// <summary>
    /// The dialog that a picker's browse link opens: its query control and result table; the
    /// request names the editor and carries its CustomProperty.
    /// </summary>
    public class PickerDialog : Control, INamingContainer
    {
        public PickerDialog(SimpleQueryControl queryControl, TableResultControl resultControl, EntityEditorWithPicker editorControl)
        {
            QueryControl = queryControl;
            ResultControl = resultControl;
            queryControl.PickerDialog = this;
            resultControl.PickerDialog = this;
        }

        public SimpleQueryControl QueryControl { get; private set; }

        public TableResultControl ResultControl { get; private set; }

        public string CustomProperty { get; set; }

        public DataTable Results { get; set; }

        protected override void OnInit(EventArgs e)
        {
            CustomProperty = Encoding.UTF8.GetString(Convert.FromBase64String(Page.Request.QueryString["CustomProperty"] ?? ""));
            QueryControl.ID = "Query";
            Controls.Add(QueryControl);
            Controls.Add(ResultControl);
            base.OnInit(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\">function PickerDialog_Choose(key, text) {{ window.opener.EntityEditor_Add('{0}', key, text, {1}); window.close(); }}</script>",
                HttpUtility.JavaScriptStringEncode(Page.Request.QueryString["EditorId"]), Page.Request.QueryString["MultiSelect"] == "True" ? "true" : "false");
            base.Render(writer);
        }
    }
}
