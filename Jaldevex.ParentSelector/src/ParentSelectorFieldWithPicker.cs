/*
 * Applies the hierarchy check to the picker-based lookup control: after base validation succeeds
 * outside display mode, the selected parent id is tested by HasChildOrLookupToSelf, and a hit
 * marks the control invalid.
 */
using Jaldevex.ParentSelector.Resources;
using Jaldevex.ParentSelectorCommon;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace Jaldevex.ParentSelector
{
    public class ParentSelectorFieldWithPicker: CommonLookupFieldWithPicker
    {
        public override void Validate()
        {
            if (this.ControlMode != SPControlMode.Display)
            {
                base.Validate();

                //
                // Hierarchical data integrity validation
                //
                if (base.IsValid)
                {
                    ParentSelectorField field = (ParentSelectorField)this.Field;
                    // Multi-value fields are skipped, since only a single parent id is checked
                    // here.
                    if (!field.AllowMultipleValues && field.ValidateHierarchicalIntegrity)
                    {
                        // A Value that is not an SPFieldLookupValue casts to null and skips the
                        // check, as does an id of zero or less.
                        SPFieldLookupValue value = this.Value as SPFieldLookupValue;
                        if (null != value && 0 < value.LookupId)
                        {
                            if (ParentSelectorField.HasChildOrLookupToSelf(value.LookupId, base.ListItem, field, base.List))
                            {
                                base.ErrorMessage = Jaldevex_ParentSelector.txt_ValidateHierarchicalIntegrity_Message;
                                base.IsValid = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
