/*
 * Gives every song list fragment a SongItemViewAdapter bound to the fragment and its RecyclerView.
 */
namespace Music.Droid
{
    using AndroidX.RecyclerView.Widget;
    using Music.D;

    public abstract class SongListFragmentBase<T> : ItemListFragmentBase<T> 
    {
        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView) => new SongItemViewAdapter<T>(this, recyclerView);
    }
}
