/*
 * Gives song actions to the library's song list of CollectionSongItem. It follows the search list
 * closely, with these differences: AddToLibrary is always hidden and DeleteFromLibrary always
 * shown. Deletion also passes FromUser for storage-provider files instead of leaving them. Single
 * items go through one-element arrays into the shared ItemActionHelper calls, and selections show
 * a data-dependent action when any item qualifies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Music
{
    public sealed class Songs_SongItemAction : SongItemActionBase<CollectionSongItem>
    {
        /// <summary>
        /// Queue, playlist, share and delete entries always show; info, download and navigation
        /// depend on the helper predicates for this song.
        /// </summary>
        public override bool GetItemActionVisible(CollectionSongItem item, int actionType)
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
                    // Hidden because every item here is already a library song.
                    return false;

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
                    // Always shown, since every CollectionSongItem belongs to the collection.
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// A selection hides info, add-to-library and navigation. Download and DeleteDownload need
        /// one qualifying song, and the rest show unconditionally.
        /// </summary>
        public override bool GetItemsActionVisible(ICollection<CollectionSongItem> items, int actionType)
        {
            var type = (SongItemActionType)actionType;

            switch (type)
            {
                case SongItemActionType.ContextMenuEnabled:
                    return true;
                case SongItemActionType.InfoButton:
                case SongItemActionType.Info:
                case SongItemActionType.AddToLibrary:
                    return false;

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
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Each case mirrors the search list except the library deletion mode; the returned task is
        /// the helper's own, or a completed one for dialog, share and delete.
        /// </summary>
        public override Task InvokeItemAction(CollectionSongItem item, int actionType)
        {
            var type = (SongItemActionType)actionType;
            // Holds SongItem arrays built from CollectionSongItem values through array covariance.
            SongItem[] songs;

            switch (type)
            {
                case SongItemActionType.Click:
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
                    // FromUser is passed through to the store with the single-song array.
                    CollectionData.Store.Instance.DeleteFromCollection_Save(new[] { item }, DeleteIfStorageProviderOption.FromUser);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// AddToLibrary, Click, info, navigation and Remove have no case, so they complete without
        /// effect for a selection.
        /// </summary>
        public override Task InvokeItemsAction(ICollection<CollectionSongItem> items, int actionType)
        {
            var type = (SongItemActionType)actionType;
            SongItem[] songs;

            switch (type)
            {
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
                    // The selection is copied to an array before deletion, with the same FromUser
                    // option as the single path.
                    CollectionData.Store.Instance.DeleteFromCollection_Save(items.ToArray(), DeleteIfStorageProviderOption.FromUser);
                    break;
            }

            return Task.CompletedTask;
        }
    }
}
