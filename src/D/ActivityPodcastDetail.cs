/*
 * Shows one podcast in a single fragment container. Start_ClearTop sends only the feed URL, under
 * the key "FeedUrl". OnCreate asks the podcast store for the feed item with that URL, titles the
 * page with its name and passes that item to the detail fragment. A search started here lands on
 * the podcasts search tab.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Music.D
{
    /// <summary>
    /// One podcast's episodes; the podcast travels as its feed URL.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    [MetaData("android.app.default_searchable", Value = "named.ActivitySearch")]
    public class ActivityPodcastDetail : BackSearchableActivityBase
    {
        protected override int LayoutId => Resource.Layout.activity_fragment;

        public static Task Start_ClearTop(PodcastItem podcastItem)
        {
            var activity = App.Instance.CurrentActivity!;
            var intent = new Intent(activity, typeof(ActivityPodcastDetail));
            intent.PutExtra(nameof(PodcastItem.FeedUrl), podcastItem.FeedUrl);
            return AndroidHelper.StartActivityHelper(activity, intent, false);
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The item is looked up by URL again rather than passed, so the page shows the store's
            // item for that URL when it is created.
            var podcastItem = PodcastData.Store.Instance.GetFeedItem(Intent!.GetStringExtra(nameof(PodcastItem.FeedUrl)));
            Title = podcastItem.Name;
            SupportFragmentManager.GetOrCreate(Resource.Id.fragment_container, () => PodcastDetailFragment.NewInstance(podcastItem));
        }

        protected override Type GetSearchLandingTab() => typeof(SearchPodcastsFragment);
    }
}
