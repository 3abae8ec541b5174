/*
 * Synchronises the local song collection, custom playlists and feed subscriptions with a server
 * blob named after the first user id. It fetches the server's sync data and stops on a fetch
 * error, or when neither side changed. Otherwise it merges pending local changes into the server
 * state and applies the result to the local stores without saving or triggering another sync. It
 * then rebuilds the sync data from local state and uploads it. Only after a successful upload does
 * it clear the pending-change sets and save every store.
 */
using Music.D;

namespace Music
{
	public static class SyncManager
	{
		public static async Task Sync_NoThrow(bool localChanged, bool includeAnonymousSync)
		{
			// Each user id yields one blob, and with no user ids there is nothing to sync.
			var blobs = GetBlobNames(includeAnonymousSync).ToArray();
			if (blobs.Length == 0)
				return;

			// Only the first blob is read, while the merged result is later handed to
			// UploadSyncData together with all blobs.
			var firstBlob = blobs[0];
			var firstBlobName = firstBlob.BlobName;

			var (getMetadataResult, syncData) = await SyncData.GetSyncData(firstBlobName);

			switch (getMetadataResult)
			{
				// On a fetch error nothing changes locally, and the pending-change sets are kept
				// for the next attempt.
				case GetSyncDataResult.SyncError:
					return;
				case GetSyncDataResult.ServerNotChanged:
					// An unchanged server still needs an upload when local data changed, so that
					// case falls through to the ServerChanged path.
					if (localChanged == false)
					{
						Logger.ShowDebugToast("Skip syncing altogether", false);
						return;
					}

					goto case GetSyncDataResult.ServerChanged;
				case GetSyncDataResult.ServerChanged:
				case GetSyncDataResult.BlobNotFound:
					{
						Logger.ShowDebugToast(getMetadataResult.ToString(), false);

						UIManager.ShowRetailToast(AppResource.String.toast_syncing, true);

						var collectionData = CollectionData.Store.Instance;
						var podcastData = PodcastData.Store.Instance;
						var cloudPlaylistData = CloudPlaylistData.Store.Instance;
						var youtubePlaylistData = YouTubePlaylistData.Store.Instance;
						var soundcloudPlaylistData = SoundCloudPlaylistData.Store.Instance;

						// Pending local changes override the server: local deletions join the
						// deleted set, then local additions are removed from it so a song re-added
						// locally is not deleted. Example: server deleted {A}, local deleted {B}
						// and added {A}, giving deleted {B}.
						syncData.DeletedSongs.UnionWith(collectionData.UnsyncedDeletedSongs);
						syncData.DeletedSongs.ExceptWith(collectionData.UnsyncedAddedSongs);

						syncData.CustomPlaylistDeletedSongs.UnionWith(collectionData.UnsyncedCustomPlaylistDeletedSongs);
						syncData.CustomPlaylistDeletedSongs.ExceptWith(collectionData.UnsyncedCustomPlaylistAddedSongs);

						// Feed subscriptions follow the same rule: local unsubscribes join the
						// server's unsubscribed set and local resubscribes are taken out of it.
						syncData.UnsubscribedPodcasts.UnionWith(podcastData.UnsyncedUnsubscribedFeedItems);
						syncData.UnsubscribedPodcasts.ExceptWith(podcastData.UnsyncedSubscribedFeedItems);

						syncData.UnsubscribedCloudPlaylists.UnionWith(cloudPlaylistData.UnsyncedUnsubscribedFeedItems);
						syncData.UnsubscribedCloudPlaylists.ExceptWith(cloudPlaylistData.UnsyncedSubscribedFeedItems);

						syncData.UnsubscribedYouTubePlaylists.UnionWith(youtubePlaylistData.UnsyncedUnsubscribedFeedItems);
						syncData.UnsubscribedYouTubePlaylists.ExceptWith(youtubePlaylistData.UnsyncedSubscribedFeedItems);

						syncData.UnsubscribedSoundCloudPlaylists.UnionWith(soundcloudPlaylistData.UnsyncedUnsubscribedFeedItems);
						syncData.UnsubscribedSoundCloudPlaylists.ExceptWith(soundcloudPlaylistData.UnsyncedSubscribedFeedItems);

						// Songs that end up deleted are dropped from the add set first, so the add
						// and delete sets applied below are disjoint.
						syncData.Songs.ExceptWith(syncData.DeletedSongs);

						// Both collection changes skip saving, syncing and registering as
						// unsynced, so applying server state records no new pending changes and
						// starts no nested sync. The deletion also creates no undo entry.
						await collectionData.AddToCollection_Save_Notify(syncData.Songs.ToArray(), SaveOption.DoNotSave | SaveOption.DoNotSync | SaveOption.DoNotRegisterUnsyncedSong);
						collectionData.DeleteFromCollection_Save(syncData.DeletedSongs.ToArray(), DeleteIfStorageProviderOption.Programatically, SaveOption.DoNotSave | SaveOption.DoNotSync | SaveOption.DoNotRegisterUnsyncedSong | SaveOption.DoNotCreateUndo);

						var appSongs = await CollectionData.GetSongs();

						// The song set is rebuilt from the local collection after the merge,
						// leaving out songs that come from a storage provider, so the upload
						// reflects the merged local state.
						syncData.Songs = new HashSet<CollectionSongItem>(appSongs.Where(k => k.IsFromStorageProvider == false));

						// Songs are keyed by unique id ignoring case, and this lookup resolves
						// playlist entries to collection songs.
						var songsDictionary = syncData.Songs.ToDictionary(k => k.UniqueId, StringComparer.OrdinalIgnoreCase);

						// Playlist entries deleted on either side are removed from the add set,
						// then adds are applied before deletions.
						syncData.CustomPlaylistSongs.ExceptWith(syncData.CustomPlaylistDeletedSongs);

						CustomPlaylistSongs_AddToPlaylists_NotSave(syncData.CustomPlaylistSongs, syncData.CustomPlaylistSongsData, songsDictionary);
						CustomPlaylistSongs_DeleteFromPlaylists_NotSave(syncData.CustomPlaylistDeletedSongs);

						// Custom playlist state is then re-read from the local playlists, so the
						// upload carries the merged result.
						GetCustomPlaylistSongs(songsDictionary, out var customPlaylistSongs, out var customPlaylistSongsData);
						syncData.CustomPlaylistSongs = customPlaylistSongs;
						syncData.CustomPlaylistSongsData = customPlaylistSongsData;

						// Each feed kind repeats these steps: drop unsubscribed urls, subscribe to
						// the rest, unsubscribe the removed ones, then add every locally
						// subscribed url. This way local subscriptions the server lacked are
						// uploaded too.
						syncData.SubscribedPodcasts.ExceptWith(syncData.UnsubscribedPodcasts);
						await podcastData.Subscribe_NoSaveNoSync(syncData.SubscribedPodcasts);
						podcastData.Unsubscribe_NoSaveNoSync(syncData.UnsubscribedPodcasts);
						syncData.SubscribedPodcasts.UnionWith(new OrdinalIgnoreCaseStringSet(podcastData.FeedItems.Values.Where(k => k.Subscribed).Select(k => k.FeedUrl)));

						syncData.SubscribedCloudPlaylists.ExceptWith(syncData.UnsubscribedCloudPlaylists);
						await cloudPlaylistData.Subscribe_NoSaveNoSync(syncData.SubscribedCloudPlaylists);
						cloudPlaylistData.Unsubscribe_NoSaveNoSync(syncData.UnsubscribedCloudPlaylists);
						syncData.SubscribedCloudPlaylists.UnionWith(new OrdinalIgnoreCaseStringSet(cloudPlaylistData.FeedItems.Values.Where(k => k.Subscribed).Select(k => k.FeedUrl)));

						syncData.SubscribedYouTubePlaylists.ExceptWith(syncData.UnsubscribedYouTubePlaylists);
						await youtubePlaylistData.Subscribe_NoSaveNoSync(syncData.SubscribedYouTubePlaylists);
						youtubePlaylistData.Unsubscribe_NoSaveNoSync(syncData.UnsubscribedYouTubePlaylists);
						// YouTube playlists whose url is in AllMyYouTubePlaylistIds are left out
						// of the uploaded subscriptions.
						syncData.SubscribedYouTubePlaylists.UnionWith(new OrdinalIgnoreCaseStringSet(youtubePlaylistData.FeedItems.Values.Where(k => k.Subscribed && youtubePlaylistData.AllMyYouTubePlaylistIds.Contains(k.FeedUrl) == false).Select(k => k.FeedUrl)));

						syncData.SubscribedSoundCloudPlaylists.ExceptWith(syncData.UnsubscribedSoundCloudPlaylists);
						await soundcloudPlaylistData.Subscribe_NoSaveNoSync(syncData.SubscribedSoundCloudPlaylists);
						soundcloudPlaylistData.Unsubscribe_NoSaveNoSync(syncData.UnsubscribedSoundCloudPlaylists);
						syncData.SubscribedSoundCloudPlaylists.UnionWith(new OrdinalIgnoreCaseStringSet(soundcloudPlaylistData.FeedItems.Values.Where(k => k.Subscribed).Select(k => k.FeedUrl)));

						// If the upload fails the method returns before clearing anything. Local
						// changes are then merged again on the next sync, and the changes applied
						// above stay unsaved here.
						var uploaded = await syncData.UploadSyncData(blobs);
						if (uploaded == false)
							return;

						// Pending sets are cleared only after the upload succeeds, and then all
						// stores are saved with the sets already cleared.
						collectionData.UnsyncedAddedSongs.Clear();
						collectionData.UnsyncedDeletedSongs.Clear();
						collectionData.UnsyncedCustomPlaylistAddedSongs.Clear();
						collectionData.UnsyncedCustomPlaylistDeletedSongs.Clear();
						podcastData.UnsyncedUnsubscribedFeedItems.Clear();
						podcastData.UnsyncedSubscribedFeedItems.Clear();
						cloudPlaylistData.UnsyncedUnsubscribedFeedItems.Clear();
						cloudPlaylistData.UnsyncedSubscribedFeedItems.Clear();
						youtubePlaylistData.UnsyncedUnsubscribedFeedItems.Clear();
						youtubePlaylistData.UnsyncedSubscribedFeedItems.Clear();
						soundcloudPlaylistData.UnsyncedUnsubscribedFeedItems.Clear();
						soundcloudPlaylistData.UnsyncedSubscribedFeedItems.Clear();

						await CollectionData.Save(true, false);
						await PodcastData.Store.SaveAsync();
						await CloudPlaylistData.Store.SaveAsync();
						await YouTubePlaylistData.Store.SaveAsync();
						await SoundCloudPlaylistData.Store.SaveAsync();
					}
					break;
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Yields one (blob name, user id) pair per user id. The blob name is the id passed through
		/// GetDigitLowerLetterHyphen, plus a .gz extension.
		/// </summary>
		static IEnumerable<(string BlobName, string UserId)> GetBlobNames(bool includeAnonymousSync)
		{
			foreach (var x in AuthManager.GetUserIds(includeAnonymousSync))
			{
				var userId = x.userId;

				var idLower = CommonUtilities.GetDigitLowerLetterHyphen(userId);
				var blobName = idLower + ".gz";

				yield return (blobName, userId);
			}
		}

		/// <summary>
		/// Groups songs to add by custom playlist, creating any missing playlist by name. A song's
		/// data comes first from the sync data's stored playlist song entries and otherwise from
		/// the collection songs. Entries found in neither are skipped, and no playlist is created
		/// for them.
		/// </summary>
		static void CustomPlaylistSongs_AddToPlaylists_NotSave(HashSet<CustomPlaylistSongSyncItem> songsToAdd, OrdinalIgnoreCaseDictionary<PlaylistSongItem> customPlaylistSongsData, Dictionary<string, CollectionSongItem> syncDataSongs)
		{
			var dictionary = new Dictionary<PlaylistItem, List<SongItem>>();
			var collectionData = CollectionData.Store.Instance;

			foreach (var song in songsToAdd)
			{
				SongItem? songToAdd = null;
				if (customPlaylistSongsData.TryGetValue(song.SongUniqueId, out var songData))
					songToAdd = songData;
				else if (syncDataSongs.TryGetValue(song.SongUniqueId, out var collectionSong))
					songToAdd = collectionSong;

				if (songToAdd is not null)
				{
					var playlist = CollectionData.GetOrCreatePlaylistIfNotExists(collectionData.Playlists, song.PlaylistName, PlaylistType.Custom, "");
					if (dictionary.TryGetValue(playlist, out var playlistSongs) == false)
					{
						playlistSongs = [];
						dictionary[playlist] = playlistSongs;
					}

					// Songs the playlist already contains are not queued again.
					if (playlist.ContainsAny(songToAdd.UniqueId) == false)
						playlistSongs.Add(songToAdd);
				}
			}

			foreach (var pair in dictionary)
			{
				// Each playlist gets one AddSongs call with its collected songs in reverse of the
				// order they were gathered.
				var songs = Enumerable.Reverse(pair.Value);
				pair.Key.AddSongs(songs, removeFirst: false);
			}
		}

		/// <summary>
		/// Groups song ids to remove by playlist name, matching names case-insensitively under the
		/// current culture. Each group is then removed from the matching custom playlist in one
		/// RemoveAll call, and names with no such playlist are skipped.
		/// </summary>
		static void CustomPlaylistSongs_DeleteFromPlaylists_NotSave(HashSet<CustomPlaylistSongSyncItem> songsToDelete)
		{
			var dictionary = new Dictionary<string, OrdinalIgnoreCaseStringSet>(StringComparer.CurrentCultureIgnoreCase);

			foreach (var song in songsToDelete)
			{
				if (dictionary.TryGetValue(song.PlaylistName, out var songsToRemove) == false)
				{
					songsToRemove = [];
					dictionary[song.PlaylistName] = songsToRemove;
				}

				songsToRemove.Add(song.SongUniqueId);
			}

			var collectionData = CollectionData.Store.Instance;
			foreach (var pair in dictionary)
			{
				if (collectionData.GetPlaylistItem(pair.Key, PlaylistType.Custom) is var playlist && playlist is not null)
					playlist.RemoveAll(pair.Value);
			}
		}

		/// <summary>
		/// Rebuilds the custom playlist sync state from every custom playlist. Each song not marked
		/// as on device becomes a (song, playlist name) entry.
		/// </summary>
		static void GetCustomPlaylistSongs(Dictionary<string, CollectionSongItem> syncDataSongs, out HashSet<CustomPlaylistSongSyncItem> customPlaylistSongs, out OrdinalIgnoreCaseDictionary<PlaylistSongItem> customPlaylistSongsData)
		{
			customPlaylistSongs = [];
			customPlaylistSongsData = [];

			foreach (var playlist in CollectionData.Store.Instance.Playlists)
			{
				if (playlist.Type != PlaylistType.Custom)
					continue;

				foreach (var song in playlist.Songs)
				{
					if (song.IsOnDevice == true)
						continue;

					customPlaylistSongs.Add(CustomPlaylistSongSyncItem.Create(song, playlist.Name));

					// Songs present in the collection can be resolved from it when the entries are
					// applied, as in CustomPlaylistSongs_AddToPlaylists_NotSave. So only the other
					// songs have their data stored, keyed by unique id.
					if (syncDataSongs.ContainsKey(song.UniqueId) == false)
						customPlaylistSongsData[song.UniqueId] = song;
				}
			}
		}
	}
}
