/*
 * Searches the user's own collection for songs and lists the DiscoveredSongItem results with the
 * outside-collection song adapter and the search song action. Unlike the online music search, it
 * provides no replacement fragment factory.
 */
using Android.Support.V7.Widget;
using System.Collections.Generic;

namespace Music.Droid
{
    public sealed class SearchCollectionSongsFragment : SearchFragmentBase<DiscoveredSongItem>
    {
        /// <summary>
        /// This getter-only property has no initializer, so it is always null for this page.
        /// </summary>
        public override SearchFragmentFactory FragmentToReplace { get; }

        public static SearchCollectionSongsFragment NewInstance()
        {
            return new SearchCollectionSongsFragment();
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new OutsideCollectionSongItemViewAdapter<DiscoveredSongItem>(this, recyclerView);
        }

        protected override System.Threading.Tasks.Task<ICollection<DiscoveredSongItem>> PerformSearch(Query query)
        {
            // Only the query's Value is passed to the collection search.
            return ItemActionHelper.PerformCollectionSearch(query.Value);
        }

        public override ItemActionBase<DiscoveredSongItem> ItemAction { get; } = new Search_SongItemAction<DiscoveredSongItem>();

        protected override string DefaultTextViewTitle { get; } = AppResource.String.MenuSearch;
    }
}
