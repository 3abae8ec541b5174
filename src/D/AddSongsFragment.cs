/*
 * A song list fragment that reports its result through Completed: the add-to-playlist callback of
 * its item action raises Completed with the songs it was given, and NewInstance resets the shared
 * collection refine to All before building one.
 */
using System;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
  public sealed class AddSongsFragment : SongsFragment
  {
    public event EventHandler<SongItem[]> Completed;
    public override ItemActionBase<CollectionSongItem> ItemAction { get; }

    public AddSongsFragment()
    {
      var itemAction = new AddSongs_SongItemAction();
      itemAction.OnAddToPlaylistInvoked += (_, songs) => Completed?.Invoke(this, songs);
      ItemAction = itemAction;
    }

    public static AddSongsFragment NewInstance()
    {
      // This changes shared store state, so any other view of the collection also sees the All
      // refine.
      CollectionData.Store.Instance.ChangeRefine(RefineType.All);
      return new AddSongsFragment();
    }

    protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
    {
      return new AddSongsSongItemViewAdapter(this, recyclerView);
    }
  }
}
