/*
 * Extends lookup form validation with a hierarchy check: outside display mode, once base
 * validation passes, a positive parent id is tested by HasChildOrLookupToSelf and, on a hit, the
 * control becomes invalid with a localized message.
 */
using Jaldevex.ParentSelector.Resources;
using Jaldevex.ParentSelectorCommon;
using Microsoft.SharePoint.WebControls;
using System;

namespace Jaldevex.ParentSelector
{
    public class ParentSelectorFieldControl: CommonLookupFieldControl
    {
        public override void Validate()
        {
            if (this.ControlMode != SPControlMode.Display)
            {
                base.Validate();

                //
                // Hierarchical data integrity validation
                //
                int pId;
                // The value is parsed from its string form, so a null, non-numeric, zero or
                // negative id skips the check and base validation alone decides.
                if (base.IsValid
                    && ((ParentSelectorField)base.Field).ValidateHierarchicalIntegrity
                    && null != this.Value
                    && Int32.TryParse(this.Value.ToString(), out pId)
                    && 0 < pId
                    )
                {
                    if (ParentSelectorField.HasChildOrLookupToSelf(pId, base.ListItem, (ParentSelectorField)base.Field, base.List))
                    {
                        base.ErrorMessage = Jaldevex_ParentSelector.txt_ValidateHierarchicalIntegrity_Message;
                        base.IsValid = false;
                    }
                }
            }
        }
    }
}
