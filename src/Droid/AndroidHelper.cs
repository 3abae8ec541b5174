/*
 * Static extension helpers shared by the Android views. They reuse fragments, parse URIs, reparent
 * a player view, share text, open YouTube, classify taps, and check ellipsized text. The rest
 * build popups, apply color resources and size dialogs. Several of them reach the UI through
 * App.Instance.CurrentActivity, so a current activity must be set when they run. Failures in URI
 * parsing and in actions run through ExecuteIfActivityRunning are logged and swallowed; the caller
 * gets null or false instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Vellavan.Extensions.HandlingException;
using Java.Net;
using Uri = Android.Net.Uri;
using WebClient = System.Net.WebClient;

namespace Music.Droid
{
    public static class AndroidHelper
    {
        // https://stackoverflow.com/questions/37420684/fragmentmanager-findfragmentbyid-does-not-return-the-same-fragment-instance-when
        public static T GetOrCreate<T>(this Android.Support.V4.App.FragmentManager fragmentManager, int resourceId, Func<T> factory) where T : Android.Support.V4.App.Fragment
        {
            // Finds whatever fragment already occupies the container, so repeated calls reuse that
            // instance instead of adding a second one.
            var fragment = fragmentManager.FindFragmentById(resourceId);

            if (fragment == null)
            {
                fragment = factory();
                // Replace swaps out anything in the container. CommitAllowingStateLoss still
                // commits after the activity state was saved, but such a commit can be lost if
                // that state is restored.
                fragmentManager.BeginTransaction().Replace(resourceId, fragment).CommitAllowingStateLoss();
            }

            // Throws InvalidCastException if the fragment already in that container is not a T.
            return (T)fragment;
        }

        /// <summary>
        /// Returns null for null or empty input and for any string Uri.Parse throws on; the
        /// exception is logged together with the rejected value.
        /// </summary>
        public static Uri ParseUriNullable(this string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try { return Uri.Parse(value); }
                catch (Exception e) { Logger.LogException(e, ("Uri", value)); }
            }

            return null;
        }

        /// <summary>
        /// Android refuses to add a view that still has a parent, so the player view is detached
        /// from its current ViewGroup first. A null index appends it as the last child.
        /// </summary>
        public static void TakeOwnership(this ViewGroup newParent, Com.Pierfrancescosoffritti.Androidyoutubeplayer.Player.YouTubePlayerView view, int? index = null)
        {
            if (view.Parent is ViewGroup parent)
            {
                // view has already been added to target
                if (parent == newParent) return;

                parent.RemoveView(view);
            }

            // view hasn't been added to target
            if (index == null) newParent.AddView(view);
            else newParent.AddView(view, index.Value);
        }
        /// <summary>
        /// Opens the system share chooser with the text as plain text, launched from the current
        /// activity.
        /// </summary>
        public static void Share(string value)
        {
            ShareCompat.IntentBuilder.From(App.Instance.CurrentActivity)
              .SetType("text/plain")
              .SetText(value)
              .StartChooser();
        }

        /// <summary>
        /// True while the activity is neither finishing nor destroyed; the image loaders and
        /// ExecuteIfActivityRunning check this before touching UI.
        /// </summary>
        public static bool IsRunning(this Activity activity) => !(activity.IsFinishing || activity.IsDestroyed);

        public static string GetAppLink() => $"https://play.google.com/store/apps/details?id=" + PlatformUtilities.GetAppId();

        /// <summary>
        /// Returns true only if the activity was live and action completed. It returns false when
        /// the activity was gone or action threw; the exception is logged, not rethrown.
        /// </summary>
        public static bool ExecuteIfActivityRunning(this Activity activity, Action<Activity> action)
        {
            try
            {
                if (activity.IsRunning())
                {
                    action(activity);
                    return true;
                }
            }
            catch (Exception e) { Logger.LogException(e); }

            return false;
        }

        public static int GetStatusbarHeight()
        {
            var statusBarHeight = new Rect();
            // The visible display frame excludes the status bar, so its Top edge equals the bar's
            // height in pixels.
            App.Instance.CurrentActivity.Window.DecorView.GetWindowVisibleDisplayFrame(statusBarHeight);
            return statusBarHeight.Top;
        }

        public static void LaunchYoutube(this Context context, string vid)
        {
            // Open the YT app if it's installed
            var launchedYT = false;
            // The vnd.youtube: scheme targets an installed YouTube app. If no activity handles it,
            // ActivityNotFoundException is logged and launchedYT stays false, so the web URL below
            // is opened instead.
            try { if (("vnd.youtube:" + vid).ParseUriNullable() is Uri uri) { context.StartActivity(new Intent(Intent.ActionView, uri)); launchedYT = true; } }
            catch (ActivityNotFoundException e) { Logger.LogException(e); }

            // Otherwise, open it in a webview
            if (!launchedYT) PlatformUtilities.LaunchUrl($"http://www.youtube.com/watch?v=" + vid);
        }

        /// <summary>
        /// A gesture counts as a tap when it moved at most 10 units on each axis. For example, a
        /// start of (100,100) and an end of (108,95) give deltas 8 and 5, so it returns true; an
        /// end of (112,100) gives 12 and returns false.
        /// </summary>
        public static bool InClickThreshold(float initialX, float initialY, float endX, float endY)
        {
            var deltaX = Math.Abs(initialX - endX);
            var deltaY = Math.Abs(initialY - endY);

            return deltaX <= 10 && deltaY <= 10;
        }

        /// <summary>
        /// Only the last laid-out line is checked for ellipsized characters. Layout is null before
        /// the first layout pass, in which case this reports false.
        /// </summary>
        public static bool IsTextTruncated(this TextView textView)
        {
            var layout = textView.Layout;
            if (layout != null)
            {
                int lines = layout.LineCount;
                if (lines > 0 && layout.GetEllipsisCount(lines - 1) > 0) return true;
            }

            return false;
        }

        /// <summary>
        /// The popup is built inside ExecuteIfActivityRunning so nothing is shown over a finishing
        /// activity. Each tuple becomes one menu item, in the given order, whose click runs its
        /// action.
        /// </summary>
        public static void ShowPopup(this View sender, IEnumerable<(string, Action)> actions) => App.Instance.CurrentActivity.ExecuteIfActivityRunning(activity =>
        {
            var popup = new Android.Support.V7.Widget.PopupMenu(activity, sender);
            foreach (var (title, action) in actions) popup.Menu.Add(title).SetOnMenuItemClickListener(new GenericListener(action));
            popup.Show();
        });

        public static void SetBackground(this View view, int resource, Context context) => view.Background = ContextCompat.GetDrawable(context, resource);

        /// <summary>
        /// resourceColor is a color resource id, resolved to an ARGB int through ContextCompat
        /// before use; the same pattern holds for the text and tint helpers below.
        /// </summary>
        public static void SetBackgroundColor(this View view, int resourceColor, Context context) => view.SetBackgroundColor(new Color(ContextCompat.GetColor(context, resourceColor)));

       public static void SetTextColor(this TextView textView, int resourceColor, Context context) => textView.SetTextColor(new Color(ContextCompat.GetColor(context, resourceColor)));

        public static void SetColorFilter(this ImageView imageView, int resourceColor, Context context) => imageView.SetColorFilter(new Color(ContextCompat.GetColor(context, resourceColor)));

        public static void Set_left_margin(this LinearLayout view, int left_margin)
        {
            // The cast throws unless the view's current params are LinearLayout.LayoutParams.
            // Copying them keeps size, gravity and other margins, and only LeftMargin changes.
            var oldParams = (LinearLayout.LayoutParams)view.LayoutParameters;
            view.LayoutParameters = new LinearLayout.LayoutParams(oldParams)
            {
                LeftMargin = left_margin
            };
        }

        public static Color GetAccentColor()
        {
            var typedValue = new TypedValue();
            // Reads one styled attribute from the current activity's theme. GetColor(0, 0) yields
            // 0 (transparent) when the attribute is not set.
            var themeId = App.Instance.CurrentActivity.ObtainStyledAttributes(typedValue.Data, new int[] { 2130772147 });
            return themeId.GetColor(0, 0);
        }

        /// <summary>
        /// dialog.Window must be non-null. The width becomes 95% of the display width, truncated to
        /// int: a 1080 px display gives 1026. The height wraps the content.
        /// </summary>
        public static void SetDialogWindowSize(this Dialog dialog)
        {
            var window = dialog.Window;
            var size = new Point();
            window.WindowManager.DefaultDisplay.GetSize(size);
            var width = size.X;
            window.SetLayout((int)(width * 0.95), ViewGroup.LayoutParams.WrapContent);
            window.SetGravity(GravityFlags.Center);
        }
    }
}
