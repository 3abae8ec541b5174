/*
 * Shows one podcast feed as a header followed by its episodes. NewInstance passes only the feed
 * URL, and OnCreate looks up the matching CollectionPodcastItem in the podcast store. The header
 * function wires the description, subscribe and more-menu controls and always hides the offline
 * row. EvaluateHeaderState copies the feed's Loading into the base Loading and refreshes the
 * header. It runs on resume, on every PropertyChanged while the fragment is resumed, and right
 * after the header is inflated.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Music.Droid.BindingBase;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

namespace Music.Droid
{
    public sealed class PodcastDetailFragment : SongListFragmentBase<CollectionPodcastSongItem>
    {
        /// <summary>
        /// Set in OnCreate; Items, the handlers and EvaluateHeaderState all dereference it, so they
        /// need OnCreate to have run first.
        /// </summary>
        private CollectionPodcastItem podcastItem;
        /// <summary>
        /// Null until the header function runs; overwritten each time a header is inflated.
        /// </summary>
        private View headerView;
        private PodcastItemAction<CollectionPodcastItem> podcastItemAction;
        private ItemActionBase<CollectionPodcastSongItem> itemAction;

        public static PodcastDetailFragment NewInstance(PodcastItem podcastItem)
        {
            var dialogFragment = new PodcastDetailFragment { Arguments = new Bundle() };

            // The key is nameof(podcastItem.FeedUrl), that is "FeedUrl", which OnCreate reads
            // back.
            dialogFragment.Arguments.PutString(nameof(podcastItem.FeedUrl), podcastItem.FeedUrl);

            return dialogFragment;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The handler is attached and then called directly, so the header catches up with
            // changes made while paused.
            podcastItem.PropertyChanged += EvaluateHeaderState;
            EvaluateHeaderState(this, null);
        }

        public override void OnPause()
        {
            base.OnPause();

            podcastItem.PropertyChanged -= EvaluateHeaderState;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var feedUrl = Arguments.GetString(nameof(podcastItem.FeedUrl));
            // The item is looked up from the store on every creation, so the page works from the
            // URL in the Bundle alone.
            podcastItem = PodcastData.Store.Instance.GetFeedItem(feedUrl);

            itemAction = new PodcastDetail_SongItemAction(podcastItem);
            podcastItemAction = new PodcastItemAction<CollectionPodcastItem>();
        }

        public override IList<CollectionPodcastSongItem> Items => podcastItem.Songs;

        public override ItemActionBase<CollectionPodcastSongItem> ItemAction => itemAction;

        public override System.Func<ViewGroup, View> GetHeaderViewFunc
        {
            get
            {
                return (viewGroup) =>
                {
                    headerView = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.layout_podcastdetail_header, viewGroup, false);

                    var viewGroupHTML = headerView.FindViewById<ViewGroup>(Resource.Id.viewgroup_html);

                    // Clicking the description forces a reload from the source with songs
                    // populated and then shows the podcast info.
                    viewGroupHTML.Click += async (s, e) =>
                    {
                        podcastItem.ReloadFeed(ReloadOption.PopulateSongs | ReloadOption.ForceReloadFromSource);
                        await ItemActionHelper.ShowInfo(podcastItem);
                    };

                    var viewAddSongs = headerView.FindViewById<View>(Resource.Id.view_addSongs);
                    // The button is always wired to action 3; its label and icon follow Subscribed
                    // in EvaluateHeaderState.
                    viewAddSongs.Click += (s, e) =>
                    {
                        podcastItemAction.InvokeItemAction(podcastItem, 3);
                    };

                    var textViewLongDescription = headerView.FindViewById<TextView>(Resource.Id.textview_longDescription);

                    // Task.Yield lets the layout pass finish before truncation is measured, so the
                    // view-more label matches the laid-out summary.
                    textViewLongDescription.LayoutChange += async (s, e) =>
                    {
                        await System.Threading.Tasks.Task.Yield();
                        headerView.FindViewById<TextView>(Resource.Id.textview_longDescriptionViewMore).Visibility =
                          AndroidHelper.IsTextTruncated(textViewLongDescription) ? ViewStates.Visible : ViewStates.Gone;
                    };

                    var viewOffline = headerView.FindViewById<View>(Resource.Id.view_offline);
                    // The offline row is hidden on this page and never shown again.
                    viewOffline.Visibility = ViewStates.Gone;

                    var moreButton = headerView.FindViewById<LinearLayout>(Resource.Id.linearLayout_more);
                    moreButton.Click += (s, e) =>
                    {
                        AndroidHelper.ExecuteIfActivityRunning(Activity, (activity) =>
                        {
                            var popupMenu = new Android.Support.V7.Widget.PopupMenu(activity, moreButton);
                            podcastItemAction.ItemActionInflater.CreateMenu(popupMenu.MenuInflater, popupMenu.Menu, podcastItem);
                            popupMenu.Show();
                        });
                    };

                    EvaluateHeaderState(this, null);

                    return headerView;
                };
            }
        }

        private void EvaluateHeaderState(object sender, PropertyChangedEventArgs e)
        {
            // Runs even before the header exists, so the base status text shows the loading hint
            // while the feed loads.
            Loading = podcastItem.Loading;

            if (headerView != null)
            {
                var textViewTitle = headerView.FindViewById<TextView>(Resource.Id.textview_title);
                var textViewLine2 = headerView.FindViewById<TextView>(Resource.Id.textview_line2);
                textViewTitle.Text = podcastItem.Title;
                textViewLine2.Text = podcastItem.ArtistOrUnknown;

                headerView.FindViewById<TextView>(Resource.Id.textview_line3).Text = podcastItem.TrackCountAndGenreOrLonely;

                var viewGroupLongDescription = headerView.FindViewById<ViewGroup>(Resource.Id.viewgroup_html);
                // The summary group is hidden when the normalized summary is null or empty.
                var hasNormalizedContent = !string.IsNullOrEmpty(podcastItem.NormalizedSummary);
                viewGroupLongDescription.Visibility = hasNormalizedContent ? ViewStates.Visible : ViewStates.Gone;
                headerView.FindViewById<TextView>(Resource.Id.textview_longDescription).Text = podcastItem.NormalizedSummary;

                var textViewSubscribed = headerView.FindViewById<TextView>(Resource.Id.textView_subscribed);
                var imageViewSubscribed = headerView.FindViewById<ImageView>(Resource.Id.imageView_subscribed);

                // Subscribed chooses between the subscribed label with a check icon and the
                // subscribe label.
                if (podcastItem.Subscribed)
                {
                    textViewSubscribed.Text = AppResource.String.TitleSubscribed;
                    imageViewSubscribed.SetImageResource(Resource.Drawable.check_circle_18dp);
                }
                else
                {
                    textViewSubscribed.Text = AppResource.String.TitleSubscribe;
                    imageViewSubscribed.SetImageResource(Resource.Drawable.podcast_more_18dp);
                }
            }
        }
    }
}
