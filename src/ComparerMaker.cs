/*
 * Shared enumerations for ads, connectivity, feeds, sync results, permissions, playback, item
 * actions, purchases and download reconciliation. Most are plain value lists, while the two marked
 * [Flags] are bit sets meant to be combined with | and tested with bitwise checks.
 */
namespace Music
{
    public enum AdState
    {
        Unknown,
        Loaded,
        GenericError,
        NoConnectivity,
        NoFill,
        NoLoadTimeout
    }

    public enum ChartSongItemActionType
    {
        ContextMenuEnabled,
        Click
    }

    public enum ConnectivityState
    {
        Unknown,
        Online,
        Offline
    }

    public enum DeleteIfStorageProviderOption
    {
        DoNotDelete,
        FromUser,
        Programatically
    }

    public enum FeedType
    {
        Podcast,
        CloudPlaylist,
        YouTubePlaylist,
        SoundCloudPlaylist,
    }

    public enum GetSyncDataResult
    {
        SyncError,
        ServerNotChanged,
        ServerChanged,
        BlobNotFound
    }

    /// <summary>
    /// Each named value takes its own bit, so several kinds of metadata fit in one value; Title |
    /// Duration is 1 + 8 = 9.
    /// </summary>
    [Flags]
    public enum MetadataType
    {
        None = 0,

        Title = 1 << 0,
        Artist = 1 << 1,
        Album = 1 << 2,
        Duration = 1 << 3,
        CoverArtUri = 1 << 4,

        /// <summary>
        /// All sets the five bits 1, 2, 4, 8 and 16, giving 31, while None is 0 and matches no
        /// flag.
        /// </summary>
        All = Title | Artist | Album | Duration | CoverArtUri
    }

    public enum PermissionState
    {
        NeverAsk,
        Granted,
        Denied
    }

    public enum PlayType
    {
        None,
        Play,
        ShufflePlay,
    }

    public enum PlaylistItemActionType
    {
        ContextMenuEnabled,
        Click,
        PlayClick,
        ShufflePlay,
        ToggleSubscribe,
        AddSongs,
        ToggleOffline,
        Delete,
        Rename,
        Refresh,
        Share,
        Cast,
        AddPodcastEpisodes,
    }

    public enum PlaylistType
    {
        Auto,
        Custom,
        Artist,
        Album,
        AutoPodcast,
        Cloud,
    }

    public enum PodcastItemActionType
    {
        ContextMenuEnabled,
        Click,
        PlayClick,
    }

    public enum PurchaseResult
    {
        SubscribeErrorNoSkus,
        SubscribeError,
        SubscribeCanceled,
        Subscribed,
    }

    /// <summary>
    /// Each option is a separate bit, so a caller can enable any subset of reconcile steps; NoOp
    /// (0) turns every step off.
    /// </summary>
    [Flags]
    public enum ReconcileDownloadOptions
    {
        NoOp = 0,

        CheckFileExists_OnBeforePlay = 1 << 0, 

        DeletePreloadedSongs_NowPlaying = 1 << 1,
        ReconcilePodcastDownloadedItems_OnStartUp = 1 << 2, 
        DeleteDanglingFiles_OnStartUp = 1 << 3,
        CleanUpDanglingDownoadingAndPreloaded_OnStartUp = 1 << 4,

        /// <summary>
        /// All combines the five bits, 1 + 2 + 4 + 8 + 16 = 31.
        /// </summary>
        All = CheckFileExists_OnBeforePlay | DeletePreloadedSongs_NowPlaying | ReconcilePodcastDownloadedItems_OnStartUp | DeleteDanglingFiles_OnStartUp | CleanUpDanglingDownoadingAndPreloaded_OnStartUp,
    }
}
