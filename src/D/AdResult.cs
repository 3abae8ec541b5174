using System;

namespace Music.D
{
    /// <summary>
    /// What a full-screen ad request ended with; NothingShown is zero, so flags add to it.
    /// </summary>
    [Flags]
    public enum AdResult
    {
        NothingShown = 0,
        SomethingShown = 1 << 0,
        AdShownOrSubscribed = 1 << 1,
        MoreThanTimeLimitButNotLoaded = 1 << 2,
    }
}
