/*
 * Launcher screen shown with the splash theme: it calls AppCenterManager.Start when created, then
 * opens MainActivity once resumed.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Plugin.MediaManager;
using Music.D;

namespace Music.Droid
{
    /// <summary>
    /// NoHistory removes the splash from the back stack once it's left.
    /// </summary>
    [Activity(Theme = "@style/Theme.Music.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            AppCenterManager.Start();
        }
        protected override void OnResume()
        {
            base.OnResume();

            StartActivity(typeof(MainActivity));
        }
    }
}
