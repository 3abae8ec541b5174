/*
 * Opens a cloud playlist as a two-tab pager. The playlist arrives in the intent extras written by
 * ActivityPlaylistDetail.StartPlaylistActivity and is read back with its GetPlaylistItem, so both
 * pages depend on the same keys. Picking a tab closes any open action mode, and a search started
 * here lands on the YouTube search tab.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;

namespace Music.D
{
    /// <summary>
    /// A cloud playlist's page: its YouTube songs and its online music songs as two tabs.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    [MetaData("android.app.default_searchable", Value = "named.ActivitySearch")]
    public class ActivityCloudPlaylistDetail : BackSearchableActivityBase
    {
        protected override int LayoutId => Resource.Layout.activity_tab;

        /// <summary>
        /// Reuses the playlist page's launcher, so the name, type and id extras are written the
        /// same way; only the activity type differs.
        /// </summary>
        public static Task Start_ClearTop(CollectionCloudPlaylistItem playlistItem) =>
            ActivityPlaylistDetail.StartPlaylistActivity(typeof(ActivityCloudPlaylistDetail), playlistItem);

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The item is rebuilt from the extras, not passed as an object.
            var playlistItem = ActivityPlaylistDetail.GetPlaylistItem(Intent!);
            Title = playlistItem.Name;

            // Each tab is given as a factory, not as an instance, and both factories capture the
            // same playlist item.
            var adapter = new TabAdapter(SupportFragmentManager);
            adapter.AddFragment(() => CloudPlaylistDetailFragment.YouTubeCloudPlaylistDetailFragment.NewInstance(playlistItem), AppResource.String.title_youtube);
            adapter.AddFragment(() => CloudPlaylistDetailFragment.OnlineCloudPlaylistDetailFragment.NewInstance(playlistItem), AppSettingsData.SoundCloudTitle);

            var viewPager = this.FindViewById<ViewPager>(Resource.Id.pager)!;
            viewPager.Adapter = adapter;

            var tabLayout = this.FindViewById<TabLayout>(Resource.Id.tab_layout)!;
            tabLayout.SetupWithViewPager(viewPager);
            tabLayout.TabSelected += (s, e) => ActionMode?.Finish();
        }

        protected override Type GetSearchLandingTab() => typeof(SearchYouTubeFragmentHolder);
    }
}
