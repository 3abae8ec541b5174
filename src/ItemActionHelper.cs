/*
 * Static extension helpers that turn user actions on songs, playlists and podcasts into calls on
 * the shared stores (now playing, collection, podcast, download data) and the download manager,
 * often after a toast or a message box. The ShouldShow predicates decide which menu actions appear
 * for an item. The play methods reload or extend the now-playing queue and, for playlists, then
 * register the playlist as recently played. The page methods start any feed reload first, open the
 * activity, and only then await the reload, so the page appears while data loads. Every search
 * passes through one wrapper that counts and logs it, runs the provider, and turns a failure into
 * an empty collection.
 */
using Android.App;
using Music.D;
using Plugin.MediaManager.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Music
{
    public static class ItemActionHelper
    {
        #region Properties

        /// <summary>
        /// The current-track check takes priority over download state: when a comparer is given and
        /// matches the store's current track, the result is playing or paused from IsPlayingState.
        /// A null comparer skips that check, so only the download state decides the icon.
        /// </summary>
        public static SongState GetSongState(this SongItem/*!*/ songItem, Func<SongItem, SongItem, bool> currentTrackComparer)
        {
            if (currentTrackComparer != null)
            {
                NowPlayingSongItem currentTrack = NowPlayingData.Store.Instance.CurrentTrack;
                if ((currentTrack != null) && currentTrackComparer(currentTrack, songItem))
                    return NowPlayingData.Store.Instance.IsPlayingState ? SongState.CurrentTrackPlaying : SongState.CurrentTrackPaused;
            }

            switch (songItem.DownloadState)
            {
                // Songs already on the device never show an icon.
                case DownloadManager.DownloadState.OnDevice:
                    return SongState.NoIcon;
                case DownloadManager.DownloadState.Downloaded:
                    // A preloaded item that is downloaded shows no icon, while a user download
                    // shows the Downloaded icon.
                    return songItem.IsPreloaded ? SongState.NoIcon : SongState.Downloaded;
                case DownloadManager.DownloadState.Downloading:
                    // A preloaded item that is still downloading is shown as Streaming rather than
                    // Downloading.
                    return songItem.IsPreloaded ? SongState.Streaming : SongState.Downloading;

                // Any other download state falls back to Streaming.
                default:
                    return SongState.Streaming;
            }
        }

        #endregion

        #region Action Menu

        /// <summary>
        /// The button needs the info menu to be allowed and the item to be YouTube or a podcast, so
        /// a SoundCloud item or a song with only a long description gets the menu but no button.
        /// </summary>
        public static bool ShouldShowInfoButton(this SongItem songItem)
        {
            return songItem.ShouldShowInfoMenu() && (songItem.IsYouTube || songItem.IsPodcast);
        }

        public static bool ShouldShowInfoMenu(this SongItem songItem)
        {
            return songItem.IsYouTube || songItem.IsSoundCloud || !string.IsNullOrEmpty(songItem.HtmlLongDescription);
        }

        public static bool ShouldShowArtist(this SongItem songItem)
        {
            return !songItem.IsPodcast && !string.IsNullOrEmpty(songItem.Artist);
        }

        public static bool ShouldShowAlbum(this SongItem songItem)
        {
            return !songItem.IsPodcast && !string.IsNullOrEmpty(songItem.Album);
        }

        public static bool ShouldShowAddToLibrary(this SongItem songItem)
        {
            // Podcasts and songs already in the collection never offer Add to Library.
            return !songItem.IsPodcast && !CollectionData.IsInCollection(songItem);
        }

        public static bool ShouldShowAddToOrFavorites(this SongItem songItem)
        {
            return !songItem.IsPodcast;
        }

        public static bool ShouldShowDeleteDownload(this SongItem item)
        {
            // Only the Downloaded state offers deletion; items still downloading or on the device
            // do not.
            return item.DownloadState == DownloadManager.DownloadState.Downloaded;
        }

        public static bool ShouldShowDownload(this SongItem item)
        {
            return item.IsUserDownloadable && item.AllowDownload;
        }

        #endregion

        #region Caching

        public static bool AllowCache(this SongItem item)
        {
            // YouTube items are never cached.
            return !item.IsYouTube;
        }

        #endregion

        public static async Task AddToPlayNext(this SongItem[] /*!*/ songs)
        {
            // An empty array does nothing, not even the toast; otherwise the toast is shown before
            // the save is awaited.
            if (songs.Length > 0)
            {
                UIManager.ShowRetailToast(AppResource.String.toast_added_to_queue);
                await NowPlayingData.Store.Instance.AddToPlayNext_Save(songs);
            }
        }

        public static async Task NowPlaying_AddAndPlayIfNew_Save(this SongItem[] /*!*/ songs)
        {
            if (songs.Length > 0)
            {
                UIManager.ShowRetailToast(AppResource.String.toast_added_to_queue);
                await NowPlayingData.Store.Instance.AddToNowPlaying_Save_Notify(songs);
            }
        }

        public static Task NowPlaying_InsertAndPlay_Save(this SongItem song)
        {
            // No toast and no empty check: the single song is inserted with playIfNew false and
            // playFirst true, so it plays rather than only being queued.
            return NowPlayingData.Store.Instance.AddToNowPlaying_Save_Notify(new[] { song }, playIfNew: false, playFirst: true);
        }

        public static Task NowPlaying_LaunchFromProtocol(object data)
        {
            // The raw protocol data becomes a DiscoveredSongItem marked as created by Protocol,
            // then is inserted and played like NowPlaying_InsertAndPlay_Save.
            return NowPlayingData.Store.Instance.AddToNowPlaying_Save_Notify(new[] { DiscoveredSongItem.Create(data, SongCreatedBy.Protocol) }, playIfNew: false, playFirst: true);
        }

        public static async Task NowPlaying_Library_Reload_Shuffle_Save(this SongItem[] /*!*/ songs, string reloadSource)
        {
            if(songs.Length > 0)
            {
                // Each song is kept on its own when a random draw with limits 0 and songs.Length
                // is below 100. A library of fewer than 100 songs keeps every song, and one of 400
                // keeps each song with a chance of about 1 in 4, about 100 songs in all.
                SongItem[] subset = songs.Where(k => RandomHelper.GetNext(0, songs.Length) < 100).ToArray();
                // The random filter can drop every song, so the full list is used then and the
                // queue is never empty.
                if (subset.Length == 0) subset = songs;
                // A null start position makes the store shuffle; the podcast flag is false and
                // reloadSource is passed as the source name.
                await NowPlayingData.Store.Instance.Reload_Save_Notify(subset, startPlayingPositionOrNullToShuffle: null, recentlyPlayedItem_Podcast: false, reloadSource);
            }
        }

        public static async Task NowPlaying_Playlist_Reload_Save(SongItem[] /*!*/ songs, SongItem startPlayingSongOrNullToStartFirstSong, IRecentlyPlayedItem recentlyPlayedItem)
        {
            if (songs.Length > 0)
            {
                // The position is found with == against each song, counting until a match. With
                // songs A, B, C and start C the result is 2; with a null start it stays 0, and a
                // song not in the array gives 3.
                int startPlayingPosition = 0;
                if(startPlayingSongOrNullToStartFirstSong != null)
                {
                    foreach(SongItem song in songs)
                    {
                        if(song == startPlayingSongOrNullToStartFirstSong) break;
                        startPlayingPosition++;
                    }
                }
                // The podcast flag is true for a PodcastItem or an AutoPodcast playlist, and the
                // item's name is passed as the reload source.
                await NowPlayingData.Store.Instance.Reload_Save_Notify(songs, startPlayingPosition, ((recentlyPlayedItem is PodcastItem) || (recentlyPlayedItem is PlaylistItem playlistItem && playlistItem.Type == PlaylistType.AutoPodcast)), recentlyPlayedItem.Name);
                // The playlist is registered as recently played only after the reload has
                // finished; an empty array registers nothing.
                await CollectionData.Store.Instance.RegisterRecentlyPlayedPlaylist_Save(recentlyPlayedItem);
            }
        }

        /// <summary>
        /// A null position shuffles and a number starts at that index; the Songs list is copied to
        /// an array before the reload.
        /// </summary>
        public static async Task NowPlaying_PlayPlaylist_Save(this PlaylistItem/*!*/ playlistItem, int? startPlayingPositionOrNullToShuffle)
        {
            if (playlistItem.Songs.Count > 0)
            {
                await NowPlayingData.Store.Instance.Reload_Save_Notify(playlistItem.Songs.ToArray(), startPlayingPositionOrNullToShuffle, playlistItem.Type == PlaylistType.AutoPodcast, playlistItem.Name);
                await CollectionData.Store.Instance.RegisterRecentlyPlayedPlaylist_Save(playlistItem);
            }
        }

        public static async Task NowPlaying_PlayCloudPlaylist_Save(this CollectionCloudPlaylistItem/*!*/ playlistItem, ICollection<PlaylistSongItem> /*!*/ songs, SongItem startPlayingSongOrNullToStartFirstSong)
        {
            if (songs.Count > 0)
                await NowPlaying_Playlist_Reload_Save(songs.ToArray(), startPlayingSongOrNullToStartFirstSong, playlistItem);
        }

        /// <summary>
        /// Episodes always start at position 0 with the podcast flag set, and unlike the playlist
        /// methods nothing is registered as recently played.
        /// </summary>
        public static async Task NowPlaying_PlayPodcasts_Save(this CollectionPodcastItem/*!*/ podcastItem)
        {
            if (podcastItem.Songs.Count > 0)
            {
                await NowPlayingData.Store.Instance.Reload_Save_Notify(podcastItem.Songs.ToArray(), 0, true, podcastItem.Name);
            }
        }

        public static async Task AddToPlaylist_Save(this PlaylistItem/*!*/ playlistItem, SongItem[]/*!*/ songsToAdd)
        {
            bool? result = null;

            // Duplicates are judged by UniqueId, not by reference.
            HashSet<string> songIdsInPlaylist = new(playlistItem.Songs.Select(k => k.UniqueId));
            if (songsToAdd.Any(k => songIdsInPlaylist.Contains(k.UniqueId)))
            {
                // Only when at least one song is already present does the user get a box with Add
                // all, Skip and Cancel choices.
                result = await UIManager.ShowRetailMessageBox(AppResource.String.add_to_playlist_duplicates_message, string.Empty, AppResource.String.add_to_playlist_duplicates_button_add_all, AppResource.String.add_to_playlist_duplicates_button_skip, AppResource.String.button_cancel);
            }
            else result = true;

            // A null answer stops without adding. Otherwise the answer, or true when there were no
            // duplicates, goes to the store as its last argument.
            if (result != null)
                await CollectionData.Store.Instance.AddToPlaylist_Save_Notify(playlistItem, songsToAdd, result.Value);
        }

        public static void RemoveFromPlaylist_Save(this PlaylistItem/*!*/ playlistItem, PlaylistSongItem[]/*!*/ songsToRemove, bool deleteFromCollection)
        {
            // An undo entry is always created for the removal.
            CollectionData.Store.Instance.RemoveFromPlaylist_Save(playlistItem, songsToRemove, createUndo: true, deleteFromCollection: deleteFromCollection);
        }

        public static Task AddToCollection_Save(this SongItem[] songs)
        {
            UIManager.ShowRetailToast(AppResource.String.toast_added_to_library);
            return CollectionData.Store.Instance.AddToCollection_Save_Notify(songs, SaveOption.RegisterLastAdded);
        }

        public static async Task DownloadIfDownloadable(this SongItem[] songs, bool fromUser)
        {
            SongItem[] songsAllowDownload = songs.Where(k => k.AllowDownload).ToArray();

            if(fromUser)
            {
                // The toast warns when some songs were filtered out for not allowing download;
                // with no user action no toast appears.
                if(songsAllowDownload.Length != songs.Length)
                    UIManager.ShowRetailToast(AppResource.String.message_only_downloadable_offline);
                else UIManager.ShowRetailToast(AppResource.String.toast_downloading);
            }

            if (songsAllowDownload.Length > 0)
            {
                // The collection add for songs and the podcast store add for episodes are started
                // before the downloads are queued and awaited after them, so all three run at the
                // same time.
                Task task1 = CollectionData.Store.Instance.AddToCollection_Save_Notify(songsAllowDownload.Where(k => !k.IsPodcast).ToArray(), SaveOption.RegisterLastAdded);
                Task task2 = PodcastData.Store.Instance.AddToCollectionIfNeeded_SaveSync(songsAllowDownload.Where(k => k.IsPodcast).ToArray());

                // Every song is enqueued at once, and the result codes are gathered for one
                // combined message shown only when the user asked.
                ResultCode[] results = await Task.WhenAll(songsAllowDownload.Select(k => DownloadManager.Instance.Enqueue(k, true)));
                if (fromUser)
                    UIManager.CheckResultAndShowMessageIfNeeded(results);
                await task1;
                await task2;
            }
        }

        public static bool ShowAddToPlaylistDialog<T, TU>(this T[] songs, SongItemActionBase<TU> songItemAction) where T : SongItem, TU
        {
            // Passes straight through to the dialog, which decides what to show and returns
            // whether it was shown.
            return Music.D.AddToPlaylistFragment.ShowDialog(songs, songItemAction);
        }

        #region Show Page

        public static Task ShowArtistPage(this string/*!*/ artistName)
        {
            // The artist is looked up in the collection's artist view; when it is not found, a
            // search page for the name opens instead.
            PlaylistItem playlistItem = CollectionData.Store.Instance.ArtistsView.FirstOrDefault(k => k.Equals(artistName, PlaylistType.Artist, string.Empty));
            return playlistItem != null ? ShowPlaylistDetailPage(playlistItem, PlayType.None) : ShowSearchPage(artistName);
        }

        public static Task ShowAlbumPage(this string /*!*/ albumName)
        {
            // Same lookup as ShowArtistPage, over the album view.
            PlaylistItem playlistItem = CollectionData.Store.Instance.AlbumsView.FirstOrDefault(k => k.Equals(albumName, PlaylistType.Album, string.Empty));
            return playlistItem != null ? ShowPlaylistDetailPage(playlistItem, PlayType.None) : ShowSearchPage(albumName);
        }

        public static async Task ShowInfo(this SongItem /*!*/ item)
        {
            // YouTube and SoundCloud descriptions are fetched asynchronously from their
            // implementations; any other item uses its stored HtmlLongDescription.
            string htmlLongDescription = item.SongItemImpl is YouTubeSongItemImpl youTubeSongItemImpl ? await youTubeSongItemImpl.GetHtmlLongDescription(): item.SongItemImpl is SoundCloudSongItemImpl soundCloudSongItemImpl ? await soundCloudSongItemImpl.GetHtmlLongDescription() : item.HtmlLongDescription;
            await ShowInfo(item.Name, item.Artist, htmlLongDescription);
        }

        public static Task ShowInfo(this CollectionPodcastItem /*!*/ item)
        {
            return ShowInfo(item.Name, item.Artist, item.Summary);
        }

        /// <summary>
        /// Nothing is shown when the description is null or empty. The title, and the artist when
        /// present, are HTML-encoded and wrapped in h3 and h4 headings, while the description is
        /// passed on unchanged as HTML.
        /// </summary>
        private static async Task ShowInfo(string/*!*/ title, string/*!*/ artist, string htmlDescription)
        {
            const string titleTag = "h3";
            const string artistTag = "h4";

            if (!string.IsNullOrEmpty(htmlDescription))
            {
                string htmlTitle = $"<{titleTag}>{WebUtility.HtmlEncode(title)}</{titleTag}>";

                if (!string.IsNullOrEmpty(artist))
                    htmlTitle += $"<{artistTag}>{WebUtility.HtmlEncode(artist)}</{artistTag}>";

                await UIManager.ShowRetailMessageBox(htmlDescription, htmlTitle, true);
            }
        }

        public static async Task ShowHtmlLongDescription(this PlaylistItem /*!*/ item)
        {
            string htmlDescription = item.HtmlLongDescription;

            if (!string.IsNullOrEmpty(htmlDescription))
            {
                // Same layout as ShowInfo, with only the name as the heading and no artist line.
                string htmlTitle = "<h3>" + WebUtility.HtmlEncode(item.Name) + "</h3>";
                await UIManager.ShowRetailMessageBox(htmlDescription, htmlTitle, true);
            }
        }

        public static async Task ShowPlaylistDetailPage(this PlaylistItem /*!*/ playlistItem, PlayType playType)
        {
            Task reloadTask = Task.CompletedTask;
            // A feedable item is replaced by its collection copy, added without save or sync, so
            // the page and any later play use that copy; its feed reload starts before the page
            // opens.
            if (playlistItem is IFeedable feedable)
            {
                var collectionItem = feedable.AddToCollection_NoSaveNoSync(null);
                playlistItem = (PlaylistItem)collectionItem;
                reloadTask = collectionItem.ReloadFeed(ReloadOption.ForceReloadFromSourceIfMoreThanShortDuration | ReloadOption.PopulateSongs);
            }

            // Cloud playlists use their own detail activity.
            if (playlistItem is CollectionCloudPlaylistItem playlistCloudItem)
                await ActivityCloudPlaylistDetail.Start_ClearTop(playlistCloudItem);
            else await ActivityPlaylistDetail.Start_ClearTop(playlistItem);
            // The reload is awaited after the page opens, so playback below only starts once Songs
            // has been filled.
            await reloadTask;

            // PlayType.None only opens the page; Play starts at position 0 and ShufflePlay passes
            // null to shuffle.
            if (playType == PlayType.Play)
                await playlistItem.NowPlaying_PlayPlaylist_Save(0);
            else if (playType == PlayType.ShufflePlay)
                await playlistItem.NowPlaying_PlayPlaylist_Save(null);
        }

        public static async Task ShowPodcastDetailPage(this PodcastItem /*!*/ podcastItem, bool play)
        {
            // The feed URL is refreshed first. On no connectivity a message is shown; any other
            // failure opens a podcast search for the name instead.
            var resultUrl = await podcastItem.UpdateFeedUrlIfNeeded();
            if (resultUrl.Code != ResultCode.Success)
            {
                if (resultUrl.Code == ResultCode.NoConnectivity)
                    UIManager.CheckResultAndShowMessageIfNeeded(ResultCode.NoConnectivity);
                else await ActivitySearch.Start(podcastItem.Name, typeof(SearchPodcastsFragment));
            }
            else
            {
                // On success the podcast is added to the collection without save or sync, its
                // reload starts, the page opens, and playback, when asked, waits for the reload.
                var item = PodcastData.Store.Instance.AddToCollection_NoSaveNoSync(podcastItem, null);
                Task reloadTask = item.ReloadFeed(ReloadOption.ForceReloadFromSourceIfMoreThanShortDuration | ReloadOption.PopulateSongs);
                await ActivityPodcastDetail.Start_ClearTop(item);
                await reloadTask;
                if (play)
                    await item.NowPlaying_PlayPodcasts_Save();
            }
        }

        public static async Task ShowPodcastDetailPage(this string /*!*/ feedUrl)
        {
            // Resolves the feed URL into a collection item; success opens its page without
            // playing, failure shows the result message.
            var item = await PodcastData.Store.Instance.AddToCollection_NoSaveNoSync(feedUrl, null);
            if (item.Code == ResultCode.Success)
                await item.Result.ShowPodcastDetailPage(false);
            else UIManager.CheckResultAndShowMessageIfNeeded(item.Code);
        }

        public static async Task ShowAddSongsPage(this PlaylistItem playlistItem, bool startPlaylistPage)
        {
            // The playlist page can be opened first so the add-songs page sits above it.
            if (startPlaylistPage)
                await ActivityPlaylistDetail.Start_ClearTop(playlistItem);
            await ActivityAddSongs.Start(playlistItem);
        }

        public static void ShowPlaylistRenameDialog(this PlaylistItem playlistItem)
        {
            PlaylistEditorFragment.RenamePlaylist(playlistItem);
        }

        public static Task ShowSearchPage(this string/*!*/ query)
        {
            return ActivitySearch.Start(query, null);
        }

        #endregion

        #region Search

        public async static Task<ICollection<DiscoveredSongItem>> PerformCollectionSearch(string query)
        {
            return await PerformSearch_ShowMessageIfFailed("PerformCollectionSearch", query, async (q) =>
            {
                var songs = await CollectionSongSearchHelper.Search(q, false);
                return new OperationResult<ICollection<DiscoveredSongItem>>(ResultCode.Success, songs);
            });
        }

        public async static Task<ICollection<DiscoveredSongItem>> PerformYouTubeSearch(string query)
        {
            return await PerformSearch_ShowMessageIfFailed("PerformYouTubeSearch", query, YouTubeProvider.SearchVideo);
        }

        public async static Task<ICollection<DiscoveredSongItem>> PerformOnlineMusicSearch(string query)
        {
            return await PerformSearch_ShowMessageIfFailed("PerformOnlineMusicSearch", query, SoundCloudProvider.Search);
        }

        public async static Task<ICollection<DiscoveredSongItem>> PerformOfflineMusicSearch(string query)
        {
            return await PerformSearch_ShowMessageIfFailed("PerformOfflineMusicSearch", query, JamendoProvider.Instance.Search);
        }

        public async static Task<ICollection<DiscoveredPodcastItem>> PerformPodcastSearch(string query)
        {
            return await PerformSearch_ShowMessageIfFailed("PerformPodcastSearch", query, PodcastSearchProvider.PerformSearch);
        }

        public async static Task<ICollection<PlaylistItem>> PerformYouTubePlaylistSearch(string query)
        {
            return await PerformSearch_ShowMessageIfFailed("PerformYouTubePlaylistSearch", query, YouTubeProvider.SearchPlaylist);
        }

        public async static Task<ICollection<PlaylistItem>> PerformOnlineMusicPlaylistSearch(string query)
        {
            return await PerformSearch_ShowMessageIfFailed("PerformOnlineMusicPlaylistSearch", query, SoundCloudProvider.SearchPlaylist);
        }

        private async static Task<ICollection<T>> PerformSearch_ShowMessageIfFailed<T>(string caller, string query, Func<string, Task<OperationResult<ICollection<T>>>> func)
        {
            // The post-increment logs the count from before this search, grouped into a bucket by
            // GetNumberBucket with 10.
            int count = AppSettingsData.Store.Instance.SearchCount++;
            Logger.LogEvent("Search", ("Count", CommonUtilities.GetNumberBucket(count, 10)), ("Query", query), ("Type", caller));

            bool stillCurrent = false;

            // The activity is captured before the provider is awaited, so stillCurrent tells the
            // message helper whether the user is still on the same activity when the result
            // arrives.
            var act = App.Instance.CurrentActivity;
            var result = await func(query);
            stillCurrent = act == App.Instance.CurrentActivity;

            // DialogKeyFragment may appear only after a successful search.
            if (result.Code == ResultCode.Success)
                DialogKeyFragment.ShowDialogIfNeeded();

            UIManager.CheckResultAndShowMessageIfNeeded(result.Code, stillCurrent: stillCurrent);

            // Any failure yields an empty array, so callers need no null check for failed
            // searches.
            return result.Code == ResultCode.Success ? result.Result : Array.Empty<T>();
        }

        #endregion

        #region Subscribe

        public static async Task ToggleSubscribe(string/*!*/ feedUrl, bool popupDeleteDownloadConfirm)
        {
            string[] songUniqueIds = null;

            // Unsubscribing first gathers downloaded episodes to delete; a null answer means the
            // user cancelled, so the subscription is left as is. Subscribing only shows a toast.
            if (PodcastData.Store.Instance.IsSubscribe(feedUrl))
            {
                songUniqueIds = await GetPodcastSongUniqueIdsToDelete(feedUrl, popupDeleteDownloadConfirm);
                if(songUniqueIds == null) return;
            }
            else
            {
                UIManager.ShowRetailToast(AppResource.String.title_following);
            }

            await PodcastData.Store.Instance.ToggleSubscribe_SaveSync(feedUrl, undo: false);
            // Downloads are deleted only after the toggle has finished and only when there are
            // episodes to delete.
            if (songUniqueIds?.Length > 0)
                await DownloadManager.Instance.DeleteIfDownloaded_Notify(songUniqueIds);
        }

        public static async Task ToggleSubscribe(CollectionPodcastItem podcastItem)
        {
            string[] songUniqueIds = null;
            // This overload always asks for confirmation when downloaded episodes exist and shows
            // no toast when subscribing.
            if (podcastItem.Subscribed)
            {
                songUniqueIds = await GetPodcastSongUniqueIdsToDelete(podcastItem.FeedUrl, popupDeleteDownloadConfirm: true);
                if (songUniqueIds == null) return;
            }

            PodcastData.Store.Instance.ToggleSubscribe_SaveSync(podcastItem, undo: false);

            if (songUniqueIds != null && songUniqueIds.Length > 0)
                await DownloadManager.Instance.DeleteIfDownloaded_Notify(songUniqueIds);
        }


        private static async Task<string[]> GetPodcastSongUniqueIdsToDelete(string feedUrl, bool popupDeleteDownloadConfirm)
        {
            var downloadData = await DownloadData.Store.GetInstanceAsync();
            // Downloaded episodes are those whose keys start with the feed URL, compared without
            // case.
            string[] songUniqueIds = downloadData.DownloadedItems.Keys.Where(k => k.StartsWith(feedUrl, StringComparison.OrdinalIgnoreCase)).ToArray();

            // The box appears only when episodes exist and a popup was requested; any answer but
            // true returns null. With no downloads an empty array comes back, so the caller still
            // toggles.
            if (songUniqueIds.Length > 0 && popupDeleteDownloadConfirm)
            {
                bool? confirm = await UIManager.ShowRetailMessageBox(AppResource.String.unsubscribe_podcast_message, string.Empty, AppResource.String.unsubscribe_podcast_button, string.Empty, AppResource.String.button_cancel);
                if (confirm != true)
                    return null;
            }

            return songUniqueIds;
        }

        #endregion

        #region Delete

        public static Task DeleteDownload(this SongItem[] /*!*/ songItems)
        {
            // The toast appears before the deletions, which are matched by UniqueId.
            UIManager.ShowRetailToast(AppResource.String.toast_working);
            return DownloadManager.Instance.DeleteIfDownloaded_Notify(songItems.Select(k => k.UniqueId));
        }

        #endregion

        public static async void OnUnSavedPlaylistCreated(this PlaylistItem playlistItem, Array songsToAdd)
        {
            // A null array opens the playlist page and then the add-songs page. Otherwise the
            // playlist page opens and the given songs are added with the same duplicate check as
            // AddToPlaylist_Save.
            if (songsToAdd == null)
                await playlistItem.ShowAddSongsPage(true);
            else
            {
                await ActivityPlaylistDetail.Start_ClearTop(playlistItem);
                await AddToPlaylist_Save(playlistItem, songsToAdd.Cast<SongItem>().ToArray());
            }
        }
    }
}
