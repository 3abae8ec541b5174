/*
 * Holds the cloud playlists the user has added, plus one recommended playlist item that is kept
 * outside FeedItems. Storing, subscribing and pruning come from SubscribableData. Store loads the
 * instance, and OnLoaded then prunes it and fills in the recommended item, which
 * RefreshSubscribedItems needs to be set.
 */
using System.Xml.Serialization;
namespace Music
{
    public class CloudPlaylistData : SubscribableData<CollectionCloudPlaylistItem>
    {
        public static readonly StorageInstance<CloudPlaylistData> Store = new StorageInstance<CloudPlaylistData>(OnLoaded);

        public CollectionCloudPlaylistItem RecommendedPlaylistItem { get; set; }

        /// <summary>
        /// A forced refresh reloads every subscribed playlist from its source at the same time,
        /// then reloads the recommended one. Otherwise only the recommended playlist is reloaded,
        /// and only if its cached copy has expired.
        /// </summary>
        public async Task RefreshSubscribedItems(bool forceReload)
        {
            if (forceReload)
            {
                var reloadOption = ReloadOption.ForceReloadFromSource;
                await Task.WhenAll(FeedItems.Values.Where(k => k.Subscribed).Select(k => k.ReloadFeed(reloadOption)));
                await RecommendedPlaylistItem.DoReload(reloadOption);
            }
            else
            {
                await RecommendedPlaylistItem.DoReload(ReloadOption.DoNotReloadFromDiskIfNotExpired);
            }
        }

        protected override Task<OperationResult<CollectionCloudPlaylistItem>> CreateFeedItem(string feedUrl) 
        {
            return CollectionCloudPlaylistItem.Create(feedUrl);
        }

        protected override CollectionCloudPlaylistItem CreateFeedItem(IFeedable playlistItem) 
        {
            return CollectionCloudPlaylistItem.Create(playlistItem);
        }

        protected override void OnSubscribeChanged(CollectionCloudPlaylistItem playlistItem)
        {

        }

        protected override Task SaveAsync()
        {
            return Store.SaveAsync();
        }

        static void OnLoaded(CloudPlaylistData instance)
        {
            instance.DoLoad(".cloudplaylist.xml");

            // A missing recommended item is built from an empty playlist with a fixed blob name,
            // wrapped first as a chart item and then as a collection item.
            if (instance.RecommendedPlaylistItem == null)
            {
                var recommendedPlaylist = new CloudPlaylist()
                {
                    BlobName = "RecommendedPlaylistBlob",
                    YouTubeSongs = new List<YouTubeSong>(),
                    SoundCloudSongs = new List<SoundCloudSong>(),
                    Name = string.Empty,
                    Description = string.Empty,
                    SongExample = string.Empty,
                    ImageUrl = string.Empty,
                    OriginalImageUrl = string.Empty,
                };
                instance.RecommendedPlaylistItem = CollectionCloudPlaylistItem.Create(ChartCloudPlaylistItem.Create(recommendedPlaylist));
            }
        }
    }
}
