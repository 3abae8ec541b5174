/*
 * Playlist detail fragments for cloud playlists, in two nested variants that list either the
 * YouTube songs or the online music songs of the same playlist. SetupArguments stores the name,
 * type and id in the arguments. OnCreate picks the song action after base.OnCreate has run, from
 * whatever PlaylistItem then holds.
 */
using System.Collections.Generic;
using Android.OS;

namespace Music.D
{
  public class CloudPlaylistDetailFragment : PlaylistDetailFragment
  {
    private ItemActionBase<PlaylistSongItem> itemAction;
    /// <summary>
    /// Null until OnCreate has run.
    /// </summary>
    public override ItemActionBase<PlaylistSongItem> ItemAction => itemAction;

    public sealed class YouTubeCloudPlaylistDetailFragment : CloudPlaylistDetailFragment
    {
      public static YouTubeCloudPlaylistDetailFragment NewInstance(PlaylistItem playlistItem)
      {
        var fragment = new YouTubeCloudPlaylistDetailFragment();
        SetupArguments(fragment, playlistItem);
        return fragment;
      }

      public override IList<PlaylistSongItem> Items
      {
        get
        {
          // A playlist that is not a CollectionCloudPlaylistItem gets a new empty list on every
          // read.
          return this.PlaylistItem is CollectionCloudPlaylistItem cloudItem ? cloudItem.YouTubeSongsView : new List<PlaylistSongItem>();
        }
      }
    }

    public sealed class OnlineCloudPlaylistDetailFragment : CloudPlaylistDetailFragment
    {
      public static OnlineCloudPlaylistDetailFragment NewInstance(PlaylistItem playlistItem)
      {
        var fragment = new OnlineCloudPlaylistDetailFragment();
        SetupArguments(fragment, playlistItem);
        return fragment;
      }

      public override IList<PlaylistSongItem> Items
      {
        get
        {
          return this.PlaylistItem is CollectionCloudPlaylistItem cloudItem ? cloudItem.OnlineMusicSongsView : new List<PlaylistSongItem>();
        }
      }
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      // Cloud playlists get the cloud-specific action; any other playlist item falls back to the
      // ordinary playlist detail action.
      itemAction = this.PlaylistItem is CollectionCloudPlaylistItem ? new CloudPlaylistDetail_SongItemAction((CollectionCloudPlaylistItem)this.PlaylistItem) : new PlaylistDetail_SongItemAction(this.PlaylistItem);
    }

    protected static void SetupArguments(CloudPlaylistDetailFragment fragment, PlaylistItem playlistItem)
    {
      // Replaces any existing arguments; the playlist type enum is stored as its int value.
      fragment.Arguments = new Bundle();
      fragment.Arguments.PutString("Name", playlistItem.Name);
      fragment.Arguments.PutInt("Type", (int)playlistItem.Type);
      fragment.Arguments.PutString("PlaylistId", playlistItem.PlaylistId);
    }
  }
}
