/*
 * Holds the persisted library state (song count, playlists and the pending sync sets) and the
 * sorted in-memory views derived from the songs held by CollectionSongsData. Add and delete
 * methods change CollectionSongsData.Songs through AddSong and RemoveSong. They keep the views
 * current either song by song or, when a batch has more than 30 items, by one InvalidateViews
 * rebuild. They then record pending sync changes, raise SongsAddedOrDeleted and call Save, which
 * persists this store, optionally the songs store, and starts a sync without awaiting it.
 * Deletions of songs and playlists go through UndoManager transactions whose redo callback carries
 * the follow-up work. OnLoaded fills null collections and wires the Playlists change handler that
 * feeds AllPlaylistsView and CustomPlaylistsView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
	public class CollectionData
	{
		/// <summary>
		/// Shared store for this class; it is given OnLoaded, which fills missing collections and
		/// builds the playlist views for the instance it receives.
		/// </summary>
		public static readonly StorageInstance<CollectionData> Store = new StorageInstance<CollectionData>(OnLoaded, null);

		/// <summary>
		/// Persisted copy of CollectionSongsData.Songs.Count. AddSong and RemoveSong refresh it
		/// after every attempt, so ShouldShowMyMusic can read it without touching the songs store.
		/// </summary>
		public int SongCount { get; set; }

		/// <summary>
		/// Persisted auto and custom playlists; the handler that OnLoaded attaches to
		/// CollectionChanged mirrors every insert and removal into AllPlaylistsView and
		/// CustomPlaylistsView.
		/// </summary>
		public SortedSetObservableCollection<PlaylistItem> Playlists { get; set; }

		/// <summary>
		/// Each read searches Playlists and creates the playlist if no match is found, so reading
		/// this property can add an entry to Playlists and, through the change handler, to the
		/// views.
		/// </summary>
		[XmlIgnore]
		public PlaylistItem FavoritesPlaylistItem => GetOrCreatePlaylistIfNotExists(Playlists, AppResource.String.title_favorites, PlaylistType.Custom, string.Empty);
		[XmlIgnore]
		public PlaylistItem LastPlayedPlaylistItem => GetOrCreatePlaylistIfNotExists(Playlists, AppResource.String.title_recently_played, PlaylistType.Auto, string.Empty);
		[XmlIgnore]
		public PlaylistItem LastAddedPlaylistItem => GetOrCreatePlaylistIfNotExists(Playlists, AppResource.String.title_recently_added, PlaylistType.Auto, string.Empty);

		/// <summary>
		/// Raised with only the songs that actually changed: after an add, or inside the deletion
		/// follow-up once downloads and provider files have been handled.
		/// </summary>
		public event EventHandler<ICollection<CollectionSongItem>> SongsAddedOrDeleted;
		public event EventHandler RefineChanged;

		/// <summary>
		/// Pending song sync changes. UnsyncedSong_Changed_NotSave keeps a song in only one of the
		/// two sets at a time and never records storage provider songs.
		/// </summary>
		public HashSet<CollectionSongItem> UnsyncedAddedSongs { get; set; }
		public HashSet<CollectionSongItem> UnsyncedDeletedSongs { get; set; }

		/// <summary>
		/// Pending custom playlist sync changes, keyed by song and owner playlist name;
		/// UnsyncedCustomPlaylist_Changed_NotSave moves an item between the two sets and skips
		/// songs that are on the device.
		/// </summary>
		public HashSet<CustomPlaylistSongSyncItem> UnsyncedCustomPlaylistAddedSongs { get; set; }
		public HashSet<CustomPlaylistSongSyncItem> UnsyncedCustomPlaylistDeletedSongs { get; set; }

		/// <summary>
		/// Not persisted, so it starts at the enum default after each load. Setting it directly
		/// does not rebuild SongsView; ChangeRefine does.
		/// </summary>
		[XmlIgnore]
		public RefineType Refine { get; set; }

		/// <summary>
		/// Songs that pass ShouldShowInSongsView, which is both the storage provider rule and the
		/// current Refine predicate.
		/// </summary>
		[XmlIgnore]
		public SortedSetObservableCollection<CollectionSongItem> SongsView { get; } = new SortedSetObservableCollection<CollectionSongItem>();
		/// <summary>
		/// Artist and album playlists are built from the songs, grouped by ArtistOrUnknown and
		/// AlbumOrUnknown. UpdateViewsOnSongRemoved drops any playlist that ends up empty.
		/// </summary>
		[XmlIgnore]
		public SortedSetObservableCollection<PlaylistItem> ArtistsView { get; } = new SortedSetObservableCollection<PlaylistItem>();
		[XmlIgnore]
		public SortedSetObservableCollection<PlaylistItem> AlbumsView { get; } = new SortedSetObservableCollection<PlaylistItem>();
		/// <summary>
		/// Holds only Custom entries of Playlists.
		/// </summary>
		[XmlIgnore]
		public SortedSetObservableCollection<PlaylistItem> CustomPlaylistsView { get; } = new SortedSetObservableCollection<PlaylistItem>();
		/// <summary>
		/// Holds every entry of Playlists plus the feed items of the cloud, YouTube and SoundCloud
		/// playlist stores.
		/// </summary>
		[XmlIgnore]
		public SortedSetObservableCollection<PlaylistItem> AllPlaylistsView { get; } = new SortedSetObservableCollection<PlaylistItem>();

		/// <summary>
		/// Linear search using PlaylistItem.Equals with name, type and id. When nothing matches,
		/// the new item gets only Name and Type (playlistId is used for matching but not stored)
		/// and is inserted without replacing an existing entry.
		/// </summary>
		public static PlaylistItem GetOrCreatePlaylistIfNotExists(SortedSetObservableCollection<PlaylistItem> playlists, string playlistName, PlaylistType playlistType, string playlistId)
		{
			var playlistItem = playlists.FirstOrDefault(k => k.Equals(playlistName, playlistType, playlistId));

			if (playlistItem == null)
			{
				playlistItem = new PlaylistItem { Name = playlistName, Type = playlistType };
				playlists.InsertInOrder(playlistItem, false);
			}

			return playlistItem;
		}

		/// <summary>
		/// Left empty: Playlists and the unsynced sets stay null on an instance made here until
		/// OnLoaded assigns them.
		/// </summary>
		public CollectionData()
		{
		}

		/// <summary>
		/// Does not wait for the songs store: while it is still loading this returns false even for
		/// songs that are in the collection.
		/// </summary>
		public static bool IsInCollection(SongItem song)
		{
			return CollectionSongsData.Store.IsLoaded && CollectionSongsData.Store.Instance.Songs.ContainsKey(song.UniqueId);
		}

		/// <summary>
		/// Waits for the songs store to load, then returns null when no entry has that UniqueId.
		/// </summary>
		public async static Task<CollectionSongItem> GetSongByUniqueId(string uniqueId)
		{
			if ((await CollectionSongsData.Store.GetInstanceAsync()).Songs.TryGetValue(uniqueId, out var collectionSongItem))
				return collectionSongItem;

			return null;
		}

		public async static Task<ICollection<CollectionSongItem>> GetSongs()
		{
			return (await CollectionSongsData.Store.GetInstanceAsync()).Songs.Values;
		}

		/// <summary>
		/// Adds songs without saving or syncing, so the caller is responsible for a later Save;
		/// RegisterLastAdded is included only on request.
		/// </summary>
		public Task<bool> AddToCollection_Notify_NotSave_NotSync(ICollection<SongItem> songs, bool registerLastAdded)
		{
			SaveOption saveOption = SaveOption.DoNotSave | SaveOption.DoNotSync;

			if (registerLastAdded)
				saveOption |= SaveOption.RegisterLastAdded;

			return AddToCollection_Save_Notify(songs, saveOption);
		}

		/// <summary>
		/// Creates a CollectionSongItem for each song and keeps only those whose UniqueId was not
		/// already stored. Returns true when at least one song was new. Nothing is saved and no
		/// event is raised when every song was a duplicate.
		/// </summary>
		public async Task<bool> AddToCollection_Save_Notify(ICollection<SongItem> songs, SaveOption saveOption = SaveOption.Normal)
		{
			// Example: 31 songs skip per-song view updates and get a single rebuild after the
			// loop, while 30 songs update the views one at a time.
			bool batchViewUpdate = songs.Count > 30;
			var data = await CollectionSongsData.Store.GetInstanceAsync();
			var songsAdded = new List<CollectionSongItem>();

			foreach (var song in songs)
			{
				var collectionSongItem = CollectionSongItem.Create(song);

				// A false result means the UniqueId was already present; that song is not marked
				// unsynced and is left out of the event and the last-added list.
				if (AddSong(data, collectionSongItem, updateViews: !batchViewUpdate))
				{
					if (!saveOption.HasFlag(SaveOption.DoNotRegisterUnsyncedSong))
						UnsyncedSong_Changed_NotSave(collectionSongItem, true);

					songsAdded.Add(collectionSongItem);
				}
			}

			if (songsAdded.Count > 0)
			{
				if (saveOption.HasFlag(SaveOption.RegisterLastAdded))
					LastAddedPlaylistItem.RegisterLastAddedLastPlayed(songsAdded);

				// InvalidateViews is async void, so this rebuild is started here but not awaited.
				if (batchViewUpdate)
					InvalidateViews(songsView: true, artistAlbumsView: true);

				SongsAddedOrDeleted?.Invoke(this, songsAdded);

				// Saves the songs store as well, because Songs changed; whether a sync follows
				// depends on DoNotSync.
				if (!saveOption.HasFlag(SaveOption.DoNotSave))
					await Save(songsData: true, sync: !saveOption.HasFlag(SaveOption.DoNotSync));
			}

			return songsAdded.Count > 0;
		}

		/// <summary>
		/// Collects the UniqueIds into an OrdinalIgnoreCaseStringSet and deletes the stored songs
		/// whose id is in it. Ids that are not in the collection match nothing.
		/// </summary>
		public void DeleteFromCollection_Save(IEnumerable<SongItem> songsToDelete, DeleteIfStorageProviderOption deleteIfStorageProvider, SaveOption saveOption = SaveOption.Normal)
		{
			var uniqueIds = new OrdinalIgnoreCaseStringSet(songsToDelete.Select(key => key.UniqueId));
			DeleteFromCollection_Save(key => uniqueIds.Contains(key.UniqueId), deleteIfStorageProvider, saveOption);
		}

		/// <summary>
		/// Async void, so callers cannot await the deletion.
		/// </summary>
		public async void DeleteFromCollection_Save(Func<CollectionSongItem, bool> predicate, DeleteIfStorageProviderOption deleteIfStorageProvider, SaveOption saveOption = SaveOption.Normal)
		{
			// ToArray takes the matches before any removal, so the removal loop never runs over
			// the sequence it is changing.
			var filteredSongs = (await CollectionSongsData.Store.GetInstanceAsync()).Songs.Values.Where(k => predicate.Invoke(k));
			DeleteFromCollection_Save(filteredSongs.ToArray(), deleteIfStorageProvider, saveOption);
		}

		/// <summary>
		/// Takes songs out of the store and views at once. The follow-up (sync records, download
		/// and provider file deletion, event, save) runs either as the redo of an undo transaction
		/// or immediately when DoNotCreateUndo is set.
		/// </summary>
		public async void DeleteFromCollection_Save(CollectionSongItem[] songsToDelete, DeleteIfStorageProviderOption deleteIfStorageProvider, SaveOption saveOption = SaveOption.Normal)
		{
			bool batchViewUpdate = songsToDelete.Length > 30;
			var data = await CollectionSongsData.Store.GetInstanceAsync();
			var songsDeleted = new List<CollectionSongItem>(songsToDelete.Length);

			foreach (var song in songsToDelete)
			{
				// Write permission is asked only when provider files may be deleted. A refusal
				// skips the song entirely, so it stays in the collection.
				if (deleteIfStorageProvider != DeleteIfStorageProviderOption.DoNotDelete && await StorageProvider.RequestWritePermissionIfDeviceStorageProvider(song, fromUser: deleteIfStorageProvider == DeleteIfStorageProviderOption.FromUser) == false)
					continue;

				if (RemoveSong(data, song, updateViews: !batchViewUpdate))
				{
					songsDeleted.Add(song);
				}
			}

			if (songsDeleted.Count > 0 && batchViewUpdate)
				InvalidateViews(songsView: true, artistAlbumsView: true);

			// Local function used as the redo callback or called directly. It runs after the songs
			// have already left the store, so sync sets and downloads are only touched here.
			async void reallyDeleteSongs()
			{
				if (!saveOption.HasFlag(SaveOption.DoNotRegisterUnsyncedSong))
				{
					foreach (var song in songsDeleted)
						UnsyncedSong_Changed_NotSave(song, false);
				}

				// Downloads are deleted for every removed song, whatever the storage provider
				// option.
				await DownloadManager.Instance.DeleteIfDownloaded_Notify(songsDeleted.Select(k => k.UniqueId));

				if (deleteIfStorageProvider != DeleteIfStorageProviderOption.DoNotDelete)
					await StorageProvider.DeleteIfStorageProvider(songsDeleted, fromUser: deleteIfStorageProvider == DeleteIfStorageProviderOption.FromUser);

				SongsAddedOrDeleted?.Invoke(this, songsDeleted);

				if (!saveOption.HasFlag(SaveOption.DoNotSave))
					await Save(songsData: true, sync: !saveOption.HasFlag(SaveOption.DoNotSync)); // This syncs the collection by adding and removing the songs that are added and removed.
			}

			if (songsDeleted.Count > 0)
			{
				// Undo re-adds the same objects with the batch flag captured from the deletion. It
				// does not touch the unsynced sets, because only the follow-up writes to them.
				if (!saveOption.HasFlag(SaveOption.DoNotCreateUndo))
				{
					var undoTransaction = new UndoManager.UndoTransaction(songsDeleted.Count,
						undo: () =>
						{
							foreach (var song in songsDeleted)
								AddSong(data, song, updateViews: !batchViewUpdate);

							if (batchViewUpdate)
								InvalidateViews(songsView: true, artistAlbumsView: true);
						},
						redo: reallyDeleteSongs);

					UndoManager.Instance.CreateTransaction(undoTransaction);
				}
				else
				{
					reallyDeleteSongs();
				}
			}
		}

		/// <summary>
		/// Conditions are checked left to right. When SongCount is 0, the favorites getter runs
		/// first and may create that playlist, which the change handler also adds to
		/// AllPlaylistsView before the count is read.
		/// </summary>
		public bool ShouldShowMyMusic()
		{
			return SongCount > 0 || FavoritesPlaylistItem.Songs.Count > 0 || AllPlaylistsView.Count > 1;
		}

		public bool IsInFavorites(SongItem song)
		{
			return FavoritesPlaylistItem.ContainsAny(song.UniqueId);
		}

		/// <summary>
		/// Absent songs are added through AddToPlaylist_Save_Notify, which also adds them to the
		/// collection; addEvenIfExists skips a second containment check. Present ones are removed
		/// with no undo and stay in the collection.
		/// </summary>
		public async Task ToggleFavorites_Save(NowPlayingSongItem song)
		{
			var favoritesPlaylistItem = FavoritesPlaylistItem;
			var existingFavorite = favoritesPlaylistItem.GetSongByUniqueId(song.UniqueId);

			if (existingFavorite == null)
				await AddToPlaylist_Save_Notify(favoritesPlaylistItem, new[] { song }, addEvenIfExists: true);
			else
				RemoveFromPlaylist_Save(favoritesPlaylistItem, new[] { existingFavorite }, createUndo: false, deleteFromCollection: false);
		}

		/// <summary>
		/// Saves only this store: the songs data is unchanged and no sync is started.
		/// </summary>
		public Task RegisterLastPlayed_Save(NowPlayingSongItem nowPlayingSong)
		{
			LastPlayedPlaylistItem.RegisterLastAddedLastPlayed(new[] { nowPlayingSong });
			return Save(songsData: false, sync: false);
		}

		/// <summary>
		/// The probe item carries only Name and Type, so the match rests on those. Auto and Custom
		/// look in Playlists, Artist and Album in their views, and any other type such as Cloud
		/// returns null.
		/// </summary>
		public PlaylistItem GetPlaylistItem(string name, PlaylistType playlistType)
		{
			if (playlistType == PlaylistType.Auto || playlistType == PlaylistType.Custom)
			{
				int index = Playlists.IndexOf(new PlaylistItem { Name = name, Type = playlistType });

				if (index >= 0)
					return Playlists[index];
			}
			else if (playlistType == PlaylistType.Artist)
			{

				int index = ArtistsView.IndexOf(new PlaylistItem { Name = name, Type = playlistType });

				if (index >= 0)
					return ArtistsView[index];
			}
			else if (playlistType == PlaylistType.Album)
			{
				int index = AlbumsView.IndexOf(new PlaylistItem { Name = name, Type = playlistType });

				if (index >= 0)
					return AlbumsView[index];
			}

			return null;
		}

		/// <summary>
		/// The collection add runs up to its first pending await before the loop starts and is
		/// awaited only after the playlist is changed, so both changes share one Save. That Save
		/// includes the songs store only when the collection gained songs.
		/// </summary>
		public async Task AddToPlaylist_Save_Notify(PlaylistItem playlistItem, SongItem[] songs, bool addEvenIfExists)
		{
			var songsAdded_promise = AddToCollection_Save_Notify(songs, saveOption: SaveOption.DoNotSave | SaveOption.DoNotSync | SaveOption.RegisterLastAdded);

			var playlistSongItems = new List<PlaylistSongItem>();

			foreach (var song in songs)
			{
				// With addEvenIfExists a song already in the playlist gets a second entry, and
				// each entry is recorded for sync.
				if (addEvenIfExists || !playlistItem.ContainsAny(song.UniqueId))
				{
					var playlistSongItem = PlaylistSongItem.Create(song, playlistItem);
					playlistSongItems.Add(playlistSongItem);
					UnsyncedCustomPlaylist_Changed_NotSave(playlistSongItem, true);
				}
			}

			if (playlistSongItems.Count > 0)
				playlistItem.AddSongs(playlistSongItems, false);

			bool songsAdded = await songsAdded_promise;

			if (playlistSongItems.Count > 0 || songsAdded)
				await Save(songsAdded, sync: true);
		}

		/// <summary>
		/// Songs leave the playlist at once. The cleanup runs as the undo redo, or immediately when
		/// no undo is wanted, and only when something was actually removed.
		/// </summary>
		public void RemoveFromPlaylist_Save(PlaylistItem playlistItem, PlaylistSongItem[] songsToRemove, bool createUndo, bool deleteFromCollection)
		{
			var songsRemoved = new List<PlaylistSongItem>(songsToRemove.Length);

			foreach (var song in songsToRemove)
			{
				if (playlistItem.RemoveSong(song))
				{
					songsRemoved.Add(song);
				}
			}

			// Deleting from the collection here saves the songs store without syncing, and the
			// Save at the end of this function then starts the sync.
			async void cleanupAfterSongDeletedFromPlaylist()
			{
				if (deleteFromCollection)
				{
					DeleteFromCollection_Save(songsRemoved, DeleteIfStorageProviderOption.Programatically, saveOption: SaveOption.DoNotSync | SaveOption.DoNotCreateUndo);
				}

				if (playlistItem.Type == PlaylistType.Custom)
				{
					foreach (var song in songsRemoved)
					{
						// A playlist can hold the same song twice. For example, if X appears twice
						// and one entry is removed, X is still present, so no sync deletion is
						// recorded.
						if (!playlistItem.ContainsAny(song.UniqueId))
						{
							UnsyncedCustomPlaylist_Changed_NotSave(song, false);
						}
					}
				}

				await Save(songsData: false, sync: true);
			}

			if (songsRemoved.Count > 0)
			{
				// Undo puts entries back in order; sync records are untouched because only the
				// cleanup writes them.
				if (createUndo)
				{
					var undoTransaction = new UndoManager.UndoTransaction(songsRemoved.Count,
						undo: () =>
						{
							foreach (var song in songsRemoved)
							{
								playlistItem.InsertSongInOrder_Undo(song);
							}
						},
						redo: cleanupAfterSongDeletedFromPlaylist);

					UndoManager.Instance.CreateTransaction(undoTransaction);
				}
				else
				{
					cleanupAfterSongDeletedFromPlaylist();
				}
			}
		}

		/// <summary>
		/// Returns null when InsertInOrder refuses because an equal playlist already exists. The
		/// caller must save.
		/// </summary>
		public PlaylistItem AddPlaylist_NotSave(string name, PlaylistType playlistType)
		{
			var playlistItem = new PlaylistItem { Name = name, Type = playlistType };

			if (Playlists.InsertInOrder(playlistItem, replaceExisting: false))
			{
				return playlistItem;
			}

			return null;
		}

		/// <summary>
		/// Each item is removed from whichever of Playlists, ArtistsView and AlbumsView contain it;
		/// removals from Playlists also update the other views through the change handler. Songs
		/// leave the collection only in the redo.
		/// </summary>
		public void DeletePlaylists_Save_Undo(ICollection<PlaylistItem> playlistItemsToDelete)
		{
			var playlistsDeleted = new List<PlaylistItem>(playlistItemsToDelete.Count);
			var artistsDeleted = new List<PlaylistItem>(playlistItemsToDelete.Count);
			var albumsDeleted = new List<PlaylistItem>(playlistItemsToDelete.Count);

			foreach (var playlistItemToDelete in playlistItemsToDelete)
			{
				if (Playlists.Remove(playlistItemToDelete))
				{
					playlistsDeleted.Add(playlistItemToDelete);
				}

				if (ArtistsView.Remove(playlistItemToDelete))
				{
					artistsDeleted.Add(playlistItemToDelete);
				}

				if (AlbumsView.Remove(playlistItemToDelete))
				{
					albumsDeleted.Add(playlistItemToDelete);
				}
			}

			if (playlistsDeleted.Count > 0 || artistsDeleted.Count > 0 || albumsDeleted.Count > 0)
			{
				// The undo count is the total of removals across the three lists, so an item found
				// in more than one list counts once per list.
				var undoTransaction = new UndoManager.UndoTransaction(playlistsDeleted.Count + artistsDeleted.Count + albumsDeleted.Count,
					undo: () =>
					{
						foreach (var playlistItem in playlistsDeleted)
							Playlists.InsertInOrder(playlistItem, replaceExisting: false);

						foreach (var playlistItem in artistsDeleted)
							ArtistsView.InsertInOrder(playlistItem, replaceExisting: false);

						foreach (var playlistItem in albumsDeleted)
							AlbumsView.InsertInOrder(playlistItem, replaceExisting: false);
					},
					redo: async () =>
					{
						if (artistsDeleted.Count > 0 || albumsDeleted.Count > 0)
						{
							// Union drops duplicate playlist objects. A song found under both a
							// deleted artist and a deleted album appears twice in the sequence,
							// and the id set built by the SongItem overload collapses it to one.
							var songsToDelete = artistsDeleted.Union(albumsDeleted).SelectMany(k => k.Songs);
							DeleteFromCollection_Save(songsToDelete, DeleteIfStorageProviderOption.Programatically, saveOption: SaveOption.DoNotSync | SaveOption.DoNotCreateUndo);
						}

						// Only Custom playlists produce sync deletions; their songs are recorded
						// under their current owner name.
						foreach (var playlistItem in playlistsDeleted.Where(k => k.Type == PlaylistType.Custom).SelectMany(k => k.Songs))
						{
							UnsyncedCustomPlaylist_Changed_NotSave(playlistItem, false);
						}

						await Save(songsData: false, sync: true);
					});

				UndoManager.Instance.CreateTransaction(undoTransaction);
			}
		}

		/// <summary>
		/// Returns true when the name is unchanged or the rename succeeded, and false when another
		/// playlist of the same type already has newName.
		/// </summary>
		public bool RenamePlaylist_Save(PlaylistItem playlistItem, string newName)
		{
			if (!playlistItem.Equals(newName, playlistItem.Type, string.Empty))
			{
				if (Playlists.Contains(new PlaylistItem { Name = newName, Type = playlistItem.Type }))
				{
					return false;
				}

				// The playlist is removed before Name changes and re-inserted after, so it is
				// placed by the collection's ordering under the new name. The change handler
				// refreshes the views on both steps.
				Playlists.Remove(playlistItem);
				playlistItem.Name = newName;
				// Each song is recorded as deleted under the old owner name and added under the
				// new one, which sync sees as a move between playlists.
				foreach (var song in playlistItem.Songs)
				{
					UnsyncedCustomPlaylist_Changed_NotSave(song, false);
					song.OwnerPlaylistName = playlistItem.Name;
					UnsyncedCustomPlaylist_Changed_NotSave(song, true);
				}
				Playlists.InsertInOrder(playlistItem, replaceExisting: false);
				CommonUtilities.FireAndForget(Save(songsData: false, sync: true));
			}

			return true;
		}

		/// <summary>
		/// Only Custom and Cloud playlists take part, and an item already flagged is left alone. It
		/// keeps at most one other flagged playlist, the most recently played, and clears the rest.
		/// </summary>
		public async Task RegisterRecentlyPlayedPlaylist_Save(IRecentlyPlayedItem recentlyPlayedItem)
		{
			if (recentlyPlayedItem.IsRecentlyPlayed)
				return;

			if (recentlyPlayedItem is PlaylistItem playlistItem)
			{
				if (playlistItem.Type == PlaylistType.Custom || playlistItem.Type == PlaylistType.Cloud)
				{
					// Example: if A (newest), B and C are flagged and D is played, B and C are
					// cleared, so A and D stay flagged. OrderByDescending reads the whole sequence
					// before the loop body runs, so the view edits inside the loop do not disturb
					// it.
					foreach (var other in EnumerateAllPlaylistsViewSource().Where(k => k != playlistItem && k.IsRecentlyPlayed).OrderByDescending(k => k.LastPlayedTimeUtcTicks).Skip(1))
					{
						other.IsRecentlyPlayed = false;
						AllPlaylistsView.Remove(other);

						// A cleared item is re-inserted so it is placed by its new flag, unless it
						// is a subscribable item that is not subscribed, in which case it stays
						// out of the view.
						var iSubscribable = other.GetISubscribableItemTypeOrNull();

						if (iSubscribable == null || iSubscribable.Subscribed)
							AllPlaylistsView.InsertInOrder(other, false);

						CommonUtilities.FireAndForget(SaveRecentlyPlayedItem(other));
					}

					// The timestamp is set before the item is re-inserted, so its new position
					// takes the timestamp into account.
					playlistItem.LastPlayedTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
					playlistItem.IsRecentlyPlayed = true;

					AllPlaylistsView.Remove(playlistItem);
					AllPlaylistsView.InsertInOrder(playlistItem, false);

					await SaveRecentlyPlayedItem(playlistItem);
				}
			}
		}

		/// <summary>
		/// The flag is cleared and the item re-placed immediately; undo restores the flag and
		/// re-inserts the item whatever its subscription state, and the redo persists the cleared
		/// flag.
		/// </summary>
		public void UnregisterRecentlyPlayedPlaylist_Save_Undo(IRecentlyPlayedItem recentlyPlayedItem)
		{
			if (recentlyPlayedItem is PlaylistItem playlistItem)
			{
				if (playlistItem.Type == PlaylistType.Custom || playlistItem.Type == PlaylistType.Cloud)
				{
					playlistItem.IsRecentlyPlayed = false;
					AllPlaylistsView.Remove(playlistItem);

					// As when registering another one: it goes back, re-sorted, unless it is a
					// subscribable item that is not subscribed.
					var iSubscribable = playlistItem.GetISubscribableItemTypeOrNull();
					if (iSubscribable == null || iSubscribable.Subscribed)
						AllPlaylistsView.InsertInOrder(playlistItem, false);

					var undoTransaction = new UndoManager.UndoTransaction(1,
						undo: () =>
						{
							playlistItem.IsRecentlyPlayed = true;
							AllPlaylistsView.Remove(playlistItem);
							AllPlaylistsView.InsertInOrder(playlistItem, false);
						},
						redo: async () =>
						{
							await SaveRecentlyPlayedItem(playlistItem);
						});

					UndoManager.Instance.CreateTransaction(undoTransaction);
				}
			}
		}

		/// <summary>
		/// The ISubscribableItem test must come first, because subscribable feed items are also
		/// PlaylistItem; other playlists save this store. Any other item type throws.
		/// </summary>
		static Task SaveRecentlyPlayedItem(IRecentlyPlayedItem recentlyPlayedItem)
		{
			if (recentlyPlayedItem is ISubscribableItem iSubscribable)
			{
				return iSubscribable.SaveData();
			}
			else if (recentlyPlayedItem is PlaylistItem)
			{
				return Save(songsData: false, sync: false);
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Lazy: it yields Playlists, then the feed items of the cloud, YouTube and SoundCloud
		/// stores, as they are at the time of enumeration.
		/// </summary>
		IEnumerable<PlaylistItem> EnumerateAllPlaylistsViewSource()
		{
			foreach (var other in Playlists)
				yield return other;

			foreach (var other in EnumerateSubscribableDataItems())
				yield return other;
		}

		/// <summary>
		/// Storage provider songs are never recorded. Each call moves the song into the target set
		/// and out of the other; for example, a delete followed by a re-add leaves it only in the
		/// added set.
		/// </summary>
		void UnsyncedSong_Changed_NotSave(CollectionSongItem songItem, bool addOrDelete)
		{
			if (!songItem.IsFromStorageProvider)
			{
				if (addOrDelete)
				{
					UnsyncedAddedSongs.Add(songItem);
					UnsyncedDeletedSongs.Remove(songItem);
				}
				else
				{
					UnsyncedDeletedSongs.Add(songItem);
					UnsyncedAddedSongs.Remove(songItem);
				}
			}
		}

		void UnsyncedCustomPlaylist_Changed_NotSave(PlaylistSongItem playlistSongItem, bool addOrDelete)
		{
			if (!playlistSongItem.IsOnDevice)
			{
				// A new sync item is built on every call with the current owner name, so Remove
				// finds an earlier entry only if CustomPlaylistSongSyncItem equality treats the
				// two items as the same.
				var syncItem = CustomPlaylistSongSyncItem.Create(playlistSongItem, playlistSongItem.OwnerPlaylistName);

				if (addOrDelete)
				{
					UnsyncedCustomPlaylistAddedSongs.Add(syncItem);
					UnsyncedCustomPlaylistDeletedSongs.Remove(syncItem);
				}
				else
				{
					UnsyncedCustomPlaylistDeletedSongs.Add(syncItem);
					UnsyncedCustomPlaylistAddedSongs.Remove(syncItem);
				}
			}
		}

		/// <summary>
		/// Header strings and refine types are mapped both ways. The two dictionaries must list the
		/// same five pairs, because GetRefineHeader indexes by Refine and throws for a missing key.
		/// </summary>
		public static readonly Dictionary<string, RefineType> HeaderToRefineTypes = new Dictionary<string, RefineType>
		{
			{ AppResource.String.title_all, RefineType.All },
			{ AppResource.String.title_youtube, RefineType.YouTube },
			{ AppResource.String.title_online_music, RefineType.OnlineMusic },
			{ AppResource.String.title_offline_music, RefineType.OfflineMusic },
			{ AppResource.String.title_available_offline, RefineType.AvailableOffline }
		};

		public static readonly Dictionary<RefineType, string> RefineTypeToHeaders = new Dictionary<RefineType, string>
		{
			{ RefineType.All, AppResource.String.title_all },
			{ RefineType.YouTube, AppResource.String.title_youtube },
			{ RefineType.OnlineMusic, AppResource.String.title_online_music },
			{ RefineType.OfflineMusic, AppResource.String.title_offline_music },
			{ RefineType.AvailableOffline, AppResource.String.title_available_offline }
		};

		/// <summary>
		/// Filters applied to SongsView on top of the storage provider rule; All accepts every
		/// song.
		/// </summary>
		public static readonly Dictionary<RefineType, Func<CollectionSongItem, bool>> RefineTypeToPredicates = new Dictionary<RefineType, Func<CollectionSongItem, bool>>
		{
			{ RefineType.All, song => true },
			{ RefineType.YouTube, song => song.IsYouTube },
			{ RefineType.OnlineMusic, song => song.IsOnlineMusic },
			{ RefineType.OfflineMusic, song => song.IsOfflineMusic },
			{ RefineType.AvailableOffline, song => song.IsAvailableOffline }
		};

		public string GetRefineHeader()
		{
			return RefineTypeToHeaders[Refine];
		}

		/// <summary>
		/// Only SongsView is rebuilt, because the artist and album filter does not use Refine.
		/// </summary>
		public void ChangeRefine(RefineType refine)
		{
			Refine = refine;
			RefineChanged?.Invoke(this, EventArgs.Empty);
			InvalidateViews(songsView: true, artistAlbumsView: false);
		}

		/// <summary>
		/// Async void: it waits for the songs store, then clears the chosen views, refills them
		/// from every stored song and signals one reset per view.
		/// </summary>
		public async void InvalidateViews(bool songsView, bool artistAlbumsView)
		{
			var data = await CollectionSongsData.Store.GetInstanceAsync();

			if (songsView)
				SongsView.StartViewResettingAndClear();

			if (artistAlbumsView)
			{
				ArtistsView.StartViewResettingAndClear();
				AlbumsView.StartViewResettingAndClear();
			}

			// Grouping uses CurrentCultureIgnoreCase, so names that differ only in case share one
			// playlist. When artistAlbumsView is false these stay empty and nothing is inserted.
			var artistPlaylists = new Dictionary<string, PlaylistItem>(StringComparer.CurrentCultureIgnoreCase);
			var albumPlaylists = new Dictionary<string, PlaylistItem>(StringComparer.CurrentCultureIgnoreCase);

			foreach (var song in data.Songs.Values)
			{
				if (songsView && ShouldShowInSongsView(song))
					SongsView.InsertInOrder(song, replaceExisting: false);

				if (artistAlbumsView && ShouldShowInArtistsAlbumsView(song))
				{
					var artistName = song.ArtistOrUnknown;

					if (!artistPlaylists.TryGetValue(artistName, out var artistPlaylist))
					{
						artistPlaylist = new PlaylistItem { Name = artistName, Type = PlaylistType.Artist };
						artistPlaylists.Add(artistName, artistPlaylist);
					}

					artistPlaylist.AddSong_ArtistAlbum(song);

					var albumName = song.AlbumOrUnknown;

					if (!albumPlaylists.TryGetValue(albumName, out var albumPlaylist))
					{
						albumPlaylist = new PlaylistItem { Name = albumName, Type = PlaylistType.Album };
						albumPlaylists.Add(albumName, albumPlaylist);
					}

					albumPlaylist.AddSong_ArtistAlbum(song);
				}
			}

			// Playlists are inserted only after all songs are grouped, so each goes in once with
			// its full song list.
			foreach (var playlistItem in artistPlaylists.Values)
				ArtistsView.InsertInOrder(playlistItem, false);

			foreach (var playlistItem in albumPlaylists.Values)
				AlbumsView.InsertInOrder(playlistItem, false);

			if (songsView)
				SongsView.FinishViewResettingAndNotifyReset();

			if (artistAlbumsView)
			{
				ArtistsView.FinishViewResettingAndNotifyReset();
				AlbumsView.FinishViewResettingAndNotifyReset();
			}
		}

		static bool ShouldShowInArtistsAlbumsView(CollectionSongItem song)
		{
			return StorageProvider.ShouldShowInSongsView(song);
		}

		/// <summary>
		/// The songs view is the artist and album filter narrowed further by the current Refine
		/// predicate.
		/// </summary>
		bool ShouldShowInSongsView(CollectionSongItem song)
		{
			return ShouldShowInArtistsAlbumsView(song) && RefineTypeToPredicates[Refine].Invoke(song);
		}

		/// <summary>
		/// The store is keyed by UniqueId, so a second song with the same id is rejected and the
		/// views are not touched; SongCount is refreshed either way.
		/// </summary>
		bool AddSong(CollectionSongsData songsData, CollectionSongItem collectionSongItem, bool updateViews)
		{
			bool songAdded = false;

			if (songsData.Songs.TryAdd(collectionSongItem.UniqueId, collectionSongItem))
			{
				if (updateViews)
					UpdateViewsOnSongAdded(collectionSongItem);

				songAdded = true;
			}

			SongCount = songsData.Songs.Count;

			return songAdded;
		}

		/// <summary>
		/// Removal is by UniqueId, so a different object with the same id removes the stored entry,
		/// while the views are updated using the object passed in.
		/// </summary>
		bool RemoveSong(CollectionSongsData songsData, CollectionSongItem collectionSongItem, bool updateViews)
		{
			bool songRemoved = false;

			if (songsData.Songs.Remove(collectionSongItem.UniqueId))
			{
				if (updateViews)
					UpdateViewsOnSongRemoved(collectionSongItem);

				songRemoved = true;
			}

			SongCount = songsData.Songs.Count;

			return songRemoved;
		}

		/// <summary>
		/// Called for each existing playlist in OnLoaded and from the Playlists change handler.
		/// </summary>
		void UpdateViewsOnPlaylistAdded(PlaylistItem playlistItem)
		{
			AllPlaylistsView.InsertInOrder(playlistItem, false);

			if (playlistItem.Type == PlaylistType.Custom)
				CustomPlaylistsView.InsertInOrder(playlistItem, replaceExisting: false);
		}

		void UpdateViewsOnPlaylistRemoved(PlaylistItem playlistItem)
		{
			AllPlaylistsView.Remove(playlistItem);

			if (playlistItem.Type == PlaylistType.Custom)
				CustomPlaylistsView.Remove(playlistItem);
		}

		/// <summary>
		/// Artist and album playlists are created on demand the first time a song names them.
		/// </summary>
		void UpdateViewsOnSongAdded(CollectionSongItem song)
		{
			if (ShouldShowInSongsView(song))
				SongsView.InsertInOrder(song, replaceExisting: false);

			if (ShouldShowInArtistsAlbumsView(song))
			{
				GetOrCreatePlaylistIfNotExists(ArtistsView, song.ArtistOrUnknown, PlaylistType.Artist, string.Empty).AddSong_ArtistAlbum(song);
				GetOrCreatePlaylistIfNotExists(AlbumsView, song.AlbumOrUnknown, PlaylistType.Album, string.Empty).AddSong_ArtistAlbum(song);
			}
		}

		/// <summary>
		/// Every artist and album playlist is scanned, not only the song's own, and playlists left
		/// empty are dropped. ToArray takes a copy so those removals do not change the sequence
		/// being looped over.
		/// </summary>
		void UpdateViewsOnSongRemoved(CollectionSongItem song)
		{
			SongsView.Remove(song);

			foreach (var artistPlaylist in ArtistsView.ToArray())
			{
				var uniqueIdsToRemove = new OrdinalIgnoreCaseStringSet { song.UniqueId };
				artistPlaylist.RemoveAll(uniqueIdsToRemove);

				if (artistPlaylist.Songs.Count == 0)
					ArtistsView.Remove(artistPlaylist);
			}

			foreach (var albumPlaylist in AlbumsView.ToArray())
			{
				var uniqueIdsToRemove = new OrdinalIgnoreCaseStringSet { song.UniqueId };
				albumPlaylist.RemoveAll(uniqueIdsToRemove);

				if (albumPlaylist.Songs.Count == 0)
					AlbumsView.Remove(albumPlaylist);
			}
		}

		/// <summary>
		/// This store is always saved first. The songs store is saved only when asked, and the sync
		/// is started after both saves finish and is not awaited.
		/// </summary>
		public static async Task Save(bool songsData, bool sync)
		{
			await Store.SaveAsync();

			if (songsData)
				await CollectionSongsData.Store.SaveAsync();

			if (sync)
				CommonUtilities.FireAndForget(ContentRefresher.Instance.SyncCollection());
		}

		/// <summary>
		/// Missing collections become empty ones. Existing playlists are pushed into the views
		/// before the change handler is attached, so each is added once, and later changes flow
		/// through the handler.
		/// </summary>
		static void OnLoaded(CollectionData instance)
		{
			instance.Playlists ??= new SortedSetObservableCollection<PlaylistItem>();
			instance.UnsyncedAddedSongs ??= new HashSet<CollectionSongItem>();
			instance.UnsyncedDeletedSongs ??= new HashSet<CollectionSongItem>();
			instance.UnsyncedCustomPlaylistAddedSongs ??= new HashSet<CustomPlaylistSongSyncItem>();
			instance.UnsyncedCustomPlaylistDeletedSongs ??= new HashSet<CustomPlaylistSongSyncItem>();

			foreach (var playlistItem in instance.Playlists)
				instance.UpdateViewsOnPlaylistAdded(playlistItem);

			// A replace event carries both old and new items, so removals run before additions.
			instance.Playlists.CollectionChanged += (s, e) =>
			{
				if (e.OldItems != null)
					foreach (PlaylistItem playlistItem in e.OldItems)
						instance.UpdateViewsOnPlaylistRemoved(playlistItem);

				if (e.NewItems != null)
					foreach (PlaylistItem playlistItem in e.NewItems)
						instance.UpdateViewsOnPlaylistAdded(playlistItem);
			};

			SetupSubscribableData(instance);
			// Starts loading the songs store without waiting, so IsInCollection can answer once it
			// finishes.
			CommonUtilities.FireAndForget(CollectionSongsData.Store.GetInstanceAsync());
		}

		static void SetupSubscribableData(CollectionData instance)
		{
			SetupSubscribableData(instance, CloudPlaylistData.Store.Instance);
			SetupSubscribableData(instance, YouTubePlaylistData.Store.Instance);
			SetupSubscribableData(instance, SoundCloudPlaylistData.Store.Instance);
		}

		/// <summary>
		/// The handler is attached before the current feed items are inserted. In the event tuple,
		/// Item2 true means the feed item was added and false that it was deleted.
		/// </summary>
		static void SetupSubscribableData<T>(CollectionData instance, SubscribableData<T> data) where T : PlaylistItem, ISubscribableItem
		{
			data.FeedAddedOrDeleted += (s, e) =>
			{
				if (e.Item2)
					instance.AllPlaylistsView.InsertInOrder(e.Item1, false);
				else
					instance.AllPlaylistsView.Remove(e.Item1);
			};

			foreach (var item in data.FeedItems.Values)
				instance.AllPlaylistsView.InsertInOrder(item, false);
		}

		static IEnumerable<PlaylistItem> EnumerateSubscribableDataItems()
		{
			foreach (var item in CloudPlaylistData.Store.Instance.FeedItems.Values)
				yield return item;

			foreach (var item in YouTubePlaylistData.Store.Instance.FeedItems.Values)
				yield return item;

			foreach (var item in SoundCloudPlaylistData.Store.Instance.FeedItems.Values)
				yield return item;
		}
	}
}
