/*
 * Android application subclass that exposes itself as a static singleton, follows the current
 * activity through a lifecycle tracker, sets up the media manager at startup and caches system
 * services by name.
 */
using System.Collections.Concurrent;
using Android.App;
using Android.Runtime;
using Android.Content;

namespace Music.D;

[Application(Debuggable = false)]
public class App : Application
{
    private readonly ConcurrentDictionary<string, Java.Lang.Object> systemServices = new();

    /// <summary>
    /// The runtime calls this constructor when it creates the Java peer, so Instance is set before
    /// OnCreate runs.
    /// </summary>
    public App(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
        Instance = this;
    }

    public static App Instance { get; private set; }

    public AppLifecycleTracker AppLifecycleTracker { get; } = new();

    public Activity CurrentActivity => AppLifecycleTracker.CurrentActivity;

    public Context AppContext { get; private set; }

    public override void OnCreate()
    {
        base.OnCreate();
        AppContext = ApplicationContext;

        RegisterActivityLifecycleCallbacks(AppLifecycleTracker);

        var sm = new MediaSessionManager();
        Plugin.MediaManager.CrossMediaManager.Init(new AudioPlayer(sm), () => sm.NotificationManager);
    }

    /// <summary>
    /// Fetches each service once per name and reuses it afterwards. Two concurrent first calls may
    /// both fetch it, and the later store wins. The cast to T runs on every call.
    /// </summary>
    public T GetService<T>(string name) where T : Java.Lang.Object
    {
        if (!systemServices.TryGetValue(name, out var service))
        {
            service = GetSystemService(name);
            systemServices[name] = service;
        }

        return (T)service;
    }
}
