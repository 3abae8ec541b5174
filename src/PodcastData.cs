/*
 * Keeps the podcast feeds the user has added, a recently played playlist and a sorted view of only
 * the subscribed podcasts. OnLoaded creates the recently played playlist before pruning. It then
 * hooks FeedAddedOrDeleted so later adds and removals update SubscribedPodcastsView, and seeds the
 * view with feeds already subscribed. Subscribing a podcast also queues its download, and songs
 * from podcast feeds can subscribe their feeds in bulk.
 */
using System.Xml.Serialization;
namespace Music
{
    public class PodcastData : SubscribableData<CollectionPodcastItem>
    {
        public static readonly StorageInstance<PodcastData> Store = new StorageInstance<PodcastData>(OnLoaded);

        public PlaylistItem RecentlyPlayedPlaylistItem { get; set; }

        /// <summary>
        /// Rebuilt from FeedItems on every load, so it is not serialized.
        /// </summary>
        [XmlIgnore]
        public SortedSetObservableCollection<CollectionPodcastItem> SubscribedPodcastsView { get; } = new SortedSetObservableCollection<CollectionPodcastItem>();

        public Task RegisterLastPlayed_Save(NowPlayingSongItem nowPlayingSong)
        {
            // Needs the playlist that OnLoaded creates; the store is saved right after the song is
            // registered.
            RecentlyPlayedPlaylistItem.RegisterLastAddedLastPlayed(new[] { nowPlayingSong });
            return Store.SaveAsync();
        }

        /// <summary>
        /// Subscribes the feed of each song that has a feed URL and marks it as an unsynced
        /// subscription, even if it was already subscribed. It saves once, and starts one
        /// collection sync, only if at least one feed was added successfully.
        /// </summary>
        public async Task AddToCollectionIfNeeded_SaveSync(ICollection<SongItem> songs)
        {
            bool saveAndSync = false;
            foreach (var songItem in songs)
            {
                if (!string.IsNullOrEmpty(songItem.PodcastFeedUrl))
                {
                    if ((await AddToCollection_NoSaveNoSync(songItem.PodcastFeedUrl, true)).Code == ResultCode.Success)
                    {
                        saveAndSync = true;
                        UnsyncedFeedItem_Changed_NotSave(songItem.PodcastFeedUrl, true);
                    }
                }
            }

            if (saveAndSync)
            {
                await SaveAsync();
                CommonUtilities.FireAndForget(ContentRefresher.Instance.SyncCollection());
            }
        }

        public Task RefreshSubscribedItems(bool forceReload)
        {
            ReloadOption reloadOption = forceReload ? ReloadOption.ForceReloadFromSource : ReloadOption.DoNotReloadFromDiskIfNotExpired;
            return Task.WhenAll(FeedItems.Values.Where(k => k.Subscribed).Select(k => k.ReloadFeed(reloadOption)));
        }

        protected override Task<OperationResult<CollectionPodcastItem>> CreateFeedItem(string feedUrl) 
        {
            return CollectionPodcastItem.Create(feedUrl);
        }

        protected override CollectionPodcastItem CreateFeedItem(IFeedable playlistItem) 
        {
            // Only PodcastItem instances are accepted; any other IFeedable throws an
            // InvalidCastException.
            return CollectionPodcastItem.Create((PodcastItem)playlistItem);
        }

        protected override void OnSubscribeChanged(CollectionPodcastItem podcastItem)
        {
            if (podcastItem.Subscribed)
            {
                podcastItem.EnqueueDownloadPodcast();
            }
        }

        protected override Task SaveAsync()
        {
            return Store.SaveAsync();
        }

        static void OnLoaded(PodcastData instance)
        {
            if (instance.RecentlyPlayedPlaylistItem == null)
            {
                instance.RecentlyPlayedPlaylistItem = new PlaylistItem()
                {
                    Name = AppResource.String.title_recently_played,
                    Type = PlaylistType.AutoPodcast
                };
            }

            instance.DoLoad(".podcast.xml");

            // Removals always take the feed out of the view, while additions arrive only for
            // subscribed feeds. Unsubscribing, which removes and re-adds the feed, therefore
            // leaves it out of the view.
            instance.FeedAddedOrDeleted += (s, e) => {
                if (e.Item2)
                {
                    instance.SubscribedPodcastsView.InsertInOrder(e.Item1, false);
                }
                else
                {
                    instance.SubscribedPodcastsView.Remove(e.Item1);
                }
            };

            // add subscribe ones
            {
                foreach(var p in instance.FeedItems.Values.Where(k => k.Subscribed))
                {
                    instance.SubscribedPodcastsView.InsertInOrder(p, false);
                }
            }
        }
    }
}
