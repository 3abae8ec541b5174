#define DEBUG
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
#if DEBUG
#endif

namespace Music
{
    public class GoogleDriveStorageProvider : OnlineStorageProvider
    {
        private const string SearchQuery = "trashed = false and mimeType contains 'audio/'";
        private const string SearchEndpoint = "https://www.googleapis.com/drive/v3/files?q={0}";
        private const string SearchEndpointNextPageToken = "https://www.googleapis.com/drive/v3/files?q={0}&pageToken={1}";
        private const string DownloadEndpoint = "https://www.googleapis.com/drive/v3/files/{0}?alt=media&access_token={1}";
        private const string DeleteEndpoint = "https://www.googleapis.com/drive/v2/files/{0}";
        private const string StartPageTokenEndpoint = "https://www.googleapis.com/drive/v3/changes/startPageToken";
        private const string ChangesEndpoint = "https://www.googleapis.com/drive/v3/changes?pageToken={0}";
        private const string LaunchBrowserEndpoint = "https://www.google.com/drive";
        public static readonly GoogleDriveStorageProvider Instance = new GoogleDriveStorageProvider();

        public override string FetchEndpoint { get; } = string.Format(CultureInfo.InvariantCulture, SearchEndpoint, Uri.EscapeDataString(SearchQuery));

        protected override AuthManager AuthManager => GoogleAuthManager.Instance;

        public static bool TryGetUrlAndBearer(string urlWithToken, out string urlWithoutToken, out string bearer)
        {
            urlWithoutToken = string.Empty;
            bearer = string.Empty;

            if (urlWithToken.StartsWith("https://www.googleapis.com/drive/v3/files", StringComparison.OrdinalIgnoreCase))
            {
                int index = urlWithToken.IndexOf("&access_token=", StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    bearer = $"Bearer {urlWithToken.Substring(index + "&access_token=".Length)}";
                    urlWithoutToken = urlWithToken.Substring(0, index);
                    return true;
                }
            }
            return false;
        }

        public override string GetSongUniqueId(string uriRetrieverKey) => "googledrive:" + uriRetrieverKey;

        public override async Task<OperationResult<string>> GetPlayUri(string fieldId, bool fromUser, bool download)
        {
            ResultCode resultCode = ResultCode.Error;
            string url = string.Empty;

            var atr = await AuthManager.GetAccessToken(fromUser);
            if (atr.Code != ResultCode.Success)
            {
                resultCode = atr.Code;
            }
            else if (!string.IsNullOrEmpty(atr.Result))
            {
                resultCode = ResultCode.Success;
                url = string.Format(CultureInfo.InvariantCulture,
                                    DownloadEndpoint,
                                    Uri.EscapeDataString(fieldId),
                                    atr.Result);
            }
            return new OperationResult<string>(resultCode, url);
        }

        public override async Task Delete(string driveItemId, bool fromUser)
        {
            var atr = await AuthManager.GetAccessToken(fromUser);
            var accessToken = atr.Result;
            if (!string.IsNullOrEmpty(accessToken))
            {
                var httpResult = await HttpHelper.HttpGet(new HttpHelper.HttpRequest(string.Format(CultureInfo.InvariantCulture, DeleteEndpoint, Uri.EscapeDataString(driveItemId)), "DELETE",
                                                          new Dictionary<string, string>() { { "Authorization", $"Bearer {accessToken}" } }),
                                 nameof(GoogleDriveStorageProvider),
                                 [HttpStatusCode.NotFound], // not treated as error: we want to return ResultCode.Success: "Deleted" iff "Not Found" or "Success"
                                 $"{DeleteEndpoint.Replace("{0}", "{0}", StringComparison.Ordinal)} DELETE").ConfigureAwait(false);

                // Success or Not Found, we want to return ResultCode.Success: "Deleted" iff "Not Found" or "Success"
                await AuthManager.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(httpResult.Code, nameof(Delete));
                var playlistDeleted = httpResult.Code == ResultCode.Success;
                Logger.ShowDebugMessageBox($"GoogleDrive({driveItemId}) deleted: {playlistDeleted}");
            }
        }

        protected override async Task<bool> ShouldFetch(bool fromUser, OrdinalIgnoreCaseStringSet currentStorageSongUniqueIds)
        {
            bool shouldFetch;
            var atr = await AuthManager.GetAccessToken(fromUser);
            string accessToken = atr.Result;

            if (!string.IsNullOrEmpty(accessToken))
            {
                string startPageToken = AppSettingsData.Store.Instance.GoogleDriveStartPageToken;
                if (!string.IsNullOrEmpty(startPageToken))
                {
                    var httpResult = await HttpHelper.HttpGet(new HttpHelper.HttpRequest(string.Format(CultureInfo.InvariantCulture, ChangesEndpoint, startPageToken), "GET",
                                                              new Dictionary<string, string>() { { "Authorization", $"Bearer {accessToken}" } }),
                                     nameof(GoogleDriveStorageProvider)).ConfigureAwait(false);
                    await AuthManager.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(httpResult.Code, nameof(ShouldFetch));
                    if (httpResult.Code == ResultCode.Success)
                    {
                        var response = CommonUtilities.ReadToObject<GoogleDriveChangesResult>(httpResult.Result);
                        Logger.ShowDebugToast($"ShouldFetch_GoogleDrive ChangeCount({response?.changes?.Count})");
                        shouldFetch = response?.changes?.Count > 0;
                    }
                    else
                    {
                        shouldFetch = false;
                    }
                }
                else
                {
                    shouldFetch = true;
                }
            }
            else
            {
                shouldFetch = false;
            }
            return shouldFetch;
        }

        protected override async Task<QueryResult?> GetNextEndpointAndSongs_NullIfFails(string accessToken, string endpoint,
                                                     OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds,
                                                     OrdinalIgnoreCaseStringSet allDiscoveredSongUniqueIds)
        {
            var httpResult = await HttpHelper.HttpGet(new HttpHelper.HttpRequest(endpoint, "GET",
                                                      new() { { "Authorization", $"Bearer {accessToken}" } }),
                             nameof(GoogleDriveStorageProvider)).ConfigureAwait(false);
            await AuthManager.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(httpResult.Code, nameof(GetNextEndpointAndSongs_NullIfFails));
            if (httpResult.Code != ResultCode.Success)
            {
                return null;
            }

            List<SongItem> songItemsToAddToCollection = [];
            var result = CommonUtilities.ReadToObject<GoogleDriveQueryResult>(httpResult.Result);

            string nextPageToken = result?.nextPageToken;
            endpoint = !string.IsNullOrEmpty(nextPageToken)
                ? string.Format(CultureInfo.InvariantCulture, SearchEndpointNextPageToken, Uri.EscapeDataString(SearchQuery), Uri.EscapeDataString(nextPageToken))
                : string.Empty;

            // Save registration "startPageToken" only if there are no more songs
            if (string.IsNullOrEmpty(endpoint))
            {
                await RegisterStartPageToken(accessToken);
            }

            if (result?.files != null)
            {
                foreach (GoogleDriveSong song in result.files)
                {
                    if (song != null && !string.IsNullOrWhiteSpace(song.name) && !string.IsNullOrWhiteSpace(song.id))
                    {
                        DiscoveredSongItem discoveredSongItem = DiscoveredSongItem.Create(song, SongCreatedBy.StorageProvider);
                        if (!storageProviderSongUniqueIds.Contains(discoveredSongItem.UniqueId))
                        {
                            songItemsToAddToCollection.Add(discoveredSongItem);
                        }
                        allDiscoveredSongUniqueIds.Add(discoveredSongItem.UniqueId);
                    }
                }
            }

            return new QueryResult() { NextEndpoint = endpoint,
                                       Songs = songItemsToAddToCollection
                                     };
        }

        protected override void ShowNoMusicMessage()
        {
            string message = PlatformUtilities.FormatUnicodeWrap(AppResource.String.no_music_cloud_drive_message, AppResource.String.title_google_drive);
            string yes = AppResource.String.button_open;
            Action action = delegate { PlatformUtilities.LaunchUrl(LaunchBrowserEndpoint, true); };
            UIManager.ShowSnackbar(message, yes, action, null);
        }

        private static async Task RegisterStartPageToken(string accessToken)
        {
            var httpResult = await HttpHelper.HttpGet(new HttpHelper.HttpRequest(StartPageTokenEndpoint, "GET",
                                                      new() { { "Authorization", $"Bearer {accessToken}" } }),
                                 nameof(GoogleDriveStorageProvider)).ConfigureAwait(false);
            if (httpResult.Code == ResultCode.Success)
            {
                string startPageToken = CommonUtilities.ReadToObject<GoogleDriveStartPageTokenJson>(httpResult.Result)?.startPageToken;
                if (!string.IsNullOrEmpty(startPageToken))
                {
                    // Save startPageToken
                    AppSettingsData.Store.Instance.GoogleDriveStartPageToken = startPageToken;

                    await AppSettingsData.Store.SaveAsync();
                }
            }
        }
    }
}
