/*
 * Song actions for the now-playing pane: Remove and Delete from Library are always hidden there,
 * for one item or many, and every other action follows the base class rules.
 */
using Plugin.MediaManager.Abstractions;
using System.Collections.Generic;

namespace Music
{
    public class NowPlayingPane_SongItemAction : NowPlayingSongs_SongItemAction
    {
        public override bool GetItemActionVisible(IMediaFile item, int actionType)
        {
            // The int is cast to SongItemActionType, and any value other than these two falls
            // through to the base.
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.Remove:
                case SongItemActionType.DeleteFromLibrary:
                    return false;
            }

            return base.GetItemActionVisible(item, actionType);
        }
        public override bool GetItemsActionVisible(ICollection<IMediaFile> /*!*/ items, int actionType)
        {
            switch ((SongItemActionType)actionType)
            {
                case SongItemActionType.Remove:
                case SongItemActionType.DeleteFromLibrary:
                    return false;
            }

            return base.GetItemsActionVisible(items, actionType);
        }
    }
}
