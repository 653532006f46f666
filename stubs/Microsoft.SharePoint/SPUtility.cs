// Stand-in for SharePoint's utilities (Microsoft.SharePoint.Utilities.SPUtility), not the real
// product: the one rule that the product asks of it.
namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// A lookup column can be a relationship unless it is a dependent lookup.
        /// </summary>
        public static bool DoesFieldSupportIsRelationship(SPField field)
        {
            SPFieldLookup lookup = field as SPFieldLookup;
            return lookup != null && !lookup.IsDependentLookup;
        }
    }
}
