/*
 * Collects Android helpers used across the app: extension methods for reparenting views, popup
 * menus, fragment lookup, resource colors, margins and text truncation. It also turns lifecycle
 * events, activity switches and dialog buttons into awaitable Tasks through TaskCompletionSource,
 * and includes a debug command switch. ImageHelper and BlurTransformation wrap Glide image
 * loading. Many helpers reach the current activity or app context through App.Instance, so they
 * assume that object is initialized and, where they use CurrentActivity, that an activity is
 * current. The awaitable helpers subscribe to their event before running the triggering action and
 * unsubscribe in finally, so an event raised during the action is still seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using Bumptech.Glide;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Load.Engine.BitmapRecycle;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Load.Resource.Drawable;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using Bumptech.Glide.Request.Transition;
using Java.Security;
using static Android.Text.TextDirectionHeuristics;
using Activity = Android.App.Activity;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;
using Uri = Android.Net.Uri;


namespace Music.D
{
    public static class AndroidHelper
    {
        /// <summary>
        /// Returns true only when debug mode is on and the command is one of the keys below;
        /// disabled debug mode or an unknown key returns false, so the caller can treat the text as
        /// ordinary input. The "crash" key does not return at all but throws straight into the
        /// awaiting caller.
        /// </summary>
        public static async Task<bool> TestCommandIfDebugEnabled(string command) {
            if (!AppSettingsData.DebugEnabled) {
                return false;
            }

            // The switch compares strings exactly and case-sensitively, so "L" or " l" falls
            // through to default and returns false.
            switch (command) {
                case "l":
                    await Logger.ShowLog();
                    return true;

                case "i":
                    // Waits two seconds before asking the current activity's AdManager. The cast
                    // requires the current activity to derive from ActivityBase and throws
                    // InvalidCastException otherwise; the rewarded-ad case below has the same
                    // requirement.
                    await Task.Delay(2000);
                    await ((ActivityBase)App.Instance.CurrentActivity).AdManager.ShowInterstitialAd();
                    return true;

                case "r":
                    await Task.Delay(2000);
                    await ((ActivityBase)App.Instance.CurrentActivity).AdManager.ShowRewardedAd();
                    return true;

                case "k":
                    DialogKeyFragment.ShowDialog();
                    return true;

                case "crash":
                    throw new InvalidOperationException("Test crash from AndroidHelper command");

                case "lhenv":
                    Logger.ShowDebugMessageBox(AppCenterManager.Sentry_DiagnosticInfo());
                    return true;

                case "lhtest":
                    AppCenterManager.Sentry_CaptureVerificationEvent("secret-command");
                    Logger.ShowDebugMessageBox("Lighthouse: non-fatal Sentry verification event sent");
                    return true;

                case "lhcrash":
                    // Posting the throw to the main looper makes it run later on the UI thread,
                    // outside this method's call chain, so the exception is unhandled there
                    // instead of reaching the awaiting caller, and this case still returns true.
                    new Handler(Looper.MainLooper).Post(() =>
                        throw new InvalidOperationException("Operation Lighthouse: deliberate unhandled UI-thread crash (verifies Sentry hook + env tag)"));
                    return true;

                default:
                    return false;
            }
        }


        /// <summary>
        /// Android lets a view have only one parent, so the view is detached from its current
        /// parent before being added to parentView. If it is already a child of parentView nothing
        /// changes, even when index asks for another position. A null parentView only detaches it,
        /// and a null index appends it at the end.
        /// </summary>
        public static void AssignOwnership(this ViewGroup view, ViewGroup parentView, int? index = null) {
            // https://stackoverflow.com/questions/8736542/view-already-has-a-parent-when-trying-to-make-it-child-of-linear-layout
            var parent = view.Parent as ViewGroup;

            if (parent != null) {
                if (parent == parentView) {
                    return;
                }

                parent.RemoveView(view);
            }

            if (parentView != null) {
                if (index == null) {
                    parentView.AddView(view);
                }
                else {
                    parentView.AddView(view, index.Value);
                }
            }
        }


        /// <summary>
        /// The menu is built only if ActivityBase.ExecuteIfCurrentAndRunning runs the callback.
        /// Each tuple becomes one item whose title is the resourceName text as given, with its own
        /// GenericListener, and items appear in the order the sequence yields them.
        /// </summary>
        public static void ShowPopup(this View sender, string caller, IEnumerable<(string resourceName, Action action)> actions) {
            ActivityBase.ExecuteIfCurrentAndRunning(
                caller,
                (activity) => {
                    var popupMenu = new PopupMenu(activity, sender);

                    foreach ((string resourceName, Action action) in actions) {
                        var genericListener = new GenericListener(action);
                        popupMenu.Menu.Add(resourceName).SetOnMenuItemClickListener(genericListener);
                    }

                    popupMenu.Show();
                },
                null);
        }


        /// <summary>
        /// Reuses a fragment already attached to container resourceId; only when none exists is the
        /// factory called and the new fragment committed with CommitAllowingStateLoss, which lets
        /// the commit proceed after the activity's state was saved at the cost of that change
        /// possibly being lost on restore. The final cast throws if the existing fragment is not a
        /// T.
        /// </summary>
        public static T GetOrCreate<T>(this FragmentManager fragmentManager, int resourceId, Func<T> factory) where T : Fragment {
            Fragment fragment = fragmentManager.FindFragmentById(resourceId);

            if (fragment == null) {
                fragment = factory();
                fragmentManager.BeginTransaction().Replace(resourceId, fragment).CommitAllowingStateLoss();
            }

            return (T)fragment;
        }


        /// <summary>
        /// Null or empty input gives null without parsing; a parse failure is logged together with
        /// the input string and also gives null.
        /// </summary>
        public static Uri ParseUriNullable(this string value) {
            if (!string.IsNullOrEmpty(value)) {
                try {
                    return Uri.Parse(value);
                }
                catch (Exception e) {
                    e.LogException(("Uri", value));
                }
            }

            return null;
        }

        /// <summary>
        /// Snippet from
        /// https://stackoverflow.com/questions/5950419/how-to-differentiate-touch-click-from-touch-hold-or-touch-move-behavior
        /// </summary>
        public static bool InClickThreshold(float initialX, float initialY, float endX, float endY) {
            // Each axis is tested separately against 10 units, so the allowed region is a square:
            // start (100,100) and end (108,95) give distances 8 and 5, a click; end (111,100)
            // gives 11 on X, not a click; end (110,110) still counts although its straight-line
            // distance is about 14.1.
            var distanceX = Math.Abs(initialX - endX);
            var distanceY = Math.Abs(initialY - endY);

            const float clickThreshold = 10;

            return distanceX <= clickThreshold && distanceY <= clickThreshold;
        }


        /// <summary>
        /// Before the view has been laid out Layout is null and the result is false. Only the last
        /// line's ellipsis count is examined, which is where a line limit places the ellipsis.
        /// </summary>
        public static bool IsTextTruncated(this TextView textView) {
            Layout layout = textView.Layout;

            if (layout != null) {
                int lines = layout.LineCount;

                if (lines > 0 && layout.GetEllipsisCount(lines - 1) > 0) {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Strips the package prefix from the component class name, e.g. "com.example.MainActivity"
        /// becomes "MainActivity". A name without a dot, or whose only dot is at index 0, is
        /// returned whole, and a null ComponentName yields an empty string.
        /// </summary>
        public static string GetSimpleName(this Activity activity) {
            string name = activity.ComponentName?.ClassName ?? string.Empty;

            if (!string.IsNullOrEmpty(name)) {
                // https://stackoverflow.com/questions/5641974/truncate-string-in-java-after-a-specific-character
                int index = name.LastIndexOf('.');

                if (index > 0) {
                    return name.Substring(index + 1);
                }
            }

            return name;
        }


        /// <summary>
        /// Runs action after subscribing; if it returns false the method returns false at once
        /// without waiting. If it returns true, the task finishes at the first
        /// IsInForegroundChanged carrying true, while false notifications are ignored, and there is
        /// no timeout, so it can wait indefinitely.
        /// </summary>
        public static async Task<bool> WaitForForeground(Func<bool> action) {
            var tcs = new TaskCompletionSource<object>();

            EventHandler<bool> handler = (s, inForeground) => {
                if (inForeground) {
                    tcs.TrySetResult(null);
                }
            };

            App.Instance.AppLifecycleTracker.IsInForegroundChanged += handler;

            try {
                if (action()) {
                    await tcs.Task;
                    return true;
                }

                return false;
            }
            finally {
                App.Instance.AppLifecycleTracker.IsInForegroundChanged -= handler;
            }
        }


        /// <summary>
        /// Completes at the first CurrentActivityChanged whose (old, new) pair satisfies predicate;
        /// the action runs after subscribing so a switch it triggers synchronously is not missed.
        /// An exception from the action propagates and still removes the handler.
        /// </summary>
        public static async Task WaitForActivity(Func<(Activity oldActivity, Activity newActivity), bool> predicate, Action action) {
            var tcs = new TaskCompletionSource<object>();

            EventHandler<(Activity oldActivity, Activity newActivity)> handler =
                (s, e) => {
                    if (predicate(e)) {
                        tcs.TrySetResult(null);
                    }
                };

            App.Instance.AppLifecycleTracker.CurrentActivityChanged += handler;

            try {
                action();
                await tcs.Task;
            }
            finally {
                App.Instance.AppLifecycleTracker.CurrentActivityChanged -= handler;
            }
        }


        /// <summary>
        /// Without single-top, SetFlags replaces any flags already on the intent with ClearTop
        /// alone. Intent.Component must be set, that is, the intent must be explicit, because its
        /// class name is read in both branches.
        /// </summary>
        public static async Task StartActivityHelper(this Activity currentActivity, Intent intent, bool isSingleTopActivity = false) {
            if (!isSingleTopActivity) {
                intent.SetFlags(ActivityFlags.ClearTop);
            }

            // A single-top intent targeting the current activity's own class, compared ignoring
            // case, is started without waiting for a change of current activity.
            if (isSingleTopActivity && intent.Component.ClassName.EqualsIgnoreCase(currentActivity.ComponentName?.ClassName)) {
                currentActivity.StartActivity(intent);
            }
            else {
                // Otherwise the returned task finishes only once an activity whose class name
                // matches the intent's component becomes current.
                await WaitForActivity(e => intent.Component.ClassName.EqualsIgnoreCase(e.newActivity.ComponentName?.ClassName),
                    () => currentActivity.StartActivity(intent));
            }
        }


        /// <summary>
        /// Opens the system share chooser from the current activity with plain text; any failure,
        /// such as no current activity, is logged and not rethrown.
        /// </summary>
        public static void Share(string value, string subject) {
            try {
                ShareCompat.IntentBuilder.From(App.Instance.CurrentActivity)
                    .SetType("text/plain")
                    .SetSubject(subject)
                    .SetText(value)
                    .StartChooser();
            }
            catch (Exception e) {
                e.LogException();
            }
        }


        public static void LaunchYoutube(string vid) {
            // The youtube app scheme is tried first; only when LaunchUrl reports false is the web
            // URL with the same id opened, and that second result is not checked.
            if (!PlatformUtilities.LaunchUrl("vnd.youtube:" + vid, false)) {
                PlatformUtilities.LaunchUrl("https://www.youtube.com/watch?v=" + vid, false);
            }
        }


        public static bool IsLandscape(this Activity activity) {
            // Reads a boolean resource by its numeric id, so the value follows whichever resource
            // qualifiers the activity's current configuration selects.
            return activity.Resources.GetBoolean(2130968578);
        }


        public static int GetStatusbarHeight() {
            var rect = new Rect();
            // The top edge of the window's visible display frame is the area above the visible
            // content, taken here as the status bar height; it requires a current activity with a
            // window.
            App.Instance.CurrentActivity.Window.DecorView.GetWindowVisibleDisplayFrame(rect);
            return rect.Top;
        }


        public static Color GetColor(int resource, Context context) {
            // ContextCompat resolves the color resource against the given context's theme on all
            // API levels; the three setters below all go through this method.
            return new Color(ContextCompat.GetColor(context, resource));
        }


        public static void SetBackground(this View view, int resource, Context context) {
            view.Background = ContextCompat.GetDrawable(context, resource);
        }


        public static void SetBackgroundColor(this View view, int resourceColor, Context context) {
            view.SetBackgroundColor(AndroidHelper.GetColor(resourceColor, context));
        }


        public static void SetTextColor(this TextView textView, int resourceColor, Context context) {
            textView.SetTextColor(AndroidHelper.GetColor(resourceColor, context));
        }


        public static void SetColorFilter(this ImageView imageView, int resourceColor, Context context) {
            // https://stackoverflow.com/questions/8386288/how-to-change-the-color-of-button-image-in-android/53956256#53956256
            imageView.SetColorFilter(AndroidHelper.GetColor(resourceColor, context));
        }


        public static void SetStartMargin(this LinearLayout view, int left_margin) {
            try {
                // The cast requires LinearLayout.LayoutParams; the copy constructor keeps the
                // other fields and only MarginStart changes. Assigning a new params object makes
                // the view lay out again. Any other params type fails the cast, which is logged,
                // and the view is left unchanged.
                var oldParams = (LinearLayout.LayoutParams)view.LayoutParameters;
                view.LayoutParameters = new LinearLayout.LayoutParams(oldParams) {
                    MarginStart = left_margin,
                };
            }
            catch (Exception e) {
                e.LogException();
            }
        }


        public static void SetBottomMargin(this LinearLayout view, int bottom_margin) {
            try {
                // Requires the view's params to be ConstraintLayout.LayoutParams; otherwise the
                // cast failure is logged and the view is left unchanged.
                var oldParams = (ConstraintLayout.LayoutParams)view.LayoutParameters;
                view.LayoutParameters = new ConstraintLayout.LayoutParams((ViewGroup.LayoutParams)oldParams) {
                    BottomMargin = bottom_margin,
                };
            }
            catch (Exception e) {
                e.LogException();
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread and plays the error.wav asset. The returned task finishes
        /// once playback has started, not when it ends. The player releases itself on completion or
        /// error, and if setup throws it is released at once and the exception logged.
        /// </summary>
        public static Task PlayErrorSound() {
            return Task.Run(() => {
                MediaPlayer mediaPlayer = null;

                try {
                    mediaPlayer = new MediaPlayer();

                    mediaPlayer.Completion += (s, e) => {
                        mediaPlayer.Release();
                    };

                    mediaPlayer.Error += (s, e) => {
                        mediaPlayer.Release();
                    };

                    // Prepare is synchronous, so Start follows it directly without waiting for a
                    // prepared callback.
                    using (AssetFileDescriptor afd = App.Instance.AppContext.Assets.OpenFd("error.wav")) {
                        mediaPlayer.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);

                        mediaPlayer.Prepare();
                        mediaPlayer.Start();
                    }
                }
                catch (Exception e) {
                    mediaPlayer?.Release();
                    e.LogException();
                }
            });
        }


        /// <summary>
        /// Acts only when the item's data is a DeviceSong. The whole file is copied into memory and
        /// passed with its original file name to LogException on the given exception. A non-success
        /// open result is skipped with nothing logged.
        /// </summary>
        public static Task UploadDeviceSong(Exception e, NowPlayingSongItem songItem) {
            return Task.Run(() => {
                if (songItem.Data is DeviceSong deviceSong) {
                    OperationResult<System.IO.Stream> res = AndroidStorageManager.OpenFileStream_Blocking(songItem.UniqueId);

                    if (res.Code == ResultCode.Success) {
                        using (System.IO.Stream stream = res.Result) {
                            using (var memoryStream = new System.IO.MemoryStream()) {
                                stream.CopyTo(memoryStream);

                                string fileName = deviceSong.OriginalFileNameWithExtension ?? string.Empty;
                                e.LogException((fileName, memoryStream.ToArray()));
                            }
                        }
                    }
                }
            });
        }
    }


    /// <summary>
    /// Glide bitmap transformation that blurs with RenderScript below Android 12 (API S) and
    /// returns the bitmap unchanged from S on. The constant Id feeds both the hash code and the
    /// disk cache key.
    /// </summary>
    public class BlurTransformation : BitmapTransformation
    {
        /// <summary>
        /// Created on the class's first use, so App.Instance must already hold an app context by
        /// then.
        /// </summary>
        public static readonly BlurTransformation Instance = new BlurTransformation(App.Instance.AppContext);

        private const string Id = nameof(BlurTransformation);
        /// <summary>
        /// Blur radius passed to ScriptIntrinsicBlur, which accepts values above 0 and up to 25.
        /// </summary>
        private const float Radius = 10f;
        private readonly Context context;


        /// <summary>
        /// Private, so Instance is the only object of this class.
        /// </summary>
        private BlurTransformation(Context context) {
            this.context = context;
        }


        public override bool Equals(object? obj) {
            return obj is BitmapTransformation;
        }


        public override bool Equals(Java.Lang.Object? obj) {
            return Equals((object?)obj);
        }


        public override int GetHashCode() {
            // Derived from the constant Id, so every call gives the same hash; Glide uses a
            // transformation's hash code and equality in its memory cache keys.
            return Id.GetHashCode(StringComparison.Ordinal);
        }


        public override void UpdateDiskCacheKey(MessageDigest p0) {
            // Writes the Id bytes into Glide's disk cache key digest, so cached blurred results
            // are stored under keys apart from unblurred ones.
            p0.Update(System.Text.Encoding.ASCII.GetBytes(Id));
        }


        /// <summary>
        /// Ignores the pool and requested sizes. The blurred pixels are copied back into the input
        /// bitmap, which is then returned. The U8_4 element expects 32-bit RGBA pixels, as in
        /// ARGB_8888 bitmaps. On any exception the error is logged and null is returned.
        /// </summary>
        protected override Bitmap Transform(IBitmapPool? unused, Bitmap bitmap, int p2, int p3) {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S) {
                return bitmap;
            }

            try {
                // The using blocks dispose the RenderScript context, both allocations and the
                // script once the result has been copied.
                using (var rs = Android.Renderscripts.RenderScript.Create(context))
                using (var input = Android.Renderscripts.Allocation.CreateFromBitmap(rs, bitmap))
                using (var output = Android.Renderscripts.Allocation.CreateTyped(rs, input.Type))
                using (var script = Android.Renderscripts.ScriptIntrinsicBlur.Create(rs, Android.Renderscripts.Element.U8_4(rs))) {
                    script.SetInput(input);
                    script.SetRadius(Radius);
                    script.ForEach(output);
                    output.CopyTo(bitmap);
                    return bitmap;
                }
            }
            catch (Exception e) {
                e.LogException();
                return null;
            }
        }
    }


    /// <summary>
    /// Reduces each touch gesture to at most one of click, move or long press. fired is cleared on
    /// Down and set by whichever action runs first, so the others are suppressed until the next
    /// Down. Move fires once the finger leaves the 10-unit box, and click fires on Up only inside
    /// the box.
    /// </summary>
    public class ClickMoveLongPressListener : GestureDetector.SimpleOnGestureListener, View.IOnTouchListener
    {
        private readonly GestureDetectorCompat gestureDetector;
        private readonly Action onClick;
        private readonly Action onMove;
        private readonly Action<MotionEvent> onLongPress;

        private float startX;
        private float startY;
        private bool fired;


        public ClickMoveLongPressListener(Action onClick, Action onMove, Action<MotionEvent> onLongPress) {
            this.onClick = onClick;
            this.onMove = onMove;

            if (onLongPress != null) {
                this.onLongPress = onLongPress;
                // The gesture detector exists only when a long-press callback was given, and it
                // reports back to this object so the OnLongPress override runs.
                this.gestureDetector = new GestureDetectorCompat(App.Instance.CurrentActivity, this);
            }
        }


        /// <summary>
        /// Holding still past the long-press timeout calls onLongPress and sets fired, so the later
        /// Up does not also produce a click.
        /// </summary>
        public override void OnLongPress(MotionEvent e) {
            if (!this.fired && this.onLongPress != null) {
                this.fired = true;
                this.onLongPress(e);
            }
        }


        public bool OnTouch(View v, MotionEvent motionEvent) {
            MotionEventActions action = motionEvent.ActionMasked;

            switch (action) {
                case MotionEventActions.Down:
                    v.Pressed = true;
                    this.fired = false;

                    startX = motionEvent.GetX();
                    startY = motionEvent.GetY();
                    break;

                case MotionEventActions.Move:
                    // Down at (50,50), then Move to (55,58) stays inside the box; Move to (50,62)
                    // has dy 12, which exceeds 10, so onMove runs once and the following Up
                    // produces no click.
                    if (!this.fired && !AndroidHelper.InClickThreshold(startX, startY, motionEvent.GetX(), motionEvent.GetY())) {
                        this.onMove?.Invoke();
                        this.fired = true;
                    }
                    break;

                case MotionEventActions.Up:
                    v.Pressed = false;

                    if (!this.fired && AndroidHelper.InClickThreshold(startX, startY, motionEvent.GetX(), motionEvent.GetY())) {
                        this.onClick?.Invoke();
                        this.fired = true;
                    }
                    break;

                case MotionEventActions.Cancel:
                    // Cancel clears the pressed look but leaves fired as it is; the next Down
                    // resets it.
                    v.Pressed = false;
                    break;

                default:
                    break;
            }

            // Every event is also passed to the detector after this method's own handling so it
            // can time the long press; it is null when no long-press callback exists.
            this.gestureDetector?.OnTouchEvent(motionEvent);

            // Returning true for every event, Down included, keeps the rest of the gesture coming
            // to this listener.
            return true;
        }
    }


    /// <summary>
    /// Wraps AlertDialog in an awaitable call. DismissAction is replaced on each Show call, so it
    /// always acts on the dialog from the latest call.
    /// </summary>
    public class DialogHelper
    {
        public Action DismissAction { get; private set; }

        private readonly ActivityBase activity;

        public DialogHelper(ActivityBase activity) {
            this.activity = activity;
        }


        /// <param name="content">string or Android.Views.View</param>
        /// <returns>true if positive, false if negative, otherwise null</returns>
        public async Task<bool?> Show(object content, string title, string positiveButton, string negativeButton, string neutralButton, int? timeoutMsec = null) {
            // The task settles once, on the first of: positive gives true, negative gives false,
            // while neutral, any dismiss, the timeout, DismissAction, or an activity that is not
            // current and running give null. TrySetResult makes later triggers no-ops: pressing
            // positive sets true, and the dismiss that follows cannot change it.
            var tcs = new TaskCompletionSource<bool?>();

            var builder = new AlertDialog.Builder(activity);

            switch (content) {
                case string text:
                    builder.SetMessage(text);
                    break;

                default:
                    // Content that is neither a string nor a View leaves the dialog with no body.
                    var view = content as View;

                    if (view != null) {
                        builder.SetView(view);
                    }
                    break;
            }

            // An empty title or button text omits that element; with all three button texts empty
            // the dialog can only end by dismissal, timeout or DismissAction.
            if (!string.IsNullOrEmpty(title)) {
                builder.SetTitle(title);
            }

            if (!string.IsNullOrEmpty(positiveButton)) {
                builder.SetPositiveButton(positiveButton, (s, e) => tcs.TrySetResult(true));
            }

            if (!string.IsNullOrEmpty(negativeButton)) {
                builder.SetNegativeButton(negativeButton, (s, e) => tcs.TrySetResult(false));
            }

            if (!string.IsNullOrEmpty(neutralButton)) {
                builder.SetNeutralButton(neutralButton, (s, e) => tcs.TrySetResult(null));
            }

            AlertDialog dialog = builder.Create();

            // Dismissal for any reason, such as back press or touching outside, settles the task
            // with null if no button did so first.
            dialog.DismissEvent += (s, e) => tcs.TrySetResult(null);

            // Settles the task with null first, then closes the dialog only if it is showing and
            // the activity is current and running.
            this.DismissAction = () => {
                tcs.TrySetResult(null);

                if (dialog.IsShowing) {
                    ActivityBase.ExecuteIfCurrentAndRunning($"Dismiss: {content}", a => dialog.Dismiss(), activity);
                }
            };

            // When ExecuteIfCurrentAndRunning reports false the dialog is never shown, so the task
            // is settled with null right away and the caller does not wait on it.
            if (!ActivityBase.ExecuteIfCurrentAndRunning($"Show: {content}", a => {
                dialog.Show();
            }, activity)) {
                tcs.TrySetResult(null);
            }

            if (timeoutMsec != null) {
                // With timeoutMsec 5000, after five seconds the continuation runs on the UI
                // thread, settles null, and closes the dialog if still showing; if the user
                // answered earlier, the TrySetResult has no effect.
                CommonUtilities.ContinueWithUIThread(Task.Delay(timeoutMsec.Value), t => {
                    tcs.TrySetResult(null);

                    if (dialog.IsShowing) {
                        ActivityBase.ExecuteIfCurrentAndRunning($"Dismiss: {content}", a => dialog.Dismiss(), activity);
                    }
                });
            }

            return await tcs.Task;
        }
    }


    /// <summary>
    /// Java-bridged listener that runs the same action for view clicks and menu item clicks;
    /// returning true from OnMenuItemClick marks the menu click handled.
    /// </summary>
    public class GenericListener : Java.Lang.Object, View.IOnClickListener, IMenuItemOnMenuItemClickListener
    {
        private readonly Action action;


        public GenericListener(Action action) {
            this.action = action;
        }


        public void OnClick(View v) {
            this.action();
        }


        public bool OnMenuItemClick(IMenuItem item) {
            this.action();
            return true;
        }
    }


    /// <summary>
    /// Glide loaders that each first check that the activity is current and return silently
    /// otherwise; the retrieved activity is not used. They differ in placeholder, error drawable,
    /// blur, and whether requests are scoped to an activity or a fragment, whose lifecycle Glide
    /// then follows.
    /// </summary>
    public static class ImageHelper
    {
        private const int PlaceHolderAvartarRound = 2131623936;


        /// <summary>
        /// Applies the shared blur to the image, to the default cover too when the URL is null or
        /// empty; no placeholder or error drawable is set.
        /// </summary>
        public static void LoadBlurCoverArt(this ImageView imageView, string imageUrl, Activity activity) {
            if (!ActivityBase.TryGetIfCurrentAndRunning("", out var appActivity, activity, ActivityBase.OverriddenActivityStateChecks.IsCurrent)) {
                return;
            }

            int defaultRes = AppResource.GetDefaultCoverArt();
            var requestManager = Glide.With(activity);

            var fileBuilder = string.IsNullOrEmpty(imageUrl)
                ? requestManager.Load((Java.Lang.Object)defaultRes)
                : requestManager.Load(imageUrl);

            fileBuilder
                .Apply(new RequestOptions().Transform(BlurTransformation.Instance))
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }


        /// <summary>
        /// Shows the round placeholder while loading and the default cover if the load fails; the
        /// request follows the fragment's lifecycle.
        /// </summary>
        public static void LoadAvartarPlaylist(this ImageView imageView, string imageUrl, Fragment fragment) {
            if (!ActivityBase.TryGetIfCurrentAndRunning("", out var appActivity, fragment.Activity, ActivityBase.OverriddenActivityStateChecks.IsCurrent)) {
                return;
            }

            int defaultRes = AppResource.GetDefaultCoverArt();

            var options = new RequestOptions()
                .Placeholder(PlaceHolderAvartarRound)
                .Error(defaultRes);

            var requestManager = Glide.With(fragment);

            var fileBuilder = string.IsNullOrEmpty(imageUrl)
                ? requestManager.Load((Java.Lang.Object)defaultRes)
                : requestManager.Load(imageUrl);

            fileBuilder
                .Apply(options)
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }


        /// <summary>
        /// The default cover serves both as the image for a null or empty URL and as the
        /// placeholder while loading; no error drawable is set.
        /// </summary>
        public static void LoadCoverArt(this ImageView imageView, string imageUrl, Activity activity) {
            if (!ActivityBase.TryGetIfCurrentAndRunning("", out var appActivity, activity, ActivityBase.OverriddenActivityStateChecks.IsCurrent)) {
                return;
            }

            int defaultRes = AppResource.GetDefaultCoverArt();
            var requestManager = Glide.With(activity);

            var fileBuilder = string.IsNullOrEmpty(imageUrl)
                ? requestManager.Load((Java.Lang.Object)defaultRes)
                : requestManager.Load(imageUrl);

            fileBuilder
                .Apply(new RequestOptions().Placeholder(defaultRes))
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }


        public static void LoadAvartarSong(this ImageView imageView, string imageUrl, Fragment fragment) {
            if (!ActivityBase.TryGetIfCurrentAndRunning("", out var appActivity, fragment.Activity, ActivityBase.OverriddenActivityStateChecks.IsCurrent)) {
                return;
            }

            // A blank or whitespace URL becomes null, so Glide is given no model to fetch and the
            // round placeholder is the only drawable configured.
            if (string.IsNullOrWhiteSpace(imageUrl)) {
                imageUrl = null;
            }

            var options = new RequestOptions()
                .Placeholder(PlaceHolderAvartarRound);

            var requestManager = Glide.With(fragment);

            var fileBuilder = requestManager.Load(imageUrl);

            fileBuilder
                .Apply(options)
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }


        public static void LoadAvartarSongSearch(this ImageView imageView, string imageUrl, Activity activity) {
            if (!ActivityBase.TryGetIfCurrentAndRunning("", out var appActivity, activity, ActivityBase.OverriddenActivityStateChecks.IsCurrent)) {
                return;
            }

            if (string.IsNullOrWhiteSpace(imageUrl)) {
                imageUrl = null;
            }

            var options = new RequestOptions()
                .Placeholder(PlaceHolderAvartarRound);

            var requestManager = Glide.With(activity);

            var fileBuilder = requestManager.Load(imageUrl);

            fileBuilder
                .Apply(options)
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }


        /// <summary>
        /// Nothing is shown while loading; the default cover appears for a null or empty URL or a
        /// failed load.
        /// </summary>
        public static void LoadBackdropNoPlaceHolder(this ImageView imageView, string imageUrl, Activity activity) {
            if (!ActivityBase.TryGetIfCurrentAndRunning("", out var appActivity, activity, ActivityBase.OverriddenActivityStateChecks.IsCurrent)) {
                return;
            }

            int defaultRes = AppResource.GetDefaultCoverArt();

            var options = new RequestOptions()
                .Error(defaultRes);

            var requestManager = Glide.With(activity);

            var fileBuilder = string.IsNullOrEmpty(imageUrl)
                ? requestManager.Load((Java.Lang.Object)defaultRes)
                : requestManager.Load(imageUrl);

            fileBuilder
                .Apply(options)
                .Transition(DrawableTransitionOptions.WithCrossFade())
                .Into(imageView);
        }


        /// <summary>
        /// A null or empty URL returns null without a request. The load uses the app context, so it
        /// is not tied to any activity, and the result is null on failure or when the loaded
        /// resource is not a BitmapDrawable. Glide requires Into to be called on the main thread.
        /// </summary>
        public static async Task<Bitmap> CreateAvartarBitmap(string imageUrl) {
            if (string.IsNullOrEmpty(imageUrl)) {
                return null;
            }

            var tcs = new TaskCompletionSource<Bitmap>();

            Glide.With(App.Instance.AppContext).Load(imageUrl).Into((Java.Lang.Object)new Target(tcs));

            return await tcs.Task;
        }


        /// <summary>
        /// Custom Glide target that settles the supplied task source with the loaded bitmap or with
        /// null.
        /// </summary>
        private class Target : CustomTarget
        {
            private readonly TaskCompletionSource<Bitmap> tcs;


            public Target(TaskCompletionSource<Bitmap> tcs) {
                this.tcs = tcs;
            }


            public override void OnResourceReady(Java.Lang.Object p0, ITransition p1) {
                // A resource that is not a BitmapDrawable is logged with its type and settles the
                // task with null.
                var resource = p0 as BitmapDrawable;

                if (resource == null) {
                    Logger.LogDebugUnexpectedError(nameof(ImageHelper), p0?.GetType().ToString());
                }

                tcs.TrySetResult(resource?.Bitmap);
            }


            public override void OnLoadFailed(Drawable errorDrawable) {
                tcs.TrySetResult(null);
            }


            /// <summary>
            /// Left empty: clearing the load neither settles the task nor frees anything.
            /// </summary>
            public override void OnLoadCleared(Drawable p0) {
            }
        }
    }
}
