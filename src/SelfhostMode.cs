/*
 * Combinable mode flags; Debug | Root equals 3, while Off is zero.
 */
using System;

namespace Music
{
    [Flags]
    public enum SelfhostMode
    {
        Off = 0,

        Debug = 1,

        Root = 2
    }
}
