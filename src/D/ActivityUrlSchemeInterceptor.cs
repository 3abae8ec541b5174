/*
 * Receives browser VIEW intents for the app's custom scheme and auth path, closes itself at once,
 * brings up MainActivity and passes the full incoming URI to AuthManager.ResumeWithURL.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Music.D
{
    [Activity(
        NoHistory = true,
        LaunchMode = LaunchMode.SingleTop,
        Exported = true)]
    [IntentFilter(new[] { "android.intent.action.VIEW" },
        Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" },
        DataSchemes = new[] { "info.bralabex.20863" },
        DataPath = "auth")]
    public class ActivityUrlSchemeInterceptor : Activity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // NoHistory together with the immediate Finish keeps this activity off the back stack.
            this.Finish();
            this.StartActivity(typeof(MainActivity));
            AuthManager.ResumeWithURL(new Uri(this.Intent!.Data!.ToString()!));
        }
    }
}
