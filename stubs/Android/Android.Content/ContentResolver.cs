// Stand-in for Android.Content.ContentResolver: the MediaStore audio table over the device's music folder, and file access by URI.
using System.Security.Cryptography;
using System.Text;
using Android.Database;
using Android.Media;
using Android.StandIn;
using AudioColumns = Android.Provider.MediaStore.Audio.Media.InterfaceConsts;

namespace Android.Content
{
	public class ContentResolver : Java.Lang.Object
	{
		static readonly string[] AudioExtensions = [".mp3", ".m4a", ".aac", ".ogg", ".opus", ".flac", ".wav"];
		static readonly string[] AllAudioColumns = [AudioColumns.Id, AudioColumns.Data, AudioColumns.DisplayName, AudioColumns.Title, AudioColumns.Artist, AudioColumns.Album, AudioColumns.Duration];

		public ContentResolver(Context? context) { }

		/// <summary>The device's music folder: env ANDROID_MUSIC_DIR, else Music in the device's data folder.</summary>
		internal static string MusicDir => System.Environment.GetEnvironmentVariable("ANDROID_MUSIC_DIR") is { Length: > 0 } dir ? dir : Path.Combine(Device.DataDir, "Music");

		static string AudioUriPrefix => Android.Provider.MediaStore.Audio.Media.ExternalContentUri + "/";

		/// <summary>Answers the MediaStore audio table (one row per audio file of the music folder); other URIs have no provider.</summary>
		public ICursor? Query(Android.Net.Uri uri, string[]? projection, string? selection, string[]? selectionArgs, string? sortOrder)
		{
			if (!uri.Equals(Android.Provider.MediaStore.Audio.Media.ExternalContentUri))
			{
				return null;
			}
			var columns = projection ?? AllAudioColumns;
			var cursor = new MatrixCursor(columns);
			foreach (var path in AudioFiles())
			{
				using var stream = File.OpenRead(path);
				var tags = AudioFile.Read(stream, stream.Length);
				cursor.AddRow(columns.Select(column => column switch
				{
					AudioColumns.Id => IdOf(path),
					AudioColumns.Data => path,
					AudioColumns.DisplayName => Path.GetFileName(path),
					AudioColumns.Title => tags.Title ?? Path.GetFileNameWithoutExtension(path),
					AudioColumns.Artist => tags.Artist ?? "<unknown>",
					AudioColumns.Album => tags.Album ?? "<unknown>",
					AudioColumns.Duration => tags.DurationMs,
					_ => (Java.Lang.Object?)null,
				}).ToArray());
			}
			return cursor;
		}

		public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(ExistingPath(uri));

		public Android.Content.Res.AssetFileDescriptor OpenAssetFileDescriptor(Android.Net.Uri uri, string mode) => new(ExistingPath(uri));

		/// <summary>Deletes the file behind a content URI; returns the number of rows deleted.</summary>
		public int Delete(Android.Net.Uri uri, string? where, string[]? selectionArgs)
		{
			if (uri.Scheme != "content" || LocalPath(uri) is not { } path || !File.Exists(path))
			{
				return 0;
			}
			File.Delete(path);
			return 1;
		}

		static string ExistingPath(Android.Net.Uri uri) => LocalPath(uri) is { } path && File.Exists(path)
			? path
			: throw new Java.IO.FileNotFoundException(uri.Scheme == "file" ? $"{uri.Path}: open failed: ENOENT (No such file or directory)" : $"No item at {uri}");

		/// <summary>The file behind a file URI, a MediaStore audio URI or a downloads URI; null if none.</summary>
		internal static string? LocalPath(Android.Net.Uri uri)
		{
			string value = uri.ToString();
			if (uri.Scheme == "file")
			{
				return uri.Path;
			}
			if (value.StartsWith(AudioUriPrefix) && long.TryParse(uri.LastPathSegment, out long id))
			{
				return AudioFiles().FirstOrDefault(path => IdOf(path) == id);
			}
			if (value.StartsWith(Android.App.DownloadManager.ContentUriPrefix) && long.TryParse(uri.LastPathSegment, out id))
			{
				return Android.App.DownloadManager.LocalPath(id);
			}
			return null;
		}

		static IEnumerable<string> AudioFiles() => Directory.Exists(MusicDir)
			? Directory.EnumerateFiles(MusicDir, "*", SearchOption.AllDirectories).Where(f => AudioExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).Order(StringComparer.Ordinal)
			: [];

		/// <summary>A row id that stays the same for a file across queries and restarts.</summary>
		static long IdOf(string path) => BitConverter.ToInt64(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetRelativePath(MusicDir, path)))) & 0x7FFFFFFF;
	}
}
