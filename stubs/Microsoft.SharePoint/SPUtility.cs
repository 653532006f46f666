// Stand-in for SharePoint's utilities (Microsoft.SharePoint.Utilities.SPUtility, SPHttpUtility),
// not the real product: the rule and the encoding that the product asks of them.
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

    public static class SPHttpUtility
    {
        /// <summary>
        /// A value as a query string value: a Guid in braces, URL-encoded.
        /// </summary>
        public static string UrlKeyValueEncode(object keyOrValueToEncode)
        {
            object value = keyOrValueToEncode is System.Guid ? ((System.Guid)keyOrValueToEncode).ToString("B") : keyOrValueToEncode;
            return System.Web.HttpUtility.UrlEncode(System.Convert.ToString(value));
        }
    }
}
