/*
 * Adjusts toolbar playlist actions on the detail page: it hides Delete for cloud playlists, opens
 * the add-songs page, and hands deletion to event subscribers as a callback instead of deleting
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music
{
    public sealed class PlaylistDetail_ToolbarPlaylistItemAction : PlaylistItemAction
    {
        public override bool GetItemActionVisible(PlaylistItem item, int actionType)
        {
            if (actionType == (int)PlaylistItemActionType.Delete && item.Type == PlaylistType.Cloud)
                return false;

            return base.GetItemActionVisible(item, actionType);
        }

        public override bool GetItemsActionVisible(ICollection<PlaylistItem> items, int actionType)
        {
            // Only single-playlist visibility is supported; asking about a multi-selection always
            // throws.
            throw new InvalidOperationException();
        }

        protected override Task AddSongs(PlaylistItem playlistItem)
        {
            return ItemActionHelper.ShowAddSongsPage(playlistItem, false);
        }

        protected override void Delete(ICollection<PlaylistItem> playlistItems)
        {
            // The base deletion runs only if a subscriber invokes the supplied Action, so with no
            // subscribers nothing is deleted.
            OnDeleteAction?.Invoke(this, () => base.Delete(playlistItems));
        }

        public event EventHandler<Action>? OnDeleteAction;
    }
}
