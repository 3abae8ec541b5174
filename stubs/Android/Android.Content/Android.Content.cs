// Stand-in for Android.Content: Context (backed by the stand-in device), Intent, receivers and service connections.
using Android.App;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
	/// <summary>
	/// Base of every context. System services: GetSystemService(name) looks the name up in
	/// <see cref="SystemServices"/> and keeps one instance per name for the app. Files that
	/// provide a service add their factory from a module initializer, e.g.
	/// <c>[ModuleInitializer] internal static void Register() => Context.SystemServices[Context.DownloadService] = c => new DownloadManager();</c>
	/// </summary>
	public abstract class Context : Java.Lang.Object
	{
		public const string DisplayService = "display";
		public const string DownloadService = "download";
		public const string KeyguardService = "keyguard";
		public const string NotificationService = "notification";
		public const string PowerService = "power";
		public const string SearchService = "search";
		public const string WindowService = "window";

		internal static readonly Dictionary<string, Func<Context, Java.Lang.Object>> SystemServices = new()
		{
			[PowerService] = c => new PowerManager(),
			[KeyguardService] = c => new KeyguardManager(),
			[SearchService] = c => new SearchManager(),
		};

		protected Context() { }
		protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual Context ApplicationContext => Device.Application ?? this;
		public virtual string PackageName => Device.PackageName;
		public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;
		public virtual Java.IO.File FilesDir => Device.Directory("files");
		public virtual Java.IO.File? GetExternalFilesDir(string? type) => Device.Directory(Path.Combine("external", type ?? string.Empty));

		public virtual Java.Lang.Object? GetSystemService(string name) => Device.GetSystemService(name, this);
		public virtual ContentResolver? ContentResolver => Device.ContentResolver;
		public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;
		public virtual Android.Content.Res.AssetManager? Assets => this.Resources.Assets;
		public string GetString(int resId) => this.Resources.GetString(resId);

		public virtual void StartActivity(Intent intent) => Device.StartActivity(intent, this);
		public void StartActivity(Type type) => this.StartActivity(new Intent(this, type));
		public virtual ComponentName? StartService(Intent service) => Device.StartService(service);
		public virtual bool StopService(Intent service) => Device.StopService(service);
		public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Device.BindService(service, conn, flags);
		public virtual void UnbindService(IServiceConnection conn) => Device.UnbindService(conn);
		public virtual Intent? RegisterReceiver(BroadcastReceiver? receiver, IntentFilter filter) => Device.RegisterReceiver(receiver, filter);
		public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Device.UnregisterReceiver(receiver);
		public virtual void SendBroadcast(Intent intent) => Device.SendBroadcast(intent);
		public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) => Device.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper() { }
		protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		ClearTop = 0x04000000,
		ReorderToFront = 0x00020000,
		ClearTask = 0x00008000,
	}

	[Flags]
	public enum Bind
	{
		AutoCreate = 1,
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls)
		{
			this.PackageName = pkg;
			this.ClassName = cls;
		}
		public ComponentName(Context context, Type type) : this(context.PackageName, Device.JavaName(type)) { }

		public string PackageName { get; }
		public string ClassName { get; }
		public override string ToString() => $"ComponentInfo{{{this.PackageName}/{this.ClassName}}}";
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
		public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
		public const string ActionUserPresent = "android.intent.action.USER_PRESENT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		Bundle? extras;

		public Intent() { }
		public Intent(string? action) => this.Action = action;
		public Intent(Context packageContext, Type type) : this() => this.Component = new ComponentName(packageContext, type);
		public Intent(string? action, Android.Net.Uri? uri) : this(action) => this.Data = uri;
		public Intent(Intent other)
		{
			this.Action = other.Action;
			this.Component = other.Component;
			this.Flags = other.Flags;
			this.Type = other.Type;
			this.Data = other.Data;
			this.extras = other.extras == null ? null : new Bundle(other.extras);
		}

		public string? Action { get; set; }
		public ComponentName? Component { get; set; }
		public ActivityFlags Flags { get; set; }
		public string? Type { get; set; }
		public Android.Net.Uri? Data { get; set; }
		public Bundle? Extras => this.extras;

		public Intent SetAction(string? action)
		{
			this.Action = action;
			return this;
		}
		public Intent SetFlags(ActivityFlags flags)
		{
			this.Flags = flags;
			return this;
		}
		public Intent AddFlags(ActivityFlags flags)
		{
			this.Flags |= flags;
			return this;
		}
		public Intent SetData(Android.Net.Uri? data)
		{
			this.Data = data;
			return this;
		}
		public Intent SetType(string? type)
		{
			this.Type = type;
			return this;
		}

		Intent Put(string name, object? value)
		{
			(this.extras ??= new Bundle()).Put(name, value);
			return this;
		}
		public Intent PutExtra(string name, string? value) => this.Put(name, value);
		public Intent PutExtra(string name, int value) => this.Put(name, value);
		public Intent PutExtra(string name, bool value) => this.Put(name, value);
		public string? GetStringExtra(string name) => this.extras?.GetString(name);
		public int GetIntExtra(string name, int defaultValue) => this.extras?.GetInt(name, defaultValue) ?? defaultValue;
		public bool GetBooleanExtra(string name, bool defaultValue) => this.extras?.GetBoolean(name, defaultValue) ?? defaultValue;

		public static Intent CreateChooser(Intent target, string? title) => new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);

		/// <summary>
		/// Always prints act, dat and cmp, and cmp holds only the class name; Android's Intent
		/// leaves out fields that are not set and prints the component as package/class.
		/// </summary>
		public override string ToString() => $"Intent {{ act={this.Action} dat={this.Data} cmp={this.Component?.ClassName} }}";
	}

	public static class ContentUris
	{
		public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly List<string> actions = new();

		public IntentFilter() { }

		public void AddAction(string action) => this.actions.Add(action);
		public bool HasAction(string? action) => action != null && this.actions.Contains(action);
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver() { }
		public abstract void OnReceive(Context? context, Intent? intent);
	}

	public interface IServiceConnection : Java.Lang.IJavaObject
	{
		void OnServiceConnected(ComponentName? name, IBinder? service);
		void OnServiceDisconnected(ComponentName? name);
	}

	public interface IDialogInterface : Java.Lang.IJavaObject
	{
		void Cancel();
		void Dismiss();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) => this.Which = which;
		public int Which { get; }
	}

	/// <summary>
	/// Has only the parameterless constructor, while the library's class also takes a message.
	/// </summary>
	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
	}
}

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		KeyboardHidden = 0x20,
		ScreenLayout = 0x100,
		ScreenSize = 0x400,
		SmallestScreenSize = 0x800,
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
	}

	[Flags]
	public enum ForegroundService
	{
		None = 0,
		TypeMediaPlayback = 2,
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string? PackageName { get; internal set; }
		public string? VersionName { get; internal set; }
		public int VersionCode { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new();

		public PackageInfo GetPackageInfo(string packageName, int flags) => new() { PackageName = packageName, VersionName = Device.VersionName, VersionCode = Device.VersionCode };
	}
}
