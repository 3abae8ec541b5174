/*
 * Holds the persisted set of subscribable YouTube playlist feeds, along with the ids of the user's
 * own playlists and sync times for the private ones. Store loads from .youtubeplaylist.xml through
 * OnLoaded, which also replaces missing collections with empty ones so the other members can use
 * them without null checks. Feed item creation is routed to CollectionYouTubePlaylistItem, and
 * saving is routed to Store.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Music
{
    public class YouTubePlaylistData : SubscribableData<CollectionYouTubePlaylistItem>
    {
        #region Public Properties

        public static readonly StorageInstance<YouTubePlaylistData> Store = new StorageInstance<YouTubePlaylistData>(OnLoaded);

        public long LastYouTubePlaylistSyncTimeUtcTicks { get; set; }

        public OrdinalIgnoreCaseStringSet AllMyYouTubePlaylistIds { get; set; }

        public OrdinalIgnoreCaseDictionary<long> PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only ids already present in the map are updated. An unknown id is neither added nor
        /// saved.
        /// </summary>
        public async Task UpdateLastSyncTimeIfPrivateMyYouTubePlaylist_Save(string id)
        {
            if (PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks.ContainsKey(id))
            {
                PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks[id] = DateTimeOffset.UtcNow.UtcTicks;

                await Store.SaveAsync();
            }
        }

        public async Task RefreshSubscribedItems(bool forceReload)
        {
            if (forceReload)
            {
                var reloadOption = ReloadOption.ForceReloadFromSource;

                // All subscribed feeds reload concurrently, and the task completes when every
                // reload has finished. When forceReload is false, this does nothing.
                await Task.WhenAll(FeedItems.Values.Where(k => k.Subscribed).Select(k => k.ReloadFeed(reloadOption)));
            }
        }

        #endregion

        #region FeedableData Implementation

        protected override Task<OperationResult<CollectionYouTubePlaylistItem>> CreateFeedItem(string feedUrl)
        {
            return CollectionYouTubePlaylistItem.Create(feedUrl);
        }

        protected override CollectionYouTubePlaylistItem CreateFeedItem(IFeedable playlistItem)
        {
            return CollectionYouTubePlaylistItem.Create(playlistItem);
        }

        protected override void OnSubscribeChanged(CollectionYouTubePlaylistItem playlistItem)
        {

        }

        protected override Task SaveAsync()
        {
            return Store.SaveAsync();
        }

        protected override void UnsyncedFeedItem_Changed_NotSave(string feedUrl, bool addOrDelete)
        {
            // Changes to the user's own playlists are not passed on to the base handling.
            if (!AllMyYouTubePlaylistIds.Contains(feedUrl))
                base.UnsyncedFeedItem_Changed_NotSave(feedUrl, addOrDelete);
        }

        #endregion

        #region Events

        static void OnLoaded(YouTubePlaylistData instance)
        {
            instance.DoLoad(".youtubeplaylist.xml");

            // This runs after DoLoad, so a file that lacks these values still leaves non-null
            // collections.
            instance.AllMyYouTubePlaylistIds ??= new();

            instance.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks ??= new();
        }

        #endregion
    }
}
