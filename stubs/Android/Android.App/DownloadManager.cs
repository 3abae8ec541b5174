// Stand-in for Android.App.DownloadManager: the system service fetches each request over the device network into its destination file.
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Database;
using Android.StandIn;

namespace Android.App
{
	public enum DownloadStatus
	{
		Pending = 1,
		Running = 2,
		Paused = 4,
		Successful = 8,
		Failed = 16,
	}

	public enum DownloadError
	{
		Unknown = 1000,
		FileError = 1001,
		UnhandledHttpCode = 1002,
		HttpDataError = 1004,
		TooManyRedirects = 1005,
		InsufficientSpace = 1006,
		DeviceNotFound = 1007,
		CannotResume = 1008,
		FileAlreadyExists = 1009,
	}

	public enum DownloadVisibility
	{
		Visible = 0,
		VisibleNotifyCompleted = 1,
		Hidden = 2,
		VisibleNotifyOnlyCompletion = 3,
	}

	/// <summary>
	/// Downloads belong to the device, not to the app, so they outlive the app's objects. A download that
	/// cannot reach the network waits and retries; one not allowed over a metered network waits for another.
	/// </summary>
	public class DownloadManager : Java.Lang.Object
	{
		const int PausedWaitingForNetwork = 2;
		const int PausedQueuedForWifi = 3;
		internal const string ContentUriPrefix = "content://downloads/all_downloads/";
		static readonly string[] Columns = ["_id", "status", "reason", "bytes_so_far", "total_size", "local_uri"];
		/// <summary>
		/// Downloads live only in this static table, so they end with the process, unlike Android,
		/// which keeps them in the system's download database across app and device restarts.
		/// </summary>
		static readonly Dictionary<long, Download> downloads = new();
		static long lastId;

		[ModuleInitializer]
		internal static void Register() => Context.SystemServices[Context.DownloadService] = c => new DownloadManager();

		/// <summary>Device setting: the active network is metered (mobile data); env ANDROID_NETWORK_METERED=1 at start.</summary>
		public static bool ActiveNetworkMetered { get; set; } = System.Environment.GetEnvironmentVariable("ANDROID_NETWORK_METERED") == "1";

		public long Enqueue(Request request)
		{
			var download = new Download(Interlocked.Increment(ref lastId), request);
			lock (downloads)
			{
				downloads[download.Id] = download;
			}
			Task.Run(() => Fetch(download));
			return download.Id;
		}

		/// <summary>Every download of the device, one row each, with the columns Android answers.</summary>
		public ICursor InvokeQuery(Query query)
		{
			// Only six columns are filled here; Android's cursor also has columns such as title,
			// description, uri and media_type, which are missing from this cursor.
			var cursor = new MatrixCursor(Columns);
			lock (downloads)
			{
				foreach (var d in downloads.Values)
				{
					cursor.AddRow([d.Id, (int)d.Status, d.Reason, d.BytesSoFar, d.TotalSize, d.Path == null ? null : "file://" + d.Path]);
				}
			}
			return cursor;
		}

		/// <summary>Cancels the downloads and deletes their files; returns how many there were.</summary>
		public int Remove(params long[] ids)
		{
			int removed = 0;
			foreach (long id in ids)
			{
				Download? download;
				lock (downloads)
				{
					downloads.Remove(id, out download);
				}
				if (download != null)
				{
					download.Cancel.Cancel();
					lock (download)
					{
						if (download.Path != null)
						{
							File.Delete(download.Path);
						}
					}
					removed++;
				}
			}
			return removed;
		}

		public Android.Net.Uri? GetUriForDownloadedFile(long id)
		{
			lock (downloads)
			{
				return downloads.TryGetValue(id, out var d) && d.Status == DownloadStatus.Successful ? Android.Net.Uri.Parse(ContentUriPrefix + id) : null;
			}
		}

		internal static string? LocalPath(long id)
		{
			lock (downloads)
			{
				return downloads.TryGetValue(id, out var d) && d.Status == DownloadStatus.Successful ? d.Path : null;
			}
		}

		static async Task Fetch(Download d)
		{
			var token = d.Cancel.Token;
			try
			{
				while (true)
				{
					if (!d.Request.AllowedOverMetered && ActiveNetworkMetered)
					{
						d.Set(DownloadStatus.Paused, PausedQueuedForWifi);
						await Task.Delay(500, token);
						continue;
					}
					d.Set(DownloadStatus.Running, 0);
					HttpResponseMessage response;
					try
					{
						response = await Android.Net.DeviceHttp.GetAsync(d.Request.Uri.ToString(), d.Request.Headers, token);
					}
					catch (HttpRequestException)
					{
						d.Set(DownloadStatus.Paused, PausedWaitingForNetwork);
						await Task.Delay(1000, token);
						continue;
					}
					using (response)
					{
						if (!response.IsSuccessStatusCode)
						{
							d.Set(DownloadStatus.Failed, (int)response.StatusCode);
							return;
						}
						d.TotalSize = response.Content.Headers.ContentLength ?? -1;
						using var source = await response.Content.ReadAsStreamAsync(token);
						using var target = d.CreateFile();
						var buffer = new byte[81920];
						for (int n; (n = await source.ReadAsync(buffer, token)) > 0;)
						{
							await target.WriteAsync(buffer.AsMemory(0, n), token);
							d.BytesSoFar += n;
						}
					}
					d.TotalSize = d.BytesSoFar;
					d.Set(DownloadStatus.Successful, 0);
					return;
				}
			}
			catch (OperationCanceledException) when (token.IsCancellationRequested)
			{
			}
			catch (Exception)
			{
				// Any other failure, a file or disk error included, is reported here as
				// HttpDataError, where Android reports such errors as FileError or
				// InsufficientSpace.
				d.Set(DownloadStatus.Failed, (int)DownloadError.HttpDataError);
			}
		}

		sealed class Download
		{
			public Download(long id, Request request)
			{
				this.Id = id;
				this.Request = request;
			}

			public long Id { get; }
			public Request Request { get; }
			public CancellationTokenSource Cancel { get; } = new();
			public DownloadStatus Status { get; private set; } = DownloadStatus.Pending;
			public int Reason { get; private set; }
			public long BytesSoFar { get; set; }
			public long TotalSize { get; set; } = -1;
			public string? Path { get; private set; }

			public void Set(DownloadStatus status, int reason)
			{
				this.Status = status;
				this.Reason = reason;
			}

			/// <summary>The destination file; a folder destination gets the URI's file name, made unique.</summary>
			public FileStream CreateFile()
			{
				string path = this.Request.Destination ?? Directory.CreateDirectory(System.IO.Path.Combine(Device.DataDir, "Download")).FullName;
				if (Directory.Exists(path))
				{
					path = System.IO.Path.Combine(path, this.Request.Uri.LastPathSegment is { Length: > 0 } name ? name : "downloadfile");
				}
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
				string stem = System.IO.Path.ChangeExtension(path, null), extension = System.IO.Path.GetExtension(path);
				lock (this)
				{
					for (int i = 1; ; i++)
					{
						try
						{
							var stream = new FileStream(path, FileMode.CreateNew);
							this.Path = path;
							return stream;
						}
						catch (IOException) when (File.Exists(path))
						{
							path = $"{stem}-{i}{extension}";
						}
					}
				}
			}
		}

		public class Request : Java.Lang.Object
		{
			internal readonly List<KeyValuePair<string, string>> Headers = new();

			public Request(Android.Net.Uri uri) => this.Uri = uri;

			internal Android.Net.Uri Uri { get; }
			internal string? Destination { get; private set; }
			internal bool AllowedOverMetered { get; private set; } = true;

			public Request AddRequestHeader(string header, string value)
			{
				this.Headers.Add(new(header, value));
				return this;
			}

			/// <summary>The stand-in shows no download notifications, so title, description and visibility change nothing.</summary>
			public Request SetTitle(string? title) => this;
			public Request SetDescription(string? description) => this;

			public Request SetDestinationInExternalFilesDir(Context context, string? dirType, string subPath)
			{
				this.Destination = System.IO.Path.Combine(context.GetExternalFilesDir(dirType)!.AbsolutePath, subPath);
				return this;
			}

			public Request SetNotificationVisibility(DownloadVisibility visibility) => this;

			public Request SetAllowedOverMetered(bool allow)
			{
				this.AllowedOverMetered = allow;
				return this;
			}
		}

		/// <summary>
		/// This Query has no filters, unlike Android's, whose SetFilterById and SetFilterByStatus
		/// narrow the rows returned.
		/// </summary>
		public class Query : Java.Lang.Object
		{
		}
	}
}
