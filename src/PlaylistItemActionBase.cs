/*
 * Base for playlist actions shown through an Android context menu. A static table maps menu
 * resource ids to PlaylistItemActionType codes, and the constructor builds the inflater from
 * playlist_context_menu and that table.
 */
using System.Collections.Generic;
using Music.D;

namespace Music
{
    public abstract class PlaylistItemActionBase : ItemActionBase<PlaylistItem>
    {
        /// <summary>
        /// Shared by all instances; the initializer uses Add, so a duplicate resource id would
        /// throw at type initialization.
        /// </summary>
        private static readonly Dictionary<int, int> ReosourceIdToActionTypes = new()
        {
            {Resource.Id.delete_menu, (int)PlaylistItemActionType.Delete},
            {Resource.Id.rename_menu, (int)PlaylistItemActionType.Rename},
            {Resource.Id.add_songs_menu, (int)PlaylistItemActionType.AddSongs},
            {Resource.Id.cast_menu, (int)PlaylistItemActionType.Cast},
            {Resource.Id.shuffle_menu, (int)PlaylistItemActionType.ShufflePlay},
            {Resource.Id.add_podcast_episodes_menu, (int)PlaylistItemActionType.AddPodcastEpisodes},
        };

        public PlaylistItemActionBase()
        {
            ItemActionInflater = new AndroidItemActionInflater<PlaylistItem>(Resource.Menu.playlist_context_menu,
                ReosourceIdToActionTypes, this);
        }

        public override int ClickActionType { get; } = (int)PlaylistItemActionType.Click;
        public override AndroidItemActionInflater<PlaylistItem> ItemActionInflater { get; }
        /// <summary>
        /// Has no initializer, so it stays 0 unless a subclass overrides it.
        /// </summary>
        public override int ContextMenuEnabledActionType { get; }
    }
}
