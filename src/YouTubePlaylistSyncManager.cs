namespace Music;

/// <summary>
/// Imports the signed-in Google user's own YouTube playlists as subscriptions. The app's config
/// turns it on; only then does Google sign-in ask for the YouTube scope.
/// </summary>
public class YouTubePlaylistSyncManager
{
    private const string MyPlaylistsEndpoint = "https://www.googleapis.com/youtube/v3/playlists?part=snippet,status&mine=true&maxResults=50&access_token={0}";

    public static readonly YouTubePlaylistSyncManager Instance = new YouTubePlaylistSyncManager();

    public event EventHandler SyncSucceeded;

    public static bool IsEnabled() => AppSettingsData.Store.Instance.AppConfig.YouTubePlaylistSyncMode != YouTubePlaylistSyncModeEnum.Disabled;

    /// <summary>
    /// With alwaysIfEnabled (Settings) the button shows whenever sync is on; elsewhere only until a
    /// first sync has succeeded.
    /// </summary>
    public static bool ShouldShowSyncButton(bool alwaysIfEnabled)
    {
        return IsEnabled() && (alwaysIfEnabled || YouTubePlaylistData.Store.Instance.LastYouTubePlaylistSyncTimeUtcTicks == 0);
    }

    /// <summary>
    /// Lists the user's playlists page by page, records which are the user's and which are private
    /// (those are later loaded with the user's token), then subscribes to all of them.
    /// </summary>
    public static async Task SyncFromUser()
    {
        if (!IsEnabled())
            return;

        var tokenResult = await GoogleAuthManager.Instance.GetAccessToken(fromUser: true);
        var accessToken = tokenResult.Result;
        if (string.IsNullOrEmpty(accessToken))
        {
            UIManager.CheckResultAndShowMessageIfNeeded(tokenResult.Code);
            return;
        }

        var ids = new OrdinalIgnoreCaseStringSet();
        var privateIds = new OrdinalIgnoreCaseStringSet();
        string pageToken = null;
        do
        {
            var url = string.Format(System.Globalization.CultureInfo.InvariantCulture, MyPlaylistsEndpoint, Uri.EscapeDataString(accessToken));
            if (!string.IsNullOrEmpty(pageToken))
                url += "&pageToken=" + Uri.EscapeDataString(pageToken);

            var result = await HttpHelper.HttpGet(url, nameof(YouTubePlaylistSyncManager));
            if (result.Code != ResultCode.Success)
            {
                await GoogleAuthManager.Instance.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(result.Code, nameof(SyncFromUser));
                UIManager.CheckResultAndShowMessageIfNeeded(result.Code);
                return;
            }

            var page = CommonUtilities.ReadToObject<YouTubePlaylistResult>(result.Result);
            foreach (var item in page?.items ?? [])
            {
                ids.Add(item.id);
                if (CommonUtilities.EqualsIgnoreCase(item.status?.privacyStatus, "private"))
                    privateIds.Add(item.id);
            }

            pageToken = page?.nextPageToken;
        }
        while (!string.IsNullOrEmpty(pageToken));

        var data = YouTubePlaylistData.Store.Instance;
        data.AllMyYouTubePlaylistIds = ids;

        // Playlists still private keep their last sync time; the others are dropped.
        var lastSyncTimes = new OrdinalIgnoreCaseDictionary<long>();
        foreach (var id in privateIds)
            lastSyncTimes[id] = data.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks.TryGetValue(id, out var ticks) ? ticks : 0;
        data.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks = lastSyncTimes;

        await data.Subscribe_NoSaveNoSync(ids);
        data.LastYouTubePlaylistSyncTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        await YouTubePlaylistData.Store.SaveAsync();

        Instance.SyncSucceeded?.Invoke(Instance, EventArgs.Empty);
    }
}
