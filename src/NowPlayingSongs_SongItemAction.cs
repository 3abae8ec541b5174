/*
 * Decides which song actions are offered for entries of the now-playing list, and runs them, for
 * one entry or for a multi-selection. Each method casts the int action code to SongItemActionType
 * and switches on it. Visibility checks defer to ItemActionHelper predicates or CollectionData,
 * and invocations go to ItemActionHelper, ShareHelper or the NowPlayingData.Store singleton.
 * Entries arrive as IMediaFile but are cast to NowPlayingSongItem (or SongItem in batch paths), so
 * an entry of another runtime type throws InvalidCastException. Actions whose helper returns no
 * task finish by returning Task.CompletedTask.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions;

namespace Music
{
    public class NowPlayingSongs_SongItemAction : SongItemActionBase<IMediaFile>
    {
        /// <summary>
        /// Visibility for a single entry: a few actions are always offered, the rest depend on
        /// per-item helper checks, and any code not listed falls to default and is hidden.
        /// </summary>
        public override bool GetItemActionVisible(IMediaFile item, int actionType)
        {
            // The cast is done once up front and is needed by the helper overloads below.
            NowPlayingSongItem songItem = (NowPlayingSongItem)item;

            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.ContextMenuEnabled:
                case SongItemActionType.Click:
                    return true;
                case SongItemActionType.InfoButton:
                    return ItemActionHelper.ShouldShowInfoButton(songItem);
                case SongItemActionType.Info:
                    return ItemActionHelper.ShouldShowInfoMenu(songItem);
                case SongItemActionType.AddToLibrary:
                    return ItemActionHelper.ShouldShowAddToLibrary(songItem);
                case SongItemActionType.Download:
                    return ItemActionHelper.ShouldShowDownload(songItem);
                case SongItemActionType.PlayNext:
                case SongItemActionType.AddToQueue:
                    return true;
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    return ItemActionHelper.ShouldShowAddToOrFavorites(songItem);
                case SongItemActionType.GoToArtist:
                    return ItemActionHelper.ShouldShowArtist(songItem);
                case SongItemActionType.GoToAlbum:
                    return ItemActionHelper.ShouldShowAlbum(songItem);
                case SongItemActionType.GoToPodcast:
                    // Podcast navigation is decided straight from the item's IsPodcast flag, with
                    // no helper check.
                    return songItem.IsPodcast;
                case SongItemActionType.Remove:
                case SongItemActionType.Share:
                    return true;
                case SongItemActionType.DeleteDownload:
                    return ItemActionHelper.ShouldShowDeleteDownload(songItem);
                case SongItemActionType.DeleteFromLibrary:
                    // Removal from the library is offered only for items already in the
                    // collection.
                    return CollectionData.IsInCollection(songItem);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Visibility for a multi-selection: an item-dependent action is offered when at least one
        /// selected item qualifies. For example, with three entries of which one is downloadable,
        /// Download is offered. An empty selection hides these actions but still shows the fixed
        /// true ones.
        /// </summary>
        public override bool GetItemsActionVisible(ICollection<IMediaFile> items, int actionType)
        {
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.ContextMenuEnabled:
                    return true;
                // Info and every go-to action are hidden for any selection, whatever its size.
                case SongItemActionType.InfoButton:
                case SongItemActionType.Info:
                    return false;
                case SongItemActionType.AddToLibrary:
                    // The cast runs inside the lambda, so it happens lazily per item, and Any
                    // stops at the first match.
                    return items.Any(k => ItemActionHelper.ShouldShowAddToLibrary((NowPlayingSongItem)k));
                case SongItemActionType.Download:
                    return items.Any(k => ItemActionHelper.ShouldShowDownload((NowPlayingSongItem)k));
                case SongItemActionType.PlayNext:
                case SongItemActionType.AddToQueue:
                    return true;
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    return items.Any(k => ItemActionHelper.ShouldShowAddToOrFavorites((NowPlayingSongItem)k));
                case SongItemActionType.GoToArtist:
                case SongItemActionType.GoToAlbum:
                case SongItemActionType.GoToPodcast:
                    return false;
                case SongItemActionType.Remove:
                case SongItemActionType.Share:
                    return true;
                case SongItemActionType.DeleteDownload:
                    return items.Any(k => ItemActionHelper.ShouldShowDeleteDownload((NowPlayingSongItem)k));
                case SongItemActionType.DeleteFromLibrary:
                    return items.Any(k => CollectionData.IsInCollection((NowPlayingSongItem)k));
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs one action on a single entry; item-bound helpers get a one-element array because
        /// they take collections.
        /// </summary>
        public override Task InvokeItemAction(IMediaFile item, int actionType)
        {
            NowPlayingSongItem songItem = (NowPlayingSongItem)item;

            SongItemActionType actionValue = (SongItemActionType)actionType;
            switch (actionValue)
            {
                case SongItemActionType.Click:
                    // Clicking hands the entry to the now-playing store and returns that store's
                    // task.
                    return NowPlayingData.Store.Instance.OnTrackClicked(songItem);
                case SongItemActionType.InfoButton:
                case SongItemActionType.Info:
                    return ItemActionHelper.ShowInfo(songItem);
                case SongItemActionType.AddToLibrary:
                    return ItemActionHelper.AddToCollection_Save(new[] { songItem });
                case SongItemActionType.Download:
                    return ItemActionHelper.DownloadIfDownloadable(new NowPlayingSongItem[] { songItem }, true);
                case SongItemActionType.PlayNext:
                    return ItemActionHelper.AddToPlayNext(new[] { songItem });
                case SongItemActionType.AddToQueue:
                    return ItemActionHelper.NowPlaying_AddAndPlayIfNew_Save(new[] { songItem });
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    // The playlist dialog call yields no task here, so this case falls through to
                    // the completed task; the action object itself is passed along.
                    ItemActionHelper.ShowAddToPlaylistDialog<NowPlayingSongItem, IMediaFile>(new NowPlayingSongItem[] { songItem }, this);
                    break;
                case SongItemActionType.GoToArtist:
                    return ItemActionHelper.ShowArtistPage(songItem.Artist);
                case SongItemActionType.GoToAlbum:
                    return ItemActionHelper.ShowAlbumPage(songItem.Album);
                case SongItemActionType.GoToPodcast:
                    return ItemActionHelper.ShowPodcastDetailPage(songItem.PodcastFeedUrl);
                case SongItemActionType.Share:
                    // Sharing is not awaited and completes through the final return.
                    ShareHelper.Share(songItem);
                    break;
                case SongItemActionType.Remove:
                    // Remove and DeleteFromLibrary call the same store method and differ only in
                    // the extra true flag passed for DeleteFromLibrary.
                    NowPlayingData.Store.Instance.Remove_Save_Undo_Notify(new NowPlayingSongItem[] { songItem });
                    break;
                case SongItemActionType.DeleteDownload:
                    return ItemActionHelper.DeleteDownload(new[] { songItem });
                case SongItemActionType.DeleteFromLibrary:
                    NowPlayingData.Store.Instance.Remove_Save_Undo_Notify(new NowPlayingSongItem[] { songItem }, true);
                    break;
            }

            // Reached by the break cases and by codes with no case here, such as
            // ContextMenuEnabled, which do nothing.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs one action on a multi-selection; Click, Info and the go-to actions have no case and
        /// just return a completed task.
        /// </summary>
        public override Task InvokeItemsAction(ICollection<IMediaFile> items, int actionType)
        {
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.AddToLibrary:
                    // Most helpers get the entries cast to SongItem; Cast is lazy, so a mismatched
                    // element throws during ToArray.
                    return ItemActionHelper.AddToCollection_Save(items.Cast<SongItem>().ToArray());
                case SongItemActionType.Download:
                    return ItemActionHelper.DownloadIfDownloadable(items.Cast<SongItem>().ToArray(), true);
                case SongItemActionType.PlayNext:
                    return ItemActionHelper.AddToPlayNext(items.Cast<SongItem>().ToArray());
                case SongItemActionType.AddToQueue:
                    return ItemActionHelper.NowPlaying_AddAndPlayIfNew_Save(items.Cast<SongItem>().ToArray());
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    // The dialog and the store removal need NowPlayingSongItem elements, matching
                    // the generic arguments used in the single-item path.
                    ItemActionHelper.ShowAddToPlaylistDialog<NowPlayingSongItem, IMediaFile>(items.Cast<NowPlayingSongItem>().ToArray(), this);
                    break;
                case SongItemActionType.Share:
                    ShareHelper.Share(items.Cast<SongItem>().ToArray());
                    break;
                case SongItemActionType.Remove:
                    NowPlayingData.Store.Instance.Remove_Save_Undo_Notify(items.Cast<NowPlayingSongItem>().ToArray());
                    break;
                case SongItemActionType.DeleteDownload:
                    return ItemActionHelper.DeleteDownload(items.Cast<SongItem>().ToArray());
                case SongItemActionType.DeleteFromLibrary:
                    NowPlayingData.Store.Instance.Remove_Save_Undo_Notify(items.Cast<NowPlayingSongItem>().ToArray(), true);
                    break;
            }

            return Task.CompletedTask;
        }
    }
}
