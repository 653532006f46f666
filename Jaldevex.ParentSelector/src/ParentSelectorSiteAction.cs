/*
 * Reuses the common lookup site action here without adding behavior.
 */
namespace Jaldevex.ParentSelector
{
    public class ParentSelectorSiteAction  : Jaldevex.ParentSelectorCommon.CommonLookupSiteAction
   {
        public ParentSelectorSiteAction():base(){}
   }
}
