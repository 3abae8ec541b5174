/*
 * Tracks whether the screen is on and unlocked, and raises ScreenOnOff only when that combined
 * state changes. A broadcast receiver for screen-on, screen-off and user-present intents re-reads
 * the state through IsScreenOn without unlocking. It compares the result with the last known value
 * and fires the event only on a difference. IsScreenOn reports true only when the device is
 * interactive, the keyguard is not locked and a display is on. When asked, it first tries to
 * dismiss the keyguard through a callback helper that turns Android's dismissal callbacks into an
 * awaitable task.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Display;
using Android.OS;
using Android.Views;

namespace Music.D
{
    public class AndroidScreenManager : ScreenManager
    {
        public event EventHandler<bool> ScreenOnOff;

        private readonly AndroidBroadcastReceiver receiver;
        /// <summary>
        /// Null until the first broadcast, so the first broadcast always counts as a change and
        /// fires ScreenOnOff with whatever value it reads.
        /// </summary>
        private bool? lastKnownIsScreenOn;

        public AndroidScreenManager()
        {
            receiver = new AndroidBroadcastReceiver(
                new string[] { Intent.ActionScreenOn, Intent.ActionScreenOff, Intent.ActionUserPresent },
                App.Instance.AppContext, true);
            receiver.Received += async (s, e) =>
            {
                // Passes false so that merely observing a broadcast never asks the user to dismiss
                // the lock screen.
                bool isScreenOn = await IsScreenOn(false);
                bool changed = isScreenOn != lastKnownIsScreenOn;
                if (changed)
                {
                    lastKnownIsScreenOn = isScreenOn;
                    ScreenOnOff?.Invoke(this, isScreenOn);
                }
                Logger.ShowDebugToast($"{e.Action} IsScreenOn({isScreenOn}) Changed({changed})");
            };
        }

        protected override Task<bool> IsScreenOn(bool tryUnlockScreen)
        {
            return Task.Run(async () =>
            {
                // Dismissal is attempted only while a display is on, and its outcome is discarded
                // because the three checks below re-read the real state afterwards.
                if (tryUnlockScreen && IsAnyDisplayOn())
                {
                    _ = await KeyguardDismissHelper.TryDismissKeyguard();
                }
                bool? interactive = null;
                bool? keyguardLocked = null;
                bool? anyDisplayOn = null;
                // The && chain short-circuits, so checks after the first deciding one stay null in
                // the log; e.g. a non-interactive device logs IsInteractive(False) with
                // IsKeyguardLocked and AnyDisplayOn empty.
                bool result =
                    (interactive = IsInteractive()) == true &&
                    (keyguardLocked = IsKeyguardLocked()) == false &&
                    (anyDisplayOn = IsAnyDisplayOn()) == true;
                Logger.LogIfDebugEnabled($"IsInteractive({interactive}) IsKeyguardLocked({keyguardLocked}) AnyDisplayOn({anyDisplayOn})");
                return result;
            });
        }

        private static bool IsInteractive()
        {
            var powerManager = App.Instance.GetService<PowerManager>(Context.PowerService);
            return powerManager.IsInteractive;
        }

        private static bool IsKeyguardLocked()
        {
            var keyguardManager = App.Instance.GetService<KeyguardManager>(Context.KeyguardService);
            return keyguardManager.IsKeyguardLocked;
        }

        private static bool IsAnyDisplayOn()
        {
            var displayManager = App.Instance.GetService<DisplayManager>(Context.DisplayService);
            // Any display in the On state counts, not only the default one.
            return displayManager.GetDisplays().Any(k => k.State == DisplayState.On);
        }

        private class KeyguardDismissHelper : KeyguardManager.KeyguardDismissCallback
        {
            private readonly TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            public static async Task<bool> TryDismissKeyguard()
            {
                // RequestDismissKeyguard exists from API 26 (O); on older versions nothing is
                // attempted and false is returned.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var keyguardManager = App.Instance.GetService<KeyguardManager>(Context.KeyguardService);
                    if (keyguardManager.IsKeyguardLocked)
                    {
                        var helper = new KeyguardDismissHelper();
                        keyguardManager.RequestDismissKeyguard(App.Instance.CurrentActivity, helper);
                        // Waits, with no timeout, until one of the three callbacks below completes
                        // the task.
                        return await helper.tcs.Task;
                    }
                }
                return false;
            }

            public override void OnDismissSucceeded()
            {
                base.OnDismissSucceeded();
                // TrySetResult rather than SetResult, so a second callback on the same helper is
                // ignored instead of throwing.
                tcs.TrySetResult(true);
            }

            public override void OnDismissCancelled()
            {
                base.OnDismissCancelled();
                tcs.TrySetResult(false);
            }

            public override void OnDismissError()
            {
                base.OnDismissError();
                tcs.TrySetResult(false);
            }
        }
    }
}
