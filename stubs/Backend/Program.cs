// Stand-in for the servers that the app calls: its own web functions and blob store, and the public endpoints its code names.
// Requests arrive as /<original host>/<path>?<query> (the device network's rewriting); each answer is built from the data folder.
// Options: --data <folder> (default: data beside the program), --store <folder> for what is uploaded and feeds that override the data's (default: under the temp folder).
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Net.Http.Headers;

namespace Backend;

public static class Program
{
	static readonly JsonSerializerOptions WriteOptions = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public static void Main(string[] args) => Build(args).Run();

	public static WebApplication Build(string[] args)
	{
		var builder = WebApplication.CreateBuilder(args);
		builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
		var app = builder.Build();
		var d = new Data(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"), app.Configuration["store"] ?? Path.Combine(Path.GetTempPath(), "music-backend-store"));
		MapFunctions(app, d);
		MapPublicApis(app, d);
		MapAccounts(app, d);
		MapDrives(app, d);
		MapFiles(app, d);
		return app;
	}

	static string Q(HttpContext c, string key) => c.Request.Query[key].ToString();

	static int Max(HttpContext c, string key, int fallback) => int.TryParse(Q(c, key), out var n) ? n : fallback;

	static IResult J(object o, DateTime? modified = null) => Results.Bytes(JsonSerializer.SerializeToUtf8Bytes(o, WriteOptions), "application/json; charset=utf-8", lastModified: modified);

	static IResult Error(int status, string message) => Results.Json(new { error = new { code = status, message } }, WriteOptions, statusCode: status);

	static IResult Media(string path) => Results.File(path, Data.Mime(path), enableRangeProcessing: true);

	/// <summary>The app's web functions: https://&lt;functions host&gt;/api/&lt;name&gt;?q=&lt;query&gt;&amp;q2=&lt;second query&gt;, as AzureHelper calls them.</summary>
	static void MapFunctions(WebApplication app, Data d) => app.MapGet("/{host}/api/{name}", (HttpContext c, string name) =>
	{
		var q = Q(c, "q");
		var q2 = Q(c, "q2");
		var cat = d.Catalog;
		var track = cat.Track(q);
		var playlist = cat.Playlist(q.StartsWith("PL") ? q[2..] : q);
		return name switch
		{
			"youtubesearch" => J(new { kind = "youtube#searchListResponse", items = cat.Search(q).Take(50).Select(Shapes.VideoSearchResult) }),
			"youtubesearchplaylist" => J(new { kind = "youtube#searchListResponse", items = cat.SearchPlaylists(q).Take(50).Select(x => Shapes.PlaylistSearchResult(x, cat)) }),
			"youtubedetail" => J(new { kind = "youtube#videoListResponse", items = Videos(cat, q).Select(t => Shapes.Video(t, "snippet,contentDetails,statistics")) }),
			"youtubeplaylist" => J(new { kind = "youtube#playlistListResponse", items = YouTubePlaylists(cat, q).Select(x => Shapes.YouTubePlaylist(x, cat, "snippet,contentDetails")) }),
			"youtubeplaylistitems" => playlist == null ? Results.NotFound() : J(Shapes.PlaylistItems(playlist, cat, q2, 50)),
			"soundcloudsearch" => J(cat.Search(q).Take(50).Select(Shapes.SoundCloudTrack)),
			"soundcloudplaylistsearch" => J(cat.SearchPlaylists(q).Take(50).Select(x => Shapes.SoundCloudPlaylist(x, cat))),
			"soundclouddetail" => track == null ? Results.NotFound() : J(Shapes.SoundCloudTrack(track)),
			"soundcloudplaylist" => playlist == null ? Results.NotFound() : J(Shapes.SoundCloudPlaylist(playlist, cat)),
			"soundcloudstream" or "soundclouddownload" => track == null ? Results.NotFound() : Results.Text(Shapes.StreamUrl(track)),
			"jamendokeys" => Results.Text(string.Join(';', d.Accounts.JamendoClientIds)),
			"autocomplete" => Results.Text(Shapes.Suggestions(cat, q), "text/javascript; charset=utf-8"),
			"appconfig" => Results.File(Path.Combine(d.Dir, "appconfig.json"), "application/json"),
			"keyupload" => d.Accounts.YouTubeKeys.Contains(q) ? Results.Ok() : Error(400, "API key not valid"),
			"coverart" => cat.Tracks.FirstOrDefault(t => t.Title.Equals(q, StringComparison.OrdinalIgnoreCase) && t.Artist.Equals(q2, StringComparison.OrdinalIgnoreCase)) is { } t ? Results.Text(Data.MediaUrl + "cover.png") : Results.NotFound(),
			_ => Results.NotFound(),
		};
	});

	static IEnumerable<Track> Videos(Catalog c, string ids) => ids.Split(',').Where(i => i.StartsWith("yt")).Select(i => c.Track(i[2..])).OfType<Track>();

	static IEnumerable<Playlist> YouTubePlaylists(Catalog c, string ids) => ids.Split(',').Where(i => i.StartsWith("PL")).Select(i => c.Playlist(i[2..])).OfType<Playlist>();

	static void MapPublicApis(WebApplication app, Data d)
	{
		// YouTube Data API v3: a key of the data, or an access token of an account.
		bool Allowed(HttpContext c) => d.Accounts.YouTubeKeys.Contains(Q(c, "key")) || Account(c, d) != null;
		app.MapGet("/www.googleapis.com/youtube/v3/search", (HttpContext c) =>
		{
			if (!Allowed(c))
				return Error(400, "API key not valid");
			var cat = d.Catalog;
			var max = Max(c, "maxResults", 5);
			// Only the first maxResults matches are sent, with no nextPageToken, and pageToken is
			// ignored; the YouTube Data API pages through all results.
			return Q(c, "type") == "playlist"
				? J(new { kind = "youtube#searchListResponse", items = cat.SearchPlaylists(Q(c, "q")).Take(max).Select(p => Shapes.PlaylistSearchResult(p, cat)) })
				: J(new { kind = "youtube#searchListResponse", items = cat.Search(Q(c, "q")).Take(max).Select(Shapes.VideoSearchResult) });
		});
		app.MapGet("/www.googleapis.com/youtube/v3/videos", (HttpContext c) => Allowed(c)
			? J(new { kind = "youtube#videoListResponse", items = Videos(d.Catalog, Q(c, "id")).Select(t => Shapes.Video(t, Q(c, "part"))) })
			: Error(400, "API key not valid"));
		app.MapGet("/www.googleapis.com/youtube/v3/playlists", (HttpContext c) =>
		{
			if (!Allowed(c))
				return Error(400, "API key not valid");
			var cat = d.Catalog;
			var account = Account(c, d);
			var found = Q(c, "mine") == "true"
				? (account == null ? null : cat.Playlists.Where(p => p.Owner == account.Name).Take(Max(c, "maxResults", 5)))
				: YouTubePlaylists(cat, Q(c, "id"));
			return found == null ? Error(401, "Login required") : J(new { kind = "youtube#playlistListResponse", items = found.Select(p => Shapes.YouTubePlaylist(p, cat, Q(c, "part"))) });
		});
		app.MapGet("/www.googleapis.com/youtube/v3/playlistItems", (HttpContext c) =>
		{
			var id = Q(c, "playlistId");
			var cat = d.Catalog;
			var p = id.StartsWith("PL") ? cat.Playlist(id[2..]) : null;
			return !Allowed(c) ? Error(400, "API key not valid") : p == null ? Error(404, "playlistNotFound") : J(Shapes.PlaylistItems(p, cat, Q(c, "pageToken"), Max(c, "maxResults", 5)));
		});

		// SoundCloud api-v2
		app.MapGet("/api-v2.soundcloud.com/search/tracks", (HttpContext c) =>
		{
			var found = d.Catalog.Search(Q(c, "q")).ToList();
			// offset is ignored and no next_href is given, so only the first page can be read,
			// unlike SoundCloud's api-v2.
			return J(new { collection = found.Take(Max(c, "limit", 10)).Select(Shapes.SoundCloudTrack), total_results = found.Count });
		});
		app.MapGet("/api-v2.soundcloud.com/search/playlists", (HttpContext c) =>
		{
			var cat = d.Catalog;
			var found = cat.SearchPlaylists(Q(c, "q")).ToList();
			return J(new { collection = found.Take(Max(c, "limit", 10)).Select(p => Shapes.SoundCloudPlaylist(p, cat)), total_results = found.Count });
		});
		app.MapGet("/api-v2.soundcloud.com/tracks/{id}", (string id) => d.Catalog.Track(id) is { } t ? J(Shapes.SoundCloudTrack(t)) : Results.NotFound());
		app.MapGet("/api-v2.soundcloud.com/playlists/{id}", (string id) => d.Catalog is var cat && cat.Playlist(id) is { } p ? J(Shapes.SoundCloudPlaylist(p, cat)) : Results.NotFound());
		app.MapGet("/api-v2.soundcloud.com/media/soundcloud:tracks:{id}/stream/progressive", (string id) => d.Catalog.Track(id) is { } t ? J(new { url = Shapes.StreamUrl(t) }) : Results.NotFound());

		// Jamendo v3.0: by id, or by name search
		app.MapGet("/api.jamendo.com/v3.0/tracks", (HttpContext c) =>
		{
			var cat = d.Catalog;
			// client_id is not checked, unlike Jamendo v3.0, which rejects requests without a
			// valid one.
			var found = Q(c, "id") is { Length: > 0 } id ? cat.Tracks.Where(t => t.Id.ToString() == id) : cat.Search(Q(c, "namesearch"));
			return J(Shapes.JamendoResult(found.Take(Max(c, "limit", 10)), Q(c, "include").Contains("stats")));
		});

		// iTunes podcast search and RSS charts, in the order the data gives
		app.MapGet("/itunes.apple.com/search", (HttpContext c) =>
		{
			var found = d.Catalog.Podcasts.Where(p => Data.Matches(Q(c, "term"), p.Name, p.Artist)).Take(Max(c, "limit", 50)).Select(p => Shapes.ItunesPodcast(p, d)).ToList();
			return J(new { resultCount = found.Count, results = found });
		});
		// The country segment is ignored: every storefront gets the same chart, where iTunes
		// charts differ by country.
		app.MapGet("/itunes.apple.com/{country}/rss/topsongs/limit={limit}/genre={genre}/json", (string genre, int limit) =>
		{
			var cat = d.Catalog;
			return d.Charts.ItunesSongs.TryGetValue(genre, out var ids)
				? J(new { feed = new { title = new { label = "iTunes Store: Top Songs" }, entry = ids.Take(limit).Select(id => cat.Track(id.ToString())!).Select(t => Shapes.ChartEntry(t.Id, t.Title, t.Artist, t.Published, t.Genre)) } }, d.Modified)
				: Results.NotFound();
		});
		app.MapGet("/itunes.apple.com/{country}/rss/toppodcasts/limit={limit}/genre={genre}/json", (string genre, int limit) =>
		{
			var cat = d.Catalog;
			return d.Charts.ItunesPodcasts.TryGetValue(genre, out var ids)
				? J(new { feed = new { title = new { label = "iTunes Store: Top Podcasts" }, entry = ids.Take(limit).Select(id => cat.Podcasts.First(p => p.Id == id)).Select(p => Shapes.ChartEntry(p.Id, p.Name, p.Artist, d.FeedInfo(p).Released, p.Genre)) } }, d.Modified)
				: Results.NotFound();
		});

		app.MapGet("/suggestqueries.google.com/complete/search", (HttpContext c) => Results.Text(Shapes.Suggestions(d.Catalog, Q(c, "q")), "text/javascript; charset=utf-8"));
	}

	/// <summary>The signed-in account of a request: its bearer token (header, or access_token / authorization in the query).</summary>
	static User? Account(HttpContext c, Data d)
	{
		var token = c.Request.Headers.Authorization.ToString();
		if (token == "")
			token = Q(c, "authorization");
		token = token == "" ? Q(c, "access_token") : token.Split(' ').Last();
		// A token of the form at.<account name> signs in as that account with no signature or
		// expiry check, where the real providers issue opaque tokens that expire.
		return token.StartsWith("at.") ? d.Accounts.Users.FirstOrDefault(u => u.Name == token[3..]) : null;
	}

	/// <summary>OAuth: the sign-in page grants the data's account for the provider; codes and tokens name that account.</summary>
	static void MapAccounts(WebApplication app, Data d)
	{
		IResult Authorize(HttpContext c, string provider)
		{
			var user = d.Accounts.Users.FirstOrDefault(u => u.Providers.Contains(provider));
			// No sign-in page is shown: the first account listing the provider is granted at once,
			// and with none the redirect carries error=access_denied.
			var grant = user == null ? "error=access_denied" : "code=" + Uri.EscapeDataString("code." + user.Name);
			return Results.Redirect($"{Q(c, "redirect_uri")}?{grant}&state={Uri.EscapeDataString(Q(c, "state"))}");
		}

		async Task<IResult> Token(HttpContext c)
		{
			var form = await c.Request.ReadFormAsync();
			var (grant, prefix) = form["grant_type"] == "refresh_token" ? (form["refresh_token"].ToString(), "rt.") : (form["code"].ToString(), "code.");
			var user = grant.StartsWith(prefix) ? d.Accounts.Users.FirstOrDefault(u => u.Name == grant[prefix.Length..]) : null;
			return user == null
				? Results.Json(new { error = "invalid_grant" }, statusCode: 400)
				: J(new { access_token = "at." + user.Name, token_type = "Bearer", expires_in = 3600, refresh_token = "rt." + user.Name });
		}

		IResult Me(HttpContext c, Func<User, object> shape) => Account(c, d) is { } u ? J(shape(u)) : Error(401, "Invalid token");

		app.MapGet("/accounts.google.com/o/oauth2/v2/auth", (HttpContext c) => Authorize(c, "google"));
		app.MapGet("/login.microsoftonline.com/common/oauth2/v2.0/authorize", (HttpContext c) => Authorize(c, "microsoft"));
		app.MapGet("/www.dropbox.com/oauth2/authorize", (HttpContext c) => Authorize(c, "dropbox"));
		// The app's web page that Dropbox redirects to hands the code on to the app's own scheme.
		app.MapGet("/bralabex.example/auth", (HttpContext c) => Results.Redirect("info.bralabex.20863://auth" + c.Request.QueryString));
		app.MapPost("/www.googleapis.com/oauth2/v4/token", (Delegate)Token);
		app.MapPost("/login.microsoftonline.com/common/oauth2/v2.0/token", (Delegate)Token);
		app.MapPost("/www.dropbox.com/oauth2/token", (Delegate)Token);
		app.MapGet("/www.googleapis.com/oauth2/v1/userinfo", (HttpContext c) => Me(c, u => new { id = u.Name, email = u.Email, verified_email = true, name = u.DisplayName }));
		app.MapGet("/graph.microsoft.com/v1.0/me", (HttpContext c) => Me(c, u => new { id = u.Name, displayName = u.DisplayName, userPrincipalName = u.Email, mail = u.Email }));
		app.MapPost("/api.dropboxapi.com/2/users/get_current_account", (HttpContext c) => Me(c, u => new { account_id = "dbid:" + u.Name, name = new { display_name = u.DisplayName }, email = u.Email, email_verified = true }));
	}

	/// <summary>OneDrive, Google Drive and Dropbox over the account's drive folder. A delta link, page token or cursor names the files
	/// listed when it was given: a later delta lists the files added or deleted since.</summary>
	static void MapDrives(WebApplication app, Data d)
	{
		IResult WithAccount(HttpContext c, Func<User, IResult> answer) => Account(c, d) is { } u ? answer(u) : Error(401, "InvalidAuthenticationToken");
		async Task<JsonElement> Body(HttpContext c) => (await JsonDocument.ParseAsync(c.Request.Body)).RootElement;

		object OneDriveItem(DriveFile f)
		{
			var tags = f.Mime.StartsWith("audio/") ? Data.Tags(f.Path) : default;
			return new { id = f.Name, name = f.Name, size = new FileInfo(f.Path).Length, file = new { mimeType = f.Mime }, audio = f.Mime.StartsWith("audio/") ? new { title = tags.Title, artist = tags.Artist, album = tags.Album } : null };
		}
		app.MapGet("/graph.microsoft.com/v1.0/me/drive/special/music/delta", (HttpContext c) => WithAccount(c, u =>
		{
			if (!d.DriveExists(u.Name))
				return Error(404, "itemNotFound");
			// With no token every file is listed, with one only the changes; the token itself
			// carries the file names, and no @odata.nextLink paging is done as OneDrive may.
			var (added, removed) = Q(c, "token") is { Length: > 0 } token ? d.DriveChanges(u.Name, token) : (d.Drive(u.Name), []);
			var value = added.Select(OneDriveItem).Concat(removed.Select(n => new { id = n, name = n, deleted = new { state = "deleted" } }));
			return J(new Dictionary<string, object> { ["value"] = value, ["@odata.deltaLink"] = "https://graph.microsoft.com/v1.0/me/drive/special/music/delta?token=" + d.DriveToken(u.Name) });
		}));
		app.MapGet("/graph.microsoft.com/v1.0/me/drive/special/music", (HttpContext c) => WithAccount(c, u =>
		{
			Directory.CreateDirectory(d.DriveFolders(u.Name)[1]);
			return J(new { id = "music", name = "Music", folder = new { childCount = d.Drive(u.Name).Count }, specialFolder = new { name = "music" } });
		}));
		app.MapGet("/graph.microsoft.com/v1.0/me/drive/items/{id}/content", (HttpContext c, string id) => WithAccount(c, u =>
			d.Drive(u.Name).Any(f => f.Name == id) ? Results.Redirect($"{Data.MediaUrl}drives/{u.Name}/{Uri.EscapeDataString(id)}") : Error(404, "itemNotFound")));
		app.MapDelete("/graph.microsoft.com/v1.0/me/drive/items/{id}", (HttpContext c, string id) => WithAccount(c, u => d.DeleteFromDrive(u.Name, id) ? Results.NoContent() : Error(404, "itemNotFound")));

		app.MapGet("/www.googleapis.com/drive/v3/files", (HttpContext c) => WithAccount(c, u =>
		{
			// Only a mimeType contains '…' clause of q is used; other clauses are ignored, and
			// with none the empty capture matches every file, unlike Drive's query language.
			var mime = Regex.Match(Q(c, "q"), "mimeType contains '([^']*)'").Groups[1].Value;
			return J(new { kind = "drive#fileList", files = d.Drive(u.Name).Where(f => f.Mime.Contains(mime)).Select(f => new { kind = "drive#file", id = f.Name, name = f.Name, mimeType = f.Mime }) });
		}));
		// The content is sent whether or not alt=media is asked; Drive v3 gives the file's
		// metadata without it.
		app.MapGet("/www.googleapis.com/drive/v3/files/{id}", (HttpContext c, string id) => WithAccount(c, u =>
			d.Drive(u.Name).FirstOrDefault(f => f.Name == id) is { } f ? Media(f.Path) : Error(404, "File not found")));
		app.MapDelete("/www.googleapis.com/drive/v2/files/{id}", (HttpContext c, string id) => WithAccount(c, u => d.DeleteFromDrive(u.Name, id) ? Results.NoContent() : Error(404, "File not found")));
		app.MapGet("/www.googleapis.com/drive/v3/changes/startPageToken", (HttpContext c) => WithAccount(c, u => J(new { kind = "drive#startPageToken", startPageToken = d.DriveToken(u.Name) })));
		app.MapGet("/www.googleapis.com/drive/v3/changes", (HttpContext c) => WithAccount(c, u =>
		{
			var (added, removed) = d.DriveChanges(u.Name, Q(c, "pageToken"));
			var changes = added.Select(f => new { kind = "drive#change", id = f.Name, name = f.Name, removed = false }).Concat(removed.Select(n => new { kind = "drive#change", id = n, name = n, removed = true }));
			return J(new { kind = "drive#changeList", newStartPageToken = d.DriveToken(u.Name), changes });
		}));

		object DropboxFile(DriveFile f) => new Dictionary<string, object> { [".tag"] = "file", ["name"] = f.Name, ["id"] = "id:" + f.Name, ["path_display"] = "/" + f.Name, ["path_lower"] = "/" + f.Name.ToLowerInvariant(), ["size"] = new FileInfo(f.Path).Length };
		DriveFile? DropboxPath(User u, string path) => d.Drive(u.Name).FirstOrDefault(f => "id:" + f.Name == path || "/" + f.Name == path);
		// Matches on the file name only and never pages (has_more is false), where Dropbox's
		// search_v2 can return more pages with a cursor.
		app.MapPost("/api.dropboxapi.com/2/files/search_v2", async (HttpContext c) =>
		{
			var query = (await Body(c)).GetProperty("query").GetString()!;
			return WithAccount(c, u => J(new
			{
				matches = d.Drive(u.Name).Where(f => f.Name.Contains(query, StringComparison.OrdinalIgnoreCase))
					.Select(f => new { match_type = new Dictionary<string, string> { [".tag"] = "filename" }, metadata = new Dictionary<string, object> { [".tag"] = "metadata", ["metadata"] = DropboxFile(f) } }),
				has_more = false,
			}));
		});
		app.MapPost("/api.dropboxapi.com/2/files/list_folder/get_latest_cursor", (HttpContext c) => WithAccount(c, u => J(new { cursor = d.DriveToken(u.Name) })));
		app.MapPost("/api.dropboxapi.com/2/files/list_folder/continue", async (HttpContext c) =>
		{
			var cursor = (await Body(c)).GetProperty("cursor").GetString()!;
			return WithAccount(c, u =>
			{
				var (added, removed) = d.DriveChanges(u.Name, cursor);
				var entries = added.Select(DropboxFile).Concat(removed.Select(n => new Dictionary<string, object> { [".tag"] = "deleted", ["name"] = n, ["path_display"] = "/" + n }));
				return J(new { entries, cursor = d.DriveToken(u.Name), has_more = false });
			});
		});
		app.MapPost("/api.dropboxapi.com/2/files/delete_v2", async (HttpContext c) =>
		{
			var path = (await Body(c)).GetProperty("path").GetString()!;
			return WithAccount(c, u => DropboxPath(u, path) is { } f && d.DeleteFromDrive(u.Name, f.Name)
				? J(new { metadata = DropboxFile(f) })
				: Results.Json(new { error_summary = "path_lookup/not_found/" }, statusCode: 409));
		});
		app.MapGet("/content.dropboxapi.com/2/files/download", (HttpContext c) => WithAccount(c, u =>
			DropboxPath(u, JsonDocument.Parse(Q(c, "arg")).RootElement.GetProperty("path").GetString()!) is { } f ? Media(f.Path) : Results.Json(new { error_summary = "path/not_found/" }, statusCode: 409)));
	}

	/// <summary>Media and feed files, and the app's blob store (charts and cloud playlists built from the data, uploads kept in the store).</summary>
	static void MapFiles(WebApplication app, Data d)
	{
		string? Existing(string path) => File.Exists(path) ? path : null;
		IResult Track(string id) => d.Catalog.Track(id) is { } t ? Media(Path.Combine(d.Dir, "media", t.File)) : Results.NotFound();

		app.MapGet("/media.example/{file}", (string file) => Existing(Path.Combine(d.Dir, "media", file)) is { } f ? Media(f) : Results.NotFound());
		app.MapGet("/media.example/drives/{account}/{file}", (string account, string file) => d.Drive(account).FirstOrDefault(f => f.Name == file) is { } f ? Media(f.Path) : Results.NotFound());
		app.MapGet("/feeds.example/{file}", (string file) => Existing(d.FeedFile(file)) is { } f ? Results.File(f, "application/rss+xml", lastModified: File.GetLastWriteTimeUtc(f)) : Results.NotFound());
		app.MapGet("/mp3d.jamendo.com/download/track/{id}/mp32", (string id) => Track(id));
		app.MapGet("/cf-media.sndcdn.com/{file}", (string file) => Track(file.Split('.')[0]));
		// The embedded player's page of a video: its player response gives the length.
		app.MapGet("/www.youtube.com/embed/{id}", (string id) => id.StartsWith("yt") && d.Catalog.Track(id[2..]) is { } t
			? Results.Content($"<script>var ytInitialPlayerResponse = {{\"videoDetails\":{{\"videoId\":\"{id}\",\"lengthSeconds\":\"{t.Duration}\"}}}};</script>", "text/html")
			: Results.NotFound());

		// No shared key or SAS token is checked, unlike Azure Blob Storage, and any host and
		// container is accepted.
		app.MapMethods("/{host}/storage/{container}/{**blob}", ["GET", "HEAD", "PUT"], async (HttpContext c, string container, string blob) =>
		{
			var file = Path.Combine(d.Store, "blobs", container, blob);
			if (c.Request.Method == "PUT")
			{
				if (c.Request.Headers.IfMatch.Count > 0 && (!File.Exists(file) || c.Request.Headers.IfMatch.ToString() != ETag(File.ReadAllBytes(file)).ToString()))
					return Results.StatusCode(412);
				Directory.CreateDirectory(Path.GetDirectoryName(file)!);
				await using (var fs = File.Create(file))
					await c.Request.Body.CopyToAsync(fs);
				c.Response.Headers.ETag = ETag(File.ReadAllBytes(file)).ToString();
				return Results.StatusCode(201);
			}
			// A generated blob shadows an uploaded file of the same name, so what was PUT there is
			// not read back, as Azure would.
			var generated = Blob(d, container, blob);
			var bytes = generated ?? (File.Exists(file) ? File.ReadAllBytes(file) : null);
			if (bytes == null)
			{
				c.Response.Headers["x-ms-error-code"] = "BlobNotFound";
				return Results.NotFound();
			}
			return Results.Bytes(bytes, "application/octet-stream", lastModified: generated != null ? d.Modified : File.GetLastWriteTimeUtc(file), entityTag: ETag(bytes));
		});
	}

	/// <summary>
	/// The ETag is the MD5 of the content, so rewriting the same bytes keeps it, whereas Azure
	/// gives every write a new ETag.
	/// </summary>
	static EntityTagHeaderValue ETag(byte[] bytes) => new("\"" + Convert.ToHexString(MD5.HashData(bytes)) + "\"");

	/// <summary>The blobs the app reads from its store that the data makes: Billboard charts and news, Jamendo charts, cloud playlists.</summary>
	static byte[]? Blob(Data d, string container, string blob)
	{
		var charts = d.Charts;
		var cat = d.Catalog;
		var name = blob.EndsWith(".gz") ? blob[..^3] : blob;
		string? text = container switch
		{
			"billboardcharts" when name == "billboard-news" => Shapes.BackdropImages(charts.News).ToString(),
			"billboardcharts" when name.StartsWith("billboard-chart-") && charts.Billboard.TryGetValue(name[16..], out var ids) => Shapes.BillboardChart(name[16..], ids, cat).ToString(),
			"jamendocharts" when name.StartsWith("jamendo-chart-") && charts.Jamendo.TryGetValue(name[14..], out var ids) => JsonSerializer.Serialize(Shapes.JamendoResult(ids.Select(id => cat.Track(id.ToString())!), true), WriteOptions),
			"cloudplaylists" when name == "cloudcategories" => new XElement("CloudCategories", new XElement("Categories", charts.Cloud.Select(k => Shapes.CloudCategory(k, cat)))).ToString(),
			"cloudplaylists" when charts.Cloud.FirstOrDefault(k => k.Id == name) is { } k => Shapes.CloudCategory(k, cat).ToString(),
			"cloudplaylists" when cat.Playlists.FirstOrDefault(p => Shapes.CloudPlaylistBlobName(p) == name) is { } p => Shapes.CloudPlaylist(p, cat, true).ToString(),
			"cloudplaylists" when name == "RecommendedPlaylistBlob" && cat.Playlist(charts.Recommended.ToString()) is { } p => Shapes.CloudPlaylist(p, cat, true).ToString(),
			_ => null,
		};
		return text == null ? null : Shapes.Gzip(text);
	}
}
