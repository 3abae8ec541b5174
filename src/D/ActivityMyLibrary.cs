/*
 * Opens the library as a three-tab pager of songs, artists and albums. Start writes the offline
 * flag into the intent. OnCreate reads it back, defaulting to false, and uses it to pick the
 * title. Only the songs tab receives the flag, so the artists and albums tabs are the same either
 * way. Picking a tab closes any open action mode, and a search started here lands on the
 * my-library search tab.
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
    /// The library as songs, artists and albums; offline opens the songs on offline music.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    [MetaData("android.app.default_searchable", Value = "named.ActivitySearch")]
    public class ActivityMyLibrary : BackSearchableActivityBase
    {
        /// <summary>
        /// The extra's key is the string "OfflineKey". Start and OnCreate both use it.
        /// </summary>
        const string OfflineKey = nameof(OfflineKey);

        protected override int LayoutId => Resource.Layout.activity_tab;

        public static Task Start(bool offline)
        {
            // Launches from the activity in front, which the null-forgiving operator assumes
            // exists.
            var activity = App.Instance.CurrentActivity!;
            var intent = new Intent(activity, typeof(ActivityMyLibrary));
            intent.PutExtra(OfflineKey, offline);
            return AndroidHelper.StartActivityHelper(activity, intent, false);
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // An intent without the extra opens the normal library, because false is the default.
            var offline = Intent!.GetBooleanExtra(OfflineKey, false);
            Title = offline ? AppResource.String.title_offline_music : AppResource.String.title_my_library;

            var adapter = new TabAdapter(SupportFragmentManager);
            // For example, Start(true) titles the page offline music and gives an offline songs
            // list, next to the usual artists and albums tabs.
            adapter.AddFragment(() => SongsFragment.NewInstance(offline), AppResource.String.title_songs);
            adapter.AddFragment(() => ArtistsAlbumsFragment.ArtistsFragment.NewInstance(), AppResource.String.title_artists);
            adapter.AddFragment(() => ArtistsAlbumsFragment.AlbumsFragment.NewInstance(), AppResource.String.title_albums);

            var viewPager = this.FindViewById<ViewPager>(Resource.Id.pager)!;
            viewPager.Adapter = adapter;

            var tabLayout = this.FindViewById<TabLayout>(Resource.Id.tab_layout)!;
            tabLayout.SetupWithViewPager(viewPager);
            tabLayout.TabSelected += (s, e) => ActionMode?.Finish();
        }

        protected override Type GetSearchLandingTab() => typeof(SearchMyLibraryFragment);
    }
}
