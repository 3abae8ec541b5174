/*
 * Searches online music songs and lists them with a song adapter. SearchOnlineMusicFragmentHolder
 * creates it through FragmentItem and shows it first.
 */
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music.D
{
    public sealed class SearchOnlineMusicSongFragment :
        SearchFragmentBase<DiscoveredSongItem>
    {
        /// <summary>
        /// The toggle from these song results leads to playlists, which is the next entry in the
        /// holder's list.
        /// </summary>
        protected override ToggleType? FragmentToggleType => ToggleType.Playlists;

        #region Init   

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
            // Passes the query unchanged to ItemActionHelper's online music search.
            return ItemActionHelper.PerformOnlineMusicSearch(query);
        }

        #endregion
    }
}
