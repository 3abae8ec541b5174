using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// One podcast of an iTunes chart. The chart gives no feed URL, so FeedUrl stays empty until
    /// UpdateFeedUrlIfNeeded finds the podcast by name and artist; the other fields are read-only
    /// views over Data.
    /// </summary>
    public class ItunesPodcastChartPodcastItem : PodcastItem, IEquatable<ItunesPodcastChartPodcastItem>, IComparable<ItunesPodcastChartPodcastItem>
    {
        public ItunesChartItem Data { get; set; }
        public long OrderingKey { get; set; }
        public override string FeedUrl { get; set; } = string.Empty;

        [XmlIgnore]
        public override string Name
        {
            get { return Data.imname?.label ?? string.Empty; }
            set { }
        }

        [XmlIgnore]
        public override string Artist
        {
            get { return Data.imartist?.label ?? string.Empty; }
            set { }
        }

        /// <summary>
        /// The images grow in size along the list, so the first is the small one and the last the
        /// large one.
        /// </summary>
        [XmlIgnore]
        public override string CoverArtUri
        {
            get { return Data.imimage?.Select(k => k.label).FirstOrDefault() ?? string.Empty; }
            set { }
        }

        [XmlIgnore]
        public override string CoverArtUriLarge
        {
            get { return Data.imimage?.Select(k => k.label).LastOrDefault() ?? string.Empty; }
            set { }
        }

        [XmlIgnore]
        public override string PrimaryGenreName
        {
            get { return Data.category?.attributes?.label ?? string.Empty; }
            set { }
        }

        [XmlIgnore]
        public override int TrackCount
        {
            get { return 0; }
            set { }
        }

        [XmlIgnore]
        public override long PubDateUtcTicks
        {
            get { return DateTimeFormatHelper.ParseInternetDateTime(Data.imreleasedate?.label).UtcTicks; }
            set { }
        }

        public static ItunesPodcastChartPodcastItem Create(ItunesChartItem data)
        {
            return new ItunesPodcastChartPodcastItem
            {
                Data = data,
                OrderingKey = OrderingAware.GetNextOrderingKey(),
            };
        }

        /// <summary>
        /// Looks the podcast up by name and artist once; the first result whose name matches,
        /// ignoring case, gives the feed URL. Without such a result the code is NotFound_404.
        /// </summary>
        public override async Task<OperationResult<string>> UpdateFeedUrlIfNeeded()
        {
            if (!string.IsNullOrEmpty(FeedUrl))
            {
                return new OperationResult<string>(ResultCode.Success, FeedUrl);
            }

            var result = await ItunesSearchHelper.PodcastChartSearch(Name, Artist);
            if (result.Code != ResultCode.Success)
            {
                return new OperationResult<string>(result.Code, string.Empty);
            }

            var podcast = result.Result.FirstOrDefault(k => k.Name.EqualsIgnoreCase(Name));
            if (podcast == null)
            {
                return new OperationResult<string>(ResultCode.NotFound_404, string.Empty);
            }

            FeedUrl = podcast.FeedUrl;
            CommonUtilities.FireAndForget(ChartData.Store.SaveAsync());
            return new OperationResult<string>(ResultCode.Success, FeedUrl);
        }

        public override int GetHashCode()
        {
            return (Data.id?.attributes?.id ?? 0).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is ItunesPodcastChartPodcastItem other && Equals(other);
        }

        public bool Equals(ItunesPodcastChartPodcastItem other)
        {
            return Data.id?.attributes?.id == other.Data.id?.attributes?.id;
        }

        /// <summary>
        /// Ordering follows the chart through OrderingKey, not the id.
        /// </summary>
        public int CompareTo(ItunesPodcastChartPodcastItem other)
        {
            return OrderingKey.CompareTo(other.OrderingKey);
        }

        public override ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe)
        {
            return PodcastData.Store.Instance.AddToCollection_NoSaveNoSync(this, subscribe);
        }
    }
}
