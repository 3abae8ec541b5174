/*
 * Searches online music for songs and shows the DiscoveredSongItem results with the
 * outside-collection song adapter and the search song action. Its FragmentToReplace factory points
 * to the online playlist search page, tagged with that page's navigation id and the Playlists
 * type.
 */
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Music.Droid.BindingBase;
using System.Collections;
using System.Collections.Generic;

namespace Music.Droid
{
    public sealed class SearchOnlineMusicFragment : SearchFragmentBase<DiscoveredSongItem>
    {
        public static SearchOnlineMusicFragment NewInstance()
        {
            return new SearchOnlineMusicFragment();
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new OutsideCollectionSongItemViewAdapter<DiscoveredSongItem>(this, recyclerView);
        }

        protected override System.Threading.Tasks.Task<ICollection<DiscoveredSongItem>> PerformSearch(Query query)
        {
            // Only the query's Value is passed to the online search.
            return ItemActionHelper.PerformOnlineMusicSearch(query.Value);
        }

        /// <summary>
        /// Built once per fragment; the lambda creates a new playlist search fragment on every
        /// call, paired with its navigation id and the Playlists fragment type.
        /// </summary>
        public override SearchFragmentFactory FragmentToReplace { get; } = new SearchFragmentFactory(
            () => { return SearchOnlineMusicPlaylistFragment.NewInstance(); }, Resource.Id.navigation_searchOnlineMusicPlaylist, SearchFragmentFactory.FragmentType.Playlists);

        public override ItemActionBase<DiscoveredSongItem> ItemAction { get; } = new Search_SongItemAction<DiscoveredSongItem>();

        protected override string DefaultTextViewTitle { get; } = AppResource.String.MenuSearch;
    }
}
