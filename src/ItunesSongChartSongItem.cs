/*
 * A chart song backed by one iTunes chart entry. Name, artist and cover art are read-only views of
 * the entry's labels: their setters throw, and XmlIgnore keeps them out of serialization. Data and
 * OrderingKey are the stored state. Equality and hashing use the entry's id attribute, ignoring
 * case. CompareTo instead orders by the key assigned in Create, so two items that are equal can
 * still compare as different.
 */
using System.Linq;
using System.Xml.Serialization;

namespace Music
{
    public class ItunesSongChartSongItem : ChartSongItemBase
    {
        public ItunesChartItem Data { get; set; }
        public long OrderingKey { get; set; }

        [XmlIgnore]
        public override string Name
        {
            get
            {
                return Data.imname?.label ?? string.Empty;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        [XmlIgnore]
        public override string Artist
        {
            get
            {
                return Data.imartist?.label ?? string.Empty;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        [XmlIgnore]
        public override string CoverArtUri
        {
            get
            {
                // Takes the label of the last image listed. A null or empty list gives an empty
                // string.
                return Data.imimage?.Select(k => k.label).LastOrDefault() ?? string.Empty;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public static ItunesSongChartSongItem Create(ItunesChartItem data)
        {
            var result = new ItunesSongChartSongItem
            {
                Data = data,
                OrderingKey = OrderingAware.GetNextOrderingKey(),
            };
            return result;
        }

        public override int GetHashCode()
        {
            // Hashing uses the same case-insensitive comparison on the same id as Equals, so ids
            // differing only in letter case agree in both.
            return System.StringComparer.OrdinalIgnoreCase.GetHashCode(Data.id?.attributes?.id);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ItunesSongChartSongItem;
            return other != null && Equals(other);
        }

        public override bool Equals(ChartSongItemBase other)
        {
            // The cast requires the other item to be an ItunesSongChartSongItem. Any other
            // ChartSongItemBase subtype throws InvalidCastException.
            return System.StringComparer.OrdinalIgnoreCase.Equals(Data.id?.attributes?.id, ((ItunesSongChartSongItem)other).Data.id?.attributes?.id);
        }

        public override int CompareTo(ChartSongItemBase other)
        {
            var xOrderingKey = OrderingKey;
            var yOrderingKey = ((ItunesSongChartSongItem)other).OrderingKey;
            // For example, keys 5 and 9 give a negative result, so the item with key 5 sorts
            // first.
            var result = xOrderingKey.CompareTo(yOrderingKey);
            return result;
        }
    }
}
