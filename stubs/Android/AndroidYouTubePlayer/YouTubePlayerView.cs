// Stand-in for the embedded YouTube player library's view; built into the app, whose AndroidYouTubePlayer interfaces it implements.
using System.Diagnostics;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;
using Android.Widget;
using Music;
using PlayerState = Music.YouTubePlayerConstants.PlayerState;

namespace AndroidYouTubePlayer
{
	/// <summary>
	/// The player is ready once posted to the main looper. It loads a video as the real one does, from the device
	/// network (https://www.youtube.com/embed/{id}), and plays it for the "lengthSeconds" the page gives, sounding nothing.
	/// </summary>
	public class YouTubePlayerView : FrameLayout
	{
		public YouTubePlayerView(Context context) : base(context) { }

		public Android.Views.View InflateCustomPlayerUI(int layoutId)
		{
			this.RemoveAllViews();
			return Android.Views.View.Inflate(this.Context, layoutId, this);
		}

		public void Initialize(IYouTubePlayerInitListener listener)
		{
			// No player page is loaded before OnReady here; the library first loads its IFrame
			// player in a WebView and calls OnReady once that page reports ready.
			var player = new Player();
			new Handler(Looper.MainLooper).Post(() => listener.OnReady(player));
		}

		sealed class Player : Java.Lang.Object, IYouTubePlayer, IPlayerBridge
		{
			static readonly HttpClient client = new(new Xamarin.Android.Net.AndroidMessageHandler());
			readonly Handler main = new(Looper.MainLooper);
			readonly HashSet<IYouTubePlayerListener> listeners = new();
			readonly Stopwatch watch = new();
			readonly Action end;
			PlayerState state = PlayerState.Unstarted;
			object? video;
			bool loaded, playWanted;
			long startMs, durationMs;

			public Player() => this.end = () =>
			{
				this.Hold();
				this.SetState(PlayerState.Ended);
			};

			public int DurationSeconds => (int)(this.durationMs / 1000);
			public int PositionSeconds => (int)(this.PositionMs / 1000);
			public int BufferedSeconds => this.loaded ? this.DurationSeconds : 0;
			long PositionMs => Math.Min(this.durationMs, this.startMs + this.watch.ElapsedMilliseconds);

			public string GetPlayerOriginUrl() => "https://www.youtube.com";

			public bool AddListener(IYouTubePlayerListener listener) => this.listeners.Add(listener);
			public bool RemoveListener(IYouTubePlayerListener listener) => this.listeners.Remove(listener);

			public void LoadVideo(string videoId)
			{
				var video = this.video = new object();
				this.Hold();
				(this.loaded, this.playWanted, this.startMs, this.durationMs) = (false, true, 0, 0);
				this.SetState(PlayerState.Unstarted);
				this.SetState(PlayerState.Buffering);
				Task.Run(async () =>
				{
					YouTubePlayerConstants.PlayerError? error = null;
					long length = 0;
					try
					{
						using var response = await client.GetAsync("https://www.youtube.com/embed/" + Uri.EscapeDataString(videoId));
						var match = Regex.Match(await response.Content.ReadAsStringAsync(), "\"lengthSeconds\"\\s*:\\s*\"?(\\d+)");
						error = response.StatusCode == System.Net.HttpStatusCode.NotFound ? YouTubePlayerConstants.PlayerError.VideoNotFound_100
							: !response.IsSuccessStatusCode || !match.Success ? YouTubePlayerConstants.PlayerError.Html5PlayerError_5 : null;
						length = match.Success ? long.Parse(match.Groups[1].Value) * 1000 : 0;
					}
					catch (HttpRequestException)
					{
						error = YouTubePlayerConstants.PlayerError.Html5PlayerError_5;
					}
					this.main.Post(() =>
					{
						if (this.video != video)
						{
							return;
						}
						if (error != null)
						{
							this.video = null;
							foreach (var listener in this.listeners.ToArray())
							{
								listener.OnError(error.Value);
							}
							return;
						}
						(this.loaded, this.durationMs) = (true, length);
						this.Go();
					});
				});
			}

			public void Play()
			{
				this.playWanted = true;
				if (this.loaded && this.state != PlayerState.Playing)
				{
					if (this.state == PlayerState.Ended)
					{
						this.startMs = 0;
					}
					this.Go();
				}
			}

			public void Pause()
			{
				this.playWanted = false;
				if (this.loaded && this.state == PlayerState.Playing)
				{
					this.Go();
				}
			}

			public void SeekTo(int seconds)
			{
				if (this.loaded)
				{
					this.Hold();
					this.startMs = Math.Clamp(seconds * 1000L, 0, this.durationMs);
					this.Go();
				}
			}

			/// <summary>Plays or pauses as wanted from the current position.</summary>
			void Go()
			{
				this.Hold();
				if (this.playWanted)
				{
					this.watch.Restart();
					this.main.PostDelayed(this.end, this.durationMs - this.startMs);
				}
				this.SetState(this.playWanted ? PlayerState.Playing : PlayerState.Paused);
			}

			void Hold()
			{
				this.startMs = this.PositionMs;
				this.watch.Reset();
				this.main.RemoveCallbacks(this.end);
			}

			void SetState(PlayerState value)
			{
				this.state = value;
				this.main.Post(() =>
				{
					foreach (var listener in this.listeners.ToArray())
					{
						listener.OnStateChange(value, this);
					}
				});
			}
		}
	}
}
