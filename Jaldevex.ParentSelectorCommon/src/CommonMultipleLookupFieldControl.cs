/*
 * Edits a multi-value lookup through a two-list item picker and shows the chosen texts on display
 * forms. CreateChildControls offers every item that the column's GetOfferedItems returns and then
 * marks the stored values as selected. Value rebuilds a lookup value collection from the picker's
 * selected ids.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// The two-list picker of the lookup list's items; the chosen items' texts on a display
    /// form. The value is an <see cref="SPFieldLookupValueCollection"/>.
    /// </summary>
    public class CommonMultipleLookupFieldControl : BaseFieldControl
    {
        private CommonGroupedItemPicker _picker;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate
            {
                // A stored value that is not a collection, including null, gives an empty
                // selection.
                SPFieldLookupValueCollection current = ItemFieldValue as SPFieldLookupValueCollection ?? new SPFieldLookupValueCollection();
                if (ControlMode == SPControlMode.Display)
                {
                    Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(string.Join("; ", current.Select(v => v.LookupValue).ToArray()))));
                    return;
                }
                CommonLookupField lookupField = (CommonLookupField)Field;
                _picker = new CommonGroupedItemPicker();
                _picker.ID = "Picker";
                Controls.Add(_picker);
                lookupField.GetOfferedItems(delegate(string id, string text)
                {
                    _picker.AddChoice(id, text, "", "");
                });
                foreach (SPFieldLookupValue value in current)
                {
                    // Ids are written in invariant culture to match the keys that Value parses.
                    _picker.AddSelectedItem(value.LookupId.ToString(CultureInfo.InvariantCulture), value.LookupValue);
                }
            });
        }

        public override object Value
        {
            get
            {
                EnsureChildControls();
                if (_picker == null)
                {
                    return ItemFieldValue;
                }
                SPFieldLookupValueCollection values = new SPFieldLookupValueCollection();
                // The text comes from the picker's own entry for that id, and an id without an
                // entry gets an empty text; for example, id 7 is saved as 7 with no text.
                // int.Parse throws on an id that is not a number.
                foreach (string id in _picker.SelectedIds)
                {
                    CommonPickerItem item = _picker.FindByKey(id);
                    values.Add(new SPFieldLookupValue(int.Parse(id, CultureInfo.InvariantCulture), item == null ? "" : item.Name));
                }
                // The result is always a collection, empty when nothing is selected; it is never a
                // single value or null.
                return values;
            }
        }
    }
}
