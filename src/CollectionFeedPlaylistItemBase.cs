using System;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// What a followed online playlist holds whatever its source (CollectionCloudPlaylistItem,
    /// CollectionSoundCloudPlaylistItem): the follow state, the last reload time, the songs loaded
    /// from its feed and the reload in progress. LastReloadUtcTicks and Subscribed are serialized.
    /// </summary>
    public abstract class CollectionFeedPlaylistItemBase : PlaylistItem
    {
        public long LastReloadUtcTicks { get; set; }

        private bool subscribed;
        public bool Subscribed
        {
            get
            {
                return subscribed;
            }
            set
            {
                if (value != subscribed)
                {
                    subscribed = value;
                    NotifyPropertyChanged(nameof(Subscribed));
                }
            }
        }

        [XmlIgnore]
        public abstract string FeedUrl { get; }

        [XmlIgnore]
        public override string PlaylistId => FeedUrl;

        [XmlIgnore]
        public SortedSetObservableCollection<PlaylistSongItem> SongsView { get; } = new SortedSetObservableCollection<PlaylistSongItem>();

        [XmlIgnore]
        public override SortedSetObservableCollection<PlaylistSongItem> Songs
        {
            get
            {
                return SongsView;
            }

            // Assignments are dropped so SongsView stays the single instance that bindings
            // observe.
            set
            {
            }
        }

        // When reload from source, this is a task that can be awaited.
        // We use this to avoid both playing and reloading at the same time
        TaskCompletionSource<object> loading;
        [XmlIgnore]
        public TaskCompletionSource<object> Loading
        {
            get
            {
                return loading;
            }
            set
            {
                if (value != loading)
                {
                    loading = value;
                    NotifyPropertyChanged(nameof(Loading));
                }
            }
        }

        [XmlIgnore]
        public bool IsSongCollectionEmpty => Songs.Count == 0;

        [XmlIgnore]
        public TimeSpan DurationBetweenShortUpdate => Constants.DurationBetweenCloudPlaylistUpdate;

        [XmlIgnore]
        public TimeSpan DurationBetweenLongUpdate => Constants.DurationBetweenCloudPlaylistUpdate;
    }
}
