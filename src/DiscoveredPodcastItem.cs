/*
 * Wraps one ItunesItem record as a podcast so it can sit in ordered, observable lists and be added
 * to the podcast collection. Every metadata property reads straight through to Data, turning null
 * strings into empty ones. Their setters discard the value and XmlIgnore keeps them out of XML, so
 * only Data and OrderingKey carry state. OrderingKey, drawn from OrderingAware, alone decides sort
 * order through CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// To ensure consistency, use <see cref="ResetOrderingKey"/> and <see cref="OnItemMoved(int, IList{DiscoveredPodcastItem})"/>
    /// to update <see cref="DiscoveredPodcastItem.OrderingKey"/> of an item.
    /// </summary>
    [ShortName("p")]
    public class DiscoveredPodcastItem : PodcastItem, IComparable<DiscoveredPodcastItem>, IOrderingAware<DiscoveredPodcastItem>
    {
        /// <summary>
        /// Must be set before any overridden metadata property is read, since each getter
        /// dereferences it.
        /// </summary>
        public ItunesItem Data { get; set; }

        /// <summary>
        /// Sort position among discovered items; compared directly by CompareTo.
        /// </summary>
        public long OrderingKey { get; set; }

        [XmlIgnore]
        public override string FeedUrl
        {
            // Returned as stored, with no empty-string substitution, unlike the other string
            // properties.
            get { return Data.feedUrl; }
            set { }
        }

        [XmlIgnore]
        public override string Name
        {
            get { return Data.collectionName ?? string.Empty; }
            set { }
        }

        [XmlIgnore]
        public override string Artist
        {
            get { return Data.artistName ?? string.Empty; }
            set { }
        }

        [XmlIgnore]
        public override string CoverArtUri
        {
            get { return Data.artworkUrl100 ?? string.Empty; }
            set { }
        }

        [XmlIgnore]
        public override string CoverArtUriLarge
        {
            // Always empty whatever Data holds.
            get { return string.Empty; }
            set { }
        }

        [XmlIgnore]
        public override string PrimaryGenreName
        {
            get { return Data.primaryGenreName ?? string.Empty; }
            set { }
        }

        [XmlIgnore]
        public override int TrackCount
        {
            get { return Data.trackCount; }
            set { }
        }

        [XmlIgnore]
        public override long PubDateUtcTicks
        {
            // Parses the release date text as an internet date and returns its UTC ticks, so the
            // value is recomputed on every read.
            get { return DateTimeFormatHelper.ParseInternetDateTime(Data.releaseDate).UtcTicks; }
            set { }
        }

        /// <summary>
        /// Gives each new item the next key from OrderingAware, so items created later sort after
        /// earlier ones.
        /// </summary>
        public static DiscoveredPodcastItem Create(ItunesItem data)
        {
            return new DiscoveredPodcastItem
            {
                Data = data,
                OrderingKey = OrderingAware.GetNextOrderingKey()
            };
        }

        public void ResetOrderingKey()
        {
            OrderingKey = OrderingAware.GetNextOrderingKey();
        }

        /// <summary>
        /// Orders purely by OrderingKey; other must not be null because its key is read directly.
        /// </summary>
        public int CompareTo(DiscoveredPodcastItem other)
        {
            return OrderingKey.CompareTo(other.OrderingKey);
        }

        /// <summary>
        /// Delegates to OrderingAware, which derives a new key from the item's new position within
        /// items.
        /// </summary>
        public void OnItemMoved(int newPosition, IList<DiscoveredPodcastItem> items)
        {
            OrderingAware.UpdateOrderingKey(this, newPosition, items);
        }

        /// <summary>
        /// Adds this item to the podcast store's collection, passing the optional subscribe flag
        /// through unchanged.
        /// </summary>
        public override ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe)
        {
            return PodcastData.Store.Instance.AddToCollection_NoSaveNoSync(this, subscribe);
        }
    }
}
