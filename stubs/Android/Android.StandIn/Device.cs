// Stand-in for the phone itself: boots the app, keeps the activity stack, services, receivers, overlays and notifications.
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.StandIn
{
	/// <summary>
	/// The device the app runs on. Everything that changes the app's state runs on the main looper;
	/// call <see cref="Run"/> / <see cref="Invoke{T}"/> from other threads and <see cref="Idle"/> to
	/// wait until the main thread has nothing left to do.
	/// </summary>
	public static partial class Device
	{
		static readonly List<Activity> stack = new();
		static readonly List<Java.Lang.Object> overlays = new();
		static readonly List<Intent> externalIntents = new();
		static readonly Dictionary<Type, ServiceRecord> services = new();
		static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new();
		static readonly Dictionary<string, Java.Lang.Object> systemServices = new();
		static readonly HashSet<string> granted = new();
		static readonly Dictionary<string, Type> javaTypes = new();
		static int startId;
		static bool screenOn = true;

		static Device()
		{
			DataDir = System.Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") is { Length: > 0 } dir
				? dir
				: Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Android.StandIn");
		}

		/// <summary>The app's private data folder (env ANDROID_DATA_DIR).</summary>
		public static string DataDir { get; set; }
		public static string PackageName { get; private set; } = "app";
		public static string VersionName { get; private set; } = "1.0";
		public static int VersionCode { get; private set; } = 1;
		public static Application? Application { get; private set; }
		static string? appLabel;

		/// <summary>A label of the manifest or an attribute ("@string/name" or text); the app's label when null.</summary>
		internal static string? Label(string? label)
		{
			label ??= appLabel;
			if (label != null && label.StartsWith("@string/"))
			{
				var resources = Android.Content.Res.Resources.System;
				label = resources.GetString(resources.GetIdentifier(label, "string", PackageName));
			}
			return label;
		}

		/// <summary>Activities from bottom to top (finished ones are gone).</summary>
		public static IReadOnlyList<Activity> Activities => Main.Invoke(() => stack.Where(a => !a.IsFinishing).ToList());
		public static Activity? CurrentActivity => Main.Invoke(() => stack.LastOrDefault(a => !a.IsFinishing));

		/// <summary>What is shown above the current activity, bottom to top: dialogs, toasts, snackbars, popup menus, action modes.</summary>
		public static IReadOnlyList<Java.Lang.Object> Overlays => Main.Invoke(() => overlays.ToList());

		/// <summary>Intents that no activity of the app handles (browser, share sheet, system settings).</summary>
		public static IReadOnlyList<Intent> ExternalIntents
		{
			get
			{
				lock (externalIntents)
				{
					return externalIntents.ToList();
				}
			}
		}

		/// <summary>Whether permission requests, and drawing over other apps when the app opens its settings screen, are granted (the default) or denied.</summary>
		public static bool GrantPermissions { get; set; } = true;

		public static bool Locked { get; set; }

		/// <summary>Turning the screen off locks the device; both send the system broadcasts.</summary>
		public static bool ScreenOn
		{
			get => screenOn;
			set
			{
				if (screenOn != value)
				{
					screenOn = value;
					Locked |= !value;
					SendBroadcast(new Intent(value ? Intent.ActionScreenOn : Intent.ActionScreenOff));
				}
			}
		}

		static Looper Main => Looper.MainLooper;

		static ContentResolver? contentResolver;
		internal static ContentResolver ContentResolver => contentResolver ??= new ContentResolver(Application);

		/// <summary>Creates the application, runs its OnCreate and starts the MainLauncher activity; returns when the device is idle.</summary>
		public static Application Boot(Type applicationType)
		{
			ReadManifest(applicationType.Assembly);
			// The phone's language is English; an Android app's runtime takes its UI culture from it.
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
			// As on a phone, the app's isolated storage lives in its private data folder.
			System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory("files").AbsolutePath);
			var application = Main.Invoke(() =>
			{
				var app = (Application)(applicationType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }) is { } ctor
					? ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
					: Activator.CreateInstance(applicationType)!);
				Application = app;
				app.OnCreate();
				var launcher = AppTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				if (launcher != null)
				{
					app.StartActivity(new Intent(app, launcher).SetAction(Intent.ActionMain).AddFlags(ActivityFlags.NewTask));
				}
				return app;
			});
			Idle();
			return application;
		}

		static void ReadManifest(Assembly appAssembly)
		{
			PackageName = appAssembly.GetName().Name!.ToLowerInvariant();
			var file = Path.Combine(Path.GetDirectoryName(appAssembly.Location)!, "AndroidManifest.xml");
			if (File.Exists(file))
			{
				XNamespace android = "http://schemas.android.com/apk/res/android";
				var root = XDocument.Load(file).Root!;
				PackageName = (string?)root.Attribute("package") ?? PackageName;
				VersionName = (string?)root.Attribute(android + "versionName") ?? VersionName;
				VersionCode = int.TryParse((string?)root.Attribute(android + "versionCode"), out var code) ? code : VersionCode;
				appLabel = (string?)root.Element("application")?.Attribute(android + "label");
			}
		}

		/// <summary>Runs the action on the main thread and waits for it.</summary>
		public static void Run(Action action) => Main.Invoke(() =>
		{
			action();
			return 0;
		});

		/// <summary>Runs the function on the main thread and returns its result.</summary>
		public static T Invoke<T>(Func<T> func) => Main.Invoke(func);

		static int networkRequests;

		/// <summary>Counts a request on the device network (AndroidMessageHandler) until it is answered: the device is not idle meanwhile.</summary>
		public static void NetworkRequestStarted() => Interlocked.Increment(ref networkRequests);

		public static void NetworkRequestEnded() => Interlocked.Decrement(ref networkRequests);

		/// <summary>
		/// Waits until the main thread has no message due and no device-network request is unanswered, and stays so for
		/// <paramref name="quietMillis"/> (work on other threads may post back meanwhile), or until the timeout; returns whether it got idle.
		/// </summary>
		public static bool Idle(int timeoutMillis = 10000, int quietMillis = 50)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			var quietSince = -1L;
			while (watch.ElapsedMilliseconds < timeoutMillis)
			{
				if (Main.NextDueIn() == 0 || Volatile.Read(ref networkRequests) > 0)
				{
					quietSince = -1;
				}
				else if (quietSince < 0)
				{
					quietSince = watch.ElapsedMilliseconds;
				}
				else if (watch.ElapsedMilliseconds - quietSince >= quietMillis)
				{
					return true;
				}
				Thread.Sleep(5);
			}
			return false;
		}

		/// <summary>Waits until the condition (checked on the main thread) holds, or the timeout; returns whether it held.</summary>
		public static bool WaitUntil(Func<bool> condition, int timeoutMillis = 10000)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (!Invoke(condition))
			{
				if (watch.ElapsedMilliseconds >= timeoutMillis)
				{
					return false;
				}
				Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>Runs the action on the main thread, then waits until idle.</summary>
		public static void Do(Action action)
		{
			Run(action);
			Idle();
		}

		/// <summary>The back key: closes the top dialog, popup or action mode, else an expanded toolbar action view, else the current activity handles it.</summary>
		public static void Back() => Do(() =>
		{
			var activity = stack.LastOrDefault(a => !a.IsFinishing);
			var overlay = overlays.LastOrDefault(o => o is IDismissible);
			if (overlay != null)
			{
				((IDismissible)overlay).DismissByBack();
			}
			else if (activity?.OptionsMenu?.Items.FirstOrDefault(i => i.IsActionViewExpanded) is { } expanded)
			{
				expanded.CollapseActionView();
			}
			else
			{
				activity?.OnBackPressed();
			}
		});

		/// <summary>Sends a system broadcast to the receivers registered for its action.</summary>
		public static void SendBroadcast(Intent intent)
		{
			Main.Post(() =>
			{
				foreach (var (receiver, _) in receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList())
				{
					receiver.OnReceive(Application, intent);
				}
			});
		}

		internal static Intent? RegisterReceiver(BroadcastReceiver? receiver, IntentFilter filter)
		{
			if (receiver != null)
			{
				Main.Invoke(() =>
				{
					receivers.Add((receiver, filter));
					return 0;
				});
			}
			return null;
		}

		internal static void UnregisterReceiver(BroadcastReceiver receiver) => Main.Invoke(() => receivers.RemoveAll(r => r.Receiver == receiver));

		internal static void AddOverlay(Java.Lang.Object overlay) => Main.Invoke(() =>
		{
			overlays.Remove(overlay);
			overlays.Add(overlay);
			return 0;
		});

		internal static void RemoveOverlay(Java.Lang.Object overlay) => Main.Invoke(() => overlays.Remove(overlay));

		internal static Java.IO.File Directory(string name)
		{
			var path = Path.Combine(DataDir, PackageName, name);
			System.IO.Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		internal static Java.Lang.Object? GetSystemService(string name, Context context)
		{
			lock (systemServices)
			{
				if (!systemServices.TryGetValue(name, out var service) && Context.SystemServices.TryGetValue(name, out var factory))
				{
					systemServices[name] = service = factory(context.ApplicationContext);
				}
				return service;
			}
		}

		/// <summary>Granted permissions outlive the app's process, as on a phone: they are kept in the app's data folder.</summary>
		static string GrantedFile => Path.Combine(DataDir, PackageName, "permissions");

		internal static bool IsGranted(string permission)
		{
			lock (granted)
			{
				return granted.Contains(permission) || (File.Exists(GrantedFile) && File.ReadLines(GrantedFile).Contains(permission));
			}
		}

		internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			Main.Post(() =>
			{
				var results = permissions.Select(p =>
				{
					lock (granted)
					{
						if (GrantPermissions && granted.Add(p))
						{
							File.AppendAllLines(GrantedFile, [p]);
						}
						return IsGranted(p) ? Permission.Granted : Permission.Denied;
					}
				}).ToArray();
				activity.PerformRequestPermissionsResult(requestCode, permissions, results);
			});
		}

		/// <summary>The Java class name of an app type: its [Activity]/[Service]/[Register] name, else its full name.</summary>
		public static string JavaName(Type type) =>
			type.GetCustomAttribute<ActivityAttribute>()?.Name
			?? type.GetCustomAttribute<ServiceAttribute>()?.Name
			?? type.GetCustomAttribute<Android.Runtime.RegisterAttribute>()?.Name
			?? type.FullName!;

		/// <summary>Finds a type of the loaded assemblies by its Java class name.</summary>
		public static Type? FindType(string javaName)
		{
			lock (javaTypes)
			{
				if (!javaTypes.TryGetValue(javaName, out var type))
				{
					type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes).FirstOrDefault(t => JavaName(t) == javaName);
					if (type != null)
					{
						javaTypes[javaName] = type;
					}
				}
				return type;
			}
		}

		static IEnumerable<Type> AppTypes() => Application == null ? Type.EmptyTypes : LoadableTypes(Application.GetType().Assembly);

		static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null)!;
			}
		}

		static Type? Resolve(Intent intent, Type baseType)
		{
			var type = intent.Component == null ? null : FindType(intent.Component.ClassName);
			if (type == null && intent.Action != null)
			{
				type = AppTypes().FirstOrDefault(t => baseType.IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)
					&& ((f.DataSchemes ?? (f.DataScheme == null ? null : new[] { f.DataScheme })) is { } schemes ? schemes.Contains(intent.Data?.Scheme) : intent.Data == null)));
			}
			return type != null && baseType.IsAssignableFrom(type) ? type : null;
		}

		// Activities

		/// <summary>Hands an intent to the system as another app would (e.g. the browser opening the app's URL scheme).</summary>
		public static void StartActivity(Intent intent) => StartActivity(intent, Application!);

		internal static void StartActivity(Intent intent, Context from, (Activity Caller, int RequestCode)? resultTarget = null)
		{
			var type = Resolve(intent, typeof(Activity));
			if (type == null)
			{
				lock (externalIntents)
				{
					externalIntents.Add(intent);
				}
				if (intent.Action == Intent.ActionView && intent.Data?.Scheme is "http" or "https")
				{
					Browse(intent.Data.ToString());
				}
				if (intent.Action == Android.Provider.Settings.ActionManageOverlayPermission)
				{
					Android.Provider.Settings.DrawOverlaysAllowed |= GrantPermissions;
				}
				if (resultTarget is var (caller, requestCode))
				{
					Main.Post(() => caller.PerformActivityResult(requestCode, Result.Canceled, null));
				}
				return;
			}
			Main.Post(() => Launch(type, intent, resultTarget));
		}

		/// <summary>The browser: loads the page over the device network; a redirect to another app's scheme opens that app.</summary>
		static async void Browse(string url)
		{
			try
			{
				using var response = await Android.Net.DeviceHttp.GetAsync(url, null);
				if (response.Headers.Location is { IsAbsoluteUri: true } location)
				{
					StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(location.OriginalString)));
				}
			}
			catch (HttpRequestException)
			{
			}
		}

		static void Launch(Type type, Intent intent, (Activity Caller, int RequestCode)? resultTarget)
		{
			var attribute = type.GetCustomAttribute<ActivityAttribute>();
			var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || attribute?.LaunchMode is LaunchMode.SingleTop or LaunchMode.SingleTask or LaunchMode.SingleInstance;
			var live = stack.Where(a => !a.IsFinishing).ToList();
			var existing = intent.Flags.HasFlag(ActivityFlags.ClearTop) || attribute?.LaunchMode is LaunchMode.SingleTask or LaunchMode.SingleInstance
				? live.LastOrDefault(a => a.GetType() == type)
				: live.LastOrDefault() is { } top && top.GetType() == type ? top : null;
			if (existing != null)
			{
				foreach (var above in live.Skip(live.IndexOf(existing) + 1))
				{
					above.Finish();
				}
				if (singleTop)
				{
					DeliverNewIntent(existing, intent);
					Settle();
					return;
				}
				if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
				{
					existing.Finish();
				}
			}

			var activity = (Activity)Activator.CreateInstance(type)!;
			activity.Intent = intent;
			activity.ResultTarget = resultTarget;
			foreach (var other in live.Where(a => a.State == Activity.LifecycleState.Resumed))
			{
				Move(other, Activity.LifecycleState.Paused);
			}
			stack.Add(activity);
			activity.State = Activity.LifecycleState.Created;
			activity.PerformCreate();
			Settle();
		}

		static void DeliverNewIntent(Activity activity, Intent intent)
		{
			var resumed = activity.State == Activity.LifecycleState.Resumed;
			if (resumed)
			{
				Move(activity, Activity.LifecycleState.Paused);
			}
			activity.Intent = intent;
			activity.PerformNewIntent(intent);
		}

		/// <summary>Brings every activity to its due state: the top one resumed, the others stopped, finished ones destroyed.</summary>
		internal static void Settle()
		{
			var top = stack.LastOrDefault(a => !a.IsFinishing);
			foreach (var activity in stack.Where(a => a != top && a.State == Activity.LifecycleState.Resumed).ToList())
			{
				Move(activity, Activity.LifecycleState.Paused);
			}
			if (top != null && top.State != Activity.LifecycleState.Resumed)
			{
				Move(top, Activity.LifecycleState.Resumed);
			}
			foreach (var activity in stack.Where(a => a != top).ToList())
			{
				if (!activity.IsFinishing && activity.State != Activity.LifecycleState.Stopped)
				{
					Move(activity, Activity.LifecycleState.Stopped);
				}
				if (!activity.IsFinishing && activity.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
				{
					activity.Finish();
				}
				if (activity.IsFinishing)
				{
					Move(activity, Activity.LifecycleState.Destroyed);
					stack.Remove(activity);
					if (activity.ResultTarget is var (caller, requestCode))
					{
						caller.PerformActivityResult(requestCode, activity.ResultValue.Code, activity.ResultValue.Data);
					}
				}
			}
		}

		static void Move(Activity activity, Activity.LifecycleState target)
		{
			var s = activity.State;
			switch (target)
			{
				case Activity.LifecycleState.Resumed:
					if (s == Activity.LifecycleState.Stopped)
					{
						activity.PerformRestart();
					}
					if (s is Activity.LifecycleState.Created or Activity.LifecycleState.Stopped)
					{
						activity.State = Activity.LifecycleState.Started;
						activity.PerformStart();
					}
					activity.State = Activity.LifecycleState.Resumed;
					activity.PerformResume();
					OnResumed(activity);
					break;
				case Activity.LifecycleState.Paused:
					if (s == Activity.LifecycleState.Resumed)
					{
						activity.State = Activity.LifecycleState.Paused;
						activity.PerformPause();
					}
					break;
				case Activity.LifecycleState.Stopped:
					Move(activity, Activity.LifecycleState.Paused);
					if (activity.State is Activity.LifecycleState.Started or Activity.LifecycleState.Paused)
					{
						activity.State = Activity.LifecycleState.Stopped;
						activity.PerformStop();
					}
					break;
				case Activity.LifecycleState.Destroyed:
					if (s != Activity.LifecycleState.Destroyed)
					{
						Move(activity, Activity.LifecycleState.Stopped);
						activity.State = Activity.LifecycleState.Destroyed;
						activity.PerformDestroy();
						foreach (var overlay in overlays.OfType<IDismissible>().Where(o => o.Owner == activity).ToList())
						{
							overlays.Remove((Java.Lang.Object)overlay);
						}
					}
					break;
			}
		}

		static partial void OnResumed(Activity activity);

		// Services

		sealed class ServiceRecord
		{
			public Service Service = null!;
			public bool Started;
			public IBinder? Binder;
			public bool Bound;
			public readonly List<IServiceConnection> Connections = new();
		}

		static ServiceRecord Create(Type type)
		{
			if (!services.TryGetValue(type, out var record))
			{
				record = new ServiceRecord { Service = (Service)Activator.CreateInstance(type)! };
				services[type] = record;
				record.Service.OnCreate();
			}
			return record;
		}

		internal static ComponentName? StartService(Intent intent)
		{
			var type = Resolve(intent, typeof(Service));
			if (type == null)
			{
				return null;
			}
			Main.Post(() =>
			{
				var record = Create(type);
				record.Started = true;
				record.Service.OnStartCommand(intent, 0, ++startId);
			});
			return new ComponentName(PackageName, JavaName(type));
		}

		internal static bool BindService(Intent intent, IServiceConnection connection, Bind flags)
		{
			var type = Resolve(intent, typeof(Service));
			if (type == null)
			{
				return false;
			}
			Main.Post(() =>
			{
				if (!services.ContainsKey(type) && !flags.HasFlag(Bind.AutoCreate))
				{
					return;
				}
				var record = Create(type);
				if (!record.Bound)
				{
					record.Binder = record.Service.OnBind(intent);
					record.Bound = true;
				}
				record.Connections.Add(connection);
				if (record.Binder != null)
				{
					connection.OnServiceConnected(new ComponentName(PackageName, JavaName(type)), record.Binder);
				}
			});
			return true;
		}

		internal static void UnbindService(IServiceConnection connection)
		{
			Main.Post(() =>
			{
				foreach (var record in services.Values.Where(r => r.Connections.Remove(connection)).ToList())
				{
					if (record.Connections.Count == 0)
					{
						record.Service.OnUnbind(null);
						record.Bound = false;
						StopIfUnused(record);
					}
				}
			});
		}

		internal static bool StopService(Intent intent)
		{
			var type = Resolve(intent, typeof(Service));
			if (type == null)
			{
				return false;
			}
			Main.Post(() =>
			{
				if (services.TryGetValue(type, out var record))
				{
					record.Started = false;
					StopIfUnused(record);
				}
			});
			return true;
		}

		static void StopIfUnused(ServiceRecord record)
		{
			if (!record.Started && record.Connections.Count == 0)
			{
				services.Remove(record.Service.GetType());
				record.Service.OnDestroy();
			}
		}

		/// <summary>The running service of that type, if any.</summary>
		public static Service? RunningService(Type type) => Main.Invoke(() => services.GetValueOrDefault(type)?.Service);
	}

	/// <summary>An overlay that Back closes (dialog, popup menu, action mode).</summary>
	internal interface IDismissible
	{
		Activity? Owner { get; }
		void DismissByBack();
	}
}
