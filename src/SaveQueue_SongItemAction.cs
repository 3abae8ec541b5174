/*
 * Offers the now-playing pane's song actions in a save-queue context. It hides AddToQueue and
 * Remove for both single and multi selections, and leaves all other visibility and every
 * invocation to NowPlayingPane_SongItemAction.
 */
using System.Collections.Generic;
using Plugin.MediaManager.Abstractions;

namespace Music
{
    public class SaveQueue_SongItemAction : NowPlayingPane_SongItemAction
    {
        public override bool GetItemActionVisible(IMediaFile item, int actionType)
        {
            SongItemActionType type = (SongItemActionType)actionType;
            // These two are hidden regardless of the item; every other code gets the base answer.
            if (type == SongItemActionType.AddToQueue || type == SongItemActionType.Remove)
                return false;

            return base.GetItemActionVisible(item, actionType);
        }

        public override bool GetItemsActionVisible(ICollection<IMediaFile> items, int actionType)
        {
            SongItemActionType type = (SongItemActionType)actionType;
            if (type == SongItemActionType.AddToQueue || type == SongItemActionType.Remove)
                return false;

            return base.GetItemsActionVisible(items, actionType);
        }
    }
}
