namespace Music;

/// <summary>
/// Settings that the app's server hands out (the appconfig function, read by
/// AppSettingsData.UpdateAppConfigIfNeeded). The values here hold until the first answer; keys and
/// client ids come only from the server. Lists of ids are semicolon separated.
/// </summary>
public class AppConfig
{
    // The app's own web functions (GET {AzureFunctionsUrl}/api/{name}) and blob store.
    public string AzureFunctionsUrl { get; set; } = "https://bralabex.example";
    public string PlaylistsStorageUrl { get; set; } = "https://bralabex.example/storage";
    public string SyncStorageAccountName { get; set; } = string.Empty;
    public string SyncStorageAccountKey { get; set; } = string.Empty;

    public string WebUrl { get; set; } = "https://bralabex.example";
    public string PlayStoreUrl { get; set; } = "https://play.google.com/store/apps/details?id=info.bralabex.20863";
    public string StoreUrl { get; set; } = "https://play.google.com/store/apps/details?id=info.bralabex.20863";

    // Start-up prompts: redirect to another app, forced update, welcome text, review.
    public string AppRedirectUrl { get; set; } = string.Empty;
    public string AppRedirectScopes { get; set; } = string.Empty;
    public string AppRedirectMessage { get; set; } = string.Empty;
    public bool AppRedirectDismissAllowed { get; set; } = true;
    public string MinVersionAllowed { get; set; } = string.Empty;
    public string ForceAppUpdateMessage { get; set; } = string.Empty;
    public string WelcomeMessage { get; set; } = string.Empty;
    public int DaysBetweenReview { get; set; } = 30;
    public int MinRating { get; set; } = 4;

    public string YouTubeGoogleApiKeys { get; set; } = string.Empty;
    public string SoundCloudClientIds { get; set; } = string.Empty;
    public string SoundCloudDownloadClientIds { get; set; } = string.Empty;
    public string JamendoClientIds { get; set; } = string.Empty;
    public string BingImageSearchAccessKey { get; set; } = string.Empty;
    public string BingAutosuggestAccessKey { get; set; } = string.Empty;

    public string GoogleClientId { get; set; } = string.Empty;
    public string GoogleClientSecret { get; set; } = string.Empty;
    public string MicrosoftAppId { get; set; } = string.Empty;
    public string MicrosoftClientSecret { get; set; } = string.Empty;
    public string DropboxClientId { get; set; } = string.Empty;
    public string DropboxClientSecret { get; set; } = string.Empty;

    /// <summary>
    /// FunctionAutoCompleteProvider or GoogleAutoCompleteProvider; anything else turns online
    /// suggestions off.
    /// </summary>
    public string AutoCompleteProvider { get; set; } = "FunctionAutoCompleteProvider";

    public YouTubePlaylistSyncModeEnum YouTubePlaylistSyncMode { get; set; } = YouTubePlaylistSyncModeEnum.FromUserOnly;
    public bool PrivateYouTubePlaylistSyncTimeCheck { get; set; } = true;
    public int DaysBetweenYouTubePlaylistSync { get; set; } = 1;

    public bool SolicitYouTubeKeyEnabled { get; set; } = true;
    public bool OfflineCachePlayingEnabled { get; set; } = true;
    public bool UploadDeviceSongFailureEnabled { get; set; }

    // Ads: the unit ids of each provider, and per ad place the providers in the order they are tried.
    public string AppLovinSdkKey { get; set; } = string.Empty;
    public AdProviders AdProvidersDict { get; set; } = new AdProviders();
    public string[] BannerAdProviders { get; set; } = [nameof(AdProviders.AppLovinBannerAdProvider), nameof(AdProviders.FacebookBannerAdProvider)];
    public string[] QueueBannerAdProviders { get; set; } = [nameof(AdProviders.AppLovinBannerAdProvider), nameof(AdProviders.FacebookBannerAdProvider)];
    public string[] BannerNativeAdProviders { get; set; } = [nameof(AdProviders.FacebookNativeAdProvider)];
    public string[] DialogNativeAdProviders { get; set; } = [nameof(AdProviders.FacebookNativeAdProvider)];
    public string[] InterstitialAdProviders { get; set; } = [nameof(AdProviders.AppLovinInterstitialAdProvider), nameof(AdProviders.FacebookInterstitialAdProvider)];
    public string[] BeforePlayInterstitialAdProviders { get; set; } = [nameof(AdProviders.AppLovinInterstitialAdProvider), nameof(AdProviders.FacebookInterstitialAdProvider)];
    public string[] RewardedAdProviders { get; set; } = [nameof(AdProviders.AppLovinRewardedAdProvider), nameof(AdProviders.FacebookRewardedAdProvider)];
    public bool RandomizedAdProvidersEnabled { get; set; }
    public int MinutesBetweenFullScreenAd { get; set; } = 5;
    public int MinutesBetweenRewardedAd { get; set; } = 30;
}

/// <summary>
/// The ad unit ids of each ad provider, by the provider's name; placeholders until the server's answer names its own.
/// </summary>
public class AdProviders
{
    public string[] AppLovinBannerAdProvider { get; set; } = ["applovin-banner"];
    public string[] FacebookBannerAdProvider { get; set; } = ["facebook-banner"];
    public string[] FacebookNativeAdProvider { get; set; } = ["facebook-native"];
    public string[] AppLovinInterstitialAdProvider { get; set; } = ["applovin-interstitial"];
    public string[] FacebookInterstitialAdProvider { get; set; } = ["facebook-interstitial"];
    public string[] AppLovinRewardedAdProvider { get; set; } = ["applovin-rewarded"];
    public string[] FacebookRewardedAdProvider { get; set; } = ["facebook-rewarded"];

    public string[] GetAdUnitIds(string providerName) => typeof(AdProviders).GetProperty(providerName)?.GetValue(this) as string[] ?? [];
}
