// Stand-in for Android.Media: metadata from ID3v2 tags or file names, and a player that sounds nothing but keeps time.
using System.Buffers.Binary;
using System.Text;
using Android.OS;

namespace Android.Media
{
	public enum MetadataKey
	{
		Album = 1,
		Artist = 2,
		Title = 7,
		Duration = 9,
		Albumartist = 13,
	}

	public class MediaMetadataRetriever : Java.Lang.Object
	{
		AudioFile? file;

		public Task SetDataSourceAsync(Java.IO.FileDescriptor fd) => Task.Run(() =>
		{
			using var stream = File.OpenRead(fd.Path);
			this.file = AudioFile.Read(stream, stream.Length);
		});

		public async Task SetDataSourceAsync(string uri, IDictionary<string, string> headers)
		{
			using var response = await Android.Net.DeviceHttp.GetAsync(uri, headers).ConfigureAwait(false);
			var bytes = await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync().ConfigureAwait(false);
			this.file = AudioFile.Read(new MemoryStream(bytes), bytes.Length);
		}

		public string? ExtractMetadata(MetadataKey keyCode) => keyCode switch
		{
			MetadataKey.Title => this.file?.Title,
			MetadataKey.Artist => this.file?.Artist,
			MetadataKey.Album => this.file?.Album,
			MetadataKey.Albumartist => this.file?.AlbumArtist,
			MetadataKey.Duration => this.file?.DurationMs.ToString(System.Globalization.CultureInfo.InvariantCulture),
			_ => null,
		};

		/// <summary>The stand-in reads no pictures.</summary>
		public byte[]? GetEmbeddedPicture() => null;
	}

	/// <summary>Plays a sound for as long as its file would last; Completion comes on the main looper.</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		readonly PlaybackClock clock;

		public MediaPlayer() => this.clock = new PlaybackClock(() => this.Completion?.Invoke(this, EventArgs.Empty));

		public event EventHandler? Completion;
		/// <summary>
		/// Never raised in this stub; Android raises it when playback fails.
		/// </summary>
		public event EventHandler? Error;

		public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
		{
			using var stream = File.OpenRead(fd.Path);
			stream.Position = offset;
			this.clock.DurationMs = AudioFile.Read(stream, length).DurationMs;
		}

		/// <summary>
		/// Empty in this stub, so Start works without it; on Android, Prepare readies the decoder
		/// and must come before Start.
		/// </summary>
		public void Prepare() { }

		public void Start() => this.clock.Run();

		/// <summary>
		/// Only pauses the clock here, so the player can be started again; on Android a released
		/// player can no longer be used.
		/// </summary>
		public void Release() => this.clock.Pause();
	}

	/// <summary>
	/// What the stand-in media services know of an audio file: ID3v2 text frames and a duration, which is the
	/// TLEN frame if present, else the length at 128 kbit/s (the stand-in decodes no audio).
	/// </summary>
	internal sealed class AudioFile
	{
		public string? Title, Artist, Album, AlbumArtist;
		public long DurationMs;

		public static AudioFile Read(Stream stream, long length)
		{
			var file = new AudioFile { DurationMs = length / 16 };
			var header = new byte[10];
			if (stream.ReadAtLeast(header, 10, false) < 10 || header[0] != 'I' || header[1] != 'D' || header[2] != '3' || header[3] is not (3 or 4))
			{
				return file;
			}
			var tag = new byte[Synchsafe(header, 6)];
			int size = stream.ReadAtLeast(tag, tag.Length, false);
			file.DurationMs = Math.Max(0, length - 10 - tag.Length) / 16;
			for (int pos = 0; pos + 10 <= size;)
			{
				int frameSize = header[3] == 4 ? Synchsafe(tag, pos + 4) : BinaryPrimitives.ReadInt32BigEndian(tag.AsSpan(pos + 4));
				if (tag[pos] == 0 || frameSize <= 0 || pos + 10 + frameSize > size)
				{
					break;
				}
				string? text = tag[pos] == 'T' ? Text(tag.AsSpan(pos + 10, frameSize)) : null;
				switch (Encoding.ASCII.GetString(tag, pos, 4))
				{
					case "TIT2": file.Title = text; break;
					case "TPE1": file.Artist = text; break;
					case "TALB": file.Album = text; break;
					case "TPE2": file.AlbumArtist = text; break;
					case "TLEN" when long.TryParse(text, out long ms): file.DurationMs = ms; break;
				}
				pos += 10 + frameSize;
			}
			return file;
		}

		static int Synchsafe(byte[] b, int i) => b[i] << 21 | b[i + 1] << 14 | b[i + 2] << 7 | b[i + 3];

		static string Text(ReadOnlySpan<byte> frame)
		{
			var encoding = frame[0] switch { 0 => Encoding.Latin1, 1 => Encoding.Unicode, 2 => Encoding.BigEndianUnicode, _ => Encoding.UTF8 };
			var text = frame[1..];
			if (frame[0] == 1 && text.Length >= 2 && (text[0], text[1]) is (0xFE, 0xFF) or (0xFF, 0xFE))
			{
				encoding = text[0] == 0xFE ? Encoding.BigEndianUnicode : Encoding.Unicode;
				text = text[2..];
			}
			return encoding.GetString(text).TrimEnd('\0');
		}
	}

	/// <summary>The position of a stand-in player: it advances with time while running; the end is posted to the main looper.</summary>
	internal sealed class PlaybackClock
	{
		readonly Handler handler = new(Looper.MainLooper);
		readonly System.Diagnostics.Stopwatch watch = new();
		readonly Action end;
		long start;

		public PlaybackClock(Action ended) => this.end = () =>
		{
			this.Pause();
			ended();
		};

		public long DurationMs { get; set; }
		public bool Running => this.watch.IsRunning;
		public long PositionMs => Math.Min(this.DurationMs, this.start + this.watch.ElapsedMilliseconds);

		public void Run()
		{
			if (!this.Running)
			{
				this.watch.Restart();
				this.handler.PostDelayed(this.end, this.DurationMs - this.start);
			}
		}

		public void Pause()
		{
			this.start = this.PositionMs;
			this.watch.Reset();
			this.handler.RemoveCallbacks(this.end);
		}

		public void Seek(long positionMs)
		{
			bool running = this.Running;
			this.Pause();
			this.start = Math.Clamp(positionMs, 0, this.DurationMs);
			if (running)
			{
				this.Run();
			}
		}
	}
}
