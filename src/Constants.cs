/*
 * Named intervals, from one second up to thirty days, each a static readonly TimeSpan on a static
 * class, so callers read them as Constants.Name.
 */
namespace Music
{
    public static class Constants
    {
        /// <summary>
        /// These are readonly fields, not const, because C# does not allow a TimeSpan constant.
        /// Each value is built once and cannot be reassigned.
        /// </summary>
        public static readonly TimeSpan DurationBetweenArticleImagesUpdate = TimeSpan.FromHours(12);
        public static readonly TimeSpan DurationBetweenChartUpdate = TimeSpan.FromHours(12);
        public static readonly TimeSpan DurationBetweenChartStaleClean = TimeSpan.FromDays(30);
        public static readonly TimeSpan DurationBetweenCloudPlaylistUpdate = TimeSpan.FromDays(1);
        public static readonly TimeSpan DurationBetweenMetadataRequestAttempt = TimeSpan.FromDays(7);
        public static readonly TimeSpan DurationBetweenNonCriticalRefresh = TimeSpan.FromHours(1);
        public static readonly TimeSpan DurationForPlayedPreloadedPodcast = TimeSpan.FromDays(2);
        /// <summary>
        /// The name carries the value, so if this changes from fifteen seconds, the name no longer
        /// matches it.
        /// </summary>
        public static readonly TimeSpan FifteenSecConnectivityCheckRefresh = TimeSpan.FromSeconds(15);
        public static readonly TimeSpan DurationBetweenSongPositionUpdate = TimeSpan.FromSeconds(1);
        public static readonly TimeSpan DurationBetweenBannerNativeAdRefresh = TimeSpan.FromMinutes(1);
        public static readonly TimeSpan OneHourAdCacheTimeout = TimeSpan.FromHours(1);
        public static readonly TimeSpan DurationBetweenAskFloatingViewPermission = TimeSpan.FromDays(1);
    }
}
