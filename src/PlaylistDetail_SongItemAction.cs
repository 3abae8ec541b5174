/*
 * Decides and runs song actions on a playlist's detail page, optionally bound to the PlaylistItem
 * given to the constructor. The logic mirrors the now-playing version but also consults that
 * playlist. Its Type hides artist or album navigation inside artist or album playlists, and it
 * gates Remove and DeleteFromLibrary through CanRemove and CanDeleteFromLibrary. Without a
 * playlist, Click, Remove and DeleteFromLibrary do nothing, and Remove and DeleteFromLibrary are
 * hidden. Batch add-to-library and add-to-playlist first drop podcast items.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music
{
    public class PlaylistDetail_SongItemAction : SongItemActionBase<PlaylistSongItem>
    {
        /// <summary>
        /// Leaves PlaylistItemNullable null, which disables every playlist-bound action.
        /// </summary>
        public PlaylistDetail_SongItemAction()
        {
        }

        public PlaylistDetail_SongItemAction(PlaylistItem playlistItem)
        {
            PlaylistItemNullable = playlistItem;
        }

        /// <summary>
        /// Get-only, so it can be set only by the constructor and stays fixed for the object's
        /// lifetime.
        /// </summary>
        protected PlaylistItem? PlaylistItemNullable { get; }

        public override bool GetItemActionVisible(PlaylistSongItem item, int actionType)
        {
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.ContextMenuEnabled:
                case SongItemActionType.Click:
                    return true;
                case SongItemActionType.InfoButton:
                    return ItemActionHelper.ShouldShowInfoButton(item);
                case SongItemActionType.Info:
                    return ItemActionHelper.ShouldShowInfoMenu(item);
                case SongItemActionType.AddToLibrary:
                    return ItemActionHelper.ShouldShowAddToLibrary(item);
                case SongItemActionType.Download:
                    return ItemActionHelper.ShouldShowDownload(item);
                case SongItemActionType.PlayNext:
                case SongItemActionType.AddToQueue:
                    return true;
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    return ItemActionHelper.ShouldShowAddToOrFavorites(item);
                case SongItemActionType.GoToArtist:
                    // With no playlist, ?. yields null, and null is not equal to Artist, so the
                    // helper alone decides; the same holds for Album below.
                    return PlaylistItemNullable?.Type != PlaylistType.Artist &&
                           ItemActionHelper.ShouldShowArtist(item);
                case SongItemActionType.GoToAlbum:
                    return PlaylistItemNullable?.Type != PlaylistType.Album &&
                           ItemActionHelper.ShouldShowAlbum(item);
                case SongItemActionType.Share:
                    return true;
                case SongItemActionType.Remove:
                    // Removal depends only on the bound playlist's type, never on the item.
                    return CanRemove();
                case SongItemActionType.DeleteDownload:
                    return ItemActionHelper.ShouldShowDeleteDownload(item);
                case SongItemActionType.DeleteFromLibrary:
                    // Requires both a playlist that is not Cloud and an item already in the
                    // collection.
                    return CanDeleteFromLibrary() && CollectionData.IsInCollection(item);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Multi-selection visibility: item-dependent actions need at least one qualifying item,
        /// and an empty selection hides them.
        /// </summary>
        public override bool GetItemsActionVisible(ICollection<PlaylistSongItem> items, int actionType)
        {
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.ContextMenuEnabled:
                    return true;
                case SongItemActionType.InfoButton:
                case SongItemActionType.Info:
                    return false;
                case SongItemActionType.AddToLibrary:
                    return items.Any(k => ItemActionHelper.ShouldShowAddToLibrary(k));
                case SongItemActionType.Download:
                    return items.Any(k => ItemActionHelper.ShouldShowDownload(k));
                case SongItemActionType.PlayNext:
                case SongItemActionType.AddToQueue:
                    return true;
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    return items.Any(k => ItemActionHelper.ShouldShowAddToOrFavorites(k));
                case SongItemActionType.GoToArtist:
                case SongItemActionType.GoToAlbum:
                    return false;
                case SongItemActionType.Share:
                    return true;
                case SongItemActionType.Remove:
                    return CanRemove();
                case SongItemActionType.DeleteDownload:
                    return items.Any(k => ItemActionHelper.ShouldShowDeleteDownload(k));
                case SongItemActionType.DeleteFromLibrary:
                    // CanDeleteFromLibrary is evaluated once per item until a match is found; with
                    // no items the result is false even if the playlist allows deletion.
                    return items.Any(k => CanDeleteFromLibrary() && CollectionData.IsInCollection(k));

                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs one action on a single song; playlist-bound cases quietly do nothing when no
        /// playlist was given.
        /// </summary>
        public override Task InvokeItemAction(PlaylistSongItem item, int actionType)
        {
            SongItemActionType actionValue = (SongItemActionType)actionType;
            switch (actionValue)
            {
                case SongItemActionType.Click:
                    if (PlaylistItemNullable != null)
                    {
                        // Snapshots the playlist's songs into an array, which is passed together
                        // with the clicked song and the playlist to reload now-playing.
                        var playlistSongItems = PlaylistItemNullable.Songs.ToArray();
                        return ItemActionHelper.NowPlaying_Playlist_Reload_Save(playlistSongItems, item,
                                                                                PlaylistItemNullable);
                    }

                    // Without a playlist, the click is ignored and a completed task is returned.
                    break;
                case SongItemActionType.InfoButton:
                case SongItemActionType.Info:
                    return ItemActionHelper.ShowInfo(item);
                case SongItemActionType.AddToLibrary:
                    return ItemActionHelper.AddToCollection_Save(new[] { item });
                case SongItemActionType.Download:
                    return ItemActionHelper.DownloadIfDownloadable(new PlaylistSongItem[] { item }, true);
                case SongItemActionType.PlayNext:
                    return ItemActionHelper.AddToPlayNext(new[] { item });
                case SongItemActionType.AddToQueue:
                    return ItemActionHelper.NowPlaying_AddAndPlayIfNew_Save(new[] { item });
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    PlaylistSongItem[] items = { item };

                    ItemActionHelper.ShowAddToPlaylistDialog<PlaylistSongItem, PlaylistSongItem>(items, this);
                    break;
                case SongItemActionType.GoToArtist:
                    return ItemActionHelper.ShowArtistPage(item.Artist);
                case SongItemActionType.GoToAlbum:
                    return ItemActionHelper.ShowAlbumPage(item.Album);
                case SongItemActionType.Share:
                    ShareHelper.Share(item);
                    break;
                case SongItemActionType.Remove:
                    // Remove and DeleteFromLibrary both call RemoveFromPlaylist_Save; the last
                    // argument is false for Remove and true for DeleteFromLibrary.
                    if (PlaylistItemNullable != null)
                        ItemActionHelper.RemoveFromPlaylist_Save(PlaylistItemNullable, new[] { item }, false);
                    break;
                case SongItemActionType.DeleteDownload:
                    return ItemActionHelper.DeleteDownload(new[] { item });
                case SongItemActionType.DeleteFromLibrary:
                    if (PlaylistItemNullable != null)
                        ItemActionHelper.RemoveFromPlaylist_Save(PlaylistItemNullable, new[] { item }, true);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs one action on a multi-selection; Click, Info and go-to actions have no case and
        /// complete immediately.
        /// </summary>
        public override Task InvokeItemsAction(ICollection<PlaylistSongItem> items, int actionType)
        {
            SongItemActionType actionValue = (SongItemActionType)actionType;
            switch (actionValue)
            {
                case SongItemActionType.AddToLibrary:
                    // Podcast items are filtered out first. For example, four songs including one
                    // podcast pass three; an all-podcast selection passes an empty array.
                    return ItemActionHelper.AddToCollection_Save(items.Where(k => !k.IsPodcast).ToArray());
                case SongItemActionType.Download:
                    return ItemActionHelper.DownloadIfDownloadable(items.ToArray(), true);
                case SongItemActionType.PlayNext:
                    return ItemActionHelper.AddToPlayNext(items.ToArray());
                case SongItemActionType.AddToQueue:
                    return ItemActionHelper.NowPlaying_AddAndPlayIfNew_Save(items.ToArray());
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    // The same podcast filter applies before the add-to-playlist dialog opens.
                    ItemActionHelper.ShowAddToPlaylistDialog<PlaylistSongItem, PlaylistSongItem>(
                        items.Where(k => !k.IsPodcast).ToArray(), this);
                    break;
                case SongItemActionType.Share:
                    ShareHelper.Share(items.ToArray());
                    break;
                case SongItemActionType.Remove:
                    if (PlaylistItemNullable != null)
                        ItemActionHelper.RemoveFromPlaylist_Save(PlaylistItemNullable, items.ToArray(), false);
                    break;
                case SongItemActionType.DeleteDownload:
                    return ItemActionHelper.DeleteDownload(items.ToArray());
                case SongItemActionType.DeleteFromLibrary:
                    if (PlaylistItemNullable != null)
                        ItemActionHelper.RemoveFromPlaylist_Save(PlaylistItemNullable, items.ToArray(), true);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Removal is allowed for the enum's default value, Custom and AutoPodcast playlists, and
        /// never without a playlist.
        /// </summary>
        private bool CanRemove()
        {
            if (PlaylistItemNullable == null)
                return false;
            return PlaylistItemNullable.Type == default(PlaylistType) ||
                   PlaylistItemNullable.Type == PlaylistType.Custom ||
                   PlaylistItemNullable.Type == PlaylistType.AutoPodcast;
        }

        /// <summary>
        /// Every playlist type except Cloud permits deleting from the library.
        /// </summary>
        private bool CanDeleteFromLibrary()
        {
            if (PlaylistItemNullable == null)
                return false;

            return PlaylistItemNullable.Type != PlaylistType.Cloud;
        }
    }
}
