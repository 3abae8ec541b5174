/*
 * Represents one podcast episode inside a collection podcast, built from parsed episode data and
 * its owning podcast. Create fills the feed URL and any missing author or cover image from the
 * owner before wrapping the data. Two items are equal when both feed URL and unique id match,
 * ignoring case. Sorting puts the newest publication date first and then orders by name.
 */
using System;

namespace Music
{
    public class CollectionPodcastSongItem : SongItem, IEquatable<CollectionPodcastSongItem>, IComparable<CollectionPodcastSongItem>
    {
        public override string PodcastFeedUrl { get; set; }
        /// <summary>
        /// The cast throws InvalidCastException if SongItemImpl is not a PodcastSongItemImpl, and
        /// CompareTo depends on the same cast.
        /// </summary>
        public DateTimeOffset PubDate => ((PodcastSongItemImpl)SongItemImpl).PubDate;
        public static CollectionPodcastSongItem Create(PodcastSong data, CollectionPodcastItem owner)
        {
            // Create changes the passed data object itself, so the caller's instance also gets the
            // owner's feed URL, author and image.
            data.FeedUrl = owner.FeedUrl;
            if (string.IsNullOrWhiteSpace(data.itunesauthor))
                data.itunesauthor = owner.Artist;
            if (string.IsNullOrWhiteSpace(data.itunesimage?.href))
                data.itunesimage = new itunesImage { href = owner.CoverArtUriLarge };
            return new CollectionPodcastSongItem
            {
                Data = data,
                PodcastFeedUrl = owner.FeedUrl,
            };
        }

        public override int GetHashCode()
        {
            // Only UniqueId is hashed, and Equals also requires equal UniqueId ignoring case, so
            // any two equal items get the same hash.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(UniqueId);
        }

        public override bool Equals(object obj)
        {
            if (obj is not CollectionPodcastSongItem other) return false;

            return Equals(other);
        }

        public bool Equals(CollectionPodcastSongItem other)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(PodcastFeedUrl, other.PodcastFeedUrl)
                && StringComparer.OrdinalIgnoreCase.Equals(UniqueId, other.UniqueId);

        }

        public int CompareTo(CollectionPodcastSongItem other)
        {
            var myPodcastSongImpl = (PodcastSongItemImpl)SongItemImpl;
            var theirPodcastSongImpl = (PodcastSongItemImpl)other.SongItemImpl;
            // The minus sign reverses the date order, so an episode from March sorts before one
            // from January. Equal dates fall back to a case-insensitive name comparison.
            int result = -myPodcastSongImpl.PubDate.CompareTo(theirPodcastSongImpl.PubDate);
            if (result == 0)
            {
                result = StringComparer.CurrentCultureIgnoreCase.Compare(Name, other.Name);
            }

            return result;
        }
    }
}
