/*
 * Connects the special music folder of a OneDrive account as a song source through Microsoft
 * Graph. A fetch walks the delta pages by following odata_nextLink until none remains, and then
 * stores the final odata_deltaLink in app settings. ShouldFetch later requests that delta link and
 * triggers a fetch only when it returns items, or always when no link is stored. Play URIs are the
 * response URI of the item's content request rather than a built link. A 404 from the music folder
 * delta leads to a request on the folder itself before the page call gives up.
 */
using System.Globalization;
using System.Net;

namespace Music;

public class OneDriveStorageProvider : OnlineStorageProvider
{
    #region Public Properties

    /// <summary>
    /// Starts the delta walk. Later pages arrive as absolute next links and are requested as given.
    /// </summary>
    public override string FetchEndpoint => SearchEndpoint;

    protected override AuthManager AuthManager => MicrosoftAuthManager.Instance;

    public static readonly OneDriveStorageProvider Instance = new OneDriveStorageProvider();

    #endregion

    public override string GetSongUniqueId(string uriRetrieverKey)
    {
        // The prefix keeps these ids apart from other providers' ids in the shared collection.
        return "onedrive:" + uriRetrieverKey;
    }

    #region Storage Management

    const string SearchEndpoint = "https://graph.microsoft.com/v1.0/me/drive/special/music/delta";
    const string RetrieveDownloadEndpoint = "https://graph.microsoft.com/v1.0/me/drive/items/{0}/content";
    const string DeleteEndpoint = "https://graph.microsoft.com/v1.0/me/drive/items/{0}";
    const string CreationEndpoint = "https://graph.microsoft.com/v1.0/me/drive/special/music";
    const string LaunchBrowserEndpoint = "https://onedrive.live.com/?id=music";

    public override async Task<OperationResult<string>> GetPlayUri(string driveItemId, bool fromUser, bool download)
    {
        // Stays Error unless a non-empty response URI is obtained.
        ResultCode resultCode = ResultCode.Error;
        string url = string.Empty;

        var result = await AuthManager.GetAccessToken(fromUser);

        if (result.Code != ResultCode.Success)
        {
            resultCode = result.Code;
        }
        else
        {
            var accessToken = result.Result;

            if (!string.IsNullOrEmpty(accessToken))
            {
                // The id is escaped into the path, so for example "my id" becomes "my%20id".
                var endpoint = string.Format(CultureInfo.InvariantCulture, RetrieveDownloadEndpoint, Uri.EscapeDataString(driveItemId));
                var headers = new Dictionary<string, string> { { "Authorization", "bearer " + accessToken } };
                // The final response URI of the content request is what gets returned as the play
                // URL.
                var responseUriResult = await HttpHelper.HttpGetToResponseUri(new HttpHelper.HttpRequest(endpoint, "GET", headers), nameof(OneDriveStorageProvider), [HttpStatusCode.NotFound], RetrieveDownloadEndpoint).ConfigureAwait(false);

                if (responseUriResult.Code != ResultCode.Success)
                {
                    resultCode = responseUriResult.Code;
                }
                else
                {
                    var responseUri = responseUriResult.Result;

                    // A successful call with an empty response URI still returns Error and an
                    // empty URL.
                    if (!string.IsNullOrEmpty(responseUri))
                    {
                        resultCode = ResultCode.Success;
                        url = responseUri;
                    }
                }
            }
        }

        return new OperationResult<string>(resultCode, url);
    }

    public override async Task Delete(string driveItemId, bool fromUser)
    {
        var result = await AuthManager.GetAccessToken(fromUser);
        var accessToken = result.Result;

        if (!string.IsNullOrEmpty(accessToken))
        {
            // The request carries the DELETE method even though it is sent through HttpGet. The
            // token result code isn't checked, and an empty token sends nothing.
            var httpRequest = new HttpHelper.HttpRequest(string.Format(CultureInfo.InvariantCulture, DeleteEndpoint, Uri.EscapeDataString(driveItemId)), "DELETE", new Dictionary<string, string> { { "Authorization", "bearer " + accessToken } });
            result = await HttpHelper.HttpGet(httpRequest, nameof(OneDriveStorageProvider), [HttpStatusCode.NotFound], "https://graph.microsoft.com/v1.0/me/drive/items/{0} DELETE").ConfigureAwait(false);
            await AuthManager.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(result.Code, nameof(Delete));
            var hasDeleted = result.Code == ResultCode.Success;

            Logger.ShowDebugMessageBox($"OneDrive({driveItemId}) deleted: {hasDeleted}");
        }
    }

    /// <summary>
    /// With no stored delta link, this returns true without any request, so the first run always
    /// fetches. With a link, it fetches only when the delta response lists at least one item. A
    /// missing token or a failed request returns false.
    /// </summary>
    protected override async Task<bool> ShouldFetch(bool fromUser, OrdinalIgnoreCaseStringSet currentStorageSongUniqueIds)
    {
        var result = await AuthManager.GetAccessToken(fromUser);
        var accessToken = result.Result;

        if (!string.IsNullOrEmpty(accessToken))
        {
            var deltaLink = AppSettingsData.Store.Instance.OneDriveDeltaLink;

            if (!string.IsNullOrEmpty(deltaLink))
            {
                var request = new HttpHelper.HttpRequest(deltaLink, "GET", new Dictionary<string, string> { { "Authorization", "bearer " + accessToken } });
                result = await HttpHelper.HttpGet(request, nameof(OneDriveStorageProvider)).ConfigureAwait(false);

                await AuthManager.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(result.Code, nameof(ShouldFetch));

                if (result.Code == ResultCode.Success)
                {
                    var changes = CommonUtilities.ReadToObject<OneDriveQueryResult>(result.Result);

                    Logger.ShowDebugToast($"ShouldFetch_OneDrive ChangeCount({changes?.value?.Count})");

                    // If the result or its value list is null, the lifted comparison null > 0 is
                    // false.
                    return changes?.value?.Count > 0;
                }
                else return false;
            }
            else return true;
        }
        else return false;
    }

    /// <summary>
    /// Requests one delta page and returns the songs new to this provider, plus the next link. It
    /// returns null on any HTTP failure.
    /// </summary>
    protected override async Task<QueryResult> GetNextEndpointAndSongs_NullIfFails(string accessToken, string endpoint, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds, OrdinalIgnoreCaseStringSet allDiscoveredSongUniqueIds)
    {
        var request = new HttpHelper.HttpRequest(endpoint, "GET", new Dictionary<string, string> { { "Authorization", "bearer " + accessToken } }, null);
        var httpResult = await HttpHelper.HttpGet(request, nameof(OneDriveStorageProvider), [HttpStatusCode.NotFound]).ConfigureAwait(false);
        await AuthManager.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(httpResult.Code, nameof(GetNextEndpointAndSongs_NullIfFails));

        if (httpResult.Code != ResultCode.Success)
        {
            if (httpResult.Code == ResultCode.NotFound_404)
            {
                /// If we don't call this, we can't register for OneDrive changes, since the folder and service
                /// doesn't exist. By calling this method, later we can call 'ShouldFetch' method and the API is present
                var creationRequest = new HttpHelper.HttpRequest(CreationEndpoint, "GET", new Dictionary<string, string> { { "Authorization", "bearer " + accessToken } });
                await HttpHelper.HttpGet(creationRequest, nameof(OneDriveStorageProvider), [HttpStatusCode.NotFound]).ConfigureAwait(false);
            }

            // Null is returned even after the folder request, so this fetch ends here. Only a
            // later fetch sees the folder.
            return null;
        }

        var songItemsToAddToCollection = new List<SongItem>();
        var result = CommonUtilities.ReadToObject<OneDriveQueryResult>(httpResult.Result);
        // A missing next link marks the last page and ends paging.
        endpoint = result?.odata_nextLink;

        if (string.IsNullOrEmpty(endpoint))
        {
            // RegisterDeltaLink ignores a null or empty link, so the earlier stored link stays in
            // place.
            await RegisterDeltaLink(result?.odata_deltaLink);
        }

        if (result?.value != null)
        {
            foreach (var oneDriveSong in result.value)
            {
                // Only items with an audio facet, a name and an id are treated as songs.
                if (oneDriveSong != null && oneDriveSong.audio != null && !string.IsNullOrWhiteSpace(oneDriveSong.name) && !string.IsNullOrWhiteSpace(oneDriveSong.id))
                {
                    var discoveredSongItem = DiscoveredSongItem.Create(oneDriveSong, SongCreatedBy.StorageProvider);

                    if (!storageProviderSongUniqueIds.Contains(discoveredSongItem.UniqueId))
                        songItemsToAddToCollection.Add(discoveredSongItem);

                    // Every valid item is recorded here, whether new or already known.
                    allDiscoveredSongUniqueIds.Add(discoveredSongItem.UniqueId);
                }
            }
        }

        return new QueryResult { NextEndpoint = endpoint, Songs = songItemsToAddToCollection };
    }

    protected override void ShowNoMusicMessage()
    {
        var message = PlatformUtilities.FormatUnicodeWrap(AppResource.String.no_music_cloud_drive_message, AppResource.String.title_onedrive);
        var openText = AppResource.String.button_open;
        Action action = () => PlatformUtilities.LaunchUrl(LaunchBrowserEndpoint);
        UIManager.ShowSnackbar(message, openText, action);
    }

    #endregion

    #region Private Methods

    static async Task RegisterDeltaLink(string deltaLink)
    {
        if (!string.IsNullOrEmpty(deltaLink))
        {
            AppSettingsData.Store.Instance.OneDriveDeltaLink = deltaLink;
            await AppSettingsData.Store.SaveAsync();
        }
    }

    #endregion
}
