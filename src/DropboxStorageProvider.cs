/*
 * Connects a Dropbox account as a song source through its HTTP API. A fetch pages through search
 * results for a query matching .mp3 in file names, following the returned cursor until has_more is
 * false, and then stores a list_folder cursor in app settings. ShouldFetch later asks for changes
 * since that cursor and triggers a fetch only when entries come back, or whenever no cursor is
 * stored yet. Play URIs are download links that carry the bearer token and the file path as query
 * parameters. Delete, ShouldFetch and the paging call pass HTTP result codes to the auth manager
 * so that a 401 can invalidate the token.
 */
using System.Globalization;
using System.Net;

namespace Music;

public class DropboxStorageProvider : OnlineStorageProvider
{
    #region Public Properties

    /// <summary>
    /// The paging method also uses this value as a marker. An endpoint equal to it starts a new
    /// search, and any other endpoint is read as a continue cursor.
    /// </summary>
    public override string FetchEndpoint => PostSearchEndpoint;

    protected override AuthManager AuthManager => DropboxAuthManager.Instance;

    public static readonly DropboxStorageProvider Instance = new DropboxStorageProvider();

    #endregion

    public override string GetSongUniqueId(string uriRetrieverKey)
    {
        // The prefix keeps these ids apart from other providers' ids in the shared collection, for
        // example "dropbox:id:abc".
        return "dropbox:" + uriRetrieverKey;
    }

    #region Storage Management

    const string SearchQuery = ".mp3"; /// Searches for any path that include the given extensions, NOT just the ones that end with the given 
    const string PostSearchEndpoint = "https://api.dropboxapi.com/2/files/search_v2";
    const string PostSearchContinueEndpoint = "https://api.dropboxapi.com/2/files/search/continue_v2";

    /// <summary>
    /// Download endpoint with parameters: id, authorization, arg: {"path": "{id_value}"}
    /// This is URL encoded
    /// </summary>
    const string DownloadEndpoint = "https://content.dropboxapi.com/2/files/download?authorization={0}&arg={1}";

    const string PostDeleteEndpoint = "https://api.dropboxapi.com/2/files/delete_v2";

    /// <summary>
    /// ShouldFetch later sends the cursor stored from this endpoint to ChangesEndpoint.
    /// </summary>
    const string PostLatestCursorEndpoint = "https://api.dropboxapi.com/2/files/list_folder/get_latest_cursor";
    const string ChangesEndpoint = "https://api.dropboxapi.com/2/files/list_folder/continue";

    public override async Task<OperationResult<string>> GetPlayUri(string fieldId, bool fromUser, bool download)
    {
        // Starts as Error, so a successful token result with an empty token still yields Error and
        // an empty URL.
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
                resultCode = ResultCode.Success;
                var authString = "Bearer " + accessToken;
                // For fieldId "id:abc" this gives {"path": "id:abc"}. Both the bearer string and
                // this JSON are escaped as data, so the spaces, quotes and colons survive as query
                // values.
                var arg = "{\"path\": \"{id_value}\"}".Replace("{id_value}", fieldId, StringComparison.Ordinal);
                url = string.Format(CultureInfo.InvariantCulture, DownloadEndpoint, Uri.EscapeDataString(authString), Uri.EscapeDataString(arg));
            }
        }

        return new OperationResult<string>(resultCode, url);
    }

    public override async Task Delete(string driveItemId, bool fromUser)
    {
        // The token result code isn't checked here. A request is sent only when the token is
        // non-empty; otherwise nothing happens.
        var result = await AuthManager.GetAccessToken(fromUser);
        var accessToken = result.Result;

        if (!string.IsNullOrEmpty(accessToken))
        {
            var body = "{\"path\": \"{id_value}\"}".Replace("{id_value}", driveItemId, StringComparison.Ordinal);
            var contentType = "application/json";
            var httpRequest = new HttpHelper.HttpRequest(PostDeleteEndpoint, "POST", new Dictionary<string, string> { { "Authorization", "Bearer " + accessToken } });
            result = await HttpHelper.HttpPost(httpRequest, nameof(DropboxStorageProvider), body, contentType, [HttpStatusCode.NotFound]).ConfigureAwait(false);
            await AuthManager.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(result.Code, nameof(Delete));
            var hasDeleted = result.Code == ResultCode.Success;

            Logger.ShowDebugMessageBox($"Dropbox({driveItemId}) deleted: {hasDeleted}");
        }
    }
    /// <summary>
    /// With no stored cursor, this returns true without any request, so the first run always
    /// fetches. With a cursor, it fetches only when list_folder/continue reports at least one
    /// entry. A missing token or a failed request returns false.
    /// </summary>
    protected override async Task<bool> ShouldFetch(bool fromUser, OrdinalIgnoreCaseStringSet currentStorageSongUniqueIds)
    {
        var result = await AuthManager.GetAccessToken(fromUser);
        var accessToken = result.Result;

        if (!string.IsNullOrEmpty(accessToken))
        {
            var cursor = AppSettingsData.Store.Instance.DropboxLatestCursor;

            if (!string.IsNullOrEmpty(cursor))
            {
                var body = "{\"cursor\": \"{cursor_value}\"}".Replace("{cursor_value}", cursor, StringComparison.Ordinal);
                var contentType = "application/json";
                var httpRequest = new HttpHelper.HttpRequest(ChangesEndpoint, "POST", new Dictionary<string, string> { { "Authorization", "Bearer " + accessToken } });
                result = await HttpHelper.HttpPost(httpRequest, nameof(DropboxStorageProvider), body, contentType).ConfigureAwait(false);
                await AuthManager.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(result.Code, nameof(ShouldFetch));

                if (result.Code == ResultCode.Success)
                {
                    var changesResult = CommonUtilities.ReadToObject<DropboxChangesResult>(result.Result);

                    Logger.ShowDebugToast($"ShouldFetch_Dropbox ChangeCount({changesResult?.entries?.Count})");

                    // If the result or its entries are null, the lifted comparison null > 0 is
                    // false.
                    return changesResult?.entries?.Count > 0;
                }
                else return false;
            }
            else return true;
        }
        else return false;
    }

    /// <summary>
    /// Builds one page request and returns only the songs that are new to this provider, plus the
    /// next cursor. It returns null when the HTTP call fails, before any ids are recorded.
    /// </summary>
    protected override async Task<QueryResult> GetNextEndpointAndSongs_NullIfFails(string accessToken, string endpoint, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds, OrdinalIgnoreCaseStringSet allDiscoveredSongUniqueIds)
    {
        string url;
        string body;

        if (endpoint == FetchEndpoint)
        {
            url = FetchEndpoint;
            body =
    @"{
    'query': '{searchquery}',
    'options': {
        'path': '',
        'max_results': 100,
        'file_status': 'active',
        'filename_only': true
    }
}";

            // The verbatim template uses single quotes, which become double quotes before the
            // query is inserted; for example, 'query': '{searchquery}' becomes "query": ".mp3".
            body = body.Replace("'", "\"", StringComparison.Ordinal).Replace("{searchquery}", SearchQuery, StringComparison.Ordinal);
        }
        else
        {
            url = PostSearchContinueEndpoint;
            body =
    @"{
    'cursor': '{cursor}'
}";
            // On continuation pages, the cursor reaches this method through the endpoint
            // parameter.
            var cursor = endpoint;
            body = body.Replace("'", "\"", StringComparison.Ordinal).Replace("{cursor}", cursor, StringComparison.Ordinal);
        }

        var httpRequest = new HttpHelper.HttpRequest(url, "POST", new Dictionary<string, string> { { "Authorization", "Bearer " + accessToken } });
        var httpResult = await HttpHelper.HttpPost(httpRequest, nameof(DropboxStorageProvider), body, "application/json").ConfigureAwait(false);
        await AuthManager.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(httpResult.Code, nameof(GetNextEndpointAndSongs_NullIfFails));

        if (httpResult.Code != ResultCode.Success)
            return null;

        var songItemsToAddToCollection = new List<SongItem>();
        var result = CommonUtilities.ReadToObject<DropboxQueryResult>(httpResult.Result);
        // An empty string means there are no more pages. has_more set to true with a blank cursor
        // also ends paging.
        endpoint = result?.has_more == true && !string.IsNullOrWhiteSpace(result.cursor) ? result.cursor : string.Empty;

        if (string.IsNullOrEmpty(endpoint))
        {
            // On the last page, a fresh list_folder cursor is stored so ShouldFetch can detect
            // changes made after this fetch.
            await RegisterLatestCursor(accessToken);
        }

        if (result?.matches != null)
        {
            foreach (var match in result.matches)
            {
                // Matches missing the nested metadata, a name or an id are skipped entirely.
                if (match?.metadata?.metadata != null && !string.IsNullOrWhiteSpace(match.metadata.metadata.name) && !string.IsNullOrWhiteSpace(match.metadata.metadata.id))
                {
                    var discoveredSongItem = DiscoveredSongItem.Create(match.metadata.metadata, SongCreatedBy.StorageProvider);

                    // Only ids not already known to this provider are returned for adding, but
                    // every valid match is recorded in allDiscoveredSongUniqueIds, whether it is
                    // new or not.
                    if (!storageProviderSongUniqueIds.Contains(discoveredSongItem.UniqueId))
                        songItemsToAddToCollection.Add(discoveredSongItem);

                    allDiscoveredSongUniqueIds.Add(discoveredSongItem.UniqueId);
                }
            }
        }

        return new QueryResult { NextEndpoint = endpoint, Songs = songItemsToAddToCollection };
    }

    protected override void ShowNoMusicMessage()
    {
        var message = PlatformUtilities.FormatUnicodeWrap(AppResource.String.no_music_cloud_drive_message, AppResource.String.title_dropbox);
        var openText = AppResource.String.button_open;
        // Runs when the snackbar's open button is pressed.
        Action action = () => PlatformUtilities.LaunchUrl(LaunchBrowserEndpoint);
        UIManager.ShowSnackbar(message, openText, action);
    }

    #endregion

    const string LaunchBrowserEndpoint = "https://www.dropbox.com";

    /// <summary>
    /// Requests a recursive cursor from the root path and saves it only when it is non-empty, so a
    /// failed call keeps the earlier cursor. Unlike the other requests, its result code isn't
    /// passed to the auth manager.
    /// </summary>
    static async Task RegisterLatestCursor(string accessToken)
    {
        var url = PostLatestCursorEndpoint;
        var body = @"
{
    'path': '',
    'recursive': true,
    'include_media_info': false,
    'include_deleted': false,
    'include_has_explicit_shared_members': false,
    'include_mounted_folders': true
}".Replace("'", "\"", StringComparison.Ordinal);

        var httpRequest = new HttpHelper.HttpRequest(url, "POST", new Dictionary<string, string> { { "Authorization", "Bearer " + accessToken } });
        var httpResult = await HttpHelper.HttpPost(httpRequest, nameof(DropboxStorageProvider), body, "application/json").ConfigureAwait(false);

        if (httpResult.Code == ResultCode.Success)
        {
            var latestCursorResult = CommonUtilities.ReadToObject<DropboxLatestCursorJson>(httpResult.Result);
            var cursor = latestCursorResult?.cursor;

            if (!string.IsNullOrEmpty(cursor))
            {
                AppSettingsData.Store.Instance.DropboxLatestCursor = cursor;
                await AppSettingsData.Store.SaveAsync();
            }
        }
    }
}
