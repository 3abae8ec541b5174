/*
 * Holds a playlist's songs in a sorted observable set and computes display strings lazily, caching
 * them in CachedPropertyBag until a relevant change invalidates them. Playlists sort by a string
 * OrderingKey: favorites, recently played and recently added come first, then other playlists by
 * name. Equality compares Name, Type and PlaylistId case-insensitively. GetOrEmpty resolves a
 * playlist from the data stores by type and creates and registers unknown cloud playlists. Adding
 * songs can first drop entries with the same UniqueIds, and it starts downloads when
 * OfflineEnabled is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
	// note: all PlaylistItems are unique, even if they have identical values for Name/CollectionId.
	public class PlaylistItem : NotifyPropertyChangedBase, IComparable<PlaylistItem>, IEquatable<PlaylistItem>, IRecentlyPlayedItem
	{
		private bool isRecentlyPlayed;
		private string name;

		public PlaylistItem()
		{
			Songs = new SortedSetObservableCollection<PlaylistSongItem>();
			// Any change to the song set invalidates the three cached strings derived from the
			// songs, so their next read recomputes them.
			Songs.CollectionChanged += (s, e) =>
				{
					InvalidateProperty(nameof(DisplaySongCountString));
					InvalidateProperty(nameof(SongExample));
					InvalidateProperty(nameof(CoverArtUri));
				};
		}

		public long LastPlayedTimeUtcTicks { get; set; }

		public bool IsRecentlyPlayed
		{
			get { return isRecentlyPlayed; }
			set
			{
				if (value != isRecentlyPlayed)
				{
					isRecentlyPlayed = value;
					// Only the cached OrderingKey depends on this flag, and no change notification
					// is raised for it.
					InvalidateProperty(nameof(OrderingKey));
				}
			}
		}

		public string Name
		{
			get { return name; }
			set
			{
				if (value != name)
				{
					name = value;
					NotifyPropertyChanged(nameof(Name));
					InvalidateProperty(nameof(OrderingKey));
				}
			}
		}

		public PlaylistType Type { get; set; }

		public virtual string PlaylistId
		{
			get { return string.Empty; }
		}

		public virtual SortedSetObservableCollection<PlaylistSongItem> Songs { get; set; }

		public bool OfflineEnabled { get; set; }

		[XmlIgnore]
		public string DisplaySongCountString
		{
			get
			{
				if (CachedPropertyBag.TryGetValue(nameof(DisplaySongCountString), out var value))
					return (string) value;

				// AutoPodcast playlists use the episodes wording and all other types use the songs
				// wording. The count comes from DisplaySongCount, which subclasses may override.
				value = (Type != PlaylistType.AutoPodcast ? AppResource.String.playlist_info_num_songs : AppResource.String.podcast_info_num_episodes).FormatUnicodeWrap(DisplaySongCount);
				CachedPropertyBag[nameof(DisplaySongCountString)] = value;
				return (string) value;
			}
		}

		[XmlIgnore]
		public virtual string SongExample
		{
			get
			{
				if (CachedPropertyBag.TryGetValue(nameof(SongExample), out var value))
					return (string) value;

				// An empty playlist shows the no-results hint. Otherwise the first three song
				// names are joined, e.g. "A • B • C".
				if (Songs.Count == 0)
					value = AppResource.String.hint_message_search_no_results;
				else
					value = Songs.Take(3).Select(k => k.Name).JoinUnicodeWrap(" • ");

				CachedPropertyBag[nameof(SongExample)] = value;
				return (string) value;
			}
		}

		[XmlIgnore]
		public virtual string CoverArtUri
		{
			get
			{
				if (CachedPropertyBag.TryGetValue(nameof(CoverArtUri), out var value))
					return (string) value;

				// The first of up to three distinct art URIs is used, or an empty string when no
				// song has art.
				value = GetThreeCoverArtUris().FirstOrDefault() ?? string.Empty;
				CachedPropertyBag[nameof(CoverArtUri)] = value;
				return (string) value;
			}
		}

		[XmlIgnore]
		public virtual string
			HtmlLongDescription
		{
			get { return null; }
		}

		[XmlIgnore]
		public string NormalizedHtmlLongDescription
		{
			get
			{
				if (CachedPropertyBag.TryGetValue(nameof(NormalizedHtmlLongDescription), out var value))
					return (string) value;

				value = HtmlLongDescription?.NormalizeHtml() ?? string.Empty;
				CachedPropertyBag[nameof(NormalizedHtmlLongDescription)] = value;
				return (string) value;
			}
		}

		[XmlIgnore]
		public virtual string PlaylistTypeDescription
		{
			get
			{
				switch (Type)
				{
					case PlaylistType.Auto:
					case PlaylistType.AutoPodcast:
						return AppResource.String.app_name;
					case PlaylistType.Custom:
						return AppResource.String.title_my_playlist;
					case PlaylistType.Artist:
						return AppResource.String.title_artist;
					case PlaylistType.Album:
						return AppResource.String.title_album;
					case PlaylistType.Cloud:
						return AppResource.String.app_name;
					default:
						// Any type not listed above throws.
						throw new InvalidOperationException();
				}
			}
		}

		public virtual int DisplaySongCount
		{
			get { return Songs.Count; }
		}

		protected virtual string OrderingKey
		{
			get
			{
				if (CachedPropertyBag.TryGetValue(nameof(OrderingKey), out var value))
					return (string) value;

				var result = string.Empty;
				// The prefix sets the group order. Favorites (Custom, empty PlaylistId) gets "A0",
				// IsRecentlyPlayed gets "A1", recently played gets "A2", recently added gets "A3",
				// and everything else gets "B0". Name and PlaylistId are then appended, e.g. a
				// custom "Rock" becomes "B0Rock".
				if (Type == PlaylistType.Auto || Type == PlaylistType.Custom || Type == PlaylistType.AutoPodcast || Type == PlaylistType.Cloud)
				{
					if (Equals(AppResource.String.title_favorites, PlaylistType.Custom, string.Empty))
						result = "A0";
					else if (Equals(AppResource.String.title_recently_played, PlaylistType.Auto, string.Empty))
						result = "A2";
					else if (Equals(AppResource.String.title_recently_added, PlaylistType.Auto, string.Empty))
						result = "A3";
					else if (IsRecentlyPlayed)
						result = "A1";
					else
						result = "B0";
					result = result + Name + PlaylistId;
				}
				else if (Type == PlaylistType.Artist || Type == PlaylistType.Album)
				{
					// Unknown artist or album gets "A" so it sorts before named ones ("B"); the
					// type name is appended, e.g. "BBeatlesArtist".
					if (Name == AppResource.String.title_unknown_artist || Name == AppResource.String.title_unknown_album)
						result = "A" + Name;
					else
						result = "B" + Name;
					result = result + Type.ToString();
				}
				else
					throw new InvalidOperationException();

				CachedPropertyBag[nameof(OrderingKey)] = result;
				return result;
			}
		}

		public static (PlaylistItem playlistItem, bool real) GetOrEmpty(string playlistName, PlaylistType playlistType, string playlistId, string playlistItemType = "")
		{
			// ignore playlist Name for PlaylistType.Cloud
			if (playlistType == PlaylistType.Cloud)
			{
				if (CloudPlaylistData.Store.Instance.FeedItems.TryGetValue(playlistId, out var cloudPlaylistItem))
					return (cloudPlaylistItem, true);
				if (YouTubePlaylistData.Store.Instance.FeedItems.TryGetValue(playlistId, out var youTubePlaylistItem))
					return (youTubePlaylistItem, true);
				if (SoundCloudPlaylistData.Store.Instance.FeedItems.TryGetValue(playlistId, out var soundCloudPlaylistItem))
					return (soundCloudPlaylistItem, true);

				ISubscribableItem addedItem = null;
				if (playlistItemType == "c")
				{
					addedItem = new CollectionCloudPlaylistItem
					{
						Name = playlistName,
						Type = playlistType,
						CloudPlaylist = new CloudPlaylist { BlobName = playlistId }
					}.AddToCollection_NoSaveNoSync(null);
				}
				else if (playlistItemType == "y")
				{
					addedItem = new CollectionYouTubePlaylistItem
					{
						Name = playlistName,
						Type = playlistType,
						YouTubePlaylist = new YouTubePlaylistItem { id = playlistId }
					}.AddToCollection_NoSaveNoSync(null);
				}
				else if (playlistItemType == "s")
				{
					addedItem = new CollectionSoundCloudPlaylistItem
					{
						Name = playlistName,
						Type = playlistType,
						SoundCloudPlaylist = new SoundCloudPlaylist { id = long.Parse(playlistId, NumberStyles.None, CultureInfo.InvariantCulture) }
					}.AddToCollection_NoSaveNoSync(null);
				}

				if (addedItem == null)
					return (new PlaylistItem(), false);

				return ((PlaylistItem)addedItem, true);
			}
			else if (playlistType == PlaylistType.AutoPodcast)
			{
				return (PodcastData.Store.Instance.RecentlyPlayedPlaylistItem, true);
			}

			// Other types look up by name and type. On a miss, a new item is returned with only
			// Type set and real set to false.
			var existingItem = CollectionData.Store.Instance.GetPlaylistItem(playlistName, playlistType);
			PlaylistItem result = existingItem;
			if (existingItem == null)
			{
				result = new PlaylistItem();
				result.Type = playlistType;
			}
			return (result, existingItem != null);
		}

		public override int GetHashCode()
		{
			// Hashes Type and the case-insensitive hash of Name, consistent with Equals, which
			// also matches Name ignoring case.
			return Type.GetHashCode() ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode(Name);
		}

		public override bool Equals(object obj)
		{
			var other = obj as PlaylistItem;
			return other != null && Equals(other);
		}

		public bool Equals(PlaylistItem other)
		{
			return Equals(other.Name, other.Type, other.PlaylistId);
		}

		public int CompareTo(PlaylistItem other)
		{
			return StringComparer.CurrentCultureIgnoreCase.Compare(OrderingKey, other.OrderingKey);
		}

		public bool Equals(string playlistName, PlaylistType type, string playlistId)
		{
			return StringComparer.CurrentCultureIgnoreCase.Equals(Name, playlistName) && Type == type && string.Compare(PlaylistId, playlistId, StringComparison.CurrentCultureIgnoreCase) == 0;
		}

		public string[] GetThreeCoverArtUris()
		{
			// Scans only the first 50 songs, skips empty art and removes duplicates before taking
			// three.
			return Songs.Take(50).Where(k => !string.IsNullOrEmpty(k.CoverArtUri)).Select(k => k.CoverArtUri).Distinct().Take(3).ToArray();
		}

		public void RegisterLastAddedLastPlayed(IEnumerable<SongItem> songs)
		{
			// Existing songs with the same UniqueIds are replaced. Then songs are removed from the
			// end of the sorted order until at most 100 remain.
			AddSongs(songs, true);
			while (Songs.Count > 100)
				Songs.RemoveAt(Songs.Count - 1);
		}

		public PlaylistSongItem AddSong_ArtistAlbum(SongItem song)
		{
			var item = PlaylistSongItem.Create(song, this);
			Songs.InsertInOrder(item);
			return item;
		}

		public void AddSongs(IEnumerable<SongItem> songs, bool removeFirst)
		{
			AddSongs(songs.Select(k => PlaylistSongItem.Create(k, this)).ToArray(), removeFirst);
		}

		public void AddSongs(ICollection<PlaylistSongItem> songs, bool removeFirst)
		{
			// Batches of more than 30 songs go through the bulk AddRangeInOrder with a predicate
			// that drops matching UniqueIds. Smaller batches remove the matches first and then
			// insert one song at a time.
			if (songs.Count > 30)
			{
				Func<PlaylistSongItem, bool> removeFunc = null;
				if (removeFirst)
				{
					var songUniqueIdsToRemove = new OrdinalIgnoreCaseStringSet(songs.Select(k => k.UniqueId));
					removeFunc = song => songUniqueIdsToRemove.Contains(song.UniqueId);
				}

				Songs.AddRangeInOrder(songs, false, removeFunc);
			}
			else
			{
				if (removeFirst)
					RemoveAll(new OrdinalIgnoreCaseStringSet(songs.Select(k => k.UniqueId)));

				foreach (var song in songs)
					Songs.InsertInOrder(song);
			}

			// Only the newly added songs are passed for download.
			DownloadIfOfflineEnabled(false, songs.Cast<SongItem>().ToArray());
		}

		public void InsertSongInOrder_Undo(PlaylistSongItem song)
		{
			// this is necessary for delete song undo
			Songs.InsertInOrder(song);
		}

		public bool RemoveSong(PlaylistSongItem song)
		{
			return Songs.Remove(song);
		}

		public void RemoveAll(OrdinalIgnoreCaseStringSet songUniqueIdsToRemove)
		{
			// More than 30 ids uses the bulk RemoveAll. Otherwise the loop scans backwards so that
			// RemoveAt never shifts indexes not yet visited.
			if (songUniqueIdsToRemove.Count > 30)
			{
				Songs.RemoveAll(song => songUniqueIdsToRemove.Contains(song.UniqueId));
			}
			else
			{
				for (var i = Songs.Count - 1; i >= 0; i--)
				{
					if (songUniqueIdsToRemove.Contains(Songs[i].UniqueId))
						Songs.RemoveAt(i);
				}
			}
		}

		public bool ContainsAny(string songUniqueId)
		{
			return GetSongByUniqueId(songUniqueId) != null;
		}

		public PlaylistSongItem GetSongByUniqueId(string songUniqueId)
		{
			// Linear scan comparing UniqueId without regard to case.
			return Songs.FirstOrDefault(k => k.UniqueId.EqualsIgnoreCase(songUniqueId));
		}

		public async Task ToggleOffline_Save()
		{
			OfflineEnabled = !OfflineEnabled;
			NotifyPropertyChanged(nameof(OfflineEnabled));
			// The collection is saved before downloading. Downloads then start with fromUser set,
			// but only when the toggle turned offline on.
			await CollectionData.Save(false, false);
			DownloadIfOfflineEnabled(true);
		}

		/// <summary>
		/// Does nothing when offline is off or there are no songs; a null songs array means the
		/// whole playlist.
		/// </summary>
		private async void DownloadIfOfflineEnabled(bool fromUser, SongItem[] songs = null)
		{
			if (!OfflineEnabled)
				return;

			if (songs == null)
				songs = Songs.ToArray();

			if (songs.Length == 0)
				return;

			await ItemActionHelper.DownloadIfDownloadable(songs, fromUser);
		}
	}
}
