/*
 * Keeps search history and per-song play statistics in a shared Store and saves after each change.
 * AddSearchHistory keeps up to 15 queries, newest first. RegisterPlay_Save creates or updates a
 * PlayStatItem keyed by the song's UniqueId. GetPrioritizedPlayStatItems scores every entry into
 * the unsaved CalculatedPlayCount, logs summary metrics and returns all entries sorted best first.
 * OnRequestSuccess_StampTimeAndPurge_Save takes that sorted array, trims PlayStats from its low
 * end and stamps the request time.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Serialization;

namespace Music;

public class HistoryData
{
    public static readonly StorageInstance<HistoryData> Store = new StorageInstance<HistoryData>(OnLoaded);
    /// <summary>
    /// Replaces null collections after loading with empty ones, so the methods below can use them
    /// directly.
    /// </summary>
    private static void OnLoaded(HistoryData instance)
    {
        instance.SearchHistory ??= [];
        instance.PlayStats ??= [];
    }

    public ObservableCollection<string> SearchHistory { get; set; }

    public OrdinalIgnoreCaseDictionary<PlayStatItem> PlayStats { get; set; }

    /// <summary>
    /// UTC ticks of the last successful (e.g. response not empty) recommendation request.<br />
    /// Used to calculate whether user wants to update shuffled songs,<br />
    /// and if a previous request result should be returned for a better user experience,<br />
    /// in the case of <see cref="PlayStats"/> and <see cref="SettingsData.CurrentShuffledPlaylist"/> being empty after restarting the app.
    /// </summary>
    public long LastRecommendationRequestTimeUtcTicks { get; set; }

    /// <returns>If the query was not already in the search history</returns>
    public async Task<bool> AddSearchHistory(string query)
    {
        // Matching ignores case under the current culture. With history ["Rock", "jazz"] and query
        // "ROCK", "Rock" is removed, "ROCK" goes to the front, and the method returns false.
        var key = SearchHistory.FirstOrDefault(k => string.Equals(k, query, StringComparison.CurrentCultureIgnoreCase));
        var removed = SearchHistory.Remove(key);
        SearchHistory.Insert(0, query);
        // Drops the oldest entries from the end, so at most 15 queries remain.
        while (SearchHistory.Count > 15)
        {
            SearchHistory.RemoveAt(SearchHistory.Count - 1);
        }

        await Store.SaveAsync();
        return !removed;
    }

    public Task RegisterPlay_Save(SongItem songItem)
    {
        // The keyword is built only on a song's first play; later plays keep the stored keyword.
        if (!PlayStats.TryGetValue(songItem.UniqueId, out var playStatItem))
        {
            string? keyword = null;
            // YouTube and SoundCloud songs that have a Spotify artist id get a keyword like
            // "SpotifyArtistId:a,SpotifyTrackId:t"; the track id is included even if empty.
            if (songItem.SongItemImpl is YouTubeSongItemImpl ytImpl)
            {
                if (!string.IsNullOrEmpty(ytImpl.SpotifyArtistId))
                {
                    keyword = $"{nameof(ytImpl.SpotifyArtistId)}:{ytImpl.SpotifyArtistId},{nameof(ytImpl.SpotifyTrackId)}:{ytImpl.SpotifyTrackId}";
                }
            }
            else if (songItem.SongItemImpl is SoundCloudSongItemImpl sdcImpl && !string.IsNullOrEmpty(sdcImpl.SpotifyArtistId))
            {
                keyword = $"{nameof(sdcImpl.SpotifyArtistId)}:{sdcImpl.SpotifyArtistId},{nameof(sdcImpl.SpotifyTrackId)}:{sdcImpl.SpotifyTrackId}";
            }

            // Without Spotify ids, the keyword falls back to "Artist:artist,name", or just the
            // name when the artist is empty. Both values pass through ReplaceCommaWithTwoCommas
            // before being joined by the separating comma.
            if (string.IsNullOrEmpty(keyword))
            {
                if (!string.IsNullOrEmpty(songItem.Artist))
                {
                    keyword = $"{nameof(songItem.Artist)}:{CommonUtilities.ReplaceCommaWithTwoCommas(songItem.Artist)},{CommonUtilities.ReplaceCommaWithTwoCommas(songItem.Name)}";
                }
                else
                {
                    keyword = CommonUtilities.ReplaceCommaWithTwoCommas(songItem.Name);
                }
            }

            playStatItem = new PlayStatItem { SongKeyword = keyword };
            PlayStats.Add(songItem.UniqueId, playStatItem);
        }
        // The count and last-played time are updated for new and existing entries alike.
        playStatItem.PlayCount += 1;
        playStatItem.LastPlayedTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        return Store.SaveAsync();
    }

    /// <returns>First 5 elements are the top 5 played songs, sorted by <see cref="PlayStatItem.CalculatedPlayCount"/> descending.</returns>
    public KeyValuePair<string, PlayStatItem>[] GetPrioritizedPlayStatItems()
    {
        // Returning early also avoids dividing by zero when computing the mean below.
        if (PlayStats.Count == 0)
        {
            return [];
        }

        // Favorites and songs played in the last 10 days each add the mean count. With counts 2, 4
        // and 6 the mean is 4, so a recently played favorite with 2 plays scores 2 + 4 + 4 = 10.
        var meanPlayCount = (double)PlayStats.Values.Select(k => k.PlayCount).Sum() / PlayStats.Count;
        var favoritesSet = new OrdinalIgnoreCaseStringSet(CollectionData.Store.Instance.FavoritesPlaylistItem.Songs.Select(k => k.UniqueId));
        var recentEdge = DateTimeOffset.UtcNow.AddDays(-10).UtcTicks;
        var favoritesCount = 0;
        var recentPlayCount = 0;
        foreach (var kv in PlayStats)
        {
            var key = kv.Key;
            // The score is reset on every call because it is not saved and would otherwise keep
            // growing.
            kv.Value.CalculatedPlayCount = kv.Value.PlayCount;
            if (favoritesSet.Contains(key))
            {
                kv.Value.CalculatedPlayCount += meanPlayCount;
                favoritesCount++;
            }

            if (kv.Value.LastPlayedTimeUtcTicks > recentEdge)
            {
                kv.Value.CalculatedPlayCount += meanPlayCount;
                recentPlayCount++;
            }
        }

        // Ordering uses PlayStatItem.CompareTo, reversed: highest score first, then play count,
        // then most recent play.
        var sorted = PlayStats.OrderByDescending(k => k.Value).ToArray();

        // Raw play counts of the top five; a slot is null when there are fewer than five entries.
        var veryMostPlayed = new[]
        {
            sorted.ElementAtOrDefault(0).Value?.PlayCount,
            sorted.ElementAtOrDefault(1).Value?.PlayCount,
            sorted.ElementAtOrDefault(2).Value?.PlayCount,
            sorted.ElementAtOrDefault(3).Value?.PlayCount,
            sorted.ElementAtOrDefault(4).Value?.PlayCount,
        };

        // Raw count divided by score: 1.0 means no bump, and the example above gives 2 / 10 = 0.2.
        // Empty slots give 0.
        var veryMostPlayedPlayCountBumpRatio = new double?[]
        {
            veryMostPlayed[0] == null ? 0D : veryMostPlayed[0]!.Value / sorted[0].Value.CalculatedPlayCount,
            veryMostPlayed[1] == null ? 0D : veryMostPlayed[1]!.Value / sorted[1].Value.CalculatedPlayCount,
            veryMostPlayed[2] == null ? 0D : veryMostPlayed[2]!.Value / sorted[2].Value.CalculatedPlayCount,
            veryMostPlayed[3] == null ? 0D : veryMostPlayed[3]!.Value / sorted[3].Value.CalculatedPlayCount,
            veryMostPlayed[4] == null ? 0D : veryMostPlayed[4]!.Value / sorted[4].Value.CalculatedPlayCount,
        };

        var def = "Recommendation";
        // Counts are logged as buckets from GetNumberBucket, and ratios with one decimal in
        // invariant culture.
        Logger.LogEvent_Silence(def, new (string, string?)[]
        {
            ("Song1_PlayCount", veryMostPlayed[0] == null ? null : CommonUtilities.GetNumberBucket(veryMostPlayed[0]!.Value, 2)),
            ("Song2_PlayCount", veryMostPlayed[1] == null ? null : CommonUtilities.GetNumberBucket(veryMostPlayed[1]!.Value, 2)),
            ("Song3_PlayCount", veryMostPlayed[2] == null ? null : CommonUtilities.GetNumberBucket(veryMostPlayed[2]!.Value, 2)),
            ("Song4_PlayCount", veryMostPlayed[3] == null ? null : CommonUtilities.GetNumberBucket(veryMostPlayed[3]!.Value, 2)),
            ("Song5_PlayCount", veryMostPlayed[4] == null ? null : CommonUtilities.GetNumberBucket(veryMostPlayed[4]!.Value, 2)),

            ("Song1_PlayCountBumpRatio", veryMostPlayedPlayCountBumpRatio[0] == null ? null : veryMostPlayedPlayCountBumpRatio[0]!.Value.ToString("f1", CultureInfo.InvariantCulture)),
            ("Song2_PlayCountBumpRatio", veryMostPlayedPlayCountBumpRatio[1] == null ? null : veryMostPlayedPlayCountBumpRatio[1]!.Value.ToString("f1", CultureInfo.InvariantCulture)),
            ("Song3_PlayCountBumpRatio", veryMostPlayedPlayCountBumpRatio[2] == null ? null : veryMostPlayedPlayCountBumpRatio[2]!.Value.ToString("f1", CultureInfo.InvariantCulture)),
            ("Song4_PlayCountBumpRatio", veryMostPlayedPlayCountBumpRatio[3] == null ? null : veryMostPlayedPlayCountBumpRatio[3]!.Value.ToString("f1", CultureInfo.InvariantCulture)),
            ("Song5_PlayCountBumpRatio", veryMostPlayedPlayCountBumpRatio[4] == null ? null : veryMostPlayedPlayCountBumpRatio[4]!.Value.ToString("f1", CultureInfo.InvariantCulture)),

            ("InFavoritesRatio", ((double)favoritesCount / PlayStats.Count).ToString("f1", CultureInfo.InvariantCulture)),
            ("RecentPlayRatio", ((double)recentPlayCount / PlayStats.Count).ToString("f1", CultureInfo.InvariantCulture)),

            ("MeanPlayCount", CommonUtilities.GetNumberBucket(meanPlayCount, 2)),
            ("FavoritesCount", CommonUtilities.GetNumberBucket(favoritesSet.Count, 10)),
            ("PlayStatsCount", CommonUtilities.GetNumberBucket(PlayStats.Count, 20)),
        });

        // The whole sorted array is returned, not only the top five.
        return sorted;
    }

    public Task OnRequestSuccess_StampTimeAndPurge_Save(KeyValuePair<string, PlayStatItem>[] prioritizedItems)
    {
        // Walks the prioritized array from its lowest end until 200 entries remain. With 230
        // entries, the last 30 keys are removed. Keys already gone are skipped, and entries added
        // after the array was built are never reached.
        if (PlayStats.Count > 200)
        {
            // Remove the elements with the lowest priority.
            for (var i = prioritizedItems.Length - 1; PlayStats.Count > 200 && i >= 0; i--)
            {
                PlayStats.Remove(prioritizedItems[i].Key);
            }
        }

        // The time is stamped whether or not anything was purged.
        LastRecommendationRequestTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        return Store.SaveAsync();
    }

    /// <summary>
    /// Only SongKeyword, PlayCount and LastPlayedTimeUtcTicks are serialized; CalculatedPlayCount
    /// is recomputed by GetPrioritizedPlayStatItems.
    /// </summary>
    public class PlayStatItem : IComparable<PlayStatItem>
    {
        public string SongKeyword { get; set; } = string.Empty;

        public int PlayCount { get; set; }

        public long LastPlayedTimeUtcTicks { get; set; }

        [XmlIgnore]
        public double CalculatedPlayCount { get; set; }

        /// <summary>
        /// Ascending order by score, then play count, then last-played ticks.
        /// </summary>
        public int CompareTo(PlayStatItem? other)
        {
            var r = this.CalculatedPlayCount.CompareTo(other!.CalculatedPlayCount);
            if (r != 0) return r;
            r = this.PlayCount.CompareTo(other.PlayCount);
            if (r != 0) return r;
            return this.LastPlayedTimeUtcTicks.CompareTo(other.LastPlayedTimeUtcTicks);
        }
    }
}
