/*
 * Shows three chart tabs in a view pager, backed by a TabAdapter whose fragments are supplied as
 * factory delegates. Start stores the full name of the requested tab fragment type in the intent.
 * OnCreate turns that name back into a Type and asks the adapter to select the matching tab. It
 * then tracks the selected tab's fragment type in currentTabType, which GetSearchLandingTab uses
 * to choose the search tab.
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
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    [MetaData("android.app.default_searchable", Value = "named.ActivitySearch")]
    public class ActivityTopCharts : BackSearchableActivityBase
    {
        const string ChartTabFragmentTypeKey = nameof(ChartTabFragmentTypeKey);

        Type? currentTabType;

        protected override int LayoutId => Resource.Layout.activity_tab;

        public static Task Start(Type chartTabType)
        {
            var activity = App.Instance.CurrentActivity!;
            var intent = new Intent(activity, typeof(ActivityTopCharts));
            intent.PutExtra(ChartTabFragmentTypeKey, chartTabType.FullName);
            return AndroidHelper.StartActivityHelper(activity, intent, false);
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Title = AppResource.String.title_top_charts;

            // The floating action button is hidden and its reference dropped, so this screen runs
            // without one.
            FabNullable!.Hide();
            FabNullable = null;

            var adapter = new TabAdapter(SupportFragmentManager);
            adapter.AddFragment(() => ChartOfflineMusicFragment.NewInstance(), AppResource.String.title_downloadable);
            adapter.AddFragment(() => ChartItunesSongFragment.NewInstance(), AppResource.String.title_itunes_charts);
            adapter.AddFragment(() => ChartBillboardFragment.NewInstance(), AppResource.String.title_billboard_charts);

            var viewPager = this.FindViewById<ViewPager>(Resource.Id.pager)!;
            viewPager.Adapter = adapter;

            var tabLayout = this.FindViewById<TabLayout>(Resource.Id.tab_layout)!;
            tabLayout.SetupWithViewPager(viewPager);

            var extras = Intent!.Extras!;
            // Type.GetType with a bare full name returns null when the type cannot be resolved
            // that way, so currentTabType can start out null.
            currentTabType = Type.GetType(extras.GetString(ChartTabFragmentTypeKey, string.Empty)!);
            adapter.ChangeTabPositionIfNeeded(tabLayout, currentTabType);

            tabLayout.TabSelected += (s, e) =>
            {
                // Changing tabs ends any open action mode, so a selection made on the previous tab
                // does not stay active.
                ActionMode?.Finish();
                currentTabType = adapter.GetFragmentType(e.Tab!.Position);
            };
        }

        protected override Type GetSearchLandingTab()
        {
            // Only the offline chart tab lands on offline search; every other tab, and a null
            // currentTabType, lands on SearchYouTubeFragmentHolder.
            if (currentTabType == typeof(ChartOfflineMusicFragment))
            {
                return typeof(SearchOfflineMusicFragment);
            }
            else
            {
                return typeof(SearchYouTubeFragmentHolder);
            }
        }
    }
}
