using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
    /// <summary>
    /// Passes the list's collection changes on as row notifications, and the property changes of
    /// the items whose rows are attached as row rebinds. Positions are list indices.
    /// </summary>
    public class ItemsCollectionChangedHandler<T>
    {
        private readonly IList<T> items;
        private readonly IItemChangedHandler itemChangedHandler;
        private readonly Dictionary<RecyclerView.ViewHolder, INotifyPropertyChanged> attachedItems = new Dictionary<RecyclerView.ViewHolder, INotifyPropertyChanged>();

        public ItemsCollectionChangedHandler(IList<T> items, IItemChangedHandler itemChangedHandler)
        {
            this.items = items;
            this.itemChangedHandler = itemChangedHandler;
        }

        public void Items_CollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add when args.NewStartingIndex >= 0:
                    for (var i = 0; i < args.NewItems.Count; i++)
                    {
                        itemChangedHandler.NotifyItemInsertedInternal(args.NewStartingIndex + i, args.NewItems[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove when args.OldStartingIndex >= 0:
                    // Each removal shifts the rest up, so every old item leaves from the same index.
                    foreach (var oldItem in args.OldItems)
                    {
                        itemChangedHandler.NotifyItemRemovedInternal(args.OldStartingIndex, oldItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace when args.NewStartingIndex >= 0:
                    for (var i = 0; i < args.NewItems.Count; i++)
                    {
                        itemChangedHandler.NotifyItemChangedInternal(args.NewStartingIndex + i, args.NewItems[i], args.OldItems[i]);
                    }
                    break;
                case NotifyCollectionChangedAction.Move when args.NewItems.Count == 1:
                    itemChangedHandler.NotifyItemMovedInternal(args.OldStartingIndex, args.NewStartingIndex);
                    break;
                default:
                    itemChangedHandler.NotifyDataSetChangedInternal();
                    break;
            }
        }

        public void OnViewHolderAttached(RecyclerView.ViewHolder holder, INotifyPropertyChanged item)
        {
            // A recycled holder may still be listening to the item it showed before.
            OnViewHolderDetached(holder);
            attachedItems[holder] = item;
            item.PropertyChanged += Item_PropertyChanged;
        }

        public void OnViewHolderDetached(RecyclerView.ViewHolder holder)
        {
            if (attachedItems.Remove(holder, out var item))
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
        }

        public void DetachAll()
        {
            foreach (var item in attachedItems.Values)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }
            attachedItems.Clear();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An item that has left the list since its row was attached is not reported.
            var position = items.IndexOf((T)sender);
            if (position >= 0)
            {
                itemChangedHandler.NotifyItemPropertyChangedInternal(position, sender, e.PropertyName);
            }
        }
    }
}
