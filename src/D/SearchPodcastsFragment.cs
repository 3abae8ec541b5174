/*
 * Searches podcasts and shows the results with a podcast adapter and podcast item actions, all
 * typed to DiscoveredPodcastItem so that the actions, adapter and results agree.
 */
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music.D
{
    public sealed class SearchPodcastsFragment :
        SearchFragmentBase<DiscoveredPodcastItem>
    {
        #region Init

        public static SearchPodcastsFragment NewInstance() => new SearchPodcastsFragment();

        #endregion

        #region Property

        public override ItemActionBase<DiscoveredPodcastItem> ItemAction { get; } =
            new PodcastItemAction<DiscoveredPodcastItem>();

        #endregion

        #region Event handling

        /// <summary>
        /// The adapter gets this fragment and the recycler view it is built for.
        /// </summary>
        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new PodcastItemViewAdapter<DiscoveredPodcastItem>(this, recyclerView);
        }

        protected override Task<ICollection<DiscoveredPodcastItem>> PerformSearch(string query)
        {
            // Passes the query unchanged to ItemActionHelper's podcast search.
            return ItemActionHelper.PerformPodcastSearch(query);
        }

        #endregion
    }
}
