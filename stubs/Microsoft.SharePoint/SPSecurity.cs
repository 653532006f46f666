// Stand-in for SharePoint's elevation (Microsoft.SharePoint.SPSecurity), not the real product:
// the stand-in has no identities, so elevated code runs as it is.
namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }
}
