/*
 * Sets up the main screen as four tab fragments in a ViewPager tied to a TabLayout, and keeps the
 * selected tab's fragment type so that search can pick where to land. It also opens the
 * now-playing sheet when a launch intent carries a boolean extra. That extra is set on the
 * PendingIntent built here. It is checked when the activity is created, and again when a new
 * intent reaches the running single-top instance.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;

namespace Music.D
{
    /// <summary>
    /// The main screen: hot music, my music, top podcasts and my podcasts as tabs. Settings open
    /// from the menu's info item.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    [MetaData("android.app.default_searchable", Value = "named.ActivitySearch")]
    public class MainActivity : SearchableActivityBase
    {
        /// <summary>
        /// The extra's key; nameof makes the string equal to the constant's own name.
        /// </summary>
        const string LaunchNowPlayingKey = nameof(LaunchNowPlayingKey);

        /// <summary>
        /// Null until OnCreate sets it, then changed on each tab selection; GetSearchLandingTab
        /// falls to its last branch while it is null.
        /// </summary>
        Type? currentTabType;

        protected override int LayoutId => Resource.Layout.activity_main;

        /// <summary>
        /// Brings the main screen to the front with the now-playing sheet open, e.g. from the
        /// notification.
        /// </summary>
        public static PendingIntent CreateLaunchNowPlayingPendingIntent()
        {
            var context = App.Instance.AppContext;
            var intent = new Intent(context, typeof(MainActivity));
            // ClearTop with SingleTop reuses a MainActivity already on the stack, so the extra
            // arrives through OnNewIntent instead of a second instance; NewTask is needed because
            // the intent starts from the application context, not an activity.
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            intent.PutExtra(LaunchNowPlayingKey, true);
            // With request code 0 and UpdateCurrent, each call reuses one pending intent with its
            // extras refreshed; Immutable gives the mutability flag that recent Android versions
            // require.
            return PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable)!;
        }

        /// <summary>
        /// From the background this completes once the app is in the foreground again; in the
        /// foreground it completes at once.
        /// </summary>
        public static Task LaunchNowPlaying_PendingIntent() =>
            AndroidHelper.WaitForForeground(() =>
            {
                CreateLaunchNowPlayingPendingIntent().Send();
                // The returned flag tells WaitForForeground whether the app is still in the
                // background right after the send.
                return !App.Instance.AppLifecycleTracker.IsInForeground;
            });

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Title = AppResource.String.app_name;
            InfoMenuAction = () => ActivitySettings.Start();

            // The order of these calls fixes the tab positions 0 to 3 that GetFragmentType maps
            // back to fragment types.
            var adapter = new TabAdapter(SupportFragmentManager);
            adapter.AddFragment(() => ChartCloudPlaylistFragment.NewInstance(), AppResource.String.title_hot_music);
            adapter.AddFragment(() => MyMusicFragment.NewInstance(), AppResource.String.title_my_music);
            adapter.AddFragment(() => ChartItunesPodcastFragment.NewInstance(), AppResource.String.title_top_podcasts);
            adapter.AddFragment(() => MyPodcastsFragment.NewInstance(), AppResource.String.title_my_podcasts);

            var viewPager = this.FindViewById<ViewPager>(Resource.Id.pager)!;
            viewPager.Adapter = adapter;

            var tabLayout = this.FindViewById<TabLayout>(Resource.Id.tab_layout)!;
            tabLayout.SetupWithViewPager(viewPager);

            // Read once before any TabSelected event, so search works before the user switches
            // tabs.
            currentTabType = adapter.GetFragmentType(tabLayout.SelectedTabPosition);
            tabLayout.TabSelected += (s, e) =>
            {
                // An open action mode belongs to the previous tab's fragment, so it is closed
                // before the type changes.
                ActionMode?.Finish();
                currentTabType = adapter.GetFragmentType(e.Tab!.Position);
            };

            ShowNowPlayingIfRequested(Intent);
        }

        protected override void OnNewIntent(Intent? intent)
        {
            base.OnNewIntent(intent);
            // A launch that finds this single-top activity already on top comes here instead of
            // OnCreate, so the extra is checked again.
            ShowNowPlayingIfRequested(intent);
        }

        /// <summary>
        /// Music tabs search YouTube or the library, podcast tabs search podcasts.
        /// </summary>
        protected override Type GetSearchLandingTab()
        {
            if (currentTabType == typeof(MyMusicFragment))
            {
                return typeof(SearchMyLibraryFragment);
            }
            else if (currentTabType == typeof(ChartItunesPodcastFragment) || currentTabType == typeof(MyPodcastsFragment))
            {
                return typeof(SearchPodcastsFragment);
            }
            else
            {
                // Covers the hot music tab and a null currentTabType.
                return typeof(SearchYouTubeFragmentHolder);
            }
        }

        void ShowNowPlayingIfRequested(Intent? intent)
        {
            // Comparing with true makes a null intent count as no request.
            if (intent?.GetBooleanExtra(LaunchNowPlayingKey, false) == true)
            {
                ShowNowPlaying(false);
            }
        }
    }
}
