/*
 * Searches the collection and shows the results as songs. It supplies SearchFragmentBase with song
 * item actions, a song list adapter and a collection search call.
 */
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music.D
{
    public sealed class SearchMyLibraryFragment :
        SearchFragmentBase<DiscoveredSongItem>
    {
        #region Init

        /// <summary>
        /// Takes no arguments, so every instance starts the same way.
        /// </summary>
        public static SearchMyLibraryFragment NewInstance() => new SearchMyLibraryFragment();

        #endregion

        #region Property

        public override ItemActionBase<DiscoveredSongItem> ItemAction { get; } =
            new Search_SongItemAction<DiscoveredSongItem>();

        #endregion

        #region Event handling

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new SongItemViewAdapter<DiscoveredSongItem>(this, recyclerView);
        }

        protected override Task<ICollection<DiscoveredSongItem>> PerformSearch(string query)
        {
            // Passes the query unchanged to ItemActionHelper's collection search.
            return ItemActionHelper.PerformCollectionSearch(query);
        }

        #endregion
    }
}
