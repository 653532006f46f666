// Stand-in for SharePoint's item-form controls (Microsoft.SharePoint.WebControls.FieldMetadata,
// BaseFieldControl, TextField, SPHtmlSelect), not the real product: plain WebForms controls. A
// field control takes its list and item from SPContext, holds a value, validates it and shows
// its error message under itself.
using System;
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

        public object ItemFieldValue
        {
            get { return ListItem == null ? null : ListItem[FieldName]; }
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
