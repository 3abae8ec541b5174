/*
 * Item actions for playlists in a grid. Action type 0 is hidden there, and other types use the
 * base rules.
 */
using System.Collections.Generic;

namespace Music
{
    public class PlaylistGridItemAction : PlaylistItemAction
    {
        public override bool GetItemActionVisible(PlaylistItem item, int actionType)
        {
            if (actionType == 0)
            {
                return false;
            }
            else
            {
                return base.GetItemActionVisible(item, actionType);
            }
        }

        public override bool GetItemsActionVisible(ICollection<PlaylistItem> items, int actionType)
        {
            // The same rule applies to a multi-selection, so action 0 stays hidden whether one
            // playlist or many are selected.
            if (actionType == 0)
            {
                return false;
            }
            else
            {
                return base.GetItemsActionVisible(items, actionType);
            }
        }
    }
}
