// Stand-in for the servers' data: reads the catalog, charts, accounts and drive folders of the data folder.
using System.Buffers.Text;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.StaticFiles;

namespace Backend;

public record Track(long Id, string Title, string Artist, string Album, string Genre, int Duration, long Plays, string Published, string Description, string File);

public record Playlist(long Id, string Title, string Description, long[] Tracks, string? Owner, bool Private);

public record Podcast(long Id, string Name, string Artist, string Genre, string Feed);

public record Catalog(Track[] Tracks, Playlist[] Playlists, Podcast[] Podcasts)
{
	public Track? Track(string id) => this.Tracks.FirstOrDefault(t => t.Id.ToString() == id);

	public Playlist? Playlist(string id) => this.Playlists.FirstOrDefault(p => p.Id.ToString() == id);

	public IEnumerable<Track> Search(string q) => this.Tracks.Where(t => Data.Matches(q, t.Title, t.Artist, t.Album));

	public IEnumerable<Playlist> SearchPlaylists(string q) => this.Playlists.Where(p => !p.Private && Data.Matches(q, p.Title, p.Description));

	public IEnumerable<Track> TracksOf(Playlist p) => p.Tracks.Select(id => this.Track(id.ToString())!);
}

public record Category(string Id, string Name, long[] Playlists);

public record News(string Title, string Description, string InfoUrl, string Image);

public record Charts(Dictionary<string, long[]> Billboard, Dictionary<string, long[]> Jamendo, Dictionary<string, long[]> ItunesSongs, Dictionary<string, long[]> ItunesPodcasts, Category[] Cloud, long Recommended, News[] News);

public record User(string Name, string DisplayName, string Email, string[] Providers);

public record Accounts(User[] Users, string[] YouTubeKeys, string[] JamendoClientIds);

public record DriveFile(string Name, string Path)
{
	public string Mime => Data.Mime(this.Name);
}

public class Data(string dir, string store)
{
	public const string MediaUrl = "https://media.example/";
	public const string FeedsUrl = "https://feeds.example/";
	static readonly JsonSerializerOptions ReadOptions = new() { PropertyNameCaseInsensitive = true };

	public string Dir => dir;
	public string Store => store;
	public Catalog Catalog => this.Load<Catalog>("catalog.json");
	public Charts Charts => this.Load<Charts>("charts.json");
	public Accounts Accounts => this.Load<Accounts>("accounts.json");
	public DateTime Modified => new[] { "catalog.json", "charts.json" }.Max(f => File.GetLastWriteTimeUtc(Path.Combine(dir, f)));

	static readonly FileExtensionContentTypeProvider ContentTypes = new();

	public static string Mime(string file) => ContentTypes.TryGetContentType(file, out var m) ? m : "application/octet-stream";

	T Load<T>(string file) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dir, file)), ReadOptions)!;

	/// <summary>Every word of the query appears in one of the fields, ignoring case; an empty query matches nothing.</summary>
	public static bool Matches(string q, params string?[] fields)
	{
		var words = q.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		var text = string.Join(' ', fields);
		return words.Length > 0 && words.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>Episode count and latest publication date of a podcast, read from its feed file.</summary>
	public (int Count, string Released) FeedInfo(Podcast p)
	{
		var items = XDocument.Load(this.FeedFile(p.Feed)).Descendants("item").ToList();
		var dates = items.Select(i => DateTimeOffset.Parse((string?)i.Element("pubDate") ?? "2000-01-01")).ToList();
		return (items.Count, dates.Count == 0 ? "" : dates.Max().UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ"));
	}

	/// <summary>A feed file: the copy written to the store where there is one, else the data's.</summary>
	public string FeedFile(string file) => File.Exists(Path.Combine(store, "feeds", file)) ? Path.Combine(store, "feeds", file) : Path.Combine(dir, "feeds", file);

	/// <summary>The account's drive: its folder in the data joined with its folder in the store, less the files deleted through the API.</summary>
	public List<DriveFile> Drive(string account) => this.DriveFolders(account)
		.SelectMany(d => Directory.Exists(d) ? Directory.GetFiles(d) : [])
		.Select(f => new DriveFile(Path.GetFileName(f), f))
		.Where(f => !File.Exists(this.Tombstone(account, f.Name)))
		.ToList();

	public bool DriveExists(string account) => this.DriveFolders(account).Any(Directory.Exists);

	/// <summary>A delta link, page token or cursor: the names of the drive's files when it was given.</summary>
	public string DriveToken(string account) => "t" + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(string.Join('/', this.Drive(account).Select(f => f.Name))));

	/// <summary>The files added to the drive and the names removed from it since the token was given.</summary>
	public (List<DriveFile> Added, List<string> Removed) DriveChanges(string account, string token)
	{
		var known = Encoding.UTF8.GetString(Base64Url.DecodeFromChars(token.AsSpan(1))).Split('/', StringSplitOptions.RemoveEmptyEntries);
		var files = this.Drive(account);
		return (files.Where(f => !known.Contains(f.Name)).ToList(), known.Where(n => files.All(f => f.Name != n)).ToList());
	}

	public bool DeleteFromDrive(string account, string name)
	{
		if (!this.Drive(account).Any(f => f.Name == name))
			return false;
		var t = this.Tombstone(account, name);
		Directory.CreateDirectory(Path.GetDirectoryName(t)!);
		File.WriteAllText(t, string.Empty);
		return true;
	}

	public string[] DriveFolders(string account) => [Path.Combine(dir, "drives", account), Path.Combine(store, "drives", account)];

	string Tombstone(string account, string name) => Path.Combine(store, "drives-deleted", account, name);

	/// <summary>Title, artist and album from the file's ID3v1 tag, empty where it has none.</summary>
	public static (string Title, string Artist, string Album) Tags(string path)
	{
		var b = File.ReadAllBytes(path);
		if (b.Length < 128 || Encoding.Latin1.GetString(b, b.Length - 128, 3) != "TAG")
			return ("", "", "");
		string S(int o) => Encoding.Latin1.GetString(b, b.Length - 128 + o, 30).TrimEnd('\0', ' ');
		return (S(3), S(33), S(63));
	}
}
