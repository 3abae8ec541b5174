/*
 * Combinable show flags; None is zero, and all three set together equal 7.
 */
using System;

namespace Music
{
    [Flags]
    public enum YouTubeShowOptions
    {
        None = 0,
        OnPlay_ShowPermissionOrPromotionalToast = 1,
        FromUser_LaunchActivityIfFailed = 2,
        FromAutoResume_DoNotShowFloating = 4
    }
}
