/*
 * Shows the episodes of one podcast, identified by the feed URL in its arguments. OnCreate
 * resolves the podcast from the podcast Store. The header reuses the playlist detail layout: its
 * info section opens details, its primary button always toggles the subscription, and its more
 * menu offers sharing. EvaluateHeaderState refreshes the loading flag and the header text. It runs
 * when the header is built, on OnResume and on each property change of the podcast while the
 * fragment is resumed.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.AppCompat.Widget;
using System.Threading.Tasks;
using System.ComponentModel;
using Android.Widget;
using Android.OS;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
    public sealed class PodcastDetailFragment : ItemListFragmentBase<CollectionPodcastSongItem>
    {
        /// <summary>
        /// Reads the songs live from podcastItem, so OnCreate must have resolved it first.
        /// </summary>
        public override IList<CollectionPodcastSongItem> Items => podcastItem.Songs;

        public override ItemActionBase<CollectionPodcastSongItem> ItemAction => itemAction;

        public override Func<ViewGroup, View> GetHeaderViewFunc => viewGroup =>
        {
            headerView = LayoutInflater.From(viewGroup.Context).Inflate(2131427396, viewGroup, false);
            headerView.FindViewById<ViewGroup>(2131231118).Click += async (s, e) => await ItemActionHelper.ShowInfo(podcastItem);
            // Unlike the playlist detail, no capability check is made here: the primary button
            // always toggles the subscription.
            headerView.FindViewById(2131230895).Click += async (s, e) => await ItemActionHelper.ToggleSubscribe(podcastItem);

            // Unlike older activity, "More" button is always same width because there is no other UI to dynamically expand
            // this means "Description" needs out-of-fragment update to make "More" button visible or not.
            // AutoSizeTextView/TextView's MaxLines to limit the view, then compare the text and expandedText length.
            var textViewLongDescription = headerView.FindViewById<TextView>(2131231460);
            textViewLongDescription.LayoutChange += async (s, e) =>
            {
                // Must be in a separate frame, layout options like AutoSize settings does not take effect after LayoutChange event.
                await Task.Yield();
                headerView.FindViewById(2131231471).Visibility = textViewLongDescription.IsTextTruncated() ? ViewStates.Visible : ViewStates.Gone;
            };

            // More Button - Share
            headerView.FindViewById(2131231422).Visibility = ViewStates.Gone;
            // The menu is rebuilt on every click and contains a single Share entry, which calls
            // podcastItem.Share.
            var moreButton = headerView.FindViewById<LinearLayout>(2131230896);
            moreButton.Click += (s, e) =>
            {
                ActivityBase.ExecuteIfCurrentAndRunning("More_PodcastDetail", activity =>
                {
                    var moreMenu = new AndroidX.AppCompat.Widget.PopupMenu(activity, moreButton);
                    moreMenu.Menu.Add(AppResource.String.menu_share).SetOnMenuItemClickListener(new GenericListener(podcastItem.Share));
                    moreMenu.Show();
                }, Activity);
            };

            // Fills the new header straight away, because OnResume may have run while headerView
            // was still null.
            EvaluateHeaderState(this, null);

            return headerView;
        };

        /// <summary>
        /// An empty episode list shows the no-connectivity message when the last known state is
        /// offline, and a generic error otherwise.
        /// </summary>
        protected override string NoItemsStatusText => ConnectivityHelper.Instance.IsLastKnownOffline_UI() 
                ? AppResource.String.message_no_connectivity 
                : AppResource.String.message_generic_error;
        
        /// <summary>
        /// Only the feed URL is stored, and OnCreate uses it to look the podcast up again.
        /// </summary>
        public static PodcastDetailFragment NewInstance(PodcastItem podcastItem)
        {
            var fragment = new PodcastDetailFragment()
            {
                Arguments = new Bundle()
            };
            fragment.Arguments.PutString(nameof(PodcastItem.FeedUrl), podcastItem.FeedUrl);
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The item is resolved before any other member runs, because Items, the item action
            // and the header all read podcastItem.
            podcastItem = PodcastData.Store.Instance.GetFeedItem(Arguments.GetString(nameof(PodcastItem.FeedUrl)));
            itemAction = new PodcastDetail_SongItemAction(podcastItem);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Subscribe, then refresh once. OnPause removes the handler, so each resume leaves
            // exactly one subscription.
            podcastItem.PropertyChanged += EvaluateHeaderState;
            EvaluateHeaderState(this, null);
        }

        public override void OnPause()
        {
            base.OnPause();
            podcastItem.PropertyChanged -= EvaluateHeaderState;
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView) => new SongItemViewAdapter<CollectionPodcastSongItem>(this, recyclerView);

        private void EvaluateHeaderState(object sender, PropertyChangedEventArgs e)
        {
            // The loading indicator stays on while the podcast's Loading is non-null, and it is
            // updated even before the header exists.
            Loading = podcastItem.Loading != null;

            if (headerView != null)
            {
                var nameTextView = headerView.FindViewById<TextView>(2131231481);
                var artistTextView = headerView.FindViewById<TextView>(2131231454);
                nameTextView.Text = podcastItem.Name;
                artistTextView.Text = podcastItem.ArtistOrUnknown;
                headerView.FindViewById<TextView>(2131231482).Text = podcastItem.TrackCountAndGenreOrLonely;

                // The summary section is hidden when the normalized summary is null or empty.
                headerView.FindViewById<ViewGroup>(2131231118).Visibility
                        = !string.IsNullOrEmpty(podcastItem.NormalizedSummary) ? ViewStates.Visible : ViewStates.Gone;

                headerView.FindViewById<TextView>(2131231460).Text = podcastItem.NormalizedSummary;

                var actionText = headerView.FindViewById<TextView>(2131231453);
                var actionImage = headerView.FindViewById<ImageView>(2131231073);
                // The label and icon follow the subscription state, with the same resources the
                // playlist detail uses for follow and following.
                if (podcastItem.Subscribed)
                {
                    actionText.Text = AppResource.String.title_following;
                    actionImage.SetImageResource(2131165411);
                }
                else
                {
                    actionText.Text = AppResource.String.title_follow;
                    actionImage.SetImageResource(2131165465);
                }
            }
        }

        private CollectionPodcastItem podcastItem;
        private ItemActionBase<CollectionPodcastSongItem> itemAction;
        private View headerView;
    }
}
