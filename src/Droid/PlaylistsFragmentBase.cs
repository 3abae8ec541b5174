namespace Music.Droid
{
    using Android.Support.V7.Widget;
    using CollectionData;

    public abstract class PlaylistsFragmentBase : ItemListFragmentBase<PlaylistItem>
    {
        /// <summary>
        /// All playlist lists share one adapter type.
        /// </summary>
        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView) => new PlaylistItemViewAdapter(this, recyclerView);
    }
}
