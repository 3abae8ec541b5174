/*
 * Searches for podcasts and shows the DiscoveredPodcastItem results with the podcast item adapter
 * and podcast item action, the same adapter and action types the subscribed podcasts page uses for
 * collection items.
 */
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using System.Collections.Generic;

namespace Music.Droid
{
    public sealed class SearchPodcastsFragment : SearchFragmentBase<DiscoveredPodcastItem>
    {
        /// <summary>
        /// This getter-only property has no initializer, so it is always null for this page.
        /// </summary>
        public override SearchFragmentFactory FragmentToReplace { get; }

        public static SearchPodcastsFragment NewInstance()
        {
            return new SearchPodcastsFragment();
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new PodcastItemViewAdapter<DiscoveredPodcastItem>(this, recyclerView);
        }

        protected override System.Threading.Tasks.Task<ICollection<DiscoveredPodcastItem>> PerformSearch(Query query)
        {
            // Only the query's Value is passed to the podcast search.
            return ItemActionHelper.PerformPodcastSearch(query.Value);
        }

        public override ItemActionBase<DiscoveredPodcastItem> ItemAction { get; } = new PodcastItemAction<DiscoveredPodcastItem>();

        protected override string DefaultTextViewTitle { get; } = AppResource.String.MenuSearch;
    }
}
