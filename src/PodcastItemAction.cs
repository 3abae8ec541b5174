using System.Collections.Generic;
using System.Threading.Tasks;
using Music.D;

namespace Music
{
    /// <summary>
    /// Podcast rows open the podcast page on click and also play it on the play button. There is
    /// no context menu and nothing to do for a multi-selection.
    /// </summary>
    public class PodcastItemAction<T> : ItemActionBase<T> where T : PodcastItem
    {
        public PodcastItemAction()
        {
            // The menu is never inflated, because the context menu is disabled, so no menu is
            // named.
            ItemActionInflater = new AndroidItemActionInflater<T>(0, new Dictionary<int, int>(), this);
        }

        public override AndroidItemActionInflater<T> ItemActionInflater { get; }
        public override int ContextMenuEnabledActionType { get; } = (int)PodcastItemActionType.ContextMenuEnabled;
        public override int ClickActionType { get; } = (int)PodcastItemActionType.Click;

        public override bool GetItemActionVisible(T item, int actionType)
        {
            switch ((PodcastItemActionType)actionType)
            {
                case PodcastItemActionType.Click:
                case PodcastItemActionType.PlayClick:
                    return true;
                default:
                    return false;
            }
        }

        public override bool GetItemsActionVisible(ICollection<T> items, int actionType)
        {
            return false;
        }

        public override Task InvokeItemAction(T item, int actionType)
        {
            switch ((PodcastItemActionType)actionType)
            {
                case PodcastItemActionType.Click:
                    return item.ShowPodcastDetailPage(false);
                case PodcastItemActionType.PlayClick:
                    return item.ShowPodcastDetailPage(true);
            }

            return Task.CompletedTask;
        }

        public override Task InvokeItemsAction(ICollection<T> items, int actionType)
        {
            return Task.CompletedTask;
        }
    }
}
