using Android.App;
using AndroidX.AppCompat.App;
using Music.D;

namespace Music.Droid
{
    /// <summary>
    /// NoHistory keeps the splash off the back stack, so Back from MainActivity never returns here.
    /// </summary>
    [Activity(Theme = "@style/Theme.Music.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnResume()
        {
            base.OnResume();

            StartActivity(typeof(MainActivity));
        }
    }
}
