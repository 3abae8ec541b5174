/*
 * Turns any song item into a collection entry whose identity is its UniqueId, compared ordinally
 * ignoring case. Every equality overload and the hash code follow that one rule, while ordering is
 * left to a shared comparer.
 */
using System;

namespace Music
{
    public sealed class CollectionSongItem : SongItem, IEquatable<SongItem>, IComparable<SongItem>, IEquatable<CollectionSongItem>, IComparable<CollectionSongItem>
    {
        public override string PodcastFeedUrl { get; set; } = string.Empty;

        public static CollectionSongItem Create(SongItem other)
        {
            // An input that already is a collection item comes back as the same instance, so no
            // copy is made.
            if (other is not CollectionSongItem item)
            {
                item = new CollectionSongItem();
                item.CopyFrom(other);
            }
            return item;
        }

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(UniqueId);

        public override bool Equals(object obj) => obj is SongItem other && Equals(other);

        public bool Equals(CollectionSongItem other) => Equals((SongItem)other);

        public int CompareTo(CollectionSongItem other) => CompareTo((SongItem)other);

        public bool Equals(SongItem other) => StringComparer.OrdinalIgnoreCase.Equals(UniqueId, other.UniqueId);

        public int CompareTo(SongItem other) => SongItemNameUniqueIdComparer.Instance.Compare(this, other);
    }
}
