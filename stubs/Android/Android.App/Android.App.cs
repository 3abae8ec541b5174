// Stand-in for Android.App: Activity, Application, Service and the manifest attributes; lifecycles run through Android.StandIn.Device.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.App
{
	public partial class Activity : ContextWrapper
	{
		internal enum LifecycleState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

		internal LifecycleState State;
		string? title;

		public Activity() { }
		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Intent? Intent { get; set; }

		/// <summary>The activity's label (its [Activity] Label, else the app's) until set.</summary>
		public string? Title
		{
			get => this.title ?? Device.Label(this.GetType().GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().FirstOrDefault()?.Label);
			set
			{
				this.title = value;
				this.OnTitleChanged();
			}
		}

		internal virtual void OnTitleChanged() { }

		public ComponentName ComponentName => new(this, this.GetType());
		public Application? Application => Device.Application;
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed => this.State == LifecycleState.Destroyed;

		protected virtual void OnCreate(Bundle? savedInstanceState) => this.Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
		protected virtual void OnStart() => this.Application?.Dispatch(c => c.OnActivityStarted(this));
		protected virtual void OnRestart() { }
		protected virtual void OnResume() => this.Application?.Dispatch(c => c.OnActivityResumed(this));
		protected virtual void OnPause() => this.Application?.Dispatch(c => c.OnActivityPaused(this));
		protected virtual void OnStop() => this.Application?.Dispatch(c => c.OnActivityStopped(this));
		protected virtual void OnDestroy() => this.Application?.Dispatch(c => c.OnActivityDestroyed(this));
		protected virtual void OnNewIntent(Intent? intent) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

		/// <summary>
		/// OnCreate always gets a null bundle here, unlike Android, which passes the state saved
		/// before the activity was recreated.
		/// </summary>
		internal void PerformCreate() => this.OnCreate(null);
		internal void PerformStart() => this.OnStart();
		internal void PerformRestart() => this.OnRestart();
		internal void PerformResume() => this.OnResume();
		internal void PerformPause() => this.OnPause();
		internal void PerformStop() => this.OnStop();
		internal void PerformDestroy() => this.OnDestroy();
		internal void PerformNewIntent(Intent intent) => this.OnNewIntent(intent);
		internal void PerformRequestPermissionsResult(int requestCode, string[] permissions, Permission[] results) => this.OnRequestPermissionsResult(requestCode, permissions, results);

		public virtual void OnBackPressed() => this.Finish();

		public virtual void Finish()
		{
			if (!this.IsFinishing)
			{
				this.IsFinishing = true;
				Looper.MainLooper.Post(Device.Settle);
			}
		}

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
			{
				action();
			}
			else
			{
				Looper.MainLooper.Post(action);
			}
		}

		public void RequestPermissions(string[] permissions, int requestCode) => Device.RequestPermissions(this, permissions, requestCode);

		/// <summary>Starts an activity whose result comes back to OnActivityResult (an outside app's screen returns Canceled).</summary>
		public virtual void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(intent, this, (this, requestCode));

		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data) { }
		internal void PerformActivityResult(int requestCode, Result resultCode, Intent? data) => this.OnActivityResult(requestCode, resultCode, data);

		internal (Activity Caller, int RequestCode)? ResultTarget;
		internal (Result Code, Intent? Data) ResultValue = (Result.Canceled, null);

		public void SetResult([GeneratedEnum] Result resultCode) => this.ResultValue = (resultCode, null);
		public void SetResult([GeneratedEnum] Result resultCode, Intent? data) => this.ResultValue = (resultCode, data);
	}

	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1,
	}

	public class Application : ContextWrapper
	{
		readonly List<IActivityLifecycleCallbacks> callbacks = new();

		public Application() { }
		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public override Context ApplicationContext => this;

		public virtual void OnCreate() { }

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => this.callbacks.Add(callback);
		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => this.callbacks.Remove(callback);

		internal void Dispatch(Action<IActivityLifecycleCallbacks> action)
		{
			foreach (var callback in this.callbacks.ToArray())
			{
				action(callback);
			}
		}

		public interface IActivityLifecycleCallbacks : Java.Lang.IJavaObject
		{
			void OnActivityCreated(Activity activity, Bundle? savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}

	public enum StartCommandResult
	{
		StickyCompatibility = 0,
		Sticky = 1,
		NotSticky = 2,
		RedeliverIntent = 3,
	}

	[Flags]
	public enum StartCommandFlags
	{
		Redelivery = 1,
		Retry = 2,
	}

	public abstract partial class Service : ContextWrapper
	{
		protected Service() { }
		protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Application? Application => Device.Application;

		public virtual void OnCreate() { }
		[return: GeneratedEnum]
		public virtual StartCommandResult OnStartCommand(Intent? intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder? OnBind(Intent? intent);
		public virtual bool OnUnbind(Intent? intent) => false;
		public virtual void OnDestroy() { }

		/// <summary>Runs in the foreground: its notification is posted (and stays until StopForeground removes it).</summary>
		public void StartForeground(int id, Notification notification)
		{
			this.foregroundId = id;
			((NotificationManager)this.GetSystemService(NotificationService)!).Notify(id, notification);
		}

		public void StopForeground(bool removeNotification)
		{
			if (removeNotification && this.foregroundId is int id)
			{
				((NotificationManager)this.GetSystemService(NotificationService)!).Cancel(id);
			}
			this.foregroundId = null;
		}

		int? foregroundId;
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		NoCreate = 0x20000000,
		CancelCurrent = 0x10000000,
		UpdateCurrent = 0x08000000,
		Immutable = 0x04000000,
		Mutable = 0x02000000,
	}

	/// <summary>An intent handed to the system (notification, media button) to be sent later.</summary>
	public sealed class PendingIntent : Java.Lang.Object
	{
		enum Kind { Activity, Service, Broadcast }

		readonly Kind kind;
		readonly Context context;

		PendingIntent(Kind kind, Context context, Intent intent)
		{
			this.kind = kind;
			this.context = context;
			this.Intent = intent;
		}

		public Intent Intent { get; }

		/// <summary>
		/// The request code and flags are ignored, and each call makes a new PendingIntent. This is
		/// unlike Android, where they decide whether a matching one is reused, updated or
		/// cancelled, and where NoCreate returns null when none exists.
		/// </summary>
		public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(Kind.Activity, context!, intent);
		public static PendingIntent GetService(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(Kind.Service, context!, intent);
		public static PendingIntent GetBroadcast(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) => new(Kind.Broadcast, context!, intent);

		public void Send()
		{
			switch (this.kind)
			{
				case Kind.Activity:
					this.context.StartActivity(this.Intent);
					break;
				case Kind.Service:
					this.context.StartService(this.Intent);
					break;
				default:
					this.context.SendBroadcast(this.Intent);
					break;
			}
		}
	}

	public sealed class KeyguardManager : Java.Lang.Object
	{
		public bool IsKeyguardLocked => Device.Locked;

		/// <summary>The stand-in device has no secure lock: a dismiss request unlocks it.</summary>
		public void RequestDismissKeyguard(Activity activity, KeyguardDismissCallback? callback)
		{
			Looper.MainLooper.Post(() =>
			{
				Device.Locked = false;
				callback?.OnDismissSucceeded();
			});
		}

		public abstract class KeyguardDismissCallback : Java.Lang.Object
		{
			public virtual void OnDismissCancelled() { }
			public virtual void OnDismissError() { }
			public virtual void OnDismissSucceeded() { }
		}
	}

	public sealed class SearchableInfo : Java.Lang.Object
	{
		internal SearchableInfo(ComponentName searchActivity) => this.SearchActivity = searchActivity;
		public ComponentName SearchActivity { get; }
	}

	public sealed class SearchManager : Java.Lang.Object
	{
		/// <summary>The search configuration of an activity that declares one (meta-data android.app.searchable), else null.</summary>
		public SearchableInfo? GetSearchableInfo(ComponentName? componentName) =>
			componentName != null && Device.FindType(componentName.ClassName) is { } type
				&& type.GetCustomAttributes(typeof(MetaDataAttribute), true).OfType<MetaDataAttribute>().Any(m => m.Name == "android.app.searchable")
			? new SearchableInfo(componentName)
			: null;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class ActivityAttribute : Attribute
	{
		public string? Name { get; set; }
		public string? Label { get; set; }
		public string? Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public bool Exported { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public Android.Views.SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string? Name { get; set; }
		public string? Label { get; set; }
		public string? Theme { get; set; }
		public bool Debuggable { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string? Name { get; set; }
		public bool Exported { get; set; }
		public ForegroundService ForegroundServiceType { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) => this.Actions = actions;
		public string[] Actions { get; }
		public string[]? Categories { get; set; }
		public string[]? DataSchemes { get; set; }
		public string? DataScheme { get; set; }
		public string? DataHost { get; set; }
		public string? DataPath { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) => this.Name = name;
		public string Name { get; }
		public string? Value { get; set; }
		public string? Resource { get; set; }
	}
}
