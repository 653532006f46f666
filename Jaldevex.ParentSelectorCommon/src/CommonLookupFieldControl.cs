/*
 * Edits a single-value lookup column as a drop-down of the items the column offers, with an empty
 * first choice. On a display form it shows only the encoded text of the stored value and builds no
 * drop-down, so there is no edit link. The Value property reads the drop-down when it exists and
 * passes the stored value through otherwise.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// A drop-down of the lookup list's items with an empty choice and the edit link; the
    /// chosen item's text on a display form. The value is the chosen item's ID.
    /// </summary>
    public class CommonLookupFieldControl : BaseFieldControl
    {
        private DropDownList _dropDown;
        private EditLinkImpl _editLink;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate
            {
                // Null when the stored value is empty or not a lookup value; both cases show as
                // empty text or the empty choice.
                SPFieldLookupValue current = ItemFieldValue as SPFieldLookupValue;
                if (ControlMode == SPControlMode.Display)
                {
                    Controls.Add(new LiteralControl(current == null ? "" : HttpUtility.HtmlEncode(current.LookupValue)));
                    return;
                }
                CommonLookupField lookupField = (CommonLookupField)Field;
                _dropDown = new DropDownList();
                _dropDown.ID = "Lookup";
                // The empty value of this choice is what makes Value return null.
                _dropDown.Items.Add(new ListItem("(None)", ""));
                lookupField.GetOfferedItems(delegate(string id, string text)
                {
                    _dropDown.Items.Add(new ListItem(text, id));
                });
                // An item that the column no longer offers is not selected, so the drop-down stays
                // on the empty choice and Value returns null for it.
                if (current != null && _dropDown.Items.FindByValue(current.LookupId.ToString(CultureInfo.InvariantCulture)) != null)
                {
                    _dropDown.SelectedValue = current.LookupId.ToString(CultureInfo.InvariantCulture);
                }
                Controls.Add(_dropDown);
                _editLink = new EditLinkImpl(this, _dropDown, null);
            });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(delegate
            {
                // Null on a display form, where no edit link is made.
                if (_editLink != null)
                {
                    _editLink.OnPreRender();
                }
            });
        }

        /// <summary>
        /// The chosen item's ID, or null for the empty choice.
        /// </summary>
        public override object Value
        {
            get
            {
                EnsureChildControls();
                // With no drop-down the stored value is returned unchanged.
                if (_dropDown == null)
                {
                    return ItemFieldValue;
                }
                // A selected value of "12" gives the integer 12.
                return _dropDown.SelectedValue.Length == 0 ? null : (object)int.Parse(_dropDown.SelectedValue, CultureInfo.InvariantCulture);
            }
        }
    }
}
