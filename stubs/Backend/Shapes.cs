// Stand-in for the servers' answers: the JSON and XML shapes that the app's parsing code reads, built from catalog entries.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Backend;

public static class Shapes
{
	const string Cover = Data.MediaUrl + "cover.png";

	static bool Has(string part, string name) => part.Split(',').Contains(name);

	public static string VideoId(Track t) => "yt" + t.Id;

	public static string StreamUrl(Track t) => $"https://cf-media.sndcdn.com/{t.Id}.128.mp3?expires={DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds()}";

	// YouTube Data API v3

	static object Thumbnails => new { @default = new { url = Cover }, medium = new { url = Cover }, high = new { url = Cover } };

	static object Snippet(Track t) => new { publishedAt = t.Published, title = t.Title, description = t.Description, thumbnails = Thumbnails, channelTitle = t.Artist };

	public static object VideoSearchResult(Track t) => new { kind = "youtube#searchResult", id = new { kind = "youtube#video", videoId = VideoId(t) }, snippet = Snippet(t) };

	public static object Video(Track t, string part) => new
	{
		kind = "youtube#video",
		id = VideoId(t),
		snippet = Has(part, "snippet") ? Snippet(t) : null,
		contentDetails = Has(part, "contentDetails") ? new { duration = XmlConvert.ToString(TimeSpan.FromSeconds(t.Duration)) } : null,
		statistics = Has(part, "statistics") ? new { viewCount = t.Plays.ToString() } : null,
	};

	static object PlaylistSnippet(Playlist p, Catalog c) => new { title = p.Title, description = p.Description, thumbnails = Thumbnails, channelTitle = p.Owner ?? c.TracksOf(p).FirstOrDefault()?.Artist };

	public static object PlaylistSearchResult(Playlist p, Catalog c) => new { kind = "youtube#searchResult", id = new { kind = "youtube#playlist", playlistId = "PL" + p.Id }, snippet = PlaylistSnippet(p, c) };

	public static object YouTubePlaylist(Playlist p, Catalog c, string part) => new
	{
		kind = "youtube#playlist",
		etag = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(p)))[..16],
		id = "PL" + p.Id,
		snippet = Has(part, "snippet") ? PlaylistSnippet(p, c) : null,
		contentDetails = Has(part, "contentDetails") ? new { itemCount = p.Tracks.Length } : null,
		status = Has(part, "status") ? new { privacyStatus = p.Private ? "private" : "public" } : null,
	};

	public static object PlaylistItems(Playlist p, Catalog c, string pageToken, int max)
	{
		// Page tokens here are plain track offsets, unlike YouTube's opaque tokens: an unreadable
		// or missing token parses as 0 and gives the first page, and with token "20" and max 10
		// the page holds positions 20 to 29, with "30" as the next token while tracks remain.
		int.TryParse(pageToken, out var from);
		var items = c.TracksOf(p).Skip(from).Take(max).Select((t, i) => new
		{
			kind = "youtube#playlistItem",
			snippet = new { title = t.Title, channelTitle = t.Artist, position = from + i, resourceId = new { kind = "youtube#video", videoId = VideoId(t) } },
		});
		return new { nextPageToken = from + max < p.Tracks.Length ? (from + max).ToString() : null, pageInfo = new { totalResults = p.Tracks.Length, resultsPerPage = max }, items };
	}

	// SoundCloud api-v2

	static string Slug(string s) => Regex.Replace(s.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');

	public static object SoundCloudTrack(Track t) => new
	{
		kind = "track",
		id = t.Id,
		title = t.Title,
		description = t.Description,
		duration = t.Duration * 1000,
		playback_count = t.Plays,
		permalink_url = $"https://soundcloud.com/{Slug(t.Artist)}/{Slug(t.Title)}",
		artwork_url = Cover,
		user = new { username = t.Artist, avatar_url = Cover },
		media = new { transcodings = new[] { new { url = $"https://api-v2.soundcloud.com/media/soundcloud:tracks:{t.Id}/stream/progressive", format = new { protocol = "progressive", mime_type = "audio/mpeg" } } } },
	};

	public static object SoundCloudPlaylist(Playlist p, Catalog c)
	{
		var tracks = c.TracksOf(p).ToList();
		return new { kind = "playlist", id = p.Id, title = p.Title, description = p.Description, track_count = tracks.Count, artwork_url = Cover, user = new { username = p.Owner ?? tracks.FirstOrDefault()?.Artist, avatar_url = Cover }, tracks = tracks.Select(SoundCloudTrack) };
	}

	// Jamendo v3.0

	public static object JamendoResult(IEnumerable<Track> tracks, bool stats)
	{
		var results = tracks.Select(t => new
		{
			id = t.Id.ToString(),
			name = t.Title,
			duration = t.Duration,
			artist_name = t.Artist,
			album_name = t.Album,
			shorturl = $"https://jamen.do/t/{t.Id}",
			image = Cover,
			audio = $"https://mp3d.jamendo.com/download/track/{t.Id}/mp32/",
			stats = stats ? new { rate_listened_total = t.Plays } : null,
		}).ToList();
		// The headers here always report success with code 0 and no error message, whatever was
		// asked, while the Jamendo API itself reports failures in these fields.
		return new { headers = new { status = "success", code = 0, error_message = "", warnings = "", results_count = results.Count }, results };
	}

	// iTunes search and RSS charts

	public static object ItunesPodcast(Podcast p, Data d)
	{
		var (count, released) = d.FeedInfo(p);
		return new { wrapperType = "track", kind = "podcast", collectionId = p.Id, trackId = p.Id, artistName = p.Artist, collectionName = p.Name, trackName = p.Name, feedUrl = Data.FeedsUrl + p.Feed, artworkUrl100 = Cover, artworkUrl600 = Cover, releaseDate = released, primaryGenreName = p.Genre, trackCount = count };
	}

	public static object ChartEntry(long id, string name, string artist, string released, string category) => new Dictionary<string, object>
	{
		["im:name"] = new { label = name },
		["im:image"] = new[] { "55", "60", "170" }.Select(h => new { label = Cover, attributes = new { height = h } }),
		["im:artist"] = new { label = artist },
		["id"] = new { label = $"https://itunes.apple.com/id{id}", attributes = new Dictionary<string, string> { ["im:id"] = id.ToString() } },
		["im:releaseDate"] = new { label = released },
		["category"] = new { attributes = new { label = category } },
	};

	// Google suggestions (client=youtube), also the answer of the app's autocomplete function

	public static string Suggestions(Catalog c, string q)
	{
		var found = c.Tracks.SelectMany(t => new[] { t.Title, t.Artist }).Concat(c.Playlists.Where(p => !p.Private).Select(p => p.Title))
			.Where(s => Data.Matches(q, s)).Distinct(StringComparer.OrdinalIgnoreCase).Take(10);
		return $"window.google.ac.h([{JsonSerializer.Serialize(q)},[{string.Join(',', found.Select(s => $"[{JsonSerializer.Serialize(s)},0]"))}],{{\"k\":1}}])";
	}

	// Blobs of the app's store: XML as XmlSerializer writes the app's classes, JSON for Jamendo charts; gzip-compressed

	public static byte[] Gzip(string text)
	{
		using var ms = new MemoryStream();
		using (var gz = new GZipStream(ms, CompressionLevel.Optimal))
			gz.Write(Encoding.UTF8.GetBytes(text));
		return ms.ToArray();
	}

	static XElement E(string name, params object?[] content) => new(name, content);

	public static XElement BillboardChart(string id, long[] ids, Catalog c) =>
		E("BillboardChartItem", E("ChartId", id), E("BillboardSongs", ids.Select(n => c.Track(n.ToString())!).Select((t, i) => E("BillboardSongItem", E("Rank", i + 1), E("Name", t.Title), E("Artist", t.Artist), E("CoverArtUri", Cover)))));

	public static XElement BackdropImages(News[] news) =>
		E("ArrayOfBackdropImageItem", news.Select(n => E("BackdropImageItem", E("Title", n.Title), E("Description", n.Description), E("InfoUrl", n.InfoUrl), E("ImageUrl", Data.MediaUrl + n.Image))));

	public static string CloudPlaylistBlobName(Playlist p) => "cloudplaylist-" + p.Id;

	public static XElement CloudCategory(Category k, Catalog c) =>
		E("CloudCategory", E("BlobName", k.Id), E("Name", k.Name), E("Playlists", k.Playlists.Select(id => CloudPlaylist(c.Playlist(id.ToString())!, c, false))));

	public static XElement CloudPlaylist(Playlist p, Catalog c, bool songs)
	{
		var tracks = c.TracksOf(p).ToList();
		return E("CloudPlaylist", E("BlobName", CloudPlaylistBlobName(p)), E("Name", p.Title), E("Description", p.Description),
			E("SongExample", tracks.FirstOrDefault() is { } f ? f.Artist + " - " + f.Title : ""), E("SongCount", tracks.Count), E("ImageUrl", Cover), E("OriginalImageUrl", Cover),
			songs ? E("YouTubeSongs", tracks.Select(t => E("YouTubeSong",
				E("id", E("kind", "youtube#video"), E("videoId", VideoId(t))),
				E("snippet", E("publishedAt", t.Published), E("title", t.Title), E("thumbnails", E("default", E("url", Cover)), E("medium", E("url", Cover)), E("high", E("url", Cover))), E("channelTitle", t.Artist)),
				E("contentDetails", E("duration", XmlConvert.ToString(TimeSpan.FromSeconds(t.Duration)))),
				E("statistics", E("viewCount", t.Plays))))) : null,
			songs ? E("SoundCloudSongs", tracks.Select(t => E("SoundCloudSong", E("id", t.Id), E("user", E("avatar_url", Cover), E("username", t.Artist)), E("title", t.Title),
				E("permalink_url", $"https://soundcloud.com/{Slug(t.Artist)}/{Slug(t.Title)}"), E("artwork_url", Cover), E("duration", t.Duration * 1000), E("playback_count", t.Plays)))) : null);
	}
}
