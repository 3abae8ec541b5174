/*
 * Ranks songs against a free-text query on a background task and returns them best first. The
 * songs searched are the collection songs, then playlist songs that are not in the collection. The
 * query is split into words, the whole query is added as one more token, and each token is also
 * searched padded with spaces. Each match in a song's name, artist or album adds weighted points.
 * Songs that score above zero go into a SortedList whose comparer orders by descending score and
 * keeps songs with equal scores. Any exception gives an empty result.
 */
namespace Music;

public static class CollectionSongSearchHelper
{
    public static Task<ICollection<DiscoveredSongItem>> Search(string requestedQuery, bool excludeOnlineIfNoConnectivity)
    {
        return Task.Run<ICollection<DiscoveredSongItem>>(async () =>
        {
            try
            {
                // The reversing comparer puts the highest score first. It never reports two keys
                // as equal, so songs with the same score can be added; SortedList would otherwise
                // throw on a duplicate key.
                SortedList<int, SongItem> ranked = new SortedList<int, SongItem>(ScoreComparer<int>.Instance);
                // For the query "red moon", the tokens become "red", "moon" and "red moon".
                var tokens = requestedQuery.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                tokens.Add(requestedQuery);
                List<string> searchTokens = new(tokens.Count * 2);
                foreach (var t in tokens)
                {
                    searchTokens.Add(t);
                    // The padded form only matches where the token stands as a separate word
                    // inside a longer value. It scores two points per weight more than the bare
                    // token, because its length includes the spaces.
                    searchTokens.Add(" " + t + " ");
                }

                // Connectivity is only checked when filtering is requested; otherwise this stays
                // null and no song is filtered.
                var isOffline = excludeOnlineIfNoConnectivity ? await ConnectivityHelper.Instance.GetConnectivityState(false) == ConnectivityState.Offline : (bool?)null;
                foreach (var song in GetSongsToSearch(await CollectionData.GetSongs()))
                {
                    // A song is skipped only if filtering is requested, the device is offline and
                    // the song is not available offline.
                    if (!excludeOnlineIfNoConnectivity || isOffline != true || song.IsAvailableOffline)
                    {
                        var score = 0;
                        var name = song.Name;
                        var artist = song.Artist;
                        var album = song.Album;
                        foreach (var token in searchTokens)
                        {
                            // The weights rank name matches above artist matches, and artist
                            // matches above album matches.
                            score += CalculateScore(name, token, 3);
                            score += CalculateScore(artist, token, 2);
                            score += CalculateScore(album, token, 1);
                        }
                        if (score > 0)
                        {
                            ranked.Add(score, song);
                        }
                    }
                }

                // Values come out in the comparer's order, so the highest-scoring songs come
                // first.
                return ranked.Values.Select(k => DiscoveredSongItem.Create(k.Data, SongCreatedBy.Search)).ToArray();
            }
            catch (Exception e)
            {
                "CollectionSongSearchHelper".LogDebugExpectedError(e.Message);
                // Collection-modified errors are only debug-logged; any other error is also
                // reported with the query attached.
                if (!e.Message.ContainsIgnoreCase("Collection was modified")) // this is not an important app behaviour, there are many reasons why it might fail and we can't do much about that
                {
                    e.LogException(("requestedQuery", requestedQuery));
                }
                // Callers get the same empty result on failure as when nothing matched.
                return [];
            }
        });
    }

    /// <summary>
    /// Runs lazily, so the playlists are enumerated during the caller's loop. Playlist songs are
    /// deduplicated by UniqueId, ignoring case, and collection songs are never filtered here.
    /// </summary>
    private static IEnumerable<SongItem> GetSongsToSearch(ICollection<CollectionSongItem> collectionSongs)
    {
        foreach (var k in collectionSongs)
        {
            yield return k;
        }

        OrdinalIgnoreCaseStringSet ids = new OrdinalIgnoreCaseStringSet();
        foreach (var playlist in CollectionData.Store.Instance.Playlists)
        {
            foreach (var song in playlist.Songs)
            {
                if (!CollectionData.IsInCollection(song) && ids.Add(song.UniqueId))
                {
                    yield return song;
                }
            }
        }
    }
    
    /// <summary>
    /// Finds the first culture-aware, case-insensitive occurrence of the token and returns 0 for a
    /// null or empty value. Example: value "Love Song", token "love", weight 3 gives 3*4=12,
    /// doubled to 24 because the match is at index 0. An exact value "Love" gives 48.
    /// </summary>
    private static int CalculateScore(string value, string token, int scoreMultiplier)
    {
        var score = 0;
        if (!string.IsNullOrEmpty(value))
        {
            var matchIndex = value.IndexOf(token, StringComparison.CurrentCultureIgnoreCase);
            if (matchIndex >= 0)
            {
                score = scoreMultiplier * token.Length;
                if (matchIndex == 0)
                {
                    // either the value is exactly search term (full emphasis) or starts with the token (full emphasis only if token is a complete word)
                    score *= value.Length == token.Length ? 4 : 2;
                }
            }
        }

        return score;
    }
    
    private class ScoreComparer<TKey> : IComparer<TKey> where TKey : IComparable
    {
        public static readonly ScoreComparer<TKey> Instance = new();

        // reversed comparision
        public int Compare(TKey x, TKey y)
        {
            // Example: Compare(5, 3) gets 1 from CompareTo and returns -1, so 5 sorts before 3.
            int result = x.CompareTo(y);

            // Handle equality as beeing greater to allow duplicate keys (scores) in the list
            if (result == 0)
            {
                // Equal scores never return 0, so SortedList.Add sees no duplicate key.
                result = 1;
            }

            return -result;
        }
    }
}
