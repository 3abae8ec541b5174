/*
 * Shows the Android side of the user messages: an AlertDialog whose buttons, dismissal or timeout
 * complete a task, a toast or short snackbar, and a long snackbar with an action button. Each call
 * goes through InvokeUIAsync, so callers on any thread get the work done on the UI thread.
 */
using Android.Widget;
using Google.Android.Material.Snackbar;
using Music.D;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Music
{
    public static partial class UIManager
    {
        /// <summary>
        /// Answers true for the positive button, false for the negative, null for the neutral one, a
        /// dismissal, the timeout, or when no activity is shown. withCancel lets back or a tap outside dismiss it.
        /// </summary>
        public static Task<bool?> ShowRetailMessageBox(string message, string title, string positiveButton, string negativeButton = "", string neutralButton = "", bool withCancel = true, int? timeoutMsec = null)
        {
            // Whichever comes first completes the task: a button, the dismissal or the missing
            // activity. Because TrySetResult ignores later results, a button's answer survives the
            // dismissal that follows the tap.
            var tcs = new TaskCompletionSource<bool?>();
            InvokeUIAsync(() =>
            {
                var activity = App.Instance.CurrentActivity;
                // With no activity to attach the dialog to, the caller gets null at once and no
                // dialog is built.
                if (activity == null)
                {
                    tcs.TrySetResult(null);
                    return;
                }

                var builder = new AlertDialog.Builder(activity).SetMessage(message).SetCancelable(withCancel);
                if (!string.IsNullOrEmpty(title))
                    builder.SetTitle(title);
                // An empty or null text leaves that button out of the dialog.
                if (!string.IsNullOrEmpty(positiveButton))
                    builder.SetPositiveButton(positiveButton, (s, e) => tcs.TrySetResult(true));
                if (!string.IsNullOrEmpty(negativeButton))
                    builder.SetNegativeButton(negativeButton, (s, e) => tcs.TrySetResult(false));
                if (!string.IsNullOrEmpty(neutralButton))
                    builder.SetNeutralButton(neutralButton, (s, e) => tcs.TrySetResult(null));

                var dialog = builder.Create();
                // Back, a tap outside and the timeout end up here, and so does each button tap
                // once its handler has run. So this gives null only when no button answered first.
                dialog.DismissEvent += (s, e) => tcs.TrySetResult(null);
                dialog.Show();
                // When the delay ends, the dialog is dismissed on the UI thread if it is still
                // showing, and DismissEvent then answers null. A dialog that has already closed is
                // left alone.
                if (timeoutMsec != null)
                {
                    Task.Delay(timeoutMsec.Value).ContinueWithUIThread(t =>
                    {
                        if (dialog.IsShowing)
                            dialog.Dismiss();
                    });
                }
            });
            // Returned before the dialog is shown; it completes only when one of the handlers
            // above runs.
            return tcs.Task;
        }

        public static void ShowRetailToast(string message, bool useSnackbar = false)
        {
            InvokeUIAsync(() =>
            {
                // The snackbar goes through the shared OneShotSnackbar at short length. The toast
                // uses the application context, so it needs no activity.
                if (useSnackbar)
                    OneShotSnackbar.Instance.Show(message, Snackbar.LengthShort);
                else
                    Toast.MakeText(App.Instance.AppContext, message, ToastLength.Short).Show();
            });
        }

        public static void ShowSnackbar(string message, string buttonText, Action action, int? duration = null)
        {
            // Without a duration the snackbar stays for Snackbar.LengthLong; the button text and
            // its action are handed over as one pair.
            InvokeUIAsync(() => OneShotSnackbar.Instance.Show(message, duration ?? Snackbar.LengthLong, (buttonText, action)));
        }
    }
}
