/*
 * Interfaces shared across the app for list action modes, backdrop images, charts, feeds and
 * subscriptions, list change notifications, item ordering, playable URI lookup and recently played
 * tracking. ISubscribableItem joins the feed and recently-played contracts and adds reloading,
 * caching, saving and subscription toggling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music
{
    public interface IActionMode
    {
        void Finish();
        void ClearMenu();
        /// <summary>
        /// Generic, so a menu can be built from an item action for any item type.
        /// </summary>
        bool CreateMenu<T>(object item, ItemActionBase<T> itemAction);
        void SetTitle(string value);
    }

    public interface IBackdropItem
    {
        string GetImageUrl();
        bool ShouldShowCenterWithBlurBackground();
        void OnClick();
    }

    public interface IChartItem
    {
        string ChartId { get; }
        string ChartName { get; }
        string ChartCategory { get; }
        int Count { get; }
        long LastUpdateTimeUtcTicks { get; }

        string GetChartName();
        IChartItem Clone();
        Task<ICollection<IChartItem>> GetCharts();
    }

    public interface IFeedable
    {
        FeedType FeedType { get; }
        string FeedUrl { get; }

        ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe);
    }

    public interface IItemChangedHandler
    {
        /// <summary>
        /// Each method passes the position and the item or items involved, plus the property name
        /// for property changes; NotifyDataSetChangedInternal passes nothing.
        /// </summary>
        void NotifyItemInsertedInternal(int position, object newItem);
        void NotifyItemRemovedInternal(int position, object oldItem);
        void NotifyItemChangedInternal(int position, object newItem, object oldItem);
        void NotifyItemMovedInternal(int oldPosition, int newPosition);
        void NotifyDataSetChangedInternal();
        void NotifyItemPropertyChangedInternal(int position, object item, string propertyName);
    }

    public interface IOrderingAware<T>
    {
        /// <summary>
        /// Settable so the ordering can be kept on the item itself; OnItemMoved receives the new
        /// index together with the whole list.
        /// </summary>
        long OrderingKey { get; set; }

        void OnItemMoved(int newPosition, IList<T> items);
    }

    public interface IPlayableProvider
    {
        string GetSongUniqueId(string uriRetrieverKey);
        /// <summary>
        /// The URI comes back wrapped in an OperationResult; fromUser and download are passed
        /// through with the key.
        /// </summary>
        Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download);
    }

    public interface IRecentlyPlayedItem
    {
        long LastPlayedTimeUtcTicks { get; set; }
        bool IsRecentlyPlayed { get; set; }
        string Name { get; set; }
    }

    public interface IScanCompleteness
    {
        bool ScanComplete { get; }
    }

    public interface ISubscribableItem : IFeedable, IRecentlyPlayedItem
    {
        /// <summary>
        /// A settable TaskCompletionSource, so its Task can be awaited by other callers.
        /// </summary>
        TaskCompletionSource<object> Loading { get; set; }
        long LastReloadUtcTicks { get; set; }
        bool Subscribed { get; set; }
        string CacheFileName { get; }
        bool IsSongCollectionEmpty { get; }
        TimeSpan DurationBetweenShortUpdate { get; }
        TimeSpan DurationBetweenLongUpdate { get; }

        Task ReloadFeed(ReloadOption reloadOption);
        Task SaveData();
        /// <summary>
        /// The nullable bool result allows three outcomes instead of two.
        /// </summary>
        Task<bool?> ReloadFromBytes_NotSave(byte[] xml, bool cacheXmlToFile, bool populateSongs);
        Task<OperationResult<byte[]>> HttpGetToBytes(string url, DateTimeOffset ifModifiedSince);
        Task<OperationResult<bool>> ReloadFromSource_CacheFile_NotSave(bool populateSongs);
        void ToggleSubscribe_SaveSync(bool undo);
    }

    public interface IViewResettable
    {
        bool ViewResetting { get; }
    }
}
