/*
 * Decides which song actions appear for episodes of one podcast and carries them out, for a single
 * episode or for a multi-selection. The Get...Visible methods answer per action type. The
 * Invoke... methods run the chosen action, mostly by delegating to ItemActionHelper or
 * ShareHelper. The podcast given to the constructor supplies the episode list used when an episode
 * is clicked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Music
{
    public class PodcastDetail_SongItemAction : SongItemActionBase<CollectionPodcastSongItem>
    {
        /// <summary>
        /// Only read here: its Songs are used when an episode is clicked, and it is passed as
        /// context to the now-playing helper.
        /// </summary>
        readonly CollectionPodcastItem podcastItem;

        public PodcastDetail_SongItemAction(CollectionPodcastItem podcastItem)
        {
            this.podcastItem = podcastItem;
        }

        /// <summary>
        /// actionType arrives as an int and is cast to SongItemActionType, and any value not listed
        /// falls to default and is hidden. Library, queue and add-to actions are hidden here. Info,
        /// Download and DeleteDownload depend on the episode's own state through ItemActionHelper.
        /// </summary>
        public override bool GetItemActionVisible(CollectionPodcastSongItem item, int actionType)
        {
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.ContextMenuEnabled: return true;
                case SongItemActionType.Click: return true;
                case SongItemActionType.InfoButton: return ItemActionHelper.ShouldShowInfoButton(item);
                case SongItemActionType.Info: return ItemActionHelper.ShouldShowInfoMenu(item);
                case SongItemActionType.AddToLibrary: return false;
                case SongItemActionType.Download: return ItemActionHelper.ShouldShowDownload(item);
                case SongItemActionType.PlayNext: return false;
                case SongItemActionType.AddToQueue: return false;
                case SongItemActionType.AddToButton: return false;
                case SongItemActionType.AddTo: return false;
                case SongItemActionType.Share: return true;
                case SongItemActionType.Remove: return false;
                case SongItemActionType.DeleteDownload: return ItemActionHelper.ShouldShowDeleteDownload(item);
                case SongItemActionType.DeleteFromLibrary: return false;
                default: return false;
            }
        }

        /// <summary>
        /// Click is not listed, so it is hidden for selections. Download and DeleteDownload show
        /// when at least one selected episode qualifies, so an empty selection makes both false.
        /// Share and the context menu stay visible.
        /// </summary>
        public override bool GetItemsActionVisible(ICollection<CollectionPodcastSongItem> items, int actionType)
        {
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.ContextMenuEnabled: return true;
                case SongItemActionType.InfoButton: return false;
                case SongItemActionType.Info: return false;
                case SongItemActionType.AddToLibrary: return false;
                case SongItemActionType.Download: return items.Any(k => ItemActionHelper.ShouldShowDownload(k));
                case SongItemActionType.PlayNext: return false;
                case SongItemActionType.AddToQueue: return false;
                case SongItemActionType.AddToButton: return false;
                case SongItemActionType.AddTo: return false;
                case SongItemActionType.Share: return true;
                case SongItemActionType.Remove: return false;
                case SongItemActionType.DeleteDownload: return items.Any(k => ItemActionHelper.ShouldShowDeleteDownload(k));
                case SongItemActionType.DeleteFromLibrary: return false;
                default: return false;
            }
        }

        /// <summary>
        /// Asynchronous actions return the helper's task. Share runs synchronously and, like any
        /// unhandled action type, ends with a completed task.
        /// </summary>
        public override Task InvokeItemAction(CollectionPodcastSongItem item, int actionType)
        {
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.Click:
                    {
                        // The clicked episode is passed to the now-playing helper together with a
                        // snapshot array of all the podcast's episodes and the podcast itself.
                        // Changes to Songs afterwards do not alter that array.
                        var songList = podcastItem.Songs.ToArray();
                        return ItemActionHelper.NowPlaying_Playlist_Reload_Save(songList, item, podcastItem);
                    }
                case SongItemActionType.InfoButton:
                case SongItemActionType.Info:
                    {
                        return ItemActionHelper.ShowInfo(item);
                    }
                case SongItemActionType.Download:
                    {
                        // Wraps the single episode in an array because the download helper takes a
                        // collection.
                        var items = new CollectionPodcastSongItem[] { item };
                        return ItemActionHelper.DownloadIfDownloadable(items, true);
                    }
                case SongItemActionType.Share:
                    {
                        ShareHelper.Share(item);
                        break;
                    }
                case SongItemActionType.DeleteDownload:
                    {
                        var items = new CollectionPodcastSongItem[] { item };
                        return ItemActionHelper.DeleteDownload(items);
                    }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only Download, Share and DeleteDownload act on a selection, and each copies the
        /// selection to an array first. Every other type does nothing and returns a completed task.
        /// </summary>
        public override Task InvokeItemsAction(ICollection<CollectionPodcastSongItem> items, int actionType)
        {
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.Download:
                    {
                        var songs = items.ToArray();
                        return ItemActionHelper.DownloadIfDownloadable(songs, true);
                    }
                case SongItemActionType.Share:
                    {
                        var songs = items.ToArray();
                        ShareHelper.Share(songs);
                        break;
                    }
                case SongItemActionType.DeleteDownload:
                    {
                        var songs = items.ToArray();
                        return ItemActionHelper.DeleteDownload(songs);
                    }
            }

            return Task.CompletedTask;
        }
    }
}
