using Android.Content;
using Music.D;

namespace Music
{
    public static partial class PlatformUtilities
    {
        /// <summary>
        /// Opens the URL in the app that handles it. With newTask it starts from the application in a task
        /// of its own; without, from the current activity, so the user comes back to it. False when no app
        /// handles the URL.
        /// </summary>
        public static bool LaunchUrl(string url, bool newTask = true)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            Context context = newTask ? App.Instance.AppContext : App.Instance.CurrentActivity ?? App.Instance.AppContext;
            if (newTask || context == App.Instance.AppContext)
            {
                intent.AddFlags(ActivityFlags.NewTask);
            }

            try
            {
                context.StartActivity(intent);
                return true;
            }
            catch (ActivityNotFoundException)
            {
                return false;
            }
        }

        public static string GetAppVersion()
        {
            var context = App.Instance.AppContext;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public static string GetDeviceId()
        {
            return Android.Provider.Settings.Secure.GetString(App.Instance.AppContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }

        /// <summary>
        /// Asks for a rating; true when the user gave at least AppConfig.MinRating.
        /// </summary>
        public static Task<bool> SolicitReview() => DialogRatingFragment.ShowDialog();
    }
}
