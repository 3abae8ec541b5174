using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Music
{
    /// <summary>
    /// An observable list kept in CompareTo order that holds no two items comparing equal. It is stored in
    /// XML as a plain list in that order and read back in the same order.
    /// </summary>
    public class SortedSetObservableCollection<T> : ObservableCollection<T>, IViewResettable where T : IComparable<T>
    {
        public bool ViewResetting { get; private set; }

        /// <summary>
        /// Returns true when the item is now in the collection: inserted at its place, or put in place of
        /// the item comparing equal when replaceExisting is set. Returns false and changes nothing when an
        /// equal item is kept, or when the collection already holds the item (its sort key may have changed
        /// since, as a played playlist's does).
        /// </summary>
        public bool InsertInOrder(T item, bool replaceExisting = false)
        {
            var index = this.BinarySearchIndexOf(item, Comparer<T>.Default);
            if (index < 0)
            {
                if (Contains(item))
                {
                    return false;
                }

                InsertItem(~index, item);
                return true;
            }

            if (replaceExisting)
            {
                SetItem(index, item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the items matching remove, then inserts the given ones in order. With freezeCache the
        /// whole batch raises one Reset instead of a change per item.
        /// </summary>
        public void AddRangeInOrder(IEnumerable<T> items, bool freezeCache = false, Func<T, bool> remove = null)
        {
            var wasResetting = ViewResetting;
            ViewResetting |= freezeCache;
            if (remove != null)
            {
                RemoveAll(remove);
            }

            foreach (var item in items)
            {
                InsertInOrder(item);
            }

            if (freezeCache && !wasResetting)
            {
                FinishViewResettingAndNotifyReset();
            }
        }

        public void RemoveAll(Func<T, bool> predicate)
        {
            for (var i = Count - 1; i >= 0; i--)
            {
                if (predicate(this[i]))
                {
                    RemoveItem(i);
                }
            }
        }

        /// <summary>
        /// Clears without telling the views; they hear nothing until FinishViewResettingAndNotifyReset.
        /// </summary>
        public void StartViewResettingAndClear()
        {
            ViewResetting = true;
            ClearItems();
        }

        public void FinishViewResettingAndNotifyReset()
        {
            ViewResetting = false;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!ViewResetting)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!ViewResetting)
            {
                base.OnPropertyChanged(e);
            }
        }
    }
}
