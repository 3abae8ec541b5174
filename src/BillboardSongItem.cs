using System;

namespace Music
{
    /// <summary>
    /// One entry of a chart blob, deserialized from XML; Rank orders the chart, 1 first.
    /// </summary>
    public class BillboardSongItem : ChartSongItemBase
    {
        public int Rank { get; set; }
        public override string Name { get; set; }
        public override string Artist { get; set; }
        public override string CoverArtUri { get; set; }

        /// <summary>
        /// Identity is name and artist ignoring case, so that Equals and GetHashCode agree.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Artist ?? string.Empty);
        }

        public override bool Equals(object obj)
        {
            return obj is BillboardSongItem other && Equals(other);
        }

        public override bool Equals(ChartSongItemBase other)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(Name, other.Name) && StringComparer.OrdinalIgnoreCase.Equals(Artist, other.Artist);
        }

        /// <summary>
        /// other is assumed to be of this type; the cast throws for any other chart item.
        /// </summary>
        public override int CompareTo(ChartSongItemBase other)
        {
            return Rank.CompareTo(((BillboardSongItem)other).Rank);
        }
    }
}
