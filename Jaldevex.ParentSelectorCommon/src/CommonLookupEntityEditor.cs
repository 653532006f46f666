/*
 * Resolves text typed into a lookup picker to an item of the lookup list. The web, list and
 * display column come from picker data that is serialized into the editor's custom property, and
 * that data also adds its own filters to the query. Text resolves only when exactly one item
 * matches it.
 */
using System;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// The picker of a lookup column: typed text is resolved to the one item of the lookup list
    /// whose display column it is, among the items the picker data lets through.
    /// </summary>
    public class CommonLookupEntityEditor : EntityEditorWithPicker
    {
        public CommonLookupEntityEditor()
        {
            PickerDialogType = typeof(CommonLookupPickerDialog);
        }

        /// <summary>
        /// An empty property gives default picker data instead of being deserialized.
        /// </summary>
        public static CommonLookupPickerData GetCustomProperty(string customProperty)
        {
            if (string.IsNullOrEmpty(customProperty))
            {
                return new CommonLookupPickerData();
            }
            return (CommonLookupPickerData)XMLSerializer.Deserialize(customProperty, typeof(CommonLookupPickerData));
        }

        public override PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            // Starts as the unresolved input, so the input is what comes back unless the lookup
            // assigns a resolved entity.
            PickerEntity result = needsValidation;
            TryCatch.Run(delegate
            {
                CommonLookupPickerData pickerData = GetCustomProperty(CustomProperty);
                result = CommonLookupField.OpenLookupWebWithParams<PickerEntity>(pickerData, delegate(SPWeb web, SPList list, SPField field, object param)
                {
                    SPQuery query = new SPQuery();
                    // The query asks for items whose display column equals the typed text, joined
                    // by And with the picker data's filter conditions.
                    string operand = QueryBuilder.BuildQueryOperand(field, needsValidation.DisplayText, QueryBuilder.ArithmeticOperator.Eq);
                    QueryBuilder.AppendQueryOperandToQuery(query, operand, QueryBuilder.ArithmeticOperator.And);
                    pickerData.AppendFilterConditions(query, list);
                    SPListItemCollection items = list.GetItems(query);
                    // Both no match and several matches leave the text unresolved; two items
                    // titled "Alpha" would not resolve "Alpha".
                    if (items.Count != 1)
                    {
                        return needsValidation;
                    }
                    PickerEntity entity = new PickerEntity();
                    // The key is the item ID in invariant digits, and the display text is
                    // rewritten from the item as stored.
                    entity.Key = items[0].ID.ToString(CultureInfo.InvariantCulture);
                    entity.DisplayText = Convert.ToString(items[0][field.InternalName], CultureInfo.InvariantCulture);
                    entity.IsResolved = true;
                    return entity;
                }, null);
            });
            return result;
        }
    }
}
