/*
 * Combinable reload flags; None means no flag, and ForceReloadFromSource | PopulateSongs has value
 * 10.
 */
using System;

namespace Music
{
    [Flags]
    public enum ReloadOption
    { 
        None = 0,

        DoNotReloadFromDiskIfNotExpired = 1,

        ForceReloadFromSource = 2,

        ForceReloadFromSourceIfMoreThanShortDuration = 4,

        PopulateSongs = 8
    }
}
