/*
 * A generic RecyclerView adapter over a fragment's observable item list, with an optional header
 * at adapter position 0 and an optional footer at the last position. When a header is present,
 * converting between list index and adapter position adds or subtracts one; the footer comes after
 * all items, so it needs no offset. List changes reach the view through
 * ItemsCollectionChangedHandler, which calls back into the Notify*Internal methods. Rows support
 * taps, a more button, a context menu that starts a multi-select action mode, and, when enabled,
 * drag reordering through ItemTouchCallback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.View;
using AndroidX.AppCompat.Widget;
using ActionMode = AndroidX.AppCompat.View.ActionMode;

namespace Music.D
{
    public abstract partial class RecyclerViewAdapter<T> : RecyclerView.Adapter, IItemChangedHandler, Android.Views.View.IOnCreateContextMenuListener, ActionMode.ICallback
    {
        private readonly int itemLayoutId;
        /// <summary>
        /// When this is non-null a header row exists; OnCreateViewHolder calls it with the parent
        /// to build the header view.
        /// </summary>
        private readonly Func<ViewGroup, View> getHeaderViewFunc;
        private readonly Func<ViewGroup, View> getFooterViewFunc;
        private readonly ItemsCollectionChangedHandler<T> itemsCollectionChangedHandler;
        private readonly SelectedItemsHandler<T> selectedItems;
        /// <summary>
        /// This is null when drag-drop is disabled, and view holders check it to choose between
        /// touch and click listeners.
        /// </summary>
        private readonly ItemTouchHelper touchHelper;
        /// <summary>
        /// Only ItemTouchCallback.OnMove sets this, around its remove and insert, so
        /// Items_CollectionChanged ignores those events.
        /// </summary>
        private bool disableCollectionChangedWhileDragging;

        /// <summary>
        /// Example: 5 items with both a header and a footer give 7, and the footer sits at position
        /// 6.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                var result = Items.Count;
                if (this.getHeaderViewFunc != null)
                {
                    result++;
                }

                if (this.getFooterViewFunc != null)
                {
                    result++;
                }

                return result;
            }
        }
        protected RecyclerView RecyclerView { get; }
        protected IList<T> Items { get; }
        protected ItemActionBase<T> ItemAction { get; }
        protected ActionModeWrapper ActionMode { get; private set; }

        /// <summary>
        /// Items is the fragment's own list; OnAttachedToRecyclerView casts it to
        /// INotifyCollectionChanged, and OnViewAttachedToWindow casts each item to
        /// INotifyPropertyChanged.
        /// </summary>
        protected RecyclerViewAdapter(int itemLayoutId, ItemListFragmentBase<T> fragment, RecyclerView recyclerView)
        {
            this.itemLayoutId = itemLayoutId;
            RecyclerView = recyclerView;
            Items = fragment.Items;
            ItemAction = fragment.ItemAction;
            getHeaderViewFunc = fragment.GetHeaderViewFunc;
            getFooterViewFunc = fragment.GetFooterViewFunc;
            itemsCollectionChangedHandler = new ItemsCollectionChangedHandler<T>(Items, this);
            selectedItems = new SelectedItemsHandler<T>(Items, ItemAction, this);
            if (fragment.EnableDragdrop)
            {
                touchHelper = new ItemTouchHelper(new ItemTouchCallback(this));
                touchHelper.AttachToRecyclerView(recyclerView);
            }
        }

        protected abstract RecyclerView.ViewHolder CreateViewHolder(View view);

        protected abstract void SaveOnItemMoved();

        /// <summary>
        /// int.MinValue and int.MaxValue serve as header and footer view types, which
        /// OnCreateViewHolder maps back; item rows keep the base type.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (getHeaderViewFunc != null && position == 0)
            {
                return int.MinValue;
            }

            if (getFooterViewFunc != null && position == (ItemCount - 1))
            {
                return int.MaxValue;
            }

            return base.GetItemViewType(position);
        }

        #region override methods
        /// <summary>
        /// Subscriptions made here are removed in OnDetachedFromRecyclerView; a completed item
        /// action finishes the action mode.
        /// </summary>
        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            ((INotifyCollectionChanged)Items).CollectionChanged += Items_CollectionChanged;
            ItemAction.ItemActionInflater.ActionCompleted += ItemAction_ActionCompleted;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            ((INotifyCollectionChanged)this.Items).CollectionChanged -= this.Items_CollectionChanged;
            this.ItemAction.ItemActionInflater.ActionCompleted -= ItemAction_ActionCompleted;
            // Per-row subscriptions made in OnViewAttachedToWindow are also released when the
            // adapter detaches.
            itemsCollectionChangedHandler.DetachAll();
        }

        public override void OnViewAttachedToWindow(Java.Lang.Object holder)
        {
            base.OnViewAttachedToWindow(holder);
            var itemViewHolder = (RecyclerView.ViewHolder)holder;
            var position = itemViewHolder.AdapterPosition;
            if (this.getHeaderViewFunc != null && position == 0)
            {
                return;
            }

            if (this.getFooterViewFunc != null && position == this.ItemCount - 1)
            {
                return;
            }

            // Example: with a header, adapter position 4 maps to Items[3].
            var index = this.getHeaderViewFunc == null ? position : position - 1;
            // This cast throws InvalidCastException if an item does not implement
            // INotifyPropertyChanged.
            var item = (System.ComponentModel.INotifyPropertyChanged)Items[index];
            // The handler receives the item so it can follow that row's property changes;
            // OnViewHolderDetached later needs only the holder.
            itemsCollectionChangedHandler.OnViewHolderAttached(itemViewHolder, item);
        }

        public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
        {
            base.OnViewDetachedFromWindow(holder);
            var itemViewHolder = (RecyclerView.ViewHolder)holder;
            var position = itemViewHolder.AdapterPosition;
            if (this.getHeaderViewFunc != null && position == 0)
            {
                return;
            }

            if (this.getFooterViewFunc != null && position == this.ItemCount - 1)
            {
                return;
            }

            itemsCollectionChangedHandler.OnViewHolderDetached(itemViewHolder);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == int.MinValue)
            {
                // The header and footer use EmptyViewHolder, so OnBindViewHolder has nothing to
                // bind for them.
                return new EmptyViewHolder(getHeaderViewFunc(parent));
            }

            if (viewType == int.MaxValue)
            {
                return new EmptyViewHolder(getFooterViewFunc(parent));
            }

            // attachToRoot is false because RecyclerView adds the row view itself.
            var itemView = LayoutInflater.From(parent.Context).Inflate(itemLayoutId, parent, false);
            return CreateViewHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (getHeaderViewFunc != null && position == 0)
            {
                return;
            }

            if (this.getFooterViewFunc != null && position == (this.ItemCount - 1))
            {
                return;
            }

            // GetItemFromAdapterPosition removes the header offset.
            var item = GetItemFromAdapterPosition(position);
            ((ItemViewHolder)holder).Bind(item);
        }

        public void OnCreateContextMenu(IContextMenu menu, View view, Android.Views.IContextMenuContextMenuInfo menuInfo)
        {
            // GetItem returns default(T) when the view has no adapter position, and no menu is
            // built.
            var item = GetItem(view);
            if (item != null)
            {
                this.OnLongPress(menu, item);
            }
        }

        #endregion

        #region IItemChangedHandler implementation

        public void NotifyItemInsertedInternal(int position, object ignored)
        {
            // Each Internal method turns a list index from the collection handler into an adapter
            // position by adding 1 when a header exists.
            var hasHeaderView = this.getHeaderViewFunc == null ? 0 : 1;
            var adapterPosition = position + hasHeaderView;
            this.NotifyItemInserted(adapterPosition);
            // Workaround: If the first item is inserted, NotifyItemInserted doesn't scroll to the first item.
            if (adapterPosition == 0)
            {
                this.RecyclerView.ScrollToPosition(adapterPosition);
            }
        }

        public void NotifyItemRemovedInternal(int position, object oldItem)
        {
            var hasHeaderView = this.getHeaderViewFunc == null ? 0 : 1;
            this.NotifyItemRemoved(position + hasHeaderView);
        }

        public void NotifyItemChangedInternal(int position, object newItem, object oldItem)
        {
            var hasHeaderView = this.getHeaderViewFunc == null ? 0 : 1;
            this.NotifyItemChanged(position + hasHeaderView);
        }

        public void NotifyItemMovedInternal(int oldPosition, int newPosition)
        {
            var hasHeaderView = this.getHeaderViewFunc == null ? 0 : 1;
            this.NotifyItemMoved(oldPosition + hasHeaderView, newPosition + hasHeaderView);
        }

        public void NotifyDataSetChangedInternal()
        {
            this.NotifyDataSetChanged();
        }

        /// <summary>
        /// A property change on an item is forwarded as a full change of that row.
        /// </summary>
        public void NotifyItemPropertyChangedInternal(int position, object item, string propertyName)
        {
            NotifyItemChangedInternal(position, item, item);
        }
        #endregion

        #region IActionModeCallback implementation
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            // Returning false leaves action item clicks unhandled by this callback.
            return false;
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            // After the menu is built from the current selection, every row is rebound, because
            // Bind picks icons by whether an action mode is active.
            this.ActionMode = new ActionModeWrapper(mode);
            this.ActionMode.CreateMenu(selectedItems, ItemAction);
            this.NotifyDataSetChanged();
            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            // The mode and selection are cleared before rebinding so rows go back to their normal
            // look.
            this.ActionMode = null;
            selectedItems.ClearSelectedItems();
            this.NotifyDataSetChanged();
        }
        #endregion

        protected virtual async void OnItemClick(T item)
        {
            // Without an action mode a tap runs the item's click action; during one it goes to
            // selection handling.
            if (this.ActionMode == null)
            {
                await this.ItemAction.InvokeClickAction(item);
            }
            else
            {
                this.OnActionModeItemSelected(item);
            }
        }

        protected void OnActionModeItemSelected(T item)
        {
            // This runs only if the current activity passes the check; the lambda lets the
            // selection handler start the action mode, with this adapter as callback, and the
            // title then shows the selected count.
            if (ActivityBase.TryGetIfCurrentAndRunning("OnActionModeItemSelected", out var activity, null, ActivityBase.OverriddenActivityStateChecks.IsCurrent))
            {
                selectedItems.OnActionModeItemSelected(item, this.ActionMode, () => activity.StartSupportActionMode(this));
                this.ActionMode?.SetTitle(selectedItems.Count.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Returns true only when a menu was filled for an already selected item. Items without a
        /// context menu act as a tap, and other items start or extend the selection.
        /// </summary>
        private bool OnLongPress(IMenu menu, T item)
        {
            var result = false;
            if (!ItemAction.IsContextMenuEnabled(item))
            {
                this.OnItemClick(item);
            }
            else if (selectedItems.Count == 0)
            {
                this.OnActionModeItemSelected(item);
            }
            else if (selectedItems.Contains(item))
            {
                // The menu is built for the whole selection, not just the pressed item.
                var inflater = App.Instance.CurrentActivity.MenuInflater;
                result = ItemAction.ItemActionInflater.CreateMenu(inflater, menu, selectedItems);
            }
            else
            {
                this.OnActionModeItemSelected(item);
            }

            return result;
        }

        private void ItemAction_ActionCompleted(object sender, EventArgs e)
        {
            this.ActionMode?.Finish();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Set during OnMove so its remove and insert do not reach the handler as separate
            // changes.
            if (disableCollectionChangedWhileDragging)
            {
                return;
            }

            itemsCollectionChangedHandler.Items_CollectionChanged(args);
        }

        private T GetItem(View view)
        {
            // GetChildAdapterPosition returns -1 when the view is not bound to an adapter
            // position.
            var position = RecyclerView.GetChildAdapterPosition(view);
            if (position == -1)
            {
                return default(T);
            }

            return GetItemFromAdapterPosition(position);
        }

        private T GetItemFromAdapterPosition(int position)
        {
            if (getHeaderViewFunc != null)
            {
                // Example: with a header, adapter position 1 maps to Items[0].
                position--;
            }

            return Items[position];
        }

        /// <summary>
        /// Exposes the AndroidX ActionMode through IActionMode to the selection and menu code.
        /// </summary>
        public class ActionModeWrapper : IActionMode
        {
            private readonly ActionMode actionMode;
            public ActionModeWrapper(ActionMode actionMode)
            {
                this.actionMode = actionMode;
            }

            public void Finish()
            {
                actionMode.Finish();
            }

            public void ClearMenu()
            {
                actionMode.Menu.Clear();
            }

            /// <summary>
            /// The item is passed as object, so OnCreateActionMode can hand over the whole
            /// selection handler.
            /// </summary>
            public bool CreateMenu<TV>(object item, ItemActionBase<TV> itemAction)
            {
                var inflater = App.Instance.CurrentActivity.MenuInflater;

                return itemAction.ItemActionInflater.CreateMenu(inflater, actionMode.Menu, item);
            }

            public void SetTitle(string value)
            {
                this.actionMode.Title = value;
            }
        }

        protected class EmptyViewHolder : RecyclerView.ViewHolder
        {
            public EmptyViewHolder(View view) : base(view)
            {
            }
        }

        protected abstract class ItemViewHolder : EmptyViewHolder
        {
            /// <summary>
            /// Holds each FindViewById result by id, so each id is looked up at most once per
            /// holder, including ids that are not found.
            /// </summary>
            private readonly System.Collections.Concurrent.ConcurrentDictionary<int, View> cachedPropertyBag = new System.Collections.Concurrent.ConcurrentDictionary<int, View>();
            private readonly View rootView;
            public ItemViewHolder(View view, RecyclerViewAdapter<T> adapter) : base(view)
            {
                rootView = view;
                Adapter = adapter;
                view.SetOnCreateContextMenuListener(Adapter);
                // With drag enabled, a touch listener handles both tap and long press. Up to API
                // M, a long press builds a popup anchored on More through OnLongPress; later
                // versions open the context menu at the touch point, which reaches
                // OnCreateContextMenu.
                if (Adapter.touchHelper != null)
                {
                    view.SetOnTouchListener(new ClickMoveLongPressListener(() =>
                                                  {
                                                       var item = Adapter.GetItem(view);
                                                       if (item != null)
                                                       {
                                                           Adapter.OnItemClick(item);
                                                       }
                                                   },
                                                    null,
                                                    (motionEvent) =>
                                                    {
                                                        if (Android.OS.Build.VERSION.SdkInt <= Android.OS.BuildVersionCodes.M)
                                                        {
                                                            ActivityBase.ExecuteIfCurrentAndRunning("LongPress_RecyclerView", ItemView_LongClick);
                                                        }
                                                        else
                                                        {
                                                            ItemView.ShowContextMenu(motionEvent.GetX(), motionEvent.GetY());
                                                        }
                                                    }));
                    void ItemView_LongClick(ActivityBase activity)
                    {
                        var menu = new PopupMenu(activity, More);
                        // The popup is shown only if OnLongPress filled it.
                        if (Adapter.OnLongPress(menu.Menu, CurrentItem))
                        {
                            menu.Show();
                        }
                    }
                }
                else
                {
                    // Without drag-drop, a plain click listener handles taps.
                    view.SetOnClickListener(new GenericListener(() =>
                                                  {
                                                      var item = Adapter.GetItem(view);
                                                      if (item != null)
                                                      {
                                                          Adapter.OnItemClick(item);
                                                      }
                                                  }));
                }

                if (Adapter.touchHelper != null)
                {
                    // The drag handle and More share one listener, where a tap opens the more menu
                    // and the second callback starts a drag.
                    var listener = new ClickMoveLongPressListener(OnMoreClick, () => Adapter.touchHelper.StartDrag(this), null);
                    DragHandle.SetOnTouchListener(listener);
                    (More)?.SetOnTouchListener(listener);
                }
                else
                {
                    (More)?.SetOnClickListener(new GenericListener(OnMoreClick));
                }
            }

            public ViewGroup MainLayout
            {
                get
                {
                    return (ViewGroup)GetUIElement(2131231145);
                }
            }
            public ViewGroup DragHandle
            {
                get
                {
                    return (ViewGroup)GetUIElement(2131230886);
                }
            }
            public ViewGroup More
            {
                get
                {
                    return (ViewGroup)GetUIElement(2131230896);
                }
            }
            public Android.Widget.ImageView ImageMore
            {
                get
                {
                    return (Android.Widget.ImageView)GetUIElement(2131231080);
                }
            }

            public T CurrentItem { get; private set; }
            protected RecyclerViewAdapter<T> Adapter { get; }

            public virtual void Bind(T item)
            {
                this.CurrentItem = item;
                // The drag handle is shown only when drag-drop is enabled.
                if (this.DragHandle != null)
                {
                    this.DragHandle.Visibility = Adapter.touchHelper != null ? ViewStates.Visible : ViewStates.Gone;
                }

                if (this.More != null)
                {
                    // More is shown only for items with a context menu; its background and icon
                    // then depend on whether the item is selected, unselected during action mode,
                    // or no action mode is active.
                    var contextMenuEnabled = this.Adapter.ItemAction.IsContextMenuEnabled(item);
                    this.More.Visibility = contextMenuEnabled ? ViewStates.Visible : ViewStates.Gone;
                    if (contextMenuEnabled)
                    {
                        if (Adapter.selectedItems.Contains(item))
                        {
                            // Passing 0 to SetBackgroundResource below removes the highlight for
                            // rows that are not selected.
                            this.MainLayout.SetBackgroundResource(2131034140);
                            this.ImageMore.SetImageResource(2131165411);
                        }
                        else
                        {
                            this.MainLayout.SetBackgroundResource(0);
                            if (Adapter.ActionMode != null)
                            {
                                this.ImageMore.SetImageResource(2131165412);
                            }
                            else
                            {
                                this.ImageMore.SetImageResource(2131165428);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Lets subclasses bind a child view to an action by number; during action mode a tap
            /// selects the row instead.
            /// </summary>
            protected void SetupListener(View clickView, int actionName)
            {
                var listener = new GenericListener(async () =>
                {
                    if (this.Adapter.ActionMode == null)
                    {
                        await Adapter.ItemAction.InvokeItemAction(CurrentItem, actionName);
                    }
                    else
                    {
                        this.Adapter.OnActionModeItemSelected(CurrentItem);
                    }
                });
                clickView.SetOnClickListener(listener);
            }

            protected View GetUIElement(int id)
            {
                if (!this.cachedPropertyBag.TryGetValue(id, out var element))
                {
                    // A missing view is cached as null too, so later calls do not search again.
                    element = this.rootView.FindViewById(id);
                    this.cachedPropertyBag[id] = element;
                }

                return element;
            }

            /// <summary>
            /// Without an action mode this shows a popup of the item's actions anchored on More;
            /// during one it selects the row.
            /// </summary>
            private void OnMoreClick()
            {
                if (this.Adapter.ActionMode == null)
                {
                    ActivityBase.ExecuteIfCurrentAndRunning("More_RecyclerView", activity =>
                    {
                        var menu = new PopupMenu(activity, More);
                        Adapter.ItemAction.ItemActionInflater.CreateMenu(menu.MenuInflater, menu.Menu, CurrentItem);
                        menu.Show();
                    });
                }
                else
                {
                    Adapter.OnActionModeItemSelected(CurrentItem);
                }
            }
        }
    }
}
