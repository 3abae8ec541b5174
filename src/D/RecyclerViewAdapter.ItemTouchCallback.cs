/*
 * Adds drag reordering and swipe-to-remove to the adapter's rows. Rows may be dragged up or down
 * and swiped toward start or end, but long-press drag is off, so a drag starts only through an
 * explicit StartDrag call. OnMove turns adapter positions into list indexes by skipping the
 * optional header and refuses to move the header or footer. It then reorders the shared Items list
 * while the adapter ignores collection-changed events, notifies the view, and asks the subclass to
 * save the new order. A row can be swiped only if its remove action is visible, and a finished
 * swipe closes any action mode and runs that remove action.
 */
using System;
using AndroidX.RecyclerView.Widget;
using static AndroidX.RecyclerView.Widget.RecyclerView;
using static AndroidX.RecyclerView.Widget.ItemTouchHelper;

namespace Music.D
{
    public abstract partial class RecyclerViewAdapter<T> : RecyclerView.Adapter, IItemChangedHandler, Android.Views.View.IOnCreateContextMenuListener, AndroidX.AppCompat.View.ActionMode.ICallback
    {
        /// <summary>
        /// The adapter constructor creates this callback only when drag-drop is enabled; it reads
        /// the adapter's header and footer settings and its Items list.
        /// </summary>
        private class ItemTouchCallback : SimpleCallback
        {
            private readonly RecyclerViewAdapter<T> adapter;
            /// <summary>
            /// Drag directions are Up and Down and swipe directions are Start and End; GetSwipeDirs
            /// then narrows swiping row by row.
            /// </summary>
            public ItemTouchCallback(RecyclerViewAdapter<T> adapter) : base(ItemTouchHelper.Up | ItemTouchHelper.Down, ItemTouchHelper.Start | ItemTouchHelper.End)
            {
                this.adapter = adapter;
            }

            public override bool IsItemViewSwipeEnabled
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// With this false, dragging begins only when a row's drag handle or more button calls
            /// touchHelper.StartDrag, as set up in ItemViewHolder.
            /// </summary>
            public override bool IsLongPressDragEnabled
            {
                get
                {
                    return false;
                }
            }

            public override bool OnMove(RecyclerView recyclerView, ViewHolder viewHolder, ViewHolder target)
            {
                // Both positions are adapter positions, which count the header row if there is
                // one.
                var oldPosition = viewHolder.AdapterPosition;
                var newPosition = target.AdapterPosition;
                var oldIndex = oldPosition;
                var newIndex = newPosition;
                if (adapter.getHeaderViewFunc != null)
                {
                    // Dragging the header itself throws, while dropping onto the header returns
                    // false, which rejects that move.
                    if (oldPosition == 0)
                    {
                        //The header should not be movable or swipeable.
                        throw new NotSupportedException();
                    }

                    if (newPosition == 0)
                    {
                        return false;
                    }

                    // Example: with a header, dragging adapter position 3 to position 1 moves
                    // Items[2] to index 0.
                    oldIndex = oldPosition - 1;
                    newIndex = newPosition - 1;
                }

                if (adapter.getFooterViewFunc != null)
                {
                    // The footer check compares adapter positions, so it uses the unadjusted
                    // oldPosition and newPosition.
                    var footerIndex = adapter.ItemCount - 1;
                    if (oldPosition == footerIndex)
                    {
                        //The footer should not be movable or swipeable. 
                        throw new NotSupportedException();
                    }

                    if (newPosition == footerIndex)
                    {
                        return false;
                    }
                }

                var item = adapter.Items[oldIndex];
                // RemoveAt and Insert each raise CollectionChanged, and the flag makes
                // Items_CollectionChanged skip both, so the single NotifyItemMoved below is the
                // only notification the view gets.
                this.adapter.disableCollectionChangedWhileDragging = true;
                adapter.Items.RemoveAt(oldIndex);
                adapter.Items.Insert(newIndex, item);
                this.adapter.disableCollectionChangedWhileDragging = false;
                // Items that track ordering are told their new index and shown the reordered list.
                if (item is IOrderingAware<T> itemOrderingAware)
                {
                    itemOrderingAware.OnItemMoved(newIndex, adapter.Items);
                }

                // The view is notified with adapter positions, not list indexes, because it counts
                // the header row.
                adapter.NotifyItemMoved(oldPosition, newPosition);
                adapter.SaveOnItemMoved();

                // Returning true tells ItemTouchHelper the move was accepted.
                return true;
            }

            public override int GetSwipeDirs(RecyclerView recyclerView, ViewHolder viewHolder)
            {
                // Returning 0 turns off swiping for the header and footer rows.
                if (adapter.getHeaderViewFunc != null && viewHolder.AdapterPosition == 0)
                {
                    return 0;
                }

                if (adapter.getFooterViewFunc != null && viewHolder.AdapterPosition == (adapter.ItemCount - 1))
                {
                    return 0;
                }

                if (viewHolder is ItemViewHolder itemViewHolder)
                {
                    // Only rows whose remove-from-library action is visible keep the constructor's
                    // Start and End swipe directions.
                    if (adapter.ItemAction.GetItemActionVisible(itemViewHolder.CurrentItem, Enums.DeviceActionName.RemoveFromMusicLibrary))
                    {
                        return base.GetSwipeDirs(recyclerView, viewHolder);
                    }
                }
                else
                {
                    // Any other holder type is logged and cannot be swiped.
                    Logger.LogDebugUnexpectedError("GetSwipeDirs", viewHolder?.GetType().ToString());
                }

                return 0;
            }

            public override async void OnSwiped(ViewHolder viewHolder, int direction)
            {
                // Any open action mode is finished before the removal runs.
                adapter.ActionMode?.Finish();
                // The cast holds because GetSwipeDirs enables swiping only for ItemViewHolder
                // rows.
                await adapter.ItemAction.InvokeItemAction(((ItemViewHolder)viewHolder).CurrentItem, Enums.DeviceActionName.RemoveFromMusicLibrary);
            }
        }
    }
}
