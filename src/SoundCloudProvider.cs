/*
 * Looks up SoundCloud tracks and playlists and resolves a playable URL for a track. Each public
 * operation first asks a named Azure function and falls back to calling the SoundCloud API
 * directly only when that call failed with something other than 404 or no connectivity. Direct
 * calls take a client id picked at random from a semicolon-separated list in the app config. Each
 * operation then turns the HTTP outcome into an OperationResult, reporting Error whenever the call
 * succeeded but the reply could not be parsed or was empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions;


namespace Music
{
    public class SoundCloudProvider : IPlayableProvider
    {
        public static readonly SoundCloudProvider Instance = new SoundCloudProvider();

        /// <summary>
        /// Passed as uriToLog with the direct requests, in place of the full request address, which
        /// carries the client id.
        /// </summary>
        const string RequestUriToLog = "api.soundcloud.com";
        const string SearchEndpoint = "https://api-v2.soundcloud.com/search/tracks?q={0}&client_id={1}&limit={2}";
        const string SearchPlaylistEndpoint = "https://api-v2.soundcloud.com/search/playlists?q={0}&client_id={1}&limit={2}";
        const string SongDetailEndpoint = "https://api-v2.soundcloud.com/tracks/{0}?client_id={1}";
        const string PlaylistEndpoint = "https://api-v2.soundcloud.com/playlists/{0}?client_id={1}";

        /// <summary>
        /// Prefixes the key with the service host, so key "123" gives "soundcloud.com:123".
        /// </summary>
        public string GetSongUniqueId(string uriRetrieverKey)
        {
            return "soundcloud.com:" + uriRetrieverKey;
        }

        /// <summary>
        /// Each call may return a different id from the configured list, so successive direct
        /// requests can use different ids.
        /// </summary>
        static string GetClientId()
        {
            return RandomHelper.GetRandomIdFromSemicolonSeparated(AppSettingsData.Store.Instance.AppConfig.SoundCloudClientIds);
        }

        /// <summary>
        /// Download requests draw from a separate configured list, and GetPlayUri uses the same id
        /// for every request in one download lookup.
        /// </summary>
        static string GetDownloadClientId()
        {
            return RandomHelper.GetRandomIdFromSemicolonSeparated(AppSettingsData.Store.Instance.AppConfig.SoundCloudDownloadClientIds);
        }

        /// <summary>
        /// Returns the filtered matches for a query, capped at 50 by the direct request, with
        /// Success only when a reply was parsed into a list.
        /// </summary>
        public static async Task<OperationResult<ICollection<DiscoveredSongItem>>> Search(string query)
        {
            List<DiscoveredSongItem> songItems = new List<DiscoveredSongItem>();
            List<SoundCloudSong>? resultList = null;

            // The function replies with a bare JSON list of songs, while the direct API wraps the
            // list in a collection field, so the two branches parse different types.
            OperationResult<string> result = await AzureHelper.HttpGetAzureFunction("soundcloudsearch", nameof(SoundCloudProvider), query, string.Empty, new[] { HttpStatusCode.NotFound }).ConfigureAwait(false);

            if (result.Code == ResultCode.Success)
            {
                resultList = CommonUtilities.ReadToObject<List<SoundCloudSong>>(result.Result, query);
            }

            // A 404 or offline result is final and skips the fallback; for example, a
            // NoConnectivity reply from the function returns NoConnectivity with an empty list.
            if (result.Code != ResultCode.Success && result.Code != ResultCode.NotFound_404 && result.Code != ResultCode.NoConnectivity)
            {
                result = await HttpHelper.HttpGet(string.Format(CultureInfo.InvariantCulture, SearchEndpoint, Uri.EscapeDataString(query), Uri.EscapeDataString(GetClientId()), 50), nameof(SoundCloudProvider)).ConfigureAwait(false);

                if (result.Code == ResultCode.Success)
                {
                    SoundCloudSearchResult? results = CommonUtilities.ReadToObject<SoundCloudSearchResult>(result.Result, query);
                    resultList = results?.collection;
                }
            }

            // Stays Error when the last call succeeded but its body did not parse into a list.
            ResultCode resultCode = ResultCode.Error;
            if (result.Code != ResultCode.Success)
            {
                resultCode = result.Code;
            }
            else if (resultList != null)
            {
                resultCode = ResultCode.Success;

                foreach (SoundCloudSong song in resultList)
                {
                    // Drops entries with no id, a blank title or fewer than 500 plays; a track
                    // with 499 plays is left out.
                    if (song != null 
                        && !string.IsNullOrWhiteSpace(song.title) 
                        && song.id > 0 
                        && song.playback_count >= 500
                        )
                    {
                        songItems.Add(DiscoveredSongItem.Create(song, SongCreatedBy.Search));
                    }
                }
            }

            return new OperationResult<ICollection<DiscoveredSongItem>>(resultCode, songItems);
        }

        /// <summary>
        /// Follows the same function-then-direct path as Search, for playlists, and applies no
        /// play-count filter.
        /// </summary>
        public static async Task<OperationResult<ICollection<PlaylistItem>>> SearchPlaylist(string query)
        {
            List<PlaylistItem> items = new List<PlaylistItem>();
            List<SoundCloudPlaylist>? resultList = null;


            OperationResult<string> result = await AzureHelper.HttpGetAzureFunction("soundcloudplaylistsearch", nameof(SoundCloudProvider), query, string.Empty, new[] { HttpStatusCode.NotFound }).ConfigureAwait(false);

            if (result.Code == ResultCode.Success)
            {
                resultList = CommonUtilities.ReadToObject<List<SoundCloudPlaylist>>(result.Result, query);
            }

            if (result.Code != ResultCode.Success && result.Code != ResultCode.NotFound_404 && result.Code != ResultCode.NoConnectivity)
            {
                result = await HttpHelper.HttpGet(string.Format(CultureInfo.InvariantCulture, SearchPlaylistEndpoint, Uri.EscapeDataString(query), Uri.EscapeDataString(GetClientId()), 50), nameof(SoundCloudProvider)).ConfigureAwait(false);

                if (result.Code == ResultCode.Success)
                {
                    SoundCloudPlaylistSearchResult? results = CommonUtilities.ReadToObject<SoundCloudPlaylistSearchResult>(result.Result, query);
                    resultList = results?.collection;
                }
            }

            ResultCode resultCode = ResultCode.Error;
            if (result.Code != ResultCode.Success)
            {
                resultCode = result.Code;
            }
            else if (resultList != null)
            {
                resultCode = ResultCode.Success;

                foreach (var playlist in resultList)
                {
                    if (playlist != null && !string.IsNullOrWhiteSpace(playlist.title) && playlist.id > 0)
                    {
                        items.Add(DiscoveredSoundCloudPlaylistItem.Create(playlist));
                    }
                }
            }

            return new OperationResult<ICollection<PlaylistItem>>(resultCode, items);
        }



        /// <summary>
        /// Returns the parsed track. Unlike the searches, the function call passes no status list,
        /// and a body that does not parse yields Error with a null song.
        /// </summary>
        public static async Task<OperationResult<SoundCloudSong?>> LoadSingleSongDetail(string songId)
        {
            OperationResult<string> result = await AzureHelper.HttpGetAzureFunction("soundclouddetail", nameof(SoundCloudProvider), songId).ConfigureAwait(false);


            if (result.Code != ResultCode.Success && result.Code != ResultCode.NotFound_404 && result.Code != ResultCode.NoConnectivity)
            {
                result = await HttpHelper.HttpGet(new HttpHelper.HttpRequest(string.Format(CultureInfo.InvariantCulture, SongDetailEndpoint, Uri.EscapeDataString(songId), Uri.EscapeDataString(GetClientId()))), nameof(SoundCloudProvider), uriToLog: RequestUriToLog).ConfigureAwait(false);
            }

            ResultCode resultCode = ResultCode.Error;
            SoundCloudSong? song = null;
            if (result.Code != ResultCode.Success)
            {
                resultCode = result.Code;
            }
            else
            {
                SoundCloudSong? resultSong = CommonUtilities.ReadToObject<SoundCloudSong>(result.Result);

                if (resultSong != null)
                {
                    resultCode = ResultCode.Success;
                    song = resultSong;
                }
            }

            return new OperationResult<SoundCloudSong?>(resultCode, song);
        }

        /// <summary>
        /// Returns playlist JSON rather than an object. A successful function reply is returned as
        /// is, while a direct reply is cleaned and reserialized first.
        /// </summary>
        public static async Task<OperationResult<string?>> LoadSinglePlaylistDetail(string playlistId)
        {
            OperationResult<string> result = await AzureHelper.HttpGetAzureFunction("soundcloudplaylist", nameof(SoundCloudProvider), playlistId).ConfigureAwait(false);

            if (result.Code != ResultCode.Success && result.Code != ResultCode.NotFound_404 && result.Code != ResultCode.NoConnectivity)
            {
                result = await HttpHelper.HttpGet(new HttpHelper.HttpRequest(string.Format(CultureInfo.InvariantCulture, PlaylistEndpoint, Uri.EscapeDataString(playlistId), Uri.EscapeDataString(GetClientId()))), nameof(SoundCloudProvider), uriToLog: RequestUriToLog).ConfigureAwait(false);

                if (result.Code == ResultCode.Success)
                {
                    SoundCloudPlaylist? detail = CommonUtilities.ReadToObject<SoundCloudPlaylist>(result.Result, playlistId);

                    if (detail != null)
                    {
                        // Walks backwards so RemoveAt does not shift entries that are still to be
                        // checked; tracks with blank titles are dropped.
                        for (int i = detail.tracks.Count - 1; i >= 0; i--)
                        {
                            if (string.IsNullOrWhiteSpace(detail.tracks[i].title))
                            {
                                detail.tracks.RemoveAt(i);
                            }
                        }
                    }


                    // Stays empty if serialization throws, which turns the result into Error
                    // below.
                    string json = string.Empty;

                    try
                    {
                        json = CommonUtilities.SerializeToJson_Throwable(detail);
                    }
                    catch (Exception exception)
                    {
                        Logger.LogException(exception);
                    }

                    ResultCode resultCode = string.IsNullOrWhiteSpace(json) ? ResultCode.Error : ResultCode.Success;

                    result = new OperationResult<string?>(resultCode, json);
                }
            }

            // When neither branch replaced it, this is the original function or fallback result.
            return result;
        }



        /// <summary>
        /// Resolves the final media URL for a track, using the download function or client ids when
        /// download is true and the stream ones otherwise.
        /// </summary>
        public async Task<OperationResult<string>> GetPlayUri(string trackId, bool fromUser, bool download)
        {
            string url = string.Empty;


            OperationResult<string> result = await AzureHelper.HttpGetAzureFunction(download ? "soundclouddownload" : "soundcloudstream", nameof(SoundCloudProvider), trackId, string.Empty, new[] { HttpStatusCode.NotFound }).ConfigureAwait(false);

            if (result.Code != ResultCode.Success && result.Code != ResultCode.NotFound_404 && result.Code != ResultCode.NoConnectivity)
            {
                // Filled only by a transcoding whose resolved URL matches; left empty, it makes
                // the lookup end as Error.
                string streamEndpoint = string.Empty;

                string clientId = download ? GetDownloadClientId() : GetClientId();

                result = await HttpHelper.HttpGet(new HttpHelper.HttpRequest(string.Format(CultureInfo.InvariantCulture, SongDetailEndpoint, Uri.EscapeDataString(trackId), Uri.EscapeDataString(clientId))), nameof(SoundCloudProvider), uriToLog: RequestUriToLog).ConfigureAwait(false);

                if (result.Code == ResultCode.Success)
                {
                    // A track offers several transcodings; each one must be fetched to get its
                    // real media URL. A reply that does not parse has none, which ends as Error.
                    SoundCloudReturnDetailJson? detail = CommonUtilities.ReadToObject<SoundCloudReturnDetailJson>(result.Result, trackId);

                    // Transcodings are tried in order, and the loop stops at the first whose media
                    // URL contains "128.mp3?", ignoring case. A failed fetch just moves on to the
                    // next transcoding.
                    foreach (var transcoding in detail?.media?.transcodings ?? [])
                    {
                        result = await HttpHelper.HttpGet(new HttpHelper.HttpRequest(transcoding.url + "?client_id=" + Uri.EscapeDataString(clientId)), nameof(SoundCloudProvider), uriToLog: RequestUriToLog).ConfigureAwait(false);

                        if (result.Code == ResultCode.Success)
                        {
                            Media minutesMedia = CommonUtilities.ReadToObject<Media>(result.Result, trackId);

                            if (minutesMedia?.url.Contains("128.mp3?", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                streamEndpoint = minutesMedia.url;
                                break;
                            }
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(streamEndpoint))
                {
                    // The URL stored in the result is the one returned by HttpGetToResponseUri for
                    // the chosen endpoint, not the endpoint itself.
                    result = await HttpHelper.HttpGetToResponseUri(new HttpHelper.HttpRequest(streamEndpoint), nameof(SoundCloudProvider), new[] { HttpStatusCode.NotFound }, uriToLog: RequestUriToLog).ConfigureAwait(false);
                }
                else
                {
                    result = new OperationResult<string>(ResultCode.Error, string.Empty);
                }
            }
            
            // A successful call that yields a blank URL is still reported as Error.
            ResultCode resultCode = ResultCode.Error;
            if (result.Code != ResultCode.Success)
            {
                resultCode = result.Code;
            }
            else 
            { 
                url = result.Result;
                if(!string.IsNullOrWhiteSpace(url))
                {
                    resultCode = ResultCode.Success;
                }
            }


            return new OperationResult<string>(resultCode, url);
        }
    }
}
