/*
 * Gets Jamendo tracks in three ways: a gzipped chart blob from Azure storage, a name search, and a
 * lookup of one track by id. It also builds a download URI without any request. Search and detail
 * calls pick a client id from a semicolon-separated list. When Jamendo reports a rate limit, that
 * id is added to the shared suspendedKeys set and the call repeats, so the next GetClientId leaves
 * that id out. suspendedKeys is guarded by a lock because calls may run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Music
{
    /// <summary>
    ///  https://developer.jamendo.com/v3.0/tracks
    ///  https://developer.jamendo.com/v3.0
    /// </summary>
    public class JamendoProvider : IPlayableProvider
    {
        /// <summary>
        /// The single shared instance means suspendedKeys applies to every caller in the process.
        /// </summary>
        public static readonly JamendoProvider Instance = new JamendoProvider();

        private const string BlobContainerName = "jamendocharts";
        private const string ChartFormatBlobName = "jamendo-chart-{0}.gz";


        /// <summary>
        /// The placeholders are {0} the escaped query, {1} the client id and {2} the result limit.
        /// The type parameter is already URL-escaped.
        /// </summary>
        private const string SearchEndpoint = "https://api.jamendo.com/v3.0/tracks/?client_id={1}&namesearch={0}&limit={2}&include=stats&type=single%20albumtrack";
        private const string SongDetailEndpoint = "https://api.jamendo.com/v3.0/tracks/?client_id={1}&id={0}";

        private const int MaxSearchResults = 50;
        /// <summary>
        /// This is the headers.code value that suspends the current client id and triggers a repeat
        /// of the call.
        /// </summary>
        private const int RateLimitExceededCode = 11;

        /// <summary>
        /// Entries are only ever added, so a suspended id stays excluded for the life of the
        /// instance.
        /// </summary>
        private readonly OrdinalIgnoreCaseStringSet suspendedKeys = new OrdinalIgnoreCaseStringSet();

        public string GetSongUniqueId(string uriRetrieverKey)
        {
            // For example, "123" becomes "jamendo.com:123".
            return "jamendo.com:" + uriRetrieverKey;
        }

        public async Task<OperationResult<List<DiscoveredSongItem>>> GetJamendoChart(string tags, DateTimeOffset ifModifiedSince)
        {
            List<DiscoveredSongItem> songItems = new List<DiscoveredSongItem>();
            var resultCode = ResultCode.Error;
            // The conditional request uses ifModifiedSince. The callback decompresses the gzip
            // body to text, and leaveOpen is true so the response stream s is not closed by the
            // GZipStream.
            var getStringResult = await HttpHelper.HttpGet(
                new HttpHelper.HttpRequest(AzureHelper.GetPlaylistsStorageUrl(BlobContainerName, string.Format 
                    (CultureInfo.InvariantCulture, ChartFormatBlobName, tags)), "GET", null, ifModifiedSince),
                "AzureHelper", s => 
                {
                    using (var gzipStream = new GZipStream(s, CompressionMode.Decompress, true))
                    {
                        using (var streamReader = new StreamReader(gzipStream))
                        {
                            return Task.FromResult(streamReader.ReadToEnd());
                        }
                    }
                }).ConfigureAwait(false);

            if (getStringResult.Code != ResultCode.Success)
            {
                // A failed request returns its own code along with an empty list.
                resultCode = getStringResult.Code;
            }
            else
            {
                var songDatas = CommonUtilities.ReadToObject<JamendoSearchResult>(getStringResult.Result);

                // Unlike Search, this path does not check headers.code. Any results array counts
                // as success, and entries without a name or id are skipped.
                if (songDatas?.results != null)
                {
                    resultCode = ResultCode.Success;
                    foreach (var songData in songDatas.results)
                        if (songData != null && !string.IsNullOrWhiteSpace(songData.name) && !string.IsNullOrWhiteSpace(songData.id))
                        {
                            songItems.Add(DiscoveredSongItem.Create(songData, SongCreatedBy.CloudPlaylist));
                        }
                }
            }

            return new OperationResult<List<DiscoveredSongItem>>(
                resultCode, songItems);
        }

        public async Task<OperationResult<ICollection<DiscoveredSongItem>>> Search(string query)
        {
            // A query of zero or one character returns success with no results and makes no
            // network call.
            if (query.Length < 2)
            {
                return new OperationResult<ICollection<DiscoveredSongItem>>(ResultCode.Success, Array.Empty<DiscoveredSongItem>());
            }

            var clientId = await GetClientId().ConfigureAwait(false);

            string url = string.Format(CultureInfo.InvariantCulture, SearchEndpoint,
                Uri.EscapeDataString(query), Uri.EscapeDataString(clientId), MaxSearchResults);
            List<DiscoveredSongItem> songItems = new List<DiscoveredSongItem>();
            var resultCode = ResultCode.Error;
            var getStringResult = await HttpHelper.HttpGet(url, nameof(JamendoProvider)).ConfigureAwait(false);
            if (getStringResult.Code != ResultCode.Success)
            {
                resultCode = getStringResult.Code;
            }
            else
            {
                var searchResult = CommonUtilities.ReadToObject<JamendoSearchResult>(getStringResult.Result);

                if (searchResult != null)
                {
                    LogEvent(searchResult, clientId);

                    // Code 0 means success. Any other code except the rate limit leaves the result
                    // as Error with an empty list.
                    if (searchResult.headers?.code == 0)
                    {
                        if (searchResult?.results != null)
                        {
                            resultCode = ResultCode.Success;
                            foreach (var songData in searchResult.results)
                                if (songData != null && !string.IsNullOrWhiteSpace(songData.name) && !string.IsNullOrWhiteSpace(songData.id))
                                {
                                    songItems.Add(DiscoveredSongItem.Create(songData, SongCreatedBy.Search));
                                }
                        }
                    }
                    else if (searchResult.headers?.code == RateLimitExceededCode)
                    {
                        lock (suspendedKeys)
                        {
                            suspendedKeys.Add(clientId);
                        }
                        // The recursive call gets a fresh client id, which excludes the id just
                        // suspended.
                        return await Search(query).ConfigureAwait(false);
                    }
                }
            }

            return new OperationResult<ICollection<DiscoveredSongItem>>(resultCode, songItems);
        }

        /// <summary>
        /// If the error message is empty, "OK" is used. For code 11 with message "limit", the
        /// logged property is named "11: limit" and its value is the client id.
        /// </summary>
        private static void LogEvent(JamendoSearchResult searchResult, string clientId)
        {
            string message = searchResult.headers?.error_message;
            if (string.IsNullOrWhiteSpace(message)) message = "OK";
            string msg = searchResult.headers?.status + ": " + message;
            string code = searchResult.headers?.code + ": " + message;

            Logger.LogEvent("JamendoResult",
                ("Message", msg),
                (code, clientId));
        }

        public async Task<OperationResult<JamendoSong>> LoadSingleSongDetail(string songId)
        {
            var clientId = await GetClientId().ConfigureAwait(false);

            string url = string.Format(CultureInfo.InvariantCulture, SongDetailEndpoint,
                Uri.EscapeDataString(songId), Uri.EscapeDataString(clientId));
            var resultCode = ResultCode.Error;
            JamendoSong song = null;
            var getStringResult = await HttpHelper.HttpGet(url, nameof(JamendoProvider)).ConfigureAwait(false);
            if (getStringResult.Code != ResultCode.Success)
            {
                resultCode = getStringResult.Code;
            }
            else
            {
                var result = CommonUtilities.ReadToObject<JamendoSearchResult>(getStringResult.Result);

                if (result != null)
                {
                    LogEvent(result, clientId);
                    if (result.headers?.code == 0)
                    {
                        // Only the first returned track is used. A success response with no
                        // results still yields Error and a null song.
                        if (result?.results?.Count > 0)
                        {
                            resultCode = ResultCode.Success;
                            song = result.results[0];
                        }
                    }
                    else if (result.headers?.code == RateLimitExceededCode)
                    {
                        lock (suspendedKeys)
                        {
                            suspendedKeys.Add(clientId);
                        }
                        // This repeats the lookup the same way as Search does after a rate limit.
                        return await LoadSingleSongDetail(songId).ConfigureAwait(false);
                    }
                }
            }

            return new OperationResult<JamendoSong>(resultCode, song);
        }

        public Task<OperationResult<string>> GetPlayUri(string trackId, bool fromUser, bool download)
        {
            // The URI is built directly from the track id with no request, so the result is always
            // Success.
            string uri = "https://mp3d.jamendo.com/download/track/" + trackId + "/mp32/";
            return Task.FromResult(new OperationResult<string>(ResultCode.Success, uri));
        }

        // See https://developer.jamendo.com/v3.0/tracks in "Rate Limits and Throttling" section
        private async Task<string> GetClientId()
        {
            string ids;
            // The app configuration value is used only when the remote fetch below fails or
            // returns an empty string.
            ids = AppSettingsData.Store.Instance.AppConfig.JamendoClientIds;
            // The key list is fetched remotely on every call. Nothing here caches it.
            var cfgTask = AzureHelper.HttpGetAzureFunction("jamendokeys", nameof(JamendoProvider), string.Empty, "", null);
            var idsResult = await cfgTask.ConfigureAwait(false);
            if (idsResult.Code == ResultCode.Success && !string.IsNullOrEmpty(idsResult.Result))
            {
                ids = idsResult.Result;
            }

            lock (suspendedKeys)
            {
                foreach (var key in suspendedKeys)
                {
                    // Removal replaces the key text with an empty string using ordinal comparison.
                    // For example, "a;b;c" with "b" suspended becomes "a;;c".
                    ids = ids.Replace(key, string.Empty, StringComparison.Ordinal);
                }
            }

            string embedded = ids;

            var installId = await AppCenterManager.GetInstallId().ConfigureAwait(false);
            // The remaining list and the install id are passed together to choose one id from the
            // semicolon-separated entries.
            return Plugin.MediaManager.Abstractions.RandomHelper.GetRandomIdFromSemicolonSeparated(embedded, installId);
        }
    }
}
