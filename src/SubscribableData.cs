/*
 * Base for a stored collection of feed items keyed case-insensitively by feed URL, each with a
 * subscribed flag, plus two sets of subscription changes not yet synced. Subclasses create items,
 * save the store and react to subscription changes. DoLoad must run on load before anything else,
 * since it creates the collections. NoSaveNoSync methods change only memory and leave saving and
 * syncing to the caller, while SaveSync ones save and start a collection sync themselves.
 */
using System.Xml.Serialization;
namespace Music
{
    public abstract class SubscribableData<T> where T : ISubscribableItem
    {
        public event EventHandler<(T feedItem, bool addOrDelete)> FeedAddedOrDeleted;

        public OrdinalIgnoreCaseDictionary<T> FeedItems { get; set; }

        public OrdinalIgnoreCaseStringSet UnsyncedSubscribedFeedItems { get; set; }
        public OrdinalIgnoreCaseStringSet UnsyncedUnsubscribedFeedItems { get; set; }

        protected abstract Task<OperationResult<T>> CreateFeedItem(string feedUrl);
        protected abstract T CreateFeedItem(IFeedable feedItem);
        protected abstract Task SaveAsync();
        protected abstract void OnSubscribeChanged(T feedItem);

        /// <summary>
        /// Returns default, which is null for reference item types, when the URL is unknown.
        /// </summary>
        public T GetFeedItem(string feedUrl)
        {
            if (FeedItems.TryGetValue(feedUrl, out var feedItem))
            {
                return feedItem;
            }
            else
            {
                return default;
            }
        }

        public bool IsSubscribe(string feedUrl)
        {
            var item = GetFeedItem(feedUrl);
            if (item == null)
            {
                return false;
            }
            else
            {
                return item.Subscribed;
            }
        }

        public Task Subscribe_NoSaveNoSync(OrdinalIgnoreCaseStringSet feedUrls)
        {
            // Adds and subscribes every URL concurrently. Results are not inspected, so a URL
            // whose item cannot be created is left out.
            return Task.WhenAll(feedUrls.Select(k => AddToCollection_NoSaveNoSync(k, subscribe: true)));
        }

        /// <summary>
        /// Unsubscribing removes the item from FeedItems altogether and raises a delete event;
        /// unknown URLs are ignored and the unsynced sets are left unchanged.
        /// </summary>
        public void Unsubscribe_NoSaveNoSync(OrdinalIgnoreCaseStringSet feedUrls)
        {
            foreach (var feedUrl in feedUrls)
            {
                var feedItem = RemoveFeedItem(feedUrl);
                if (feedItem != null)
                {
                    feedItem.Subscribed = false;
                }
            }
        }

        public async Task ToggleSubscribe_SaveSync(string feedUrl, bool undo)
        {
            // Passing false leaves the subscription as it is, so here the item is only looked up
            // or created before being toggled; a failed creation does nothing.
            var result = await AddToCollection_NoSaveNoSync(feedUrl, false);
            if (result.Code == ResultCode.Success)
            {
                ToggleSubscribe_SaveSync(result.Result, undo);
            }
        }

        public void ToggleSubscribe_SaveSync(T feedItem, bool undo)
        {
            // Undo is allowed only when unsubscribing; a subscribe with undo throws.
            if (!feedItem.Subscribed && undo)
            {
                throw new InvalidOperationException();
            }

            string subscribeUnsubscribe = feedItem.Subscribed ? "Unsubscribe" : "Subscribe";
            string subscribableType = feedItem.GetType().Name;

            Logger.LogEvent("ChartAndPlaylistSubscription", 
                new ValueTuple<string, string>("Type_Playlist", subscribableType), 
                new ValueTuple<string, string>(subscribeUnsubscribe + "_" + subscribableType, feedItem.Name));

            ToggleSubscribe_NotSave(feedItem);

            // Reads Subscribed when it runs, so the unsynced sets record the state at that moment.
            async void SaveAndSync()
            {
                UnsyncedFeedItem_Changed_NotSave(feedItem.FeedUrl, feedItem.Subscribed);
                await SaveAsync();
                CommonUtilities.FireAndForget(ContentRefresher.Instance.SyncCollection());
            }

            if (undo)
            {
                // The callback toggles the item back without saving, and SaveAndSync is handed
                // over as well; UndoManager decides when each runs.
                var undoTransaction = new UndoManager.UndoTransaction(
                    1, 
                    () => 
                    {
                        ToggleSubscribe_NotSave(feedItem);
                    },
                    SaveAndSync);
                UndoManager.Instance.CreateTransaction(undoTransaction);
            }
            else
            {
                SaveAndSync();
            }
        }

        /// <summary>
        /// A URL not yet in FeedItems is created by the subclass, and a failed creation returns its
        /// code with a default item. On success the item goes through the IFeedable overload, which
        /// stores it and subscribes it if asked.
        /// </summary>
        public async Task<OperationResult<T>> AddToCollection_NoSaveNoSync(string feedUrl, bool? subscribe)
        {
            if (!FeedItems.TryGetValue(feedUrl, out var podcastItem))
            {
                var createResult = await CreateFeedItem(feedUrl);
                if (createResult.Code != ResultCode.Success)
                {
                    return new OperationResult<T>(createResult.Code, default, "");
                }
                podcastItem = createResult.Result;
            }

            podcastItem = AddToCollection_NoSaveNoSync(podcastItem, subscribe);

            return new OperationResult<T>(ResultCode.Success, podcastItem, "");
        }

        public T AddToCollection_NoSaveNoSync(IFeedable podcastItem, bool? subscribe)
        {
            if (!FeedItems.TryGetValue(podcastItem.FeedUrl, out var feedItem))
            {
                feedItem = CreateFeedItem(podcastItem);
                AddFeedItem(feedItem);
            }

            // Only true subscribes, and an item already subscribed is not toggled; false and null
            // never unsubscribe.
            if (subscribe == true)
            {
                if (!feedItem.Subscribed)
                {
                    ToggleSubscribe_NotSave(feedItem);
                }
            }

            return feedItem;
        }

        /// <summary>
        /// Removes and re-adds the item, raising a delete event and then an add event if the item
        /// is subscribed.
        /// </summary>
        public void EnsureOrdering_NotSave(T feedItem)
        {
            RemoveFeedItem(feedItem.FeedUrl);
            AddFeedItem(feedItem);
        }

        /// <summary>
        /// Keeps the two sets disjoint so the latest change for a URL wins; for example, subscribe
        /// then unsubscribe leaves the URL only in the unsubscribed set.
        /// </summary>
        protected virtual void UnsyncedFeedItem_Changed_NotSave(string feedUrl, bool addOrDelete)
        {
            if (addOrDelete)
            {
                UnsyncedSubscribedFeedItems.Add(feedUrl);
                UnsyncedUnsubscribedFeedItems.Remove(feedUrl);
            }
            else
            {
                UnsyncedUnsubscribedFeedItems.Add(feedUrl);
                UnsyncedSubscribedFeedItems.Remove(feedUrl);
            }
        }

        void ToggleSubscribe_NotSave(T feedItem)
        {
            // Flipped before re-inserting, so AddFeedItem sees the new state when it decides
            // whether to raise an add event.
            feedItem.Subscribed = !feedItem.Subscribed;
            EnsureOrdering_NotSave(feedItem);
            OnSubscribeChanged(feedItem);
        }

        void AddFeedItem(T podcastItem)
        {
            // An item whose URL is already present is not added and raises nothing.
            if (FeedItems.TryAdd(podcastItem.FeedUrl, podcastItem))
            {
                if (podcastItem.Subscribed)
                {
                    FeedAddedOrDeleted?.Invoke(this, (podcastItem, true));
                }
            }
        }

        T RemoveFeedItem(string feedUrl)
        {
            if (FeedItems.Remove(feedUrl, out var feedItem))
            {
                FeedAddedOrDeleted?.Invoke(this, (feedItem, false));
            }
            return feedItem;
        }

        protected void DoLoad(string cacheFileExtension)
        {
            if (FeedItems == null)
            {
                FeedItems = new OrdinalIgnoreCaseDictionary<T>();
            }

            if (UnsyncedSubscribedFeedItems == null)
            {
                UnsyncedSubscribedFeedItems = new OrdinalIgnoreCaseStringSet();
            }

            if (UnsyncedUnsubscribedFeedItems == null)
            {
                UnsyncedUnsubscribedFeedItems = new OrdinalIgnoreCaseStringSet();
            }

            // remove auto playlist and unsubscribe
            var subscribedFileNames = new OrdinalIgnoreCaseStringSet();
            {
                // Only items with a feed URL that are subscribed or recently played are kept, and
                // their cache file names are collected. Keys are gathered first and removed
                // afterwards, so FeedItems is not changed while it is enumerated; these removals
                // raise no events.
                var toRemove = new OrdinalIgnoreCaseStringSet();
                foreach (var kvp in FeedItems)
                {
                    if (!string.IsNullOrEmpty(kvp.Value.FeedUrl))
                    {
                        if (kvp.Value.Subscribed || kvp.Value.IsRecentlyPlayed)
                        {
                            subscribedFileNames.Add(kvp.Value.CacheFileName);
                            continue;
                        }
                    }
                    toRemove.Add(kvp.Key);
                }

                foreach (var k in toRemove)
                {
                    FeedItems.Remove(k);
                }
            }

            // remove extra cache
            _ = Task.Run(() => 
            {
                // Runs in the background and deletes every file matching the extension whose name
                // is not among the kept cache files.
                foreach (var p in StorageFileManager.GetFileNames_NoThrow("*" + cacheFileExtension).Where(k => !subscribedFileNames.Contains(k)))
                {
                    StorageFileManager.Delete_NoThrow(p);
                }
            });
        }
    }
}
