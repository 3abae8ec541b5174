/*
 * Song actions inside a collection cloud playlist's detail page. Action type 1 plays the song from
 * the playlist's view for its source, and every other type is handled by the base class.
 */
using System.Threading.Tasks;

namespace Music
{
    public class CloudPlaylistDetail_SongItemAction : PlaylistDetail_SongItemAction
    {
        public CloudPlaylistDetail_SongItemAction() : base()
        {
        }

        public CloudPlaylistDetail_SongItemAction(CollectionCloudPlaylistItem playlistItem) : base(playlistItem)
        {
        }

        public override Task InvokeItemAction(PlaylistSongItem item, int actionType)
        {
            if (actionType == 1)
            {
                // If the held playlist is missing or is not a collection cloud playlist, action 1
                // finishes without doing anything.
                CollectionCloudPlaylistItem playlist = this.PlaylistItemNullable as CollectionCloudPlaylistItem;
                if (playlist != null)
                {
                    // YouTube songs and online-music songs are kept in separate views, and the
                    // tapped song's source picks which one becomes the play list.
                    SortedSetObservableCollection<PlaylistSongItem> songs = item.IsYouTube ? playlist.YouTubeSongsView : playlist.OnlineMusicSongsView;
                    return ItemActionHelper.NowPlaying_PlayCloudPlaylist_Save(playlist, songs, item);
                }

                return Task.CompletedTask;
            }
            else
            {
                return base.InvokeItemAction(item, actionType);
            }
        }
    }
}
