/*
 * Keeps the SoundCloud playlists the user has added, using SubscribableData for storage and
 * subscription and pruning cached files on load.
 */
using System.Xml.Serialization;
namespace Music
{
    public class SoundCloudPlaylistData : SubscribableData<CollectionSoundCloudPlaylistItem>
    {
        public static readonly StorageInstance<SoundCloudPlaylistData> Store = new StorageInstance<SoundCloudPlaylistData>(OnLoaded);

        /// <summary>
        /// Only a forced refresh does anything: it reloads every subscribed playlist from its
        /// source concurrently.
        /// </summary>
        public async Task RefreshSubscribedItems(bool forceReload)
        {
            if (forceReload)
            {
                var reloadOption = ReloadOption.ForceReloadFromSource;
                await Task.WhenAll(FeedItems.Values.Where(k => k.Subscribed).Select(k => k.ReloadFeed(reloadOption)));
            }
        }

        protected override Task<OperationResult<CollectionSoundCloudPlaylistItem>> CreateFeedItem(string feedUrl)
        {
            return CollectionSoundCloudPlaylistItem.Create(feedUrl);
        }

        protected override CollectionSoundCloudPlaylistItem CreateFeedItem(IFeedable playlistItem)
        {
            return CollectionSoundCloudPlaylistItem.Create(playlistItem);
        }

        /// <summary>
        /// No extra action is taken when a playlist is subscribed or unsubscribed.
        /// </summary>
        protected override void OnSubscribeChanged(CollectionSoundCloudPlaylistItem playlistItem)
        {

        }

        protected override Task SaveAsync()
        {
            return Store.SaveAsync();
        }

        /// <summary>
        /// Prunes FeedItems and deletes the cached playlist files of the items removed.
        /// </summary>
        static void OnLoaded(SoundCloudPlaylistData instance)
        {
            instance.DoLoad(".soundcloudplaylist.xml");
        }
    }
}
