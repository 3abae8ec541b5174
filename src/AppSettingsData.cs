using System.Globalization;

namespace Music;

/// <summary>
/// The app's settings and state: the config the server hands out, the signed-in accounts with
/// their change cursors, the user's choices and counters. Self-host mode (12 taps on the version
/// in Settings) turns on the debug log (Debug) and what the public release leaves off (Root).
/// </summary>
public class AppSettingsData
{
    public static readonly StorageInstance<AppSettingsData> Store = new StorageInstance<AppSettingsData>(OnLoaded);

    private static void OnLoaded(AppSettingsData instance)
    {
        instance.AppConfig ??= new AppConfig();
        instance.AppConfig.AdProvidersDict ??= new AdProviders();
        instance.MessagesShown ??= [];
        instance.SubscriptionSkuDetails ??= [];
        if (instance.InstallationTimeUtcTicks == 0)
            instance.InstallationTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
    }

    /// <summary>
    /// Read without loading the store, so logging never loads it.
    /// </summary>
    public static bool DebugEnabled => Store.IsLoaded && Store.Instance.SelfhostMode.HasFlag(SelfhostMode.Debug);

    public static bool SelfhostEnabled => Store.IsLoaded && Store.Instance.SelfhostMode != SelfhostMode.Off;

    public static bool AllowSpotifyCoverArt => Store.Instance.SelfhostMode.HasFlag(SelfhostMode.Root);

    /// <summary>
    /// The source is named only in Root mode; the public release calls it online music.
    /// </summary>
    public static string SoundCloudTitle => Store.Instance.SelfhostMode.HasFlag(SelfhostMode.Root) ? AppResource.String.title_soundcloud : AppResource.String.title_online_music;

    public static bool IsEnglishUI => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en";

    public AppConfig AppConfig { get; set; }

    public long AppConfigUpdateTimeUtcTicks { get; set; }

    public long InstallationTimeUtcTicks { get; set; }

    public SignedInAccount GoogleAccount { get; set; }
    public SignedInAccount MicrosoftAccount { get; set; }
    public SignedInAccount DropboxAccount { get; set; }

    public string OneDriveDeltaLink { get; set; }
    public string GoogleDriveStartPageToken { get; set; }
    public string DropboxLatestCursor { get; set; }

    public bool AutoSyncEnabled { get; set; } = true;
    public bool OnlyDownloadSongsOverWiFi { get; set; }
    public PermissionState DeviceReadPermissionState { get; set; }
    public SelfhostMode SelfhostMode { get; set; }
    public string DebugLog { get; set; } = string.Empty;

    public int SearchCount { get; set; }
    public int ActivationCount { get; set; }
    public int Rating { get; set; }
    public long LastReviewShownTimeUtcTicks { get; set; }

    /// <summary>
    /// Messages shown once per installation, by their text or name.
    /// </summary>
    public List<string> MessagesShown { get; set; }

    public string UserYouTubeKey { get; set; }
    public bool IsUserYouTubeKeyValid { get; set; }
    public int UserYouTubeKeyAttemptCount { get; set; }

    public List<SubscriptionSkuDetails> SubscriptionSkuDetails { get; set; }
    public bool IsSubscribed { get; set; }

    /// <summary>
    /// No full-screen ad shows before this time.
    /// </summary>
    public long NextFullScreenAdShowTimeUtcTicks { get; set; }

    public bool AllowSoundCloudDownload() => SelfhostMode.HasFlag(SelfhostMode.Root);

    public bool AllowOfflineCachePlaying() => AppConfig.OfflineCachePlayingEnabled;

    public bool AllowSolicitYouTubeKey() => AppConfig.SolicitYouTubeKeyEnabled;

    /// <summary>
    /// YouTube may play without its view shown, or with the screen off, only in Root mode.
    /// </summary>
    public bool AllowYouTubeFloatingOff() => SelfhostMode.HasFlag(SelfhostMode.Root);

    public bool AllowYouTubeScreenOff() => SelfhostMode.HasFlag(SelfhostMode.Root);

    public List<(string, string[])> GetBannerAdProviders() => GetAdProviders(AppConfig.BannerAdProviders);
    public List<(string, string[])> GetQueueBannerAdProviders() => GetAdProviders(AppConfig.QueueBannerAdProviders);
    public List<(string, string[])> GetBannerNativeAdProviders() => GetAdProviders(AppConfig.BannerNativeAdProviders);
    public List<(string, string[])> GetDialogNativeAdProviders() => GetAdProviders(AppConfig.DialogNativeAdProviders);
    public List<(string, string[])> GetInterstitialAdProviders() => GetAdProviders(AppConfig.InterstitialAdProviders);
    public List<(string, string[])> GetBeforePlayInterstitialAdProviders() => GetAdProviders(AppConfig.BeforePlayInterstitialAdProviders);
    public List<(string, string[])> GetRewardedAdProviders() => GetAdProviders(AppConfig.RewardedAdProviders);

    /// <summary>
    /// The providers of one ad place in order, each with its unit ids; a provider without unit
    /// ids is left out.
    /// </summary>
    private List<(string, string[])> GetAdProviders(string[] providerNames)
    {
        return (providerNames ?? []).Select(k => (k, AppConfig.AdProvidersDict.GetAdUnitIds(k))).Where(k => k.Item2.Length > 0).ToList();
    }

    public TimeSpan GetInstallationDuration() => DateTimeOffset.UtcNow - new DateTimeOffset(InstallationTimeUtcTicks, TimeSpan.Zero);

    /// <summary>
    /// Asks the server for the config at most once per non-critical refresh period. Settings the
    /// answer leaves out take their defaults; a failed call keeps the config there is.
    /// </summary>
    public async Task UpdateAppConfigIfNeeded()
    {
        if (!CommonUtilities.TimePassThan(AppConfigUpdateTimeUtcTicks, Constants.DurationBetweenNonCriticalRefresh))
            return;

        var result = await AzureHelper.HttpGetAzureFunction("appconfig", nameof(AppSettingsData), string.Empty);
        if (result.Code != ResultCode.Success)
            return;

        var appConfig = CommonUtilities.ReadToObject<AppConfig>(result.Result);
        if (appConfig == null)
            return;

        appConfig.AdProvidersDict ??= new AdProviders();
        AppConfig = appConfig;
        AppConfigUpdateTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        await Store.SaveAsync();
    }

    /// <summary>
    /// Off turns Debug and Root on; any other mode turns self-host off.
    /// </summary>
    public Task ToggleSelfhostMode_Save()
    {
        SelfhostMode = SelfhostMode == SelfhostMode.Off ? SelfhostMode.Debug | SelfhostMode.Root : SelfhostMode.Off;
        return Store.SaveAsync();
    }
}
