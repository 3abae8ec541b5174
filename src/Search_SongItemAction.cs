/*
 * Gives song actions to search results for any SongItem type. Single-item visibility leans on
 * ItemActionHelper predicates. Selections show an action when any item qualifies and hide info and
 * navigation actions. Remove is never offered. Invocation wraps single items in one-element arrays
 * so they reuse the array-based helpers, and removing from the library leaves storage-provider
 * files in place. The menu inflater and click type come from SongItemActionBase.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Music.D;

namespace Music
{
    public class Search_SongItemAction<T> : SongItemActionBase<T> where T : SongItem
    {
        /// <summary>
        /// The helper predicates decide info, download, library and navigation entries per song;
        /// queue, playlist and share entries always show.
        /// </summary>
        public override bool GetItemActionVisible(T item, int actionType)
        {
            var type = (SongItemActionType)actionType;

            switch (type)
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
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    return true;

                case SongItemActionType.GoToArtist:
                    return ItemActionHelper.ShouldShowArtist(item);

                case SongItemActionType.GoToAlbum:
                    return ItemActionHelper.ShouldShowAlbum(item);

                case SongItemActionType.Share:
                    return true;

                case SongItemActionType.Remove:
                    return false;

                case SongItemActionType.DeleteDownload:
                    return ItemActionHelper.ShouldShowDeleteDownload(item);

                case SongItemActionType.DeleteFromLibrary:
                    // Shown only when the song is already in the collection, unlike the library
                    // list, where it always shows.
                    return CollectionData.IsInCollection(item);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Each data-dependent action is shown if at least one selected song passes its predicate;
        /// per-song info and artist or album navigation are hidden.
        /// </summary>
        public override bool GetItemsActionVisible(ICollection<T> items, int actionType)
        {
            var type = (SongItemActionType)actionType;

            switch (type)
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
                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    return true;

                case SongItemActionType.GoToArtist:
                case SongItemActionType.GoToAlbum:
                    return false;

                case SongItemActionType.Share:
                    return true;

                case SongItemActionType.Remove:
                    return false;

                case SongItemActionType.DeleteDownload:
                    return items.Any(k => ItemActionHelper.ShouldShowDeleteDownload(k));

                case SongItemActionType.DeleteFromLibrary:
                    return items.Any(k => CollectionData.IsInCollection(k));

                default:
                    return false;
            }
        }

        /// <summary>
        /// songs is typed SongItem[]; since T is a SongItem reference type, array covariance lets a
        /// one-element T[] be stored there.
        /// </summary>
        public override Task InvokeItemAction(T item, int actionType)
        {
            var type = (SongItemActionType)actionType;
            SongItem[] songs;

            switch (type)
            {
                case SongItemActionType.Click:
                    // Tapping inserts the song into now playing and starts it.
                    return ItemActionHelper.NowPlaying_InsertAndPlay_Save(item);

                case SongItemActionType.InfoButton:
                case SongItemActionType.Info:
                    return ItemActionHelper.ShowInfo(item);

                case SongItemActionType.AddToLibrary:
                    songs = new[] { item };
                    return ItemActionHelper.AddToCollection_Save(songs);

                case SongItemActionType.Download:
                    songs = new[] { item };
                    return ItemActionHelper.DownloadIfDownloadable(songs, true);

                case SongItemActionType.PlayNext:
                    songs = new[] { item };
                    return ItemActionHelper.AddToPlayNext(songs);

                case SongItemActionType.AddToQueue:
                    songs = new[] { item };
                    return ItemActionHelper.NowPlaying_AddAndPlayIfNew_Save(songs);

                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    // The song array and this action object go to the dialog, and no task is
                    // awaited.
                    ItemActionHelper.ShowAddToPlaylistDialog(new[] { item }, this);
                    break;

                case SongItemActionType.GoToArtist:
                    return ItemActionHelper.ShowArtistPage(item.Artist);

                case SongItemActionType.GoToAlbum:
                    return ItemActionHelper.ShowAlbumPage(item.Album);

                case SongItemActionType.Share:
                    ShareHelper.Share(item);
                    break;
                case SongItemActionType.DeleteDownload:
                    songs = new[] { item };
                    return ItemActionHelper.DeleteDownload(songs);
                case SongItemActionType.DeleteFromLibrary:
                    // Leaves storage-provider files in place, unlike the library list, which
                    // passes FromUser.
                    CollectionData.Store.Instance.DeleteFromCollection_Save(new[] { item }, DeleteIfStorageProviderOption.DoNotDelete);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Click, info, navigation and Remove have no case, so for a selection they complete
        /// without effect.
        /// </summary>
        public override Task InvokeItemsAction(ICollection<T> items, int actionType)
        {
            var type = (SongItemActionType)actionType;
            SongItem[] songs;

            switch (type)
            {
                case SongItemActionType.AddToLibrary:
                    songs = items.ToArray();
                    return ItemActionHelper.AddToCollection_Save(songs);

                case SongItemActionType.Download:
                    songs = items.ToArray();
                    return ItemActionHelper.DownloadIfDownloadable(songs, true);

                case SongItemActionType.PlayNext:
                    songs = items.ToArray();
                    return ItemActionHelper.AddToPlayNext(songs);

                case SongItemActionType.AddToQueue:
                    songs = items.ToArray();
                    return ItemActionHelper.NowPlaying_AddAndPlayIfNew_Save(songs);

                case SongItemActionType.AddToButton:
                case SongItemActionType.AddTo:
                    ItemActionHelper.ShowAddToPlaylistDialog(items.ToArray(), this);
                    break;
                case SongItemActionType.Share:
                    songs = items.ToArray();
                    ShareHelper.Share(songs);
                    break;
                case SongItemActionType.DeleteDownload:
                    songs = items.ToArray();
                    return ItemActionHelper.DeleteDownload(songs);
                case SongItemActionType.DeleteFromLibrary:
                    // The collection is passed as is, with no array copy.
                    CollectionData.Store.Instance.DeleteFromCollection_Save(items, DeleteIfStorageProviderOption.DoNotDelete);
                    break;
            }

            return Task.CompletedTask;
        }
    }
}
