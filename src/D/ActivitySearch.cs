using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;

namespace Music.D
{
    /// <summary>
    /// Search results for one query: YouTube, online music, offline music, my library and
    /// podcasts, each tab searching when its list first attaches.
    /// </summary>
    [Activity(Name = "named.ActivitySearch", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    [MetaData("android.app.default_searchable", Value = "named.ActivitySearch")]
    public class ActivitySearch : BackSearchableActivityBase
    {
        const string QueryKey = nameof(QueryKey);

        /// <summary>
        /// The extra holds the Type.FullName of the tab to open first; none keeps the first tab.
        /// </summary>
        const string LandingTabKey = nameof(LandingTabKey);

        string query = string.Empty;
        Type? currentTabType;

        protected override int LayoutId => Resource.Layout.activity_tab;

        /// <summary>
        /// A search from this screen replaces it with a new one for the new query.
        /// </summary>
        /// <returns>True if the query was not already in the search history.</returns>
        public static async Task<bool> Start(string query, Type? landingTab)
        {
            var activity = App.Instance.CurrentActivity!;
            var intent = new Intent(activity, typeof(ActivitySearch));
            intent.PutExtra(QueryKey, query);
            intent.PutExtra(LandingTabKey, landingTab?.FullName);
            await AndroidHelper.StartActivityHelper(activity, intent, false);
            return await (await HistoryData.Store.GetInstanceAsync()).AddSearchHistory(query);
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            var extras = Intent!.Extras!;
            query = extras.GetString(QueryKey, string.Empty)!;

            base.OnCreate(savedInstanceState);
            Title = query;

            var adapter = new TabAdapter(SupportFragmentManager);
            adapter.AddFragment(() => SearchYouTubeFragmentHolder.NewInstance(), AppResource.String.title_youtube);
            adapter.AddFragment(() => SearchOnlineMusicFragmentHolder.NewInstance(), AppSettingsData.SoundCloudTitle);
            adapter.AddFragment(() => SearchOfflineMusicFragment.NewInstance(), AppResource.String.title_offline_music);
            adapter.AddFragment(() => SearchMyLibraryFragment.NewInstance(), AppResource.String.title_my_library);
            adapter.AddFragment(() => SearchPodcastsFragment.NewInstance(), AppResource.String.title_podcasts);

            var viewPager = this.FindViewById<ViewPager>(Resource.Id.pager)!;
            viewPager.Adapter = adapter;

            var tabLayout = this.FindViewById<TabLayout>(Resource.Id.tab_layout)!;
            tabLayout.SetupWithViewPager(viewPager);

            var landingTab = extras.GetString(LandingTabKey);
            if (!string.IsNullOrEmpty(landingTab))
            {
                adapter.ChangeTabPositionIfNeeded(tabLayout, Type.GetType(landingTab));
            }

            currentTabType = adapter.GetFragmentType(tabLayout.SelectedTabPosition);
            tabLayout.TabSelected += (s, e) =>
            {
                ActionMode?.Finish();
                currentTabType = adapter.GetFragmentType(e.Tab!.Position);
            };
        }

        /// <summary>
        /// Each result list searches the query when it attaches. A holder's lists attach here too
        /// and search themselves, so the holder is skipped.
        /// </summary>
        public override void OnAttachFragment(Fragment fragment)
        {
            base.OnAttachFragment(fragment);
            if (fragment is ISearchFragment searchFragment && fragment is not SearchFragmentHolder && searchFragment.Query != query)
            {
                _ = searchFragment.Reload(query);
            }
        }

        /// <summary>
        /// A new search lands on the tab shown now.
        /// </summary>
        protected override Type GetSearchLandingTab() => currentTabType ?? typeof(SearchYouTubeFragmentHolder);
    }
}
