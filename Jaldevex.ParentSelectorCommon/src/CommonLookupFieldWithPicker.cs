/*
 * Edits a lookup column's value on item forms through an entity picker and shows its text on
 * display forms. CreateChildControls first turns the stored value into a collection. It then
 * either renders the encoded texts, or builds _editor with the column's picker data serialised as
 * its custom property and the current values as resolved entities. Value and Validate read _editor
 * back; where it was never built, as in display mode, Value returns the stored value unchanged and
 * Validate keeps the base result.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// A picker whose browse link opens the search dialog of the lookup list. The value is an
    /// <see cref="SPFieldLookupValue"/>, or a collection when the column takes several.
    /// </summary>
    public class CommonLookupFieldWithPicker : BaseFieldControl
    {
        /// <summary>
        /// Null in display mode; Value and Validate check for that before using it.
        /// </summary>
        private CommonLookupEntityEditor _editor;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate
            {
                // A single value is wrapped in a collection, and any other value, including null,
                // gives an empty one, so both modes handle one shape.
                SPFieldLookupValueCollection current = new SPFieldLookupValueCollection();
                if (ItemFieldValue is SPFieldLookupValueCollection)
                {
                    current = (SPFieldLookupValueCollection)ItemFieldValue;
                }
                else if (ItemFieldValue is SPFieldLookupValue)
                {
                    current.Add((SPFieldLookupValue)ItemFieldValue);
                }
                if (ControlMode == SPControlMode.Display)
                {
                    // Texts are joined with "; " and HTML-encoded; for example, A and B<1> render
                    // as "A; B&lt;1&gt;".
                    Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(string.Join("; ", current.Select(v => v.LookupValue).ToArray()))));
                    return;
                }
                CommonLookupField lookupField = (CommonLookupField)Field;
                _editor = new CommonLookupEntityEditor();
                _editor.ID = "Picker";
                // A single-value column allows only one entity.
                _editor.MultiSelect = lookupField.AllowMultipleValues;
                // The picker dialog reads the list, shown columns, row limit and filters back from
                // this serialised data.
                _editor.CustomProperty = XMLSerializer.Serialize(lookupField.ToPickerData(), typeof(CommonLookupPickerData));
                ArrayList entities = new ArrayList();
                foreach (SPFieldLookupValue value in current)
                {
                    PickerEntity entity = new PickerEntity();
                    // Keys are item ids written in invariant culture, which Value parses back with
                    // the same culture.
                    entity.Key = value.LookupId.ToString(CultureInfo.InvariantCulture);
                    entity.DisplayText = value.LookupValue;
                    entity.IsResolved = true;
                    entities.Add(entity);
                }
                _editor.UpdateEntities(entities);
                Controls.Add(_editor);
            });
        }

        /// <summary>
        /// The resolved entries as lookup values.
        /// </summary>
        public override object Value
        {
            get
            {
                // Makes sure _editor has been built even when Value is read before the control
                // tree exists.
                EnsureChildControls();
                if (_editor == null)
                {
                    return ItemFieldValue;
                }
                SPFieldLookupValueCollection values = new SPFieldLookupValueCollection();
                foreach (PickerEntity entity in _editor.ResolvedEntities)
                {
                    // int.Parse throws FormatException on a key that is not a number.
                    values.Add(new SPFieldLookupValue(int.Parse(entity.Key, CultureInfo.InvariantCulture), entity.DisplayText));
                }
                if (((CommonLookupField)Field).AllowMultipleValues)
                {
                    return values;
                }
                // A single-value column gets the first entry, or null when none is resolved, so
                // clearing the picker stores an empty value.
                return values.Count == 0 ? null : values[0];
            }
        }

        /// <summary>
        /// Besides a required value, every entry must name one item.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            // The editor is checked only after the base checks pass, and its message replaces the
            // base one.
            if (IsValid && _editor != null)
            {
                _editor.Validate();
                if (!_editor.IsValid)
                {
                    IsValid = false;
                    ErrorMessage = _editor.ErrorMessage;
                }
            }
        }
    }
}
