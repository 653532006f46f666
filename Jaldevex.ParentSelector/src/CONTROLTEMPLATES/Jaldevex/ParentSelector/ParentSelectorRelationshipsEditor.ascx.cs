/*
 * Code-behind for the relationships editor user control. It adds no behavior to
 * CommonLookupRelationshipsEditor and only declares protected fields for controls placed in the
 * markup.
 */
using Microsoft.SharePoint;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Jaldevex.ParentSelector;
using Jaldevex.ParentSelectorCommon;

namespace Jaldevex.ParentSelector.CONTROLTEMPLATES.Jaldevex.ParentSelector
{
    public class ParentSelectorRelationshipsEditor : global::Jaldevex.ParentSelectorCommon.CommonLookupRelationshipsEditor
    {
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral1;
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral2;
        /// <summary>
        /// ASP.NET fills these protected fields with the markup's controls whose IDs match the
        /// field names, so renaming a field or a control ID breaks that link.
        /// </summary>
        protected global::System.Web.UI.UserControl inputFormRelationships;
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral3;
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral4;
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral5;
        protected global::Microsoft.SharePoint.WebControls.EncodedLiteral EncodedLiteral6;
    }
}
