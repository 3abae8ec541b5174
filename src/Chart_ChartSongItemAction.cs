/*
 * Supplies the item actions for chart song entries. A tapped entry opens the search page for that
 * entry's search tag, and no other action is shown or run. The constructor hands the chart menu
 * resource and this object to an Android inflater, which the base type exposes. The visibility
 * methods decide what that inflater shows, and the invoke methods carry out the user's choice.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Music.D;

namespace Music
{
    public sealed class Chart_ChartSongItemAction : ItemActionBase<ChartSongItemBase>
    {
        /// <summary>
        /// Starts empty and gets no entries here, so the inflater receives no resource-id to
        /// action-type pairs from this class.
        /// </summary>
        private static readonly Dictionary<int, int> ResourceIdToActionTypes = new Dictionary<int, int>();

        public Chart_ChartSongItemAction()
        {
            ItemActionInflater = new AndroidItemActionInflater<ChartSongItemBase>(AppResource.MenuResourceIds.chart_song_item_actions, ResourceIdToActionTypes, this);
        }

        public override AndroidItemActionInflater<ChartSongItemBase> ItemActionInflater { get; }
        /// <summary>
        /// No initializer and no setter, so this reads as 0 for every instance.
        /// </summary>
        public override int ContextMenuEnabledActionType { get; }
        public override int ClickActionType { get; } = (int)ChartSongItemActionType.Click;

        /// <summary>
        /// For a single entry only Click counts as visible; ContextMenuEnabled and every other type
        /// return false.
        /// </summary>
        public override bool GetItemActionVisible(ChartSongItemBase item, int actionType)
        {
            var type = (ChartSongItemActionType)actionType;

            switch (type)
            {
                case ChartSongItemActionType.ContextMenuEnabled:
                    return false;
                case ChartSongItemActionType.Click:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns false for every type, so a multi-selection is offered nothing.
        /// </summary>
        public override bool GetItemsActionVisible(ICollection<ChartSongItemBase> items, int actionType)
        {
            var type = (ChartSongItemActionType)actionType;

            switch (type)
            {
                case ChartSongItemActionType.ContextMenuEnabled:
                    return false;
                case ChartSongItemActionType.Click:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only Click does any work, opening the search page with the item's search tag. Any other
        /// type gets an already completed task.
        /// </summary>
        public override Task InvokeItemAction(ChartSongItemBase item, int actionType)
        {
            var type = (ChartSongItemActionType)actionType;

            switch (type)
            {
                case ChartSongItemActionType.Click:
                    return ItemActionHelper.ShowSearchPage(item.GetSearchTag());
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Completes at once for every action type without touching the items.
        /// </summary>
        public override Task InvokeItemsAction(ICollection<ChartSongItemBase> items, int actionType)
        {
            var type = (ChartSongItemActionType)actionType;

            return Task.CompletedTask;
        }
    }
}
