/*
 * Searches YouTube playlists and lists them with a playlist adapter. SearchYouTubeFragmentHolder
 * creates it through FragmentItem as its second entry.
 */
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music.D
{
    public sealed class SearchYouTubePlaylistFragment :
        SearchFragmentBase<PlaylistItem>
    {
        /// <summary>
        /// The toggle from these playlist results leads back to songs, the first entry in the
        /// holder.
        /// </summary>
        protected override ToggleType? FragmentToggleType => ToggleType.Songs;

        #region Init   

        #endregion

        #region Property

        public override ItemActionBase<PlaylistItem> ItemAction { get; } =
            new PlaylistItemAction();

        #endregion

        #region Event handling

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new PlaylistItemViewAdapter(this, recyclerView);
        }

        protected override Task<ICollection<PlaylistItem>> PerformSearch(string query)
        {
            // Passes the query unchanged to the YouTube playlist search.
            return ItemActionHelper.PerformYouTubePlaylistSearch(query);
        }

        #endregion
    }
}
