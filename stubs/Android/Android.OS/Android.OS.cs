// Stand-in for Android.OS: the main looper thread (with its SynchronizationContext), Handler, Bundle, Build, Binder.
using Android.Runtime;

namespace Android.OS
{
	/// <summary>A message loop on its own thread; the main looper is the app's UI thread.</summary>
	public sealed class Looper : Java.Lang.Object
	{
		static readonly Lazy<Looper> main = new(() => new Looper("main"));
		[ThreadStatic] static Looper? current;
		readonly object gate = new();
		readonly List<(long Due, long Seq, Action Action)> queue = new();
		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		long seq;
		bool busy;

		Looper(string name)
		{
			// The main looper runs on a background thread of its own, not on the thread that
			// started the process as on Android.
			this.Thread = new System.Threading.Thread(this.Loop) { IsBackground = true, Name = name };
			this.Thread.Start();
		}

		public static Looper MainLooper => main.Value;
		public static Looper? MyLooper() => current;
		public System.Threading.Thread Thread { get; }
		public bool IsCurrentThread => System.Threading.Thread.CurrentThread == this.Thread;

		internal long Now => this.clock.ElapsedMilliseconds;

		internal void Post(Action action, long delayMillis = 0)
		{
			lock (this.gate)
			{
				var item = (this.Now + Math.Max(0, delayMillis), this.seq++, action);
				var index = this.queue.FindIndex(q => q.Due > item.Item1);
				this.queue.Insert(index < 0 ? this.queue.Count : index, item);
				Monitor.PulseAll(this.gate);
			}
		}

		internal void Remove(Action action)
		{
			lock (this.gate)
			{
				this.queue.RemoveAll(q => q.Action == action);
			}
		}

		/// <summary>Time in ms until the next message is due (0 if one is due or running, -1 if none is queued).</summary>
		internal long NextDueIn()
		{
			lock (this.gate)
			{
				if (this.busy)
				{
					return 0;
				}
				return this.queue.Count == 0 ? -1 : Math.Max(0, this.queue[0].Due - this.Now);
			}
		}

		void Loop()
		{
			current = this;
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
			while (true)
			{
				Action action;
				lock (this.gate)
				{
					this.busy = false;
					Monitor.PulseAll(this.gate);
					while (this.queue.Count == 0 || this.queue[0].Due > this.Now)
					{
						Monitor.Wait(this.gate, this.queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, this.queue[0].Due - this.Now));
					}
					action = this.queue[0].Action;
					this.queue.RemoveAt(0);
					this.busy = true;
				}
				try
				{
					action();
				}
				catch (System.Exception e)
				{
					// An exception from a message is recorded and the loop goes on, where on
					// Android it ends the app.
					Android.StandIn.Device.AddError(e);
				}
			}
		}

		/// <summary>Runs the function on this looper and waits for its result.</summary>
		internal T Invoke<T>(Func<T> func)
		{
			if (this.IsCurrentThread)
			{
				return func();
			}
			var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			this.Post(() =>
			{
				try
				{
					tcs.SetResult(func());
				}
				catch (System.Exception e)
				{
					tcs.SetException(e);
				}
			});
			return tcs.Task.GetAwaiter().GetResult();
		}
	}

	sealed class LooperSynchronizationContext : SynchronizationContext
	{
		readonly Looper looper;
		public LooperSynchronizationContext(Looper looper) => this.looper = looper;
		public override void Post(SendOrPostCallback d, object? state) => this.looper.Post(() => d(state));
		public override void Send(SendOrPostCallback d, object? state) => this.looper.Invoke(() => { d(state); return 0; });
		public override SynchronizationContext CreateCopy() => this;
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper looper;

		/// <summary>
		/// A thread without a looper falls back to the main looper, while Android's parameterless
		/// Handler throws there.
		/// </summary>
		public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
		public Handler(Looper looper) => this.looper = looper;

		public Looper Looper => this.looper;

		public bool Post(Action action) => this.PostDelayed(action, 0);
		public bool PostDelayed(Action action, long delayMillis)
		{
			this.looper.Post(action, delayMillis);
			return true;
		}
		public void RemoveCallbacks(Action action) => this.looper.Remove(action);
	}

	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object?> values = new();

		public Bundle() { }
		public Bundle(Bundle? other)
		{
			if (other != null)
			{
				foreach (var pair in other.values)
				{
					this.values[pair.Key] = pair.Value;
				}
			}
		}

		public bool ContainsKey(string key) => this.values.ContainsKey(key);
		internal void Put(string key, object? value) => this.values[key] = value;
		public void PutString(string key, string? value) => this.values[key] = value;
		public void PutInt(string key, int value) => this.values[key] = value;
		public void PutBoolean(string key, bool value) => this.values[key] = value;
		/// <summary>
		/// Values stored by PutString, PutInt, PutBoolean or PutExtra are .NET values, not
		/// Java.Lang.Object, so Get gives null for them, unlike Android, which returns any stored
		/// value.
		/// </summary>
		public Java.Lang.Object? Get(string key) => this.values.GetValueOrDefault(key) as Java.Lang.Object;
		public string? GetString(string key) => this.values.GetValueOrDefault(key) as string;
		public string? GetString(string key, string? defaultValue) => this.values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public int GetInt(string key, int defaultValue = 0) => this.values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public bool GetBoolean(string key, bool defaultValue = false) => this.values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
	}

	public enum BuildVersionCodes
	{
		M = 23,
		N = 24,
		O = 26,
		P = 28,
		Q = 29,
		R = 30,
		S = 31,
		Tiramisu = 33,
		UpsideDownCake = 34,
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>The device runs API 34 (Android 14).</summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
			public static string Release => "14";
		}
	}

	public interface IBinder : Java.Lang.IJavaObject
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
		public Binder() { }
	}

	public interface IParcelable : Java.Lang.IJavaObject
	{
	}

	public static class Environment
	{
		public static string DirectoryDownloads => "Download";
	}

	public sealed class PowerManager : Java.Lang.Object
	{
		/// <summary>The stand-in screen is on unless the device turns it off.</summary>
		public bool IsInteractive => Android.StandIn.Device.ScreenOn;
	}
}
