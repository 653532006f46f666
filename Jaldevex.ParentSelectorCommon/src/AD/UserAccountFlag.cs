using System;

namespace Jaldevex.ParentSelectorCommon.AD
{
    /// <summary>
    /// Flags of a directory account's userAccountControl and its computed counterpart.
    /// </summary>
    [Flags]
    public enum UserAccountFlag
    {
        NONE = 0,
        ACCOUNTDISABLE = 0x2,
        PASSWORD_EXPIRED = 0x800000
    }
}
