/*
 * Searches offline music and shows the results as songs, supplying SearchFragmentBase with song
 * item actions, a song adapter and the offline search call.
 */
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music.D
{
    public sealed class SearchOfflineMusicFragment :
        SearchFragmentBase<DiscoveredSongItem>
    {
        #region Init

        public static SearchOfflineMusicFragment NewInstance() => new SearchOfflineMusicFragment();

        #endregion

        #region Property

        public override ItemActionBase<DiscoveredSongItem> ItemAction { get; } =
            new Search_SongItemAction<DiscoveredSongItem>();
        #endregion

        #region Event handling

        /// <summary>
        /// The adapter gets this fragment and the recycler view it is built for.
        /// </summary>
        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new SongItemViewAdapter<DiscoveredSongItem>(this, recyclerView);
        }

        protected override Task<ICollection<DiscoveredSongItem>> PerformSearch(string query)
        {
            // Passes the query unchanged to ItemActionHelper's offline music search.
            return ItemActionHelper.PerformOfflineMusicSearch(query);
        }

        #endregion
    }
}
