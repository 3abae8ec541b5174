using System.Collections.Generic;

namespace Music
{
    /// <summary>
    /// Orders by OrderingKey from high to low, so the item added last comes first.
    /// </summary>
    public sealed class ReverseOrderingKeyComparer : IComparer<PlaylistSongItem>
    {
        public static readonly ReverseOrderingKeyComparer Instance = new ReverseOrderingKeyComparer();

        public int Compare(PlaylistSongItem x, PlaylistSongItem y)
        {
            return y.OrderingKey.CompareTo(x.OrderingKey);
        }
    }
}
