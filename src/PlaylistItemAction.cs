/*
 * Decides which actions playlists offer and carries them out, for one playlist or a
 * multi-selection. Visibility turns on the playlist type (Custom, Cloud or AutoPodcast), whether a
 * cloud playlist belongs to the signed-in account's own YouTube playlists, and whether it is the
 * favorites playlist. Invoking opens the detail page in a given play mode, toggles a subscription,
 * refreshes a feed, shares, or deletes. AllowDelete is the rule shared by Delete visibility and by
 * Delete itself. AddSongs and Delete are virtual so subclasses can replace them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Music
{
    public class PlaylistItemAction : PlaylistItemActionBase
    {
        public PlaylistItemAction()
        {
        }

        public override bool GetItemActionVisible(PlaylistItem item, int actionType)
        {
            var type = (PlaylistItemActionType)actionType;

            switch (type)
            {
                case PlaylistItemActionType.ContextMenuEnabled:
                case PlaylistItemActionType.Click:
                case PlaylistItemActionType.PlayClick:
                    return true;

                case PlaylistItemActionType.ShufflePlay:
                    // Shuffle is offered for every type except AutoPodcast.
                    return item.Type != PlaylistType.AutoPodcast;

                // Only cloud playlists qualify. Among those, it shows unless the item is a feed
                // whose URL is one of the account's own YouTube playlist ids. With nobody signed
                // in, or for a non-feed item, it always shows.
                case PlaylistItemActionType.ToggleSubscribe:
                    {
                        if (item.Type != PlaylistType.Cloud)
                        {
                            return false;
                        }

                        var feedable = item as IFeedable;
                        return feedable == null ||
                            GoogleAuthManager.Instance.Account == null ||
                            !YouTubePlaylistData.Store.Instance.AllMyYouTubePlaylistIds.Contains(feedable.FeedUrl);
                    }

                case PlaylistItemActionType.AddSongs:
                case PlaylistItemActionType.ToggleOffline:
                    return item.Type == PlaylistType.Custom;

                case PlaylistItemActionType.Delete:
                    return AllowDelete(item);

                case PlaylistItemActionType.Rename:
                    // Custom playlists can be renamed, except the one carrying the favorites
                    // title.
                    return item.Type == PlaylistType.Custom && item.Name != AppResource.String.title_favorites;

                case PlaylistItemActionType.Refresh:
                    return item is ISubscribableItem;

                case PlaylistItemActionType.Share:
                    // A feed or any playlist with songs can be shared; AutoPodcast can be shared
                    // even when empty.
                    return item is IFeedable || item.Songs.Count > 0 || item.Type == PlaylistType.AutoPodcast;

                default:
                    return false;
            }
        }

        /// <summary>
        /// For a multi-selection only ContextMenuEnabled, Delete and Share can appear. Delete and
        /// Share need just one qualifying item. Unlike the single case, an empty AutoPodcast does
        /// not make Share visible.
        /// </summary>
        public override bool GetItemsActionVisible(ICollection<PlaylistItem> items, int actionType)
        {
            var type = (PlaylistItemActionType)actionType;

            switch (type)
            {
                case PlaylistItemActionType.ContextMenuEnabled:
                    return true;

                case PlaylistItemActionType.Click:
                case PlaylistItemActionType.PlayClick:
                case PlaylistItemActionType.ShufflePlay:
                case PlaylistItemActionType.ToggleSubscribe:
                case PlaylistItemActionType.AddSongs:
                case PlaylistItemActionType.ToggleOffline:
                case PlaylistItemActionType.Rename:
                case PlaylistItemActionType.Refresh:
                    return false;

                case PlaylistItemActionType.Delete:
                    return items.Any(k => AllowDelete(k));

                case PlaylistItemActionType.Share:
                    return items.Any(k => k is IFeedable || k.Songs.Count > 0);

                default:
                    return false;
            }
        }

        public override Task InvokeItemAction(PlaylistItem item, int actionType)
        {
            var type = (PlaylistItemActionType)actionType;

            switch (type)
            {
                case PlaylistItemActionType.Click:
                    return ItemActionHelper.ShowPlaylistDetailPage(item, PlayType.None);

                // Only items implementing ISubscribableItem react; any other item falls through to
                // a completed task.
                case PlaylistItemActionType.ToggleSubscribe:
                    var subscribableItem = item as ISubscribableItem;
                    subscribableItem?.ToggleSubscribe_SaveSync(false);
                    break;

                case PlaylistItemActionType.PlayClick:
                    return ItemActionHelper.ShowPlaylistDetailPage(item, PlayType.Play);

                case PlaylistItemActionType.ShufflePlay:
                    return ItemActionHelper.ShowPlaylistDetailPage(item, PlayType.ShufflePlay);

                case PlaylistItemActionType.AddSongs:
                    return AddSongs(item);

                case PlaylistItemActionType.ToggleOffline:
                    return item.ToggleOffline_Save();

                case PlaylistItemActionType.Delete:
                    // Wrapped in an array so single and multi delete share one path, including its
                    // AllowDelete filtering.
                    Delete(new[] { item });
                    break;

                case PlaylistItemActionType.Rename:
                    ItemActionHelper.ShowPlaylistRenameDialog(item);
                    break;

                // A toast is shown first. If the feed URL is tracked among the account's playlist
                // ids, its last-sync ticks are zeroed. The feed is then reloaded from source with
                // songs populated, and that task is returned. A non-subscribable item only breaks
                // out.
                case PlaylistItemActionType.Refresh:
                    var refreshableItem = item as ISubscribableItem;
                    if (refreshableItem != null)
                    {
                        UIManager.ShowRetailToast(AppResource.String.toast_working, true);

                        var store = YouTubePlaylistData.Store.Instance;

                        if (store.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks.ContainsKey(refreshableItem.FeedUrl))
                        {
                            store.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks[refreshableItem.FeedUrl] = 0;
                        }

                        var reloadOption = ReloadOption.ForceReloadFromSource | ReloadOption.PopulateSongs;
                        return refreshableItem.ReloadFeed(reloadOption);
                    }
                    break;

                case PlaylistItemActionType.Share:
                    ShareHelper.Share(item);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only Delete and Share act on a selection. Share drops items that are neither feeds nor
        /// have songs, matching the multi-selection visibility rule.
        /// </summary>
        public override Task InvokeItemsAction(ICollection<PlaylistItem> items, int actionType)
        {
            var type = (PlaylistItemActionType)actionType;

            switch (type)
            {
                case PlaylistItemActionType.Delete:
                    Delete(items);
                    break;
                case PlaylistItemActionType.Share:
                    ShareHelper.Share(items.Where(k => k is IFeedable || k.Songs.Count > 0).ToArray());
                    break;
            }

            return Task.CompletedTask;
        }

        protected virtual Task AddSongs(PlaylistItem playlistItem)
        {
            return ItemActionHelper.ShowAddSongsPage(playlistItem, true);
        }

        /// <summary>
        /// Splits the selection into two lists. Cloud playlists not among the account's own ids are
        /// queued for unsubscribing. Other deletable playlists are deleted together through one
        /// undoable collection call. For example, favorites, a custom playlist and an own cloud
        /// playlist yield a deletion of just the custom one.
        /// </summary>
        protected virtual void Delete(ICollection<PlaylistItem> playlistItems)
        {
            var cloudPlaylistsItemsToDelete = new List<PlaylistItem>();
            var customPlaylistsItemsToDelete = new List<PlaylistItem>();

            foreach (var item in playlistItems)
            {
                if (item.Type == PlaylistType.Cloud)
                {
                    // Cloud ownership is checked here by PlaylistId, whereas ToggleSubscribe
                    // visibility checks the feed URL.
                    if (!YouTubePlaylistData.Store.Instance.AllMyYouTubePlaylistIds.Contains(item.PlaylistId))
                    {
                        cloudPlaylistsItemsToDelete.Add(item);
                    }
                }
                else if (item.Type != PlaylistType.AutoPodcast && AllowDelete(item))
                {
                    customPlaylistsItemsToDelete.Add(item);
                }
            }

            var collectionData = CollectionData.Store.Instance;
            // Called even when the list is empty, before any cloud item is handled.
            collectionData.DeletePlaylists_Save_Undo(customPlaylistsItemsToDelete);

            foreach (var item in cloudPlaylistsItemsToDelete)
            {
                var subscribableItem = ISubscribableItemExtension.GetISubscribableItemTypeOrNull(item);
                if (subscribableItem == null)
                {
                    continue;
                }

                // A subscribed playlist is unsubscribed; otherwise a recently played one is
                // unregistered from history; otherwise it is left alone.
                if (subscribableItem.Subscribed)
                {
                    subscribableItem.ToggleSubscribe_SaveSync(true);
                }
                else if (subscribableItem.IsRecentlyPlayed)
                {
                    collectionData.UnregisterRecentlyPlayedPlaylist_Save_Undo(subscribableItem);
                }
            }
        }

        /// <summary>
        /// AutoPodcast is never deletable. Cloud is deletable only when subscribable and not one of
        /// the account's own playlists. The favorites custom playlist is never deletable.
        /// Everything else is.
        /// </summary>
        private static bool AllowDelete(PlaylistItem item)
        {
            if (item.Type == PlaylistType.AutoPodcast)
            {
                return false;
            }

            if (item.Type == PlaylistType.Cloud)
            {
                return item is ISubscribableItem && !YouTubePlaylistData.Store.Instance.AllMyYouTubePlaylistIds.Contains(item.PlaylistId);
            }

            if (item.Equals(AppResource.String.title_favorites, PlaylistType.Custom, string.Empty))
            {
                return false;
            }

            return true;
        }
    }
}
