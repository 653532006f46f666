// Stand-in for SharePoint's item-form controls (Microsoft.SharePoint.WebControls.FieldMetadata,
// BaseFieldControl, TextField, LookupField, SPHtmlSelect), not the real product: plain WebForms
// controls. A field control takes its list and item from SPContext, holds a value, validates it
// and shows its error message under itself.
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode
    {
        Invalid, Display, Edit, New
    }

    public class FieldMetadata : Control, INamingContainer
    {
        public string FieldName { get; set; }

        public SPControlMode ControlMode { get; set; }

        public SPList List
        {
            get { return SPContext.Current.List; }
        }

        /// <summary>
        /// The item of the form, or null on a new form.
        /// </summary>
        public SPListItem ListItem
        {
            get { return SPContext.Current.ListItem; }
        }

        public SPField Field
        {
            get { return List.Fields.GetFieldByInternalName(FieldName); }
        }
    }

    public class BaseFieldControl : FieldMetadata
    {
        public BaseFieldControl()
        {
            IsValid = true;
        }

        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The value of the control; by default the item's stored value.
        /// </summary>
        public virtual object Value
        {
            get { return ItemFieldValue; }
            set { }
        }

        /// <summary>
        /// The item's stored value; on a new form, the column's default value, read as the item
        /// would read it once stored (a lookup's default item id as that item's lookup value).
        /// </summary>
        public object ItemFieldValue
        {
            get
            {
                if (ListItem != null)
                {
                    return ListItem[FieldName];
                }
                if (ControlMode != SPControlMode.New || string.IsNullOrEmpty(Field.DefaultValue))
                {
                    return null;
                }
                SPListItem draft = List.Items.Add();
                draft[FieldName] = Field.DefaultValue;
                return draft[FieldName];
            }
        }

        /// <summary>
        /// The children are made at once, so they take part in the postback as the form's own.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        /// <summary>
        /// A required column refuses an empty value.
        /// </summary>
        public virtual void Validate()
        {
            IsValid = true;
            object value = Value;
            if (ControlMode != SPControlMode.Display && Field.Required && (value == null || value.ToString().Length == 0))
            {
                IsValid = false;
                ErrorMessage = "You can't leave this blank.";
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!IsValid)
            {
                writer.Write("<br/><span class=\"ms-formvalidation\">" + HttpUtility.HtmlEncode(ErrorMessage) + "</span>");
            }
        }
    }

    /// <summary>
    /// A text box, or the text on a display form.
    /// </summary>
    public class TextField : BaseFieldControl
    {
        TextBox textBox;

        protected override void CreateChildControls()
        {
            if (ControlMode == SPControlMode.Display)
            {
                Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(Convert.ToString(ItemFieldValue))));
                return;
            }
            textBox = new TextBox();
            textBox.ID = "TextField";
            textBox.Text = Convert.ToString(ItemFieldValue);
            Controls.Add(textBox);
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                return textBox == null ? ItemFieldValue : textBox.Text;
            }
            set
            {
                EnsureChildControls();
                textBox.Text = Convert.ToString(value);
            }
        }
    }

    /// <summary>
    /// The control of a standard lookup: a drop-down of the looked-up list's items, or a list box
    /// when the column takes several; their texts on a display form.
    /// </summary>
    public class LookupField : BaseFieldControl
    {
        ListControl list;

        protected override void CreateChildControls()
        {
            SPFieldLookup lookup = (SPFieldLookup)Field;
            SPFieldLookupValueCollection current = ItemFieldValue as SPFieldLookupValueCollection ?? new SPFieldLookupValueCollection();
            if (ItemFieldValue is SPFieldLookupValue)
            {
                current.Add((SPFieldLookupValue)ItemFieldValue);
            }
            if (ControlMode == SPControlMode.Display)
            {
                Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(string.Join("; ", current.Select(v => v.LookupValue).ToArray()))));
                return;
            }
            if (lookup.AllowMultipleValues)
            {
                ListBox listBox = new ListBox();
                listBox.SelectionMode = ListSelectionMode.Multiple;
                list = listBox;
            }
            else
            {
                list = new DropDownList();
                list.Items.Add(new ListItem("(None)", ""));
            }
            list.ID = "Lookup";
            SPList target = lookup.ParentList.ParentWeb.Lists[new Guid(lookup.LookupList)];
            foreach (SPListItem item in target.Items)
            {
                ListItem option = new ListItem(Convert.ToString(item[lookup.LookupField]), item.ID.ToString());
                option.Selected = current.Any(v => v.LookupId == item.ID);
                list.Items.Add(option);
            }
            Controls.Add(list);
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                if (list == null)
                {
                    return ItemFieldValue;
                }
                SPFieldLookupValueCollection values = new SPFieldLookupValueCollection();
                values.AddRange(list.Items.Cast<ListItem>().Where(i => i.Selected && i.Value.Length > 0).Select(i => new SPFieldLookupValue(int.Parse(i.Value), i.Text)));
                if (((SPFieldLookup)Field).AllowMultipleValues)
                {
                    return values;
                }
                return values.Count == 0 ? null : values[0];
            }
        }
    }

    public class SPHtmlSelect : HtmlSelect
    {
        public int Width
        {
            set { Style["width"] = value + "px"; }
        }

        public int Height
        {
            set { Style["height"] = value + "px"; }
        }
    }
}
