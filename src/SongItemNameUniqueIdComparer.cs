using System;
using System.Collections.Generic;

namespace Music
{
    /// <summary>
    /// Orders songs by name ignoring case in the current culture, then by UniqueId, so two songs
    /// with the same name still keep a stable order.
    /// </summary>
    public sealed class SongItemNameUniqueIdComparer : IComparer<SongItem>
    {
        public static readonly SongItemNameUniqueIdComparer Instance = new SongItemNameUniqueIdComparer();

        public int Compare(SongItem x, SongItem y)
        {
            int result = StringComparer.CurrentCultureIgnoreCase.Compare(x.Name, y.Name);
            return result != 0 ? result : StringComparer.OrdinalIgnoreCase.Compare(x.UniqueId, y.UniqueId);
        }
    }
}
