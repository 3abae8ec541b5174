/*
 * Combinable save flags; Normal is zero, and DoNotSave | DoNotSync equals 3.
 */
using System;

namespace Music
{
    [Flags]
    public enum SaveOption
    {
        Normal = 0,
        DoNotSave = 1,
        DoNotSync = 2,
        DoNotRegisterUnsyncedSong = 4,
        DoNotCreateUndo = 8,
        RegisterLastAdded = 16
    }
}
