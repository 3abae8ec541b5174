/*
 * Tracks which activity is current and whether the app is in the foreground by counting started
 * activities through Android's lifecycle callbacks. The first start moves the app to the
 * foreground and loads all content; the app is then treated as activated, which notifies the
 * download manager and content refresher. When the count drops back to zero, the app moves to the
 * background, and the app is deactivated only if it was activated. Both state changes raise
 * events, show a debug toast and record a UTC timestamp.
 */
using Android.App;
using Android.OS;
using Music.D;
using System;

namespace Music
{
    public class AppLifecycleTracker : Java.Lang.Object, Application.IActivityLifecycleCallbacks
    {
        public event EventHandler<(Activity PreviousActivity, Activity CurrentActivity)>? CurrentActivityChanged;

        public event EventHandler<bool>? IsInForegroundChanged;

        public DateTimeOffset LastActivityChangedTime { get; private set; }

        public DateTimeOffset LastForegroundChangedTime { get; private set; }

        private Activity? currentActivity;
        public Activity? CurrentActivity
        {
            get
            {
                return currentActivity;
            }
            private set
            {
                // The event, toast and timestamp fire only on a real change, and handlers run
                // before LastActivityChangedTime is updated, so they still read the previous
                // change time.
                if (value != currentActivity)
                {
                    Activity? previous = currentActivity;
                    currentActivity = value;
                    CurrentActivityChanged?.Invoke(this, (previous, value));
                    Logger.ShowDebugToast($"{previous?.GetSimpleName()} => {value?.GetSimpleName()}");
                    LastActivityChangedTime = DateTimeOffset.UtcNow;
                }
            }
        }

        private bool isInForeground = false;
        public bool IsInForeground
        {
            get
            {
                return isInForeground;
            }
            private set
            {
                if (value != isInForeground)
                {
                    isInForeground = value;
                    IsInForegroundChanged?.Invoke(this, value);
                    Logger.ShowDebugToast($"{CurrentActivity?.GetSimpleName()} => Foreground: {value}");
                    // Stamped after the handlers run, like LastActivityChangedTime.
                    LastForegroundChangedTime = DateTimeOffset.UtcNow;
                }
            }
        }

        public void OnActivityResumed(Activity activity)
        {
            // CurrentActivity is only ever assigned, never cleared, so after the app goes to the
            // background it still holds the last activity.
            CurrentActivity = activity;
        }

        private int activityBaseCount;
        /// <summary>
        /// Example: A starts (count 1, foreground), B starts (2), A stops (1), B stops (0,
        /// background). Because Android starts the next activity before stopping the old one,
        /// switching screens keeps the count above zero.
        /// </summary>
        public async void OnActivityStarted(Activity activity)
        {
            CurrentActivity = activity;
            activityBaseCount++;
            if (activityBaseCount == 1)
            {
                IsInForeground = true;
                await ContentRefresher.Instance.LoadAllData();
                // LoadAllData is awaited, so the app may have gone to the background in the
                // meantime; in that case activation is skipped and appActivated stays false.
                if (IsInForeground)
                {
                    appActivated = true;
                    AppActivated();
                }
            }
        }

        /// <summary>
        /// Pairs each deactivation with an earlier activation, so AppDeactivated runs only after
        /// AppActivated has run.
        /// </summary>
        private bool appActivated;
        public void OnActivityStopped(Activity activity)
        {
            activityBaseCount--;
            if (activityBaseCount == 0)
            {
                IsInForeground = false;
                if (appActivated)
                {
                    appActivated = false;
                    AppDeactivated();
                }
            }
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityCreated(Activity? activity, Bundle? savedInstanceState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        private static void AppActivated()
        {
            ((AndroidDownloadManager)DownloadManager.Instance).OnAppActivated();
            ContentRefresher.Instance.OnAppActivated();
        }

        private static void AppDeactivated()
        {
            ((AndroidDownloadManager)DownloadManager.Instance).OnAppDeactivated();
        }
    }
}
