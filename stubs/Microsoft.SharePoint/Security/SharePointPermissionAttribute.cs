// Stand-in for SharePoint's code access permission attribute
// (Microsoft.SharePoint.Security.SharePointPermissionAttribute), not the real product: Mono runs
// no code access security, so the attribute only marks the member.
using System;
using System.Security.Permissions;

namespace Microsoft.SharePoint.Security
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SharePointPermissionAttribute : Attribute
    {
        public SharePointPermissionAttribute(SecurityAction action)
        {
            Action = action;
        }

        public SecurityAction Action { get; private set; }

        public bool ObjectModel { get; set; }
    }
}
