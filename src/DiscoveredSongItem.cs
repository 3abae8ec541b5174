using System;
using System.Collections.Generic;

namespace Music
{
    public sealed class DiscoveredSongItem : SongItem, IEquatable<DiscoveredSongItem>, IComparable<DiscoveredSongItem>, IOrderingAware<DiscoveredSongItem>
    {
        public long OrderingKey { get; set; }

        public override string PodcastFeedUrl { get; set; } = string.Empty;

        public static DiscoveredSongItem Create(object data, SongCreatedBy createdBy)
        {
            return new DiscoveredSongItem() { Data = data, CreatedBy = createdBy, OrderingKey = OrderingAware.GetNextOrderingKey() };
        }

        public void ResetOrderingKey()
        {
            OrderingKey = OrderingAware.GetNextOrderingKey();
        }

        /// <summary>
        /// Equality is by UniqueId ignoring case, while CompareTo orders by OrderingKey, so equal
        /// items can still sort apart.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(UniqueId);

        public override bool Equals(object obj) => obj is DiscoveredSongItem other && Equals(other);

        public bool Equals(DiscoveredSongItem other) => StringComparer.OrdinalIgnoreCase.Equals(UniqueId, other.UniqueId);

        public int CompareTo(DiscoveredSongItem other) => OrderingKey.CompareTo(other.OrderingKey);

        public void OnItemMoved(int newPosition, IList<DiscoveredSongItem> items)
        {
            OrderingAware.UpdateOrderingKey(this, newPosition, items);
        }
    }

    public static class OrderingAware
    {
        const int KeyDistance = 10000;

        /// <summary>
        /// The counter is seeded from the current ticks, so keys issued in a later app run start
        /// above earlier ones in practice.
        /// </summary>
        static long counter = DateTimeOffset.UtcNow.UtcTicks;
        public static long GetNextOrderingKey()
        {
            // Example: consecutive keys are 10000 apart, leaving room for many midpoint inserts
            // before neighbours collide.
            counter += KeyDistance; // KeyDistance is here to allow us to add new keys between 2 keys that are closer than this
            return counter;
        }

        public static void UpdateOrderingKey<T>(this IOrderingAware<T> orderingAware, int newPosition, IList<T> items)
        {
            IOrderingAware<T> prev = null, next = null;
            // The item must already sit at newPosition in items, because its neighbours are read
            // around that index.
            if (newPosition - 1 >= 0)
            {
                prev = (IOrderingAware<T>)items[newPosition - 1];
            }
            if (newPosition + 1 <= items.Count - 1)
            {
                next = (IOrderingAware<T>)items[newPosition + 1];
            }

            // At either end, a missing neighbour is stood in for by one KeyDistance beyond the
            // other, in the list's direction: the item's old key lies on the far side of that
            // neighbour, as it came from there (lists in descending key order go the other way).
            // If the list holds only this item, both are null and this throws.
            long prevKey = prev == null ? next.OrderingKey - Math.Sign(orderingAware.OrderingKey - next.OrderingKey) * KeyDistance : prev.OrderingKey;
            long nextKey = next == null ? prev.OrderingKey + Math.Sign(prev.OrderingKey - orderingAware.OrderingKey) * KeyDistance : next.OrderingKey;
            // Each key is halved before adding so the sum cannot overflow a long. Example: keys of
            // 20000 and 30000 give 25000.
            orderingAware.OrderingKey = (prevKey / 2) + (nextKey / 2);
        }

        /// <summary>
        /// Reissues keys in enumeration order, restoring spacing after repeated midpoint inserts
        /// have narrowed the gaps.
        /// </summary>
        public static void ResetOrderingKeys<T>(this IEnumerable<IOrderingAware<T>> items)
        {
            foreach (var item in items)
            {
                item.OrderingKey = GetNextOrderingKey();
            }
        }
    }
}
