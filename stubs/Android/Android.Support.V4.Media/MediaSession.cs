// Stand-in for the AndroidX media-compat binding (Android.Support.V4.Media): a media session that keeps what was set, for the device to show and control.
using Android.Content;
using Android.OS;
using Android.Support.V4.Media.Session;

namespace Android.Support.V4.Media
{
	public sealed class MediaMetadataCompat : Java.Lang.Object
	{
		public const string MetadataKeyTitle = "android.media.metadata.TITLE";
		public const string MetadataKeyArtist = "android.media.metadata.ARTIST";
		public const string MetadataKeyAlbum = "android.media.metadata.ALBUM";
		public const string MetadataKeyAlbumArt = "android.media.metadata.ALBUM_ART";
		public const string MetadataKeyDuration = "android.media.metadata.DURATION";

		readonly Dictionary<string, object?> values;

		MediaMetadataCompat(Dictionary<string, object?> values) => this.values = values;

		public string? GetString(string key) => this.values.GetValueOrDefault(key) as string;
		public long GetLong(string key) => this.values.GetValueOrDefault(key) as long? ?? 0;

		public sealed class Builder : Java.Lang.Object
		{
			readonly Dictionary<string, object?> values = new();

			public Builder PutString(string key, string? value) => this.Put(key, value);
			public Builder PutLong(string key, long value) => this.Put(key, value);
			public Builder PutBitmap(string key, Android.Graphics.Bitmap? value) => this.Put(key, value);

			Builder Put(string key, object? value)
			{
				this.values[key] = value;
				return this;
			}

			public MediaMetadataCompat Build() => new(new(this.values));
		}
	}
}

namespace Android.Support.V4.Media.Session
{
	public sealed class PlaybackStateCompat : Java.Lang.Object
	{
		public const long ActionStop = 1;
		public const long ActionPause = 2;
		public const long ActionPlay = 4;
		public const long ActionSkipToPrevious = 16;
		public const long ActionSkipToNext = 32;
		public const long ActionSeekTo = 256;
		public const long ActionPlayPause = 512;

		public const int StateNone = 0;
		public const int StateStopped = 1;
		public const int StatePaused = 2;
		public const int StatePlaying = 3;
		public const int StateFastForwarding = 4;
		public const int StateRewinding = 5;
		public const int StateBuffering = 6;
		public const int StateConnecting = 8;
		public const int StateSkippingToPrevious = 9;
		public const int StateSkippingToNext = 10;
		public const int StateSkippingToQueueItem = 11;

		PlaybackStateCompat(int state, long position, long bufferedPosition)
		{
			this.State = state;
			this.Position = position;
			this.BufferedPosition = bufferedPosition;
		}

		public int State { get; }
		public long Position { get; }
		public long BufferedPosition { get; }

		public sealed class Builder : Java.Lang.Object
		{
			int state;
			long position, bufferedPosition;

			/// <summary>
			/// The capabilities are dropped and Build never gets them, unlike the library, whose
			/// built state reports these actions.
			/// </summary>
			public Builder SetActions(long capabilities) => this;

			/// <summary>
			/// Playback speed is ignored here; the library keeps it in the built state along with
			/// the time of the update.
			/// </summary>
			public Builder SetState(int state, long position, float playbackSpeed)
			{
				this.state = state;
				this.position = position;
				return this;
			}

			public Builder SetBufferedPosition(long bufferedPosition)
			{
				this.bufferedPosition = bufferedPosition;
				return this;
			}

			public PlaybackStateCompat Build() => new(this.state, this.position, this.bufferedPosition);
		}
	}

	/// <summary>
	/// Keeps the metadata and playback state the app set; the device reads them through <see cref="ActiveSessions"/>
	/// and presses the transport controls, which reach the session's callback on the main looper.
	/// </summary>
	public sealed class MediaSessionCompat : Java.Lang.Object
	{
		public const int FlagHandlesMediaButtons = 1;
		public const int FlagHandlesTransportControls = 2;

		static readonly List<MediaSessionCompat> sessions = new();
		bool active;

		/// <summary>
		/// Context and tag are ignored in this stub; the library throws for a null or empty tag.
		/// </summary>
		public MediaSessionCompat(Context context, string tag)
		{
			this.SessionToken = new Token(this);
			this.Controller = new MediaControllerCompat(context, this.SessionToken);
		}

		/// <summary>The active sessions of the device, as the system's media controls see them.</summary>
		public static IReadOnlyList<MediaSessionCompat> ActiveSessions
		{
			get
			{
				lock (sessions)
				{
					return sessions.ToList();
				}
			}
		}

		public Token SessionToken { get; }
		public MediaControllerCompat Controller { get; }
		internal Callback? SessionCallback { get; private set; }
		internal MediaMetadataCompat? Metadata { get; private set; }
		internal PlaybackStateCompat? PlaybackState { get; private set; }

		public bool Active
		{
			get => this.active;
			set
			{
				this.active = value;
				lock (sessions)
				{
					sessions.Remove(this);
					if (value)
					{
						sessions.Add(this);
					}
				}
			}
		}

		public void SetCallback(Callback? callback) => this.SessionCallback = callback;
		/// <summary>
		/// The flags are ignored in this stub, while the library applies them to the session.
		/// </summary>
		public void SetFlags(int flags) { }
		public void SetMetadata(MediaMetadataCompat? metadata) => this.Metadata = metadata;
		public void SetPlaybackState(PlaybackStateCompat? state) => this.PlaybackState = state;

		public sealed class Token : Java.Lang.Object
		{
			internal Token(MediaSessionCompat session) => this.Session = session;

			internal MediaSessionCompat Session { get; }
		}

		public abstract class Callback : Java.Lang.Object
		{
			public virtual void OnPlay() { }
			public virtual void OnPause() { }
			public virtual void OnSkipToNext() { }
			public virtual void OnSkipToPrevious() { }
			public virtual void OnStop() { }
		}
	}

	public sealed class MediaControllerCompat : Java.Lang.Object
	{
		readonly MediaSessionCompat.Token token;

		public MediaControllerCompat(Context context, MediaSessionCompat.Token sessionToken) => this.token = sessionToken;

		public PlaybackStateCompat? PlaybackState => this.token.Session.PlaybackState;
		public MediaMetadataCompat? Metadata => this.token.Session.Metadata;

		public TransportControls GetTransportControls() => new(this.token.Session);

		public sealed class TransportControls : Java.Lang.Object
		{
			readonly MediaSessionCompat session;

			internal TransportControls(MediaSessionCompat session) => this.session = session;

			public void Play() => this.Send(c => c.OnPlay());
			public void Pause() => this.Send(c => c.OnPause());
			public void SkipToNext() => this.Send(c => c.OnSkipToNext());
			public void SkipToPrevious() => this.Send(c => c.OnSkipToPrevious());
			public void Stop() => this.Send(c => c.OnStop());

			void Send(Action<MediaSessionCompat.Callback> action) => new Handler(Looper.MainLooper).Post(() =>
			{
				if (this.session.SessionCallback is { } callback)
				{
					action(callback);
				}
			});
		}
	}
}
