// Stand-in for the ExoPlayer 2.18 binding: a player that opens a media item (file, content or device-network URI) and plays it in time, sounding nothing.
using Android.Content;
using Android.Media;
using Android.OS;
using Com.Google.Android.Exoplayer2.Audio;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Upstream;

namespace Com.Google.Android.Exoplayer2
{
	public static class C
	{
		public const int AudioContentTypeMusic = 2;
		public const int UsageMedia = 1;
	}

	public interface IPlayer : Java.Lang.IJavaObject
	{
		public const int StateIdle = 1;
		public const int StateBuffering = 2;
		public const int StateReady = 3;
		public const int StateEnded = 4;

		public interface IListener : Java.Lang.IJavaObject
		{
			void OnPlaybackStateChanged(int playbackState) { }
			void OnPlayerStateChanged(bool playWhenReady, int playbackState) { }
			void OnPlayerError(PlaybackException error) { }
		}

		public sealed class Commands : Java.Lang.Object
		{
		}

		public sealed class Events : Java.Lang.Object
		{
		}
	}

	public sealed class DeviceInfo : Java.Lang.Object
	{
	}

	public sealed class MediaMetadata : Java.Lang.Object
	{
	}

	public sealed class PlaybackParameters : Java.Lang.Object
	{
	}

	public abstract class Timeline : Java.Lang.Object
	{
	}

	public sealed class Tracks : Java.Lang.Object
	{
	}

	public sealed class MediaItem : Java.Lang.Object
	{
		MediaItem(global::Android.Net.Uri uri) => this.Uri = uri;

		internal global::Android.Net.Uri Uri { get; }

		public static MediaItem FromUri(global::Android.Net.Uri uri) => new(uri);
	}

	public class PlaybackException : Java.Lang.Exception
	{
		public PlaybackException(string? message, System.Exception? cause) : base(message, cause) { }
	}

	public sealed class ExoPlaybackException : PlaybackException
	{
		public const int TypeSource = 0;
		public const int TypeRenderer = 1;
		public const int TypeUnexpected = 2;

		ExoPlaybackException(int type, System.Exception cause) : base(cause.Message, cause) => this.Type = type;

		public int Type { get; }
		public Java.IO.IOException SourceException => (Java.IO.IOException)this.InnerException!;
		public System.Exception RendererException => this.InnerException!;
		public Java.Lang.RuntimeException UnexpectedException => (Java.Lang.RuntimeException)this.InnerException!;

		internal static ExoPlaybackException CreateForSource(Java.IO.IOException cause) => new(TypeSource, cause);
	}

	/// <summary>
	/// Prepare opens the media item on a worker thread: its length gives its duration (see Android.Media.AudioFile).
	/// Listeners hear every state change on the main looper; the position advances while ready and playing.
	/// </summary>
	public class SimpleExoPlayer : Java.Lang.Object, IPlayer
	{
		readonly Handler main = new(Looper.MainLooper);
		readonly List<IPlayer.IListener> listeners = new();
		readonly PlaybackClock clock;
		int state = IPlayer.StateIdle;
		bool playWhenReady;
		object? loading;

		SimpleExoPlayer() => this.clock = new PlaybackClock(() => this.SetState(IPlayer.StateEnded));

		public bool PlayWhenReady
		{
			get => this.playWhenReady;
			set => this.OnMain(() =>
			{
				if (this.playWhenReady != value)
				{
					this.playWhenReady = value;
					this.UpdateClock();
					this.Notify(l => l.OnPlayerStateChanged(value, this.state));
				}
			});
		}

		public long Duration => this.clock.DurationMs;
		public long CurrentPosition => this.clock.PositionMs;
		/// <summary>
		/// Jumps from 0 to the full duration once ready, whereas the real player reports how much
		/// has actually been buffered.
		/// </summary>
		public long BufferedPosition => this.state is IPlayer.StateReady or IPlayer.StateEnded ? this.clock.DurationMs : 0;

		public void AddListener(IPlayer.IListener listener) => this.listeners.Add(listener);

		/// <summary>
		/// Both arguments are ignored; the real player applies the attributes and, when
		/// handleAudioFocus is true, manages audio focus.
		/// </summary>
		public void SetAudioAttributes(AudioAttributes audioAttributes, bool handleAudioFocus) { }

		/// <summary>
		/// Only a ProgressiveMediaSource works here; the cast throws for any other source. The
		/// duration comes from reading the whole item, and no sound is ever produced, unlike the
		/// real player, which decodes and plays. A later Prepare or a Stop replaces the loading
		/// session, so a result still in flight is dropped.
		/// </summary>
		public void Prepare(IMediaSource mediaSource) => this.OnMain(() =>
		{
			var source = (ProgressiveMediaSource)mediaSource;
			var session = this.loading = new object();
			this.clock.Pause();
			this.clock.DurationMs = 0;
			this.clock.Seek(0);
			this.SetState(IPlayer.StateBuffering);
			Task.Run(async () =>
			{
				long? duration = null;
				PlaybackException? error = null;
				try
				{
					duration = await source.OpenDurationMs();
				}
				catch (Java.IO.IOException e)
				{
					error = ExoPlaybackException.CreateForSource(e);
				}
				this.main.Post(() =>
				{
					if (this.loading != session)
					{
						return;
					}
					this.loading = null;
					if (error != null)
					{
						this.Notify(l => l.OnPlayerError(error));
						this.SetState(IPlayer.StateIdle);
						return;
					}
					this.clock.DurationMs = duration!.Value;
					this.SetState(IPlayer.StateReady);
				});
			});
		});

		public void SeekTo(long positionMs) => this.OnMain(() =>
		{
			this.clock.Seek(positionMs);
			if (this.state == IPlayer.StateEnded)
			{
				this.SetState(IPlayer.StateReady);
			}
		});

		public void Stop() => this.OnMain(() =>
		{
			this.loading = null;
			this.SetState(IPlayer.StateIdle);
		});

		void SetState(int value)
		{
			if (this.state != value)
			{
				this.state = value;
				this.UpdateClock();
				this.Notify(l => l.OnPlaybackStateChanged(value));
				this.Notify(l => l.OnPlayerStateChanged(this.playWhenReady, value));
			}
		}

		void UpdateClock()
		{
			if (this.state == IPlayer.StateReady && this.playWhenReady)
			{
				this.clock.Run();
			}
			else
			{
				this.clock.Pause();
			}
		}

		void Notify(Action<IPlayer.IListener> callback)
		{
			foreach (var listener in this.listeners.ToArray())
			{
				callback(listener);
			}
		}

		/// <summary>The player belongs to the main thread: calls from elsewhere are posted there.</summary>
		void OnMain(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
			{
				action();
			}
			else
			{
				this.main.Post(action);
			}
		}

		public sealed class Builder : Java.Lang.Object
		{
			public Builder(Context context) { }

			public SimpleExoPlayer Build() => new();
		}
	}
}

namespace Com.Google.Android.Exoplayer2.Audio
{
	public sealed class AudioAttributes : Java.Lang.Object
	{
		public sealed class Builder : Java.Lang.Object
		{
			public Builder SetUsage(int usage) => this;
			public Builder SetContentType(int contentType) => this;
			public AudioAttributes Build() => new();
		}
	}
}

namespace Com.Google.Android.Exoplayer2.Metadata
{
	public sealed class Metadata : Java.Lang.Object
	{
	}
}

namespace Com.Google.Android.Exoplayer2.Text
{
	public sealed class CueGroup : Java.Lang.Object
	{
	}
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
	public class TrackSelectionParameters : Java.Lang.Object
	{
	}
}

namespace Com.Google.Android.Exoplayer2.Video
{
	public sealed class VideoSize : Java.Lang.Object
	{
	}
}

namespace Com.Google.Android.Exoplayer2.Util
{
	public static class Util
	{
		public static string GetUserAgent(Context context, string applicationName) =>
			$"{applicationName}/{context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName} (Linux;Android {(global::Android.OS.Build.VERSION.Release)}) ExoPlayerLib/2.18.1";
	}
}

namespace Com.Google.Android.Exoplayer2.Source
{
	public interface IMediaSource : Java.Lang.IJavaObject
	{
	}

	public sealed class ProgressiveMediaSource : Java.Lang.Object, IMediaSource
	{
		readonly DefaultDataSourceFactory dataSourceFactory;
		readonly MediaItem mediaItem;

		ProgressiveMediaSource(DefaultDataSourceFactory dataSourceFactory, MediaItem mediaItem)
		{
			this.dataSourceFactory = dataSourceFactory;
			this.mediaItem = mediaItem;
		}

		/// <summary>Reads the item (a local file, or the device network for http) and answers its duration.</summary>
		internal async Task<long> OpenDurationMs()
		{
			var uri = this.mediaItem.Uri;
			if (uri.Scheme is "file" or "content")
			{
				if (ContentResolver.LocalPath(uri) is not { } path || !File.Exists(path))
				{
					throw new Java.IO.FileNotFoundException($"{uri}: open failed: ENOENT (No such file or directory)");
				}
				using var stream = File.OpenRead(path);
				return Read(stream, stream.Length);
			}
			byte[] bytes;
			try
			{
				// The whole body is downloaded before answering, and only the factory's headers
				// are sent, whereas the real data source streams the media.
				using var response = await global::Android.Net.DeviceHttp.GetAsync(uri.ToString(), this.dataSourceFactory.HttpFactory.Headers);
				if (!response.IsSuccessStatusCode)
				{
					throw new IHttpDataSource.InvalidResponseCodeException((int)response.StatusCode, response.ReasonPhrase);
				}
				bytes = await response.Content.ReadAsByteArrayAsync();
			}
			catch (HttpRequestException e)
			{
				throw new IHttpDataSource.HttpDataSourceException(e.Message);
			}
			return Read(new MemoryStream(bytes), bytes.Length);
		}

		static long Read(Stream stream, long length) => length > 0
			? AudioFile.Read(stream, length).DurationMs
			: throw new Java.IO.IOException("None of the available extractors could read the stream.");

		public sealed class Factory : Java.Lang.Object
		{
			readonly DefaultDataSourceFactory dataSourceFactory;

			public Factory(DefaultDataSourceFactory dataSourceFactory) => this.dataSourceFactory = dataSourceFactory;

			public ProgressiveMediaSource CreateMediaSource(MediaItem mediaItem) => new(this.dataSourceFactory, mediaItem);
		}
	}
}

namespace Com.Google.Android.Exoplayer2.Upstream
{
	public interface ITransferListener : Java.Lang.IJavaObject
	{
	}

	public interface IHttpDataSource : Java.Lang.IJavaObject
	{
		public interface IFactory : Java.Lang.IJavaObject
		{
			IFactory SetDefaultRequestProperties(IDictionary<string, string> defaultRequestProperties);
		}

		public class HttpDataSourceException : Java.IO.IOException
		{
			public HttpDataSourceException(string? message) : base(message) { }
		}

		public sealed class InvalidResponseCodeException : HttpDataSourceException
		{
			public InvalidResponseCodeException(int responseCode, string? responseMessage) : base("Response code: " + responseCode) => this.ResponseCode = responseCode;

			public int ResponseCode { get; }
		}
	}

	public sealed class DefaultHttpDataSource : Java.Lang.Object
	{
		public sealed class Factory : Java.Lang.Object, IHttpDataSource.IFactory
		{
			internal readonly Dictionary<string, string> Headers = new();

			public Factory SetUserAgent(string? userAgent)
			{
				this.Headers["User-Agent"] = userAgent ?? string.Empty;
				return this;
			}

			/// <summary>
			/// These settings are accepted and ignored, unlike the real factory, which applies them
			/// to its connections.
			/// </summary>
			public Factory SetConnectTimeoutMs(int connectTimeoutMs) => this;
			public Factory SetReadTimeoutMs(int readTimeoutMs) => this;
			public Factory SetAllowCrossProtocolRedirects(bool allowCrossProtocolRedirects) => this;

			public IHttpDataSource.IFactory SetDefaultRequestProperties(IDictionary<string, string> defaultRequestProperties)
			{
				foreach (var property in defaultRequestProperties)
				{
					this.Headers[property.Key] = property.Value;
				}
				return this;
			}
		}
	}

	public sealed class DefaultDataSourceFactory : Java.Lang.Object
	{
		/// <summary>
		/// The cast throws for any factory other than DefaultHttpDataSource.Factory; the real
		/// constructor accepts any HTTP data source factory.
		/// </summary>
		public DefaultDataSourceFactory(Context context, ITransferListener? listener, IHttpDataSource.IFactory? baseDataSourceFactory) =>
			this.HttpFactory = (DefaultHttpDataSource.Factory?)baseDataSourceFactory ?? new DefaultHttpDataSource.Factory();

		internal DefaultHttpDataSource.Factory HttpFactory { get; }
	}
}
