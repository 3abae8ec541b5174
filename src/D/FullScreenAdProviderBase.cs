/*
 * Base for full-screen ad providers. Show passes the ad policy check and the availability check
 * before calling the subclass's ShowInternal. ShowAdActivityHelper lets a subclass call an SDK
 * show action and then wait, through the app's lifecycle tracker, until the ad's activity appears
 * and is later left. ShowRewardedAdAskOrNull asks the user first and may start a purchase instead
 * of an ad.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;

namespace Music.D;

public abstract class FullScreenAdProviderBase : AdProvider
{
    public FullScreenAdProviderBase(string instanceSender) : base(instanceSender)
    {
    }

    public async Task<AdResult> Show()
    {
        if (!AdHelper.ShouldShowAd_Subscriber_PreRelease_QuotaExpiration(out var debugMsg))
        {
            LogEvent(nameof(Show), debugMsg);
            return AdResult.NothingShown;
        }

        if (!IsAvailable)
        {
            LogEvent(nameof(Show), "NotLoaded");
            return AdResult.NothingShown | AdResult.MoreThanTimeLimitButNotLoaded;
        }

        return await ShowInternal();
    }

    protected abstract Task<AdResult> ShowInternal();

    protected void OnAdClosed()
    {
        InvalidateLoadIfNeeded(TimeSpan.Zero);
    }

    /// <summary>
    /// Returns false when showAction fails or no matching activity becomes current within 3500 ms.
    /// Returns true only after the ad activity has been left, so the task stays pending while the
    /// ad is on screen.
    /// </summary>
    protected async Task<bool> ShowAdActivityHelper(Func<bool> showAction, string[] activityFullNames)
    {
        var tcsStart = new TaskCompletionSource<object>();
        var tcsEnd = new TaskCompletionSource<object>();

        // Class names are compared case-insensitively. Entering a listed activity signals start,
        // and leaving one for another activity signals end.
        void AppLifecycleTracker_CurrentActivityChanged(object s, (Activity oldActivity, Activity newActivity) e)
        {
            if (activityFullNames.Any(k => CommonUtilities.EqualsIgnoreCase(k, e.newActivity.ComponentName?.ClassName)))
            {
                tcsStart.TrySetResult(null);
            }
            else if (activityFullNames.Any(k => CommonUtilities.EqualsIgnoreCase(k, e.oldActivity.ComponentName?.ClassName)))
            {
                tcsEnd.TrySetResult(null);
            }
        }

        // The handler is attached before showAction so a switch raised during that call is not
        // missed, and it is detached in finally on every path.
        App.Instance.AppLifecycleTracker.CurrentActivityChanged += AppLifecycleTracker_CurrentActivityChanged;
        try
        {
            if (!showAction())
            {
                return false;
            }

            var start = DateTimeOffset.UtcNow;
            var success = await CommonUtilities.RunWithTimeout(tcsStart.Task, 3500);
            Logger.LogDebug_Silence("AdStartedDelay (ms)", CommonUtilities.GetNumberBucket((DateTimeOffset.UtcNow - start).TotalMilliseconds, 350));

            if (success)
            {
                LogEvent(nameof(Show), "Shown");
                // This wait has no timeout. It completes only when the ad activity is left.
                await tcsEnd.Task;
                return true;
            }

            LogEvent(nameof(Show), "NotStartedTimeout InForeground(" + App.Instance.AppLifecycleTracker.IsInForeground + ")");
            return false;
        }
        finally
        {
            App.Instance.AppLifecycleTracker.CurrentActivityChanged -= AppLifecycleTracker_CurrentActivityChanged;
        }
    }

    /// <summary>
    /// Returns null only when the dialog yields true, so the caller goes on to show the ad. A
    /// dismissed dialog or a purchase attempt gives a result to return directly.
    /// </summary>
    protected async Task<AdResult?> ShowRewardedAdAskOrNull()
    {
        var hasSubscribed = await DialogRewardedAdAskFragment.ShowDialog();
        if (hasSubscribed == null) // Dialog dismissed
        {
            LogEvent(nameof(Show), "Denied");
            return AdResult.SomethingShown;
        }

        if (hasSubscribed == false)
        {
            var subscribeResult = await BillingManager.Instance.PurchaseWithOneClick();
            LogEvent(nameof(Show), subscribeResult.ToString());
            return AdResult.SomethingShown | (subscribeResult == PurchaseResult.Subscribed ? AdResult.AdShownOrSubscribed : 0);
        }

        return null;
    }
}
