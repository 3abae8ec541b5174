/*
 * Base class for one ad source. It records when it last loaded successfully and whether a reload
 * is required. ReloadIfNeeded starts a load through the subclass's ReloadInternal and stores one
 * pending TaskCompletionSource. Overlapping calls await that same task. The task completes either
 * when the subclass reports OnAdLoadCompleted or after a 30-second timeout, whichever comes first,
 * and the outcome and load time are logged.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Views;

namespace Music.D
{
    public abstract class AdProvider
    {
        private readonly string logEventName;
        private TaskCompletionSource<(AdState loadResult, bool everLoaded)> tcsReload = null;

        public AdProvider(string instanceSender)
        {
            // Every event from this provider is logged under the sender name joined to the
            // concrete type name with an underscore.
            logEventName = $"{instanceSender}_{GetType().Name}";
        }

        public abstract bool IsAvailable { get; }

        /// <summary>
        /// A load counts as fresh while the source is available, no reload is flagged and the last
        /// success is within the one-hour cache timeout.
        /// </summary>
        public bool IsAvailableAndLoadedInLastHour =>
            IsAvailable &&
                !reloadRequired &&
                !CommonUtilities.TimePassThan(lastAdLoadTime.UtcTicks, Constants.OneHourAdCacheTimeout);

        /// <summary>
        /// DateTimeOffset.MinValue serves as the "never loaded" marker until the first successful
        /// load.
        /// </summary>
        protected bool EverLoaded =>
            lastAdLoadTime != DateTimeOffset.MinValue;

        public event EventHandler AdLoadCompleted;

        public virtual void OnEnterRunning(Activity activity) { }

        public virtual void OnExitRunning(Activity activity) { }

        protected abstract void ReloadInternal();

        public void LogEvent(string name, string value, bool silence = false)
        {
            if (silence)
            {
                Logger.LogEvent_Silence(logEventName, (name, value));
            }
            else
            {
                Logger.LogEvent(logEventName, (name, value));
            }
        }

        /// <summary>
        /// Only ever sets the flag. Clearing it happens in OnAdLoadCompleted, on a Loaded result.
        /// </summary>
        public void InvalidateLoadIfNeeded(TimeSpan forceReload)
        {
            if (CommonUtilities.TimePassThan(lastAdLoadTime.UtcTicks, forceReload))
            {
                this.reloadRequired = true;
            }
        }

        /// <summary>
        /// Starts as true, so the first ReloadIfNeeded always issues a load.
        /// </summary>
        private bool reloadRequired = true;
        private DateTimeOffset lastAdLoadTime = DateTimeOffset.MinValue;

        /// <summary>
        /// Async void, so callers cannot await it. A call made while tcsReload is set skips
        /// starting a new load and awaits the pending one.
        /// </summary>
        public async void ReloadIfNeeded()
        {
            if (tcsReload == null)
            {
                if (IsAvailableAndLoadedInLastHour)
                {
                    return;
                }

                LogEvent("LoadRequest", "Request");
                var start = DateTimeOffset.UtcNow;
                var tcs = tcsReload = new TaskCompletionSource<(AdState, bool)>();
                // Whichever comes first, the timeout or the real result, completes the task,
                // because both use TrySetResult.
                Task.Delay(30000).ContinueWithUIThread(t =>
                    tcs.TrySetResult(((AdState.NoLoadTimeout, this.EverLoaded))));

                // Called after tcsReload is assigned, so a result reported synchronously inside
                // ReloadInternal still finds the pending task.
                ReloadInternal();

                // Clears tcsReload so the next call can start a new load. The elapsed time is
                // logged as a GetNumberBucket value with a step of 3000.
                tcs.Task.ContinueWithUIThread(t =>
                    {
                        tcsReload = null;
                        var ms = CommonUtilities.GetNumberBucket((DateTimeOffset.UtcNow - start).TotalMilliseconds, 3000);
                        Logger.LogEvent_Silence(logEventName,
                            ("LoadResult", $"{t.Result.loadResult} EverLoaded({t.Result.everLoaded})"),
                            ("LoadTime (msec)", ms),
                            ($"LoadTime (msec) {t.Result.loadResult}", ms));
                    });
            }

            await tcsReload.Task;
        }

        protected virtual void OnAdLoadCompleted(AdState loadResult)
        {
            // Captured before lastAdLoadTime changes, so the logged flag means "had loaded before
            // this result".
            var everLoaded = this.EverLoaded;
            this.reloadRequired = loadResult != AdState.Loaded;
            if (loadResult == AdState.Loaded)
            {
                this.lastAdLoadTime = DateTimeOffset.UtcNow;
                ConnectivityHelper.Instance.SetPossibleState(ConnectivityState.Online, doBackupCheck: true);
            }
            else if (loadResult == AdState.NoConnectivity)
            {
                ConnectivityHelper.Instance.SetPossibleState(ConnectivityState.Offline, doBackupCheck: true);
            }

            // True only when this result actually completed a pending request. A missing task, or
            // one already finished by the timeout, is logged as NoRequest instead.
            if (tcsReload?.TrySetResult((loadResult, everLoaded)) != true)
            {
                LogEvent("LoadRequest", $"NoRequest: {loadResult} EverLoaded({everLoaded})");
            }

            AdLoadCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
