/*
 * Searches YouTube for videos and playlists, checks whether a video still exists, and loads one
 * playlist's header and songs, returning each outcome as an OperationResult. Most requests go
 * first to a named Azure function. When that fails with anything other than 404 or no
 * connectivity, the request is repeated directly against the Google API using either a configured
 * key or a Google access token. Search results and playlist items that lack parts are filled in
 * afterwards by batched detail requests, which write into the same YouTubeSong objects the callers
 * already hold. Results whose details never yield a title are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Globalization;
using System.Linq;
using System.Text;
using Plugin.MediaManager.Abstractions;

namespace Music
{
    public class YouTubeProvider : IPlayableProvider
    {
        /// <summary>
        /// The search templates take the key as {0}, the page size as {1} and the escaped query as
        /// {2}. SearchHttpGet always passes 50 for the page size.
        /// </summary>
        private const string SearchVideoEndpoint = "https://www.googleapis.com/youtube/v3/search?key={0}&part=snippet&order=relevance&type=video&maxResults={1}&q={2}";
        private const string SearchPlaylistEndpoint = "https://www.googleapis.com/youtube/v3/search?key={0}&part=snippet&order=relevance&type=playlist&maxResults={1}&q={2}";
        /// <summary>
        /// {2} is the comma-separated part list chosen by DetailHttpGet from the requested detail
        /// flags.
        /// </summary>
        private const string VideoDetailEndpoint = "https://www.googleapis.com/youtube/v3/videos?key={0}&id={1}&part={2}";

        /// <summary>
        /// The NoKey templates carry no credential. PlaylistHeaderHttpGet and PlaylistItemsHttpGet
        /// append either "&amp;key=" or "&amp;access_token=" after formatting.
        /// </summary>
        private const string PlaylistHeaderEndpointToPopulatePlaylistSearchResultWithItemCountNoKey = "https://www.googleapis.com/youtube/v3/playlists?id={0}&part=contentDetails";

        private const string PlaylistHeaderEndpointToLoadSinglePlaylistDetailNoKey = "https://www.googleapis.com/youtube/v3/playlists?id={0}&part=snippet,contentDetails";
        /// <summary>
        /// {1} is the page size, always 50 here. A page token is appended only from the second page
        /// on.
        /// </summary>
        private const string PlaylistItemsEndpointToLoadSinglePlaylistDetailNoKey = "https://www.googleapis.com/youtube/v3/playlistItems?part=snippet&playlistId={0}&maxResults={1}";

        /// <summary>
        /// The public members are static apart from the two interface methods, so this shared
        /// instance is what gets passed where an IPlayableProvider is needed.
        /// </summary>
        public static readonly YouTubeProvider Instance = new YouTubeProvider();

        /// <summary>
        /// The id is the retriever key with "youtu.be/" in front, so the key "abc" gives
        /// "youtu.be/abc".
        /// </summary>
        public string GetSongUniqueId(string uriRetrieverKey)
        {
            return @"youtu.be/" + uriRetrieverKey;
        }

        /// <summary>
        /// Nothing is resolved here. The key itself is handed back as the play URI with Success,
        /// and fromUser and download are ignored.
        /// </summary>
        public Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download)
        {
            return Task.FromResult(new OperationResult<string>(ResultCode.Success, uriRetrieverKey));
        }

        /// <summary>
        /// Unless at least one result keeps a non-empty title after details are filled, the result
        /// code stays Error, even when the search itself succeeded with zero items.
        /// </summary>
        public static async Task<OperationResult<ICollection<DiscoveredSongItem>>> SearchVideo(string query)
        {
            var songItems = new List<DiscoveredSongItem>();

            var result = await AzureHelper.HttpGetAzureFunction("youtubesearch", nameof(YouTubeProvider), query).ConfigureAwait(false);
            var key = GetKey();
            // A 404 or lost connectivity would not improve on a second try, so only other
            // failures, and only when a key is configured, fall back to the direct Google search.
            if (!string.IsNullOrEmpty(key) && result.Code != ResultCode.Success && result.Code != ResultCode.NotFound_404 && result.Code != ResultCode.NoConnectivity)
            {
                result = await SearchHttpGet(SearchVideoEndpoint, query, key).ConfigureAwait(false);
            }

            var errorCode = ResultCode.Error;
            if (result.Code != ResultCode.Success)
            {
                errorCode = result.Code;
            }
            else
            {
                var returnJson = CommonUtilities.ReadToObject<YouTubeSongJson>(result.Result);
                if (returnJson?.items != null)
                {
                    // The missing parts are collected across all items, so a single detail pass
                    // covers the whole page. For example, one item without a medium thumbnail and
                    // another without statistics together give Snippet |
                    // ContentDetailsAndStatistics, which requests all three parts.
                    var toFill = YouTubeJsonDetailType.None;
                    var vidToYData = new Dictionary<string, YouTubeSong>();
                    foreach (var ytItem in returnJson.items)
                    {
                        if (!string.IsNullOrWhiteSpace(ytItem?.id?.videoId))
                        {
                            if (ytItem.snippet?.thumbnails?.medium == null)
                            {
                                toFill |= YouTubeJsonDetailType.Snippet;
                            }
                            if (ytItem.contentDetails == null || ytItem.statistics == null)
                            {
                                toFill |= YouTubeJsonDetailType.ContentDetailsAndStatistics;
                            }
                            songItems.Add(DiscoveredSongItem.Create(ytItem, SongCreatedBy.Search));
                            // The map is keyed by video id. If an id appears twice, the later
                            // search item replaces the earlier one here, and only that later item
                            // receives the fetched details.
                            vidToYData[ytItem.id.videoId] = ytItem;
                        }
                    }
                    if (toFill != YouTubeJsonDetailType.None)
                    {
                        // PopulateYouTubeDetails writes into the YouTubeSong objects in the map,
                        // and the Data read back below reflects those updates. Its result code is
                        // not checked; a failed fill shows up only as items without a title.
                        await PopulateYouTubeDetails(vidToYData, toFill).ConfigureAwait(false);
                    }

                    // Walking backwards lets RemoveAt drop entries without shifting the indices
                    // that are still to be visited.
                    for (var i = songItems.Count - 1; i >= 0; --i)
                    {
                        var songYData = (YouTubeSong)songItems[i].Data;
                        if (string.IsNullOrEmpty(songYData.snippet?.title))
                        {
                            songItems.RemoveAt(i);
                        }
                    }
                    if (songItems.Count > 0)
                    {
                        errorCode = ResultCode.Success;
                    }
                }
            }
            return new OperationResult<ICollection<DiscoveredSongItem>>(errorCode, songItems);
        }

        public static async Task<OperationResult<ICollection<PlaylistItem>>> SearchPlaylist(string query)
        {
            var items = new List<PlaylistItem>();

            var result = await AzureHelper.HttpGetAzureFunction("youtubesearchplaylist", nameof(YouTubeProvider), query).ConfigureAwait(false);
            var key = GetKey();
            if (!string.IsNullOrEmpty(key) && result.Code != ResultCode.Success && result.Code != ResultCode.NotFound_404 && result.Code != ResultCode.NoConnectivity)
            {
                result = await SearchHttpGet(SearchPlaylistEndpoint, query, key).ConfigureAwait(false);
            }

            var errorCode = ResultCode.Error;
            if (result.Code != ResultCode.Success)
            {
                errorCode = result.Code;
            }
            else
            {
                var returnJson = CommonUtilities.ReadToObject<YouTubeSearchPlaylistJson>(result.Result);
                if (returnJson?.items != null)
                {
                    // Success is set as soon as the response parses, even when no playlist passes
                    // the filters, unlike SearchVideo, which needs at least one kept item.
                    errorCode = ResultCode.Success;
                    var idToItemData = new Dictionary<string, YouTubePlaylistItem>();
                    foreach (var ytItem in returnJson.items)
                    {
                        if (!string.IsNullOrWhiteSpace(ytItem?.id?.playlistId))
                        {
                            if (!string.IsNullOrWhiteSpace(ytItem?.snippet?.title))
                            {
                                var newItemData = new YouTubePlaylistItem();
                                newItemData.id = ytItem.id.playlistId;
                                newItemData.snippet = ytItem.snippet;
                                items.Add(DiscoveredYouTubePlaylistItem.Create(newItemData));
                                idToItemData[newItemData.id] = newItemData;
                            }
                        }
                    }
                    // This only adds contentDetails (the item count) to the data objects. Its bool
                    // result is ignored, so a failure leaves contentDetails null but still returns
                    // the playlists.
                    await PopulateSearchPlaylistDetails(idToItemData).ConfigureAwait(false);
                }
            }
            return new OperationResult<ICollection<PlaylistItem>>(errorCode, items);

        }

        /// <summary>
        /// exists starts as true and only a parsed response with zero items turns it false.
        /// Failures, a missing video id, or Data that is not a YouTubeSong all report true with a
        /// non-success code. Unlike the searches, there is no direct-key fallback.
        /// </summary>
        public static async Task<OperationResult<bool>> SongExists(SongItem songItem)
        {
            var errorCode = ResultCode.Error;
            var exists = true;
            var songYData = songItem.Data as YouTubeSong;
            if (songYData != null)
            {
                var videoId = songYData.id?.videoId;
                if (!string.IsNullOrEmpty(videoId))
                {
                    var result = await AzureHelper.HttpGetAzureFunction("youtubedetail", nameof(YouTubeProvider), videoId).ConfigureAwait(false);
                    if (result.Code != ResultCode.Success)
                    {
                        errorCode = result.Code;
                    }
                    else
                    {
                        var returnJson = CommonUtilities.ReadToObject<YouTubeVideoJson>(result.Result);
                        if (returnJson?.items != null)
                        {
                            errorCode = ResultCode.Success;
                            exists = returnJson.items.Count > 0;
                        }
                    }
                }
            }
            return new OperationResult<bool>(errorCode, exists);
        }

        /// <summary>
        /// Playlist comes from the header request and Songs from the paged item requests. Instances
        /// are returned only on Success.
        /// </summary>
        public class LoadPlaylistDetailResult
        {
            public YouTubePlaylistItem Playlist { get; set; }

            public YouTubeSong[] Songs { get; set; }
        }

        public static async Task<OperationResult<LoadPlaylistDetailResult>> LoadSinglePlaylistDetail(string playlistId, string currentEtag)
        {
            var ytPsd = YouTubePlaylistData.Store.Instance;
            var accessToken = string.Empty;
            // Only playlists listed with a last sync time go through the token path. Every other
            // id keeps an empty token and uses the proxy or key route.
            if (ytPsd.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks.TryGetValue(playlistId, out var ticks))
            {
                // With the time check enabled, a private playlist synced less than
                // DaysBetweenYouTubePlaylistSync days ago fails early without any request. For
                // example, a 1-day setting and a sync three hours ago return Error.
                if (AppSettingsData.Store.Instance.AppConfig.PrivateYouTubePlaylistSyncTimeCheck && !CommonUtilities.TimePassThan(ticks, TimeSpan.FromDays(AppSettingsData.Store.Instance.AppConfig.DaysBetweenYouTubePlaylistSync)))
                {
                    return new OperationResult<LoadPlaylistDetailResult>(ResultCode.Error);
                }

                // Without a token a private playlist cannot be read, so the method stops instead
                // of falling back to the key route.
                accessToken = (await GoogleAuthManager.Instance.GetAccessToken(false)).Result;
                if (string.IsNullOrEmpty(accessToken))
                {
                    return new OperationResult<LoadPlaylistDetailResult>(ResultCode.Error);
                }
            }

            var headerResult = await LoadSinglePlaylistHeader_PlaylistItems(playlistId, accessToken).ConfigureAwait(false);
            // The header status decides whether a 401 should invalidate the stored token. This
            // only matters when a token was actually used.
            if (!string.IsNullOrEmpty(accessToken))
            {
                // Refresh token on demand if we can
                await GoogleAuthManager.Instance.InvalidateIfUnauthorized_401_WithConnectivity_NonUI_Save(headerResult.Code, "YouTubeLoadPlaylist").ConfigureAwait(false);
            }

            if (headerResult.Code == ResultCode.Success)
            {
                var songDetails = new LoadPlaylistDetailResult();
                // The header response is read as a playlist list and only its first item is used.
                // An empty or unparsable response falls through to Error.
                songDetails.Playlist = CommonUtilities.ReadToObject<YouTubePlaylistResult>(headerResult.Result)?.items?.FirstOrDefault();
                if (songDetails.Playlist != null)
                {
                    // An etag match means the playlist is unchanged. The items are not reloaded,
                    // but the sync time is still recorded so the interval check above starts
                    // counting again.
                    if (!string.IsNullOrEmpty(currentEtag) && !string.IsNullOrEmpty(songDetails.Playlist.etag) && currentEtag.EqualsIgnoreCase(songDetails.Playlist.etag))
                    {
                        // The NotModified_304 result carries no payload, so callers must keep
                        // their existing copy of the songs.
                        await ytPsd.UpdateLastSyncTimeIfPrivateMyYouTubePlaylist_Save(playlistId);
                        return new OperationResult<LoadPlaylistDetailResult>(ResultCode.NotModified_304, null);
                    }

                    var playlistResult = await LoadSinglePlaylistDetail_PlaylistItems(playlistId, accessToken).ConfigureAwait(false);
                    if (playlistResult.Code == ResultCode.Success)
                    {
                        await ytPsd.UpdateLastSyncTimeIfPrivateMyYouTubePlaylist_Save(playlistId);
                        songDetails.Songs = playlistResult.Result;
                        return new OperationResult<LoadPlaylistDetailResult>(ResultCode.Success, songDetails);
                    }
                }
                songDetails = null;
            }
            // Reached when the header fails, has no item, or the item load yields no titled song.
            // The sync time is then left unchanged.
            return new OperationResult<LoadPlaylistDetailResult>(ResultCode.Error);
        }

        /// <summary>
        /// With a token, the direct request is tried and repeated once on a failure other than 404
        /// or no connectivity. Without a token, the proxy comes first and the key-based direct
        /// request is the fallback.
        /// </summary>
        private static async Task<OperationResult<string>> LoadSinglePlaylistHeader_PlaylistItems(string playlistId, string accessTokenOrEmpty)
        {
            OperationResult<string> headerResult;
            if (string.IsNullOrEmpty(accessTokenOrEmpty))
            {
                headerResult = await AzureHelper.HttpGetAzureFunction("youtubeplaylist", nameof(YouTubeProvider), playlistId).ConfigureAwait(false);
            }
            else
            {
                headerResult = await PlaylistHeaderHttpGet(PlaylistHeaderEndpointToLoadSinglePlaylistDetailNoKey, playlistId, accessTokenOrEmpty).ConfigureAwait(false);
            }
            if (headerResult.Code != ResultCode.Success && headerResult.Code != ResultCode.NotFound_404 && headerResult.Code != ResultCode.NoConnectivity)
            {
                headerResult = await PlaylistHeaderHttpGet(PlaylistHeaderEndpointToLoadSinglePlaylistDetailNoKey, playlistId, accessTokenOrEmpty).ConfigureAwait(false);
            }
            return headerResult;
        }

        /// <summary>
        /// Songs are collected in playlist order, and the shared map is used to fetch snippet,
        /// content details and statistics in one pass. Only songs that end up with a title are
        /// kept. An empty outcome is reported as Error.
        /// </summary>
        private static async Task<OperationResult<YouTubeSong[]>> LoadSinglePlaylistDetail_PlaylistItems(string playlistId, string accessTokenOrEmpty)
        {
            var results = new List<YouTubeSong>();

            var vids = new OrdinalIgnoreCaseDictionary<YouTubeSong>();
            // The callback adds the same YouTubeSong object each time a video id repeats, so a
            // video listed twice appears twice in the results but is fetched once.
            await QueryPlaylistItems(playlistId, vids, k => results.Add(k), accessTokenOrEmpty).ConfigureAwait(false);
            if (vids.Count > 0)
            {
                await PopulateYouTubeDetails(vids, YouTubeJsonDetailType.Snippet | YouTubeJsonDetailType.ContentDetailsAndStatistics).ConfigureAwait(false);
            }

            var validResults = results.Where(k => { return !string.IsNullOrEmpty(k.snippet?.title); }).ToArray();
            return new OperationResult<YouTubeSong[]>(validResults.Length > 0 ? ResultCode.Success : ResultCode.Error, validResults);
        }

        /// <summary>
        /// Pages are requested until a response has no nextPageToken or a request fails. Each video
        /// id maps to one YouTubeSong in vids, created on first sight, and onFound is invoked for
        /// every occurrence.
        /// </summary>
        private static async Task QueryPlaylistItems(string playlistId, OrdinalIgnoreCaseDictionary<YouTubeSong> vids, Action<YouTubeSong> onFound, string accessTokenOrEmpty)
        {
            var useProxy = string.IsNullOrEmpty(accessTokenOrEmpty);
            var pageToken = string.Empty;
            do
            {
                OperationResult<string> detailResult;
                if (useProxy)
                {
                    detailResult = await AzureHelper.HttpGetAzureFunction("youtubeplaylistitems", nameof(YouTubeProvider), playlistId, pageToken).ConfigureAwait(false);
                }
                else
                {
                    detailResult = await PlaylistItemsHttpGet(playlistId, pageToken, accessTokenOrEmpty).ConfigureAwait(false);
                }
                // The direct fallback is only tried for the first page of a proxy run. Once it is
                // used, useProxy is turned off so that later page tokens come from and go to the
                // same direct source.
                if (useProxy && string.IsNullOrEmpty(pageToken) && detailResult.Code != ResultCode.Success && detailResult.Code != ResultCode.NotFound_404 && detailResult.Code != ResultCode.NoConnectivity)
                {
                    detailResult = await PlaylistItemsHttpGet(playlistId, pageToken, accessTokenOrEmpty).ConfigureAwait(false);
                    useProxy = false;
                }

                // Clearing the token before checking the result makes a failed or unparsable page
                // end the loop instead of repeating the same request.
                pageToken = string.Empty;
                if (detailResult.Code == ResultCode.Success)
                {
                    var json = CommonUtilities.ReadToObject<YouTubePlaylistDetailResult>(detailResult.Result);
                    pageToken = json?.nextPageToken ?? string.Empty;
                    if (json?.items != null)
                    {
                        foreach (var ytItem in json.items)
                        {
                            // Only entries whose resourceId kind is "youtube#video" (compared
                            // ignoring case) are kept. Other entry kinds are skipped.
                            if (ytItem?.snippet?.resourceId?.kind?.EqualsIgnoreCase("youtube#video") == true)
                            {
                                var videoId = ytItem.snippet.resourceId.videoId;
                                if (!string.IsNullOrEmpty(videoId))
                                {
                                    YouTubeSong songData;
                                    if (!vids.TryGetValue(videoId, out songData))
                                    {
                                        songData = new YouTubeSong();
                                        songData.id = new VideoId { videoId = videoId, kind = "youtube#video" };
                                        vids[videoId] = songData;
                                    }
                                    onFound(songData);
                                }
                            }
                        }
                    }
                }
            } while (!string.IsNullOrEmpty(pageToken));
        }

        /// <summary>
        /// Ids are split by SplitList with size 50 and each group is comma-joined into one detail
        /// request. A failed group does not stop the later ones. The returned code is the last
        /// failure seen, or Success if every group succeeded.
        /// </summary>
        public static async Task<ResultCode> PopulateYouTubeDetails(Dictionary<string, YouTubeSong> vidToData, YouTubeJsonDetailType detailToFill)
        {
            var fullySuccess = ResultCode.Success;
            var videoIdLists = CommonUtilities.SplitList(vidToData.Keys.ToList(), 50);
            foreach (var videoIdList in videoIdLists)
            {
                var query = string.Join(',', videoIdList);
                var result = await AzureHelper.HttpGetAzureFunction("youtubedetail", nameof(YouTubeProvider), query).ConfigureAwait(false);
                var key = GetKey();
                // The direct fallback only happens when GetKey yields a key. detailToFill affects
                // only this direct request, since the proxy call is sent just the ids.
                if (!string.IsNullOrEmpty(key) && result.Code != ResultCode.Success && result.Code != ResultCode.NotFound_404 && result.Code != ResultCode.NoConnectivity)
                {
                    result = await DetailHttpGet(query, detailToFill, key).ConfigureAwait(false);
                }

                if (result.Code != ResultCode.Success)
                {
                    fullySuccess = result.Code;
                }
                else
                {
                    var returnJson = CommonUtilities.ReadToObject<YouTubeVideoJson>(result.Result);
                    if (returnJson?.items != null)
                    {
                        foreach (var ytPlus in returnJson.items)
                        {
                            YouTubeSong data;
                            if (vidToData.TryGetValue(ytPlus.id, out data))
                            {
                                // Each part is replaced only when the response includes it, so
                                // parts missing from a partial response keep the values the item
                                // already had. Response items whose id is not in the map are
                                // ignored.
                                data.snippet = ytPlus.snippet ?? data.snippet;
                                data.contentDetails = ytPlus.contentDetails ?? data.contentDetails;
                                data.statistics = ytPlus.statistics ?? data.statistics;
                            }
                        }
                    }
                }
            }
            return fullySuccess;
        }

        /// <summary>
        /// The values are combined as bits: Snippet is 1, ContentDetailsAndStatistics is 2, and
        /// both together are 3.
        /// </summary>
        [Flags]
        public enum YouTubeJsonDetailType
        {
            None = 0,
            Snippet = 1 << 0,
            ContentDetailsAndStatistics = 1 << 1
        }

        /// <summary>
        /// Only contentDetails is copied, and only for response items that have a non-blank id
        /// found in the map. The result is false if any group of up to 50 ids failed.
        /// </summary>
        private static async Task<bool> PopulateSearchPlaylistDetails(Dictionary<string, YouTubePlaylistItem> playlistIdToData)
        {
            var fullySuccess = true;

            var playlistIdLists = CommonUtilities.SplitList(playlistIdToData.Keys.ToList(), 50);
            foreach (var playlistIdList in playlistIdLists)
            {
                var query = string.Join(',', playlistIdList);
                var result = await AzureHelper.HttpGetAzureFunction("youtubeplaylist", nameof(YouTubeProvider), query).ConfigureAwait(false);
                if (result.Code != ResultCode.Success && result.Code != ResultCode.NotFound_404 && result.Code != ResultCode.NoConnectivity)
                {
                    // An empty token sends PlaylistHeaderHttpGet down the key route, which returns
                    // Error without a request when no key is configured.
                    result = await PlaylistHeaderHttpGet(PlaylistHeaderEndpointToPopulatePlaylistSearchResultWithItemCountNoKey, query, string.Empty).ConfigureAwait(false);
                }

                if (result.Code != ResultCode.Success)
                {
                    fullySuccess = false;
                }
                else
                {
                    var returnJson = CommonUtilities.ReadToObject<YouTubePlaylistResult>(result.Result);
                    if (returnJson?.items != null)
                    {
                        foreach (var ytItem in returnJson.items)
                        {
                            YouTubePlaylistItem data;
                            if (!string.IsNullOrWhiteSpace(ytItem?.id) && playlistIdToData.TryGetValue(ytItem.id, out data) && ytItem.contentDetails != null)
                            {
                                data.contentDetails = ytItem.contentDetails;
                            }
                        }
                    }
                }
            }
            return fullySuccess;
        }

        /// <summary>
        /// The key is whatever RandomHelper returns for the configured YouTubeGoogleApiKeys value.
        /// An empty result turns off every key-based fallback.
        /// </summary>
        private static string GetKey()
        {
            return RandomHelper.GetRandomIdFromSemicolonSeparated(AppSettingsData.Store.Instance.AppConfig.YouTubeGoogleApiKeys);
        }

        private static Task<OperationResult<string>> SearchHttpGet(string endpoint, string query, string key)
        {
            endpoint = string.Format(CultureInfo.InvariantCulture, endpoint, key, 50, Uri.EscapeDataString(query));
            return HttpHelper.HttpGet(endpoint, nameof(YouTubeProvider));
        }

        /// <summary>
        /// With both flags, or with neither, all three parts are requested. Only exactly one flag
        /// narrows the list: Snippet alone gives "snippet", and ContentDetailsAndStatistics alone
        /// gives "contentDetails,statistics".
        /// </summary>
        private static Task<OperationResult<string>> DetailHttpGet(string query, YouTubeJsonDetailType detailToFill, string key)
        {
            var snippet = detailToFill.HasFlag(YouTubeJsonDetailType.Snippet);
            var contentDetailsAndStatistics = detailToFill.HasFlag(YouTubeJsonDetailType.ContentDetailsAndStatistics);
            var @enum = "snippet,contentDetails,statistics";
            if (snippet && !contentDetailsAndStatistics)
            {
                @enum = "snippet";
            }
            else if (!snippet && contentDetailsAndStatistics)
            {
                @enum = "contentDetails,statistics";
            }
            return HttpHelper.HttpGet(string.Format(CultureInfo.InvariantCulture, VideoDetailEndpoint, key, Uri.EscapeDataString(query), @enum), nameof(YouTubeProvider));
        }

        /// <summary>
        /// The query is escaped into the template before the credential is added. A token is used
        /// only while playlist sync is enabled, and otherwise Error is returned without any
        /// request.
        /// </summary>
        private static async Task<OperationResult<string>> PlaylistHeaderHttpGet(string endpoint, string query, string accessTokenOrEmpty)
        {
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, endpoint, Uri.EscapeDataString(query));
            if (!string.IsNullOrEmpty(accessTokenOrEmpty))
            {
                if (!YouTubePlaylistSyncManager.IsEnabled())
                {
                    return new OperationResult<string>(ResultCode.Error, string.Empty);
                }

                sb.Append("&access_token=");
                sb.Append(Uri.EscapeDataString(accessTokenOrEmpty));
            }
            else
            {
                // Without a token, a key is required. If none is configured, Error is returned
                // instead of sending a request with no credential.
                var key = GetKey();
                if (string.IsNullOrEmpty(key))
                {
                    return new OperationResult<string>(ResultCode.Error, string.Empty);
                }

                sb.Append("&key=");
                sb.Append(key);
            }

            return await HttpHelper.HttpGet(sb.ToString(), nameof(YouTubeProvider)).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the playlistItems page URL from the escaped playlist id and page size 50, appends
        /// the page token when one is given, then adds the token or key under the same rules as
        /// PlaylistHeaderHttpGet.
        /// </summary>
        private static async Task<OperationResult<string>> PlaylistItemsHttpGet(string playlistId, string pageToken, string accessTokenOrEmpty)
        {
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, PlaylistItemsEndpointToLoadSinglePlaylistDetailNoKey, Uri.EscapeDataString(playlistId), 50);
            if (!string.IsNullOrEmpty(pageToken))
            {
                sb.Append("&pageToken=");
                sb.Append(Uri.EscapeDataString(pageToken));
            }

            if (!string.IsNullOrEmpty(accessTokenOrEmpty))
            {
                if (!YouTubePlaylistSyncManager.IsEnabled())
                {
                    return new OperationResult<string>(ResultCode.Error, string.Empty);
                }

                sb.Append("&access_token=");
                sb.Append(Uri.EscapeDataString(accessTokenOrEmpty));
            }
            else
            {
                var key = GetKey();
                if (string.IsNullOrEmpty(key))
                {
                    return new OperationResult<string>(ResultCode.Error, string.Empty);
                }

                sb.Append("&key=");
                sb.Append(key);
            }

            return await HttpHelper.HttpGet(sb.ToString(), nameof(YouTubeProvider)).ConfigureAwait(false);
        }
    }
}
