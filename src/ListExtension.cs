using System.Collections.Generic;
using System.Linq;

namespace Music
{
    public static class ListExtension
    {
        /// <summary>
        /// Returns false and leaves the list untouched when it already matches items element by
        /// element in order. Otherwise it adds through AddRangeInOrder and returns true.
        /// </summary>
        public static bool ReloadInOrder<T>(this SortedSetObservableCollection<T> list, IEnumerable<T> items) where T : System.IEquatable<T>, System.IComparable<T>
        {
            if (list.SequenceEqual(items))
            {
                return false;
            }

            list.AddRangeInOrder(items);
            return true;
        }

        /// <returns>true if item is added</returns>
        public static bool InsertInOrder<T>(this IList<T> items, T item, bool doNotInsertIfExistsWhenComparing, IComparer<T> comparer)
        {
            // Requires items to be sorted by the same comparer. Otherwise the insert position is
            // arbitrary.
            var index = items.BinarySearchIndexOf(item, comparer);
            if (index < 0)
            {
                // If we did not find item, BinarySearch returns the index of the next larger item as a negative number inverted (~).
                items.Insert(~index, item);
                return true;
            }
            else
            {
                // We have found one or more matching items.
                // BinarySearch does not necessarily return the first matching item if we find one here, see example:
                // binarySearch( [1, 2, 3, 4, 5, 5, 5, 9], 5 ) could return any index 4..6.

                if (!doNotInsertIfExistsWhenComparing)
                {
                    // The equal item goes in at the found index, which may fall anywhere inside a
                    // run of equals, so insertion order among equal items is not kept.
                    items.Insert(index, item);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches by identity rather than Equals. Returns null when absent, including for an empty
        /// list.
        /// </summary>
        public static int? ReferenceEqualsIndexOf<T>(this IList<T> items, T item)
        {
            int i = 0;
            foreach (T _item in items)
            {
                if (ReferenceEquals(_item, item)) return i;
                i++;
            }
            return null;
        }

        /// <summary>
        /// This algorithm assumes that the items are ordered.
        /// </summary>
        public static int BinarySearchIndexOf<T>(this IList<T> list, T value, IComparer<T> comparer)
        {
            int lower = 0;
            int upper = list.Count - 1;

            while (lower <= upper)
            {
                // Written as lower plus half the gap so the sum cannot overflow int.
                int middle = lower + (upper - lower) / 2;
                int comparisonResult = comparer.Compare(value, list[middle]);
                if (comparisonResult == 0)
                    return middle;
                else if (comparisonResult < 0)
                    upper = middle - 1;
                else
                    lower = middle + 1;
            }

            // Not found returns the bitwise complement of the insert position, which is always
            // negative. For example, value 4 in [1,3,5] ends with lower 2 and returns -3, and
            // ~(-3) gives back 2.
            return ~lower;
        }
    }
}
