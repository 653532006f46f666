// Stand-in for SharePoint's own texts (Microsoft.SharePoint.SPResource), not the real product: a
// small table of the host's strings that the product asks for.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public static class SPResource
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "multipages_gip_add", "Add >" },
            { "multipages_gip_remove", "< Remove" },
            { "InvalidQueryString", "The query string parameter {0} is missing or not valid." },
            { "lstsetng_settings", "List Settings" },
        };

        public static string GetString(string name, params object[] values)
        {
            string text;
            return strings.TryGetValue(name, out text) ? string.Format(text, values) : name;
        }
    }
}
