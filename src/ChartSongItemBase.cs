using System;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// A chart entry: a song to look up by name, not one that can be played as is.
    /// </summary>
    public abstract class ChartSongItemBase : NotifyPropertyChangedBase, IEquatable<ChartSongItemBase>, IComparable<ChartSongItemBase>
    {
        [XmlIgnore]
        public abstract string Name { get; set; }
        [XmlIgnore]
        public abstract string Artist { get; set; }
        [XmlIgnore]
        public abstract string CoverArtUri { get; set; }

        public abstract bool Equals(ChartSongItemBase other);
        public abstract int CompareTo(ChartSongItemBase other);

        /// <summary>
        /// The search query for the entry, e.g. "Song Artist"; Trim drops the space when the artist
        /// is empty.
        /// </summary>
        public string GetSearchTag()
        {
            return (Name + " " + Artist).Trim();
        }
    }
}
