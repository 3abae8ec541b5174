/*
 * Gives every playlist list fragment a PlaylistItemViewAdapter bound to the fragment and its
 * RecyclerView.
 */
namespace Music.Droid
{
    using AndroidX.RecyclerView.Widget;
    using Music.D;

    public abstract class PlaylistsFragmentBase : ItemListFragmentBase<PlaylistItem>
    {
        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView) => new PlaylistItemViewAdapter(this, recyclerView);
    }
}
