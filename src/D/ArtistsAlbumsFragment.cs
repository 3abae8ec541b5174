/*
 * Base for fragments that list artists or albums as playlist items, with one shared item action,
 * adapter and empty-list message. The two nested sealed classes differ only in which store view
 * they list.
 */
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using static Music.CollectionData;

namespace Music.D
{
  public abstract class ArtistsAlbumsFragment : ItemListFragmentBase<PlaylistItem>
  {
    protected override string NoItemsStatusText => AppResource.String.message_listen_music_offline;
    public override ItemActionBase<PlaylistItem> ItemAction { get; } = new PlaylistItemAction();

    protected override RecyclerView.Adapter GetAdapter(RecyclerView recycleView)
    {
      return new PlaylistItemViewAdapter(this, recycleView);
    }

    public sealed class ArtistsFragment : ArtistsAlbumsFragment
    {
      public static ArtistsFragment NewInstance() => new ArtistsFragment();
      /// <summary>
      /// Read once when the fragment is built, from the shared collection store.
      /// </summary>
      public override IList<PlaylistItem> Items { get; } = Store.Instance.ArtistsView;
    }

    public sealed class AlbumsFragment : ArtistsAlbumsFragment
    {
      public static AlbumsFragment NewInstance() => new AlbumsFragment();
      public override IList<PlaylistItem> Items { get; } = Store.Instance.AlbumsView;
    }
  }
}
