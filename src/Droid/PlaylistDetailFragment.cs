/*
 * Shows one playlist as a header followed by its songs. NewInstance puts the playlist's name, type
 * and id into Arguments, and OnCreate uses them to rebuild the PlaylistItem through
 * PlaylistItem.Get. OnCreate also works out which header actions are offered by asking the toolbar
 * item action which action indexes are visible. The header function inflates the header, then
 * wires at most one main action button, an offline switch and a popup menu. EvaluateHeaderState
 * refreshes the header text and copies a subscribable playlist's Loading into the base Loading. It
 * runs on resume, on every PropertyChanged while the fragment is resumed, and right after the
 * header is inflated.
 */
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Music.Droid.BindingBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Music.Droid.Helpers;

namespace Music.Droid
{
    public class PlaylistDetailFragment : SongListFragmentBase<PlaylistSongItem>
    {
        private ItemActionBase<PlaylistSongItem> itemAction;
        /// <summary>
        /// Reads PlaylistItem.Songs on every access, so PlaylistItem must already be set by
        /// OnCreate before the base class touches Items.
        /// </summary>
        public override IList<PlaylistSongItem> Items => PlaylistItem.Songs;
        public override ItemActionBase<PlaylistSongItem> ItemAction => itemAction;
        /// <summary>
        /// Songs can be reordered only in playlists of type Custom.
        /// </summary>
        public override bool EnableDragdrop => PlaylistItem.Type == PlaylistType.Custom;

        /// <summary>
        /// Null until the header function runs; EvaluateHeaderState skips all header updates while
        /// it is null.
        /// </summary>
        private Android.Views.View headerView;

        public static PlaylistDetailFragment NewInstance(PlaylistItem playlistItem)
        {
            // The keys come from nameof, so "Name", "Type" and "PlaylistId" are written here and
            // read back under the same strings in OnCreate; the type is stored as its int value.
            var dialogFragment = new PlaylistDetailFragment { Arguments = new Bundle() };

            dialogFragment.Arguments.PutString(nameof(playlistItem.Name), playlistItem.Name);
            dialogFragment.Arguments.PutInt(nameof(playlistItem.Type), (int)playlistItem.Type);
            dialogFragment.Arguments.PutString(nameof(playlistItem.PlaylistId), playlistItem.PlaylistId);

            return dialogFragment;
        }

        /// <summary>
        /// Null until OnCreate runs.
        /// </summary>
        protected PlaylistItem PlaylistItem { get; private set; }

        public override void OnResume()
        {
            base.OnResume();

            // The handler is attached first and then called directly, so changes made while the
            // fragment was paused still reach the header.
            PlaylistItem.PropertyChanged += EvaluateHeaderState;
            EvaluateHeaderState(this, null);
        }

        public override void OnPause()
        {
            base.OnPause();

            PlaylistItem.PropertyChanged -= EvaluateHeaderState;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var name = Arguments.GetString(nameof(PlaylistItem.Name));
            var type = (PlaylistType)Arguments.GetInt(nameof(PlaylistItem.Type));
            var playlistId = Arguments.GetString(nameof(PlaylistItem.PlaylistId));
            // Rebuilding the item from Arguments lets the page be recreated from the Bundle alone.
            PlaylistItem = PlaylistItem.Get(name, type, playlistId);

            itemAction = new PlaylistDetail_SongItemAction(PlaylistItem);

            playlistDetailToolbarItemAction = new PlaylistDetail_ToolbarPlaylistItemAction();

            // Each flag is tested with the same action index that the matching header control
            // later passes to InvokeItemAction.
            isAddSongsSupported = playlistDetailToolbarItemAction.GetItemActionVisible(PlaylistItem, 4);
            isSubscribeSupported = playlistDetailToolbarItemAction.GetItemActionVisible(PlaylistItem, 3);
            isOfflineSupported = playlistDetailToolbarItemAction.GetItemActionVisible(PlaylistItem, 5);
            // && binds tighter than ||, so each type is paired with its own name check; for
            // example, an Album named TitleUnknownArtist is searchable, while an Album named
            // TitleUnknownAlbum is not.
            isSearchArtistAlbumSupported =
                type == PlaylistType.Artist && name != AppResource.String.TitleUnknownArtist ||
                type == PlaylistType.Album && name != AppResource.String.TitleUnknownAlbum;

            // On delete the page navigates back first, waits one second, and only then runs the
            // delete callback it was given.
            playlistDetailToolbarItemAction.OnDeleteAction += async (s, deleteAction) =>
            {
                Activity.OnBackPressed();

                await Task.Delay(1000);

                deleteAction.Invoke();
            };
        }

        private PlaylistDetail_ToolbarPlaylistItemAction playlistDetailToolbarItemAction;

        private bool isAddSongsSupported;
        private bool isOfflineSupported;
        private bool isSubscribeSupported;
        private bool isSearchArtistAlbumSupported;

        /// <summary>
        /// Each call inflates a new header and overwrites headerView, so EvaluateHeaderState always
        /// updates the latest one.
        /// </summary>
        public override System.Func<ViewGroup, View> GetHeaderViewFunc
        {
            get
            {
                return (viewGroup) =>
                {
                    headerView = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.layout_podcastdetail_header, viewGroup, false);

                    // Only subscribable playlists get a description click handler, which forces a
                    // reload from the source with songs populated and then shows the long
                    // description.
                    if (PlaylistItem is ISubscribableItem item)
                    {
                        var htmlView = headerView.FindViewById<ViewGroup>(Resource.Id.viewgroup_html);

                        htmlView.Click += async (s, e) =>
                        {
                            item.ReloadFeed(ReloadOption.ForceReloadFromSource | ReloadOption.PopulateSongs);
                            await ItemActionHelper.ShowHtmlLongDescription(PlaylistItem);
                        };
                    }

                    var addSongsAction = headerView.FindViewById<View>(Resource.Id.view_addSongs);
                    // Hidden by default. At most one branch below shows the button and attaches a
                    // handler, tested in the order add songs, subscribe, search;
                    // EvaluateHeaderState picks its label and icon in the same order.
                    addSongsAction.Visibility = ViewStates.Gone;

                    if (isAddSongsSupported)
                    {
                        addSongsAction.Visibility = ViewStates.Visible;
                        addSongsAction.Click += (s, e) =>
                        {
                            playlistDetailToolbarItemAction.InvokeItemAction(PlaylistItem, 4);
                        };
                    }
                    else if (isSubscribeSupported)
                    {
                        addSongsAction.Visibility = ViewStates.Visible;
                        addSongsAction.Click += (s, e) =>
                        {
                            playlistDetailToolbarItemAction.InvokeItemAction(PlaylistItem, 3);
                        };
                    }
                    else if (isSearchArtistAlbumSupported)
                    {
                        addSongsAction.Visibility = ViewStates.Visible;
                        addSongsAction.Click += (s, e) =>
                        {
                            ItemActionHelper.ShowSearchPage(new Query(PlaylistItem.Name, false));
                        };
                    }

                    var textViewLongDescription = headerView.FindViewById<TextView>(Resource.Id.textview_longDescription);

                    // Task.Yield lets the current layout pass finish before truncation is
                    // measured, so the view-more label matches the text as laid out.
                    textViewLongDescription.LayoutChange += async (s, e) =>
                    {
                        await Task.Yield();
                        headerView.FindViewById<TextView>(Resource.Id.textview_longDescriptionViewMore).Visibility =
                      AndroidHelper.IsTextTruncated(textViewLongDescription) ? ViewStates.Visible : ViewStates.Gone;
                    };

                    var viewOffline = headerView.FindViewById<View>(Resource.Id.view_offline);
                    // Hidden unless offline is supported. The switch's click invokes action 5,
                    // while its checked state is set from OfflineEnabled in EvaluateHeaderState.
                    viewOffline.Visibility = ViewStates.Gone;

                    if (isOfflineSupported)
                    {
                        viewOffline.Visibility = ViewStates.Visible;
                        
                        headerView.FindViewById<TextView>(Resource.Id.textview_offline).Text = AppResource.String.TitleOffline;
                        headerView.FindViewById<SwitchCompat>(Resource.Id.switch_offline).Click += (s, e) =>
                        {
                            playlistDetailToolbarItemAction.InvokeItemAction(PlaylistItem, 5);
                        };
                    }

                    var moreButton = headerView.FindViewById<LinearLayout>(Resource.Id.linearLayout_more);
                    moreButton.Click += (s, e) =>
                    {
                        // The popup is anchored to the more button and filled by the toolbar
                        // action's menu inflater for this playlist.
                        AndroidHelper.ExecuteIfActivityRunning(Activity, (activity) =>
                        {
                            var popupMenu = new Android.Support.V7.Widget.PopupMenu(activity, moreButton);
                            playlistDetailToolbarItemAction.ItemActionInflater.CreateMenu(popupMenu.MenuInflater, popupMenu.Menu, PlaylistItem);
                            popupMenu.Show();
                        });
                    };

                    // Fills the new header at once instead of waiting for the next
                    // PropertyChanged.
                    EvaluateHeaderState(this, null);

                    return headerView;
                };
            }
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new OutsideCollectionSongItemViewAdapter<PlaylistSongItem>(this, recyclerView);
        }

        private void EvaluateHeaderState(object sender, PropertyChangedEventArgs e)
        {
            // This relies on every playlist for which action 3 is visible implementing
            // ISubscribableItem; otherwise the cast throws.
            if (isSubscribeSupported)
            {
                // Going through the Loading setter also refreshes the base class's status text.
                Loading = ((ISubscribableItem)PlaylistItem).Loading;
            }

            if (headerView != null)
            {
                headerView.FindViewById<TextView>(Resource.Id.textview_title).Text = PlaylistItem.Name;
                headerView.FindViewById<TextView>(Resource.Id.textview_line2).Text = PlaylistItem.PlaylistTypeDescription;
                headerView.FindViewById<TextView>(Resource.Id.textview_line3).Text = PlaylistItem.SongCountOrNoSongs;

                var longDescriptionHtml = PlaylistItem.NormalizedHtmlLongDescription;
                // The description group is hidden when the normalized HTML is null or empty.
                headerView.FindViewById<ViewGroup>(Resource.Id.viewgroup_html).Visibility = !string.IsNullOrEmpty(longDescriptionHtml) ? ViewStates.Visible : ViewStates.Gone;
                headerView.FindViewById<TextView>(Resource.Id.textview_longDescription).Text = longDescriptionHtml;

                // Uses the same precedence as the header function, so the label and icon match the
                // click handler that was attached.
                if (isAddSongsSupported)
                {
                    var textViewSubscribed = headerView.FindViewById<TextView>(Resource.Id.textView_subscribed);
                    var imageViewSubscribed = headerView.FindViewById<ImageView>(Resource.Id.imageView_subscribed);

                    textViewSubscribed.Text = AppResource.String.TitleAddSongs;
                    imageViewSubscribed.SetImageResource(Resource.Drawable.add_white_18dp);
                }
                else if (isSubscribeSupported)
                {
                    var textViewSubscribed = headerView.FindViewById<TextView>(Resource.Id.textView_subscribed);
                    var imageViewSubscribed = headerView.FindViewById<ImageView>(Resource.Id.imageView_subscribed);

                    // Subscribed chooses between the Following label with a check icon and the
                    // Follow label.
                    if (((ISubscribableItem)PlaylistItem).Subscribed)
                    {
                        textViewSubscribed.Text = AppResource.String.TitleFollowing;
                        imageViewSubscribed.SetImageResource(Resource.Drawable.check_circle_18dp);
                    }
                    else
                    {
                        textViewSubscribed.Text = AppResource.String.TitleFollow;
                        imageViewSubscribed.SetImageResource(Resource.Drawable.podcast_more_18dp);
                    }
                }
                else if (isSearchArtistAlbumSupported)
                {
                    var textViewSubscribed = headerView.FindViewById<TextView>(Resource.Id.textView_subscribed);
                    var imageViewSubscribed = headerView.FindViewById<ImageView>(Resource.Id.imageView_subscribed);

                    textViewSubscribed.Text = AppResource.String.MenuSearch;
                    imageViewSubscribed.SetImageResource(Resource.Drawable.search_white_18dp);
                }

                if (isOfflineSupported)
                {
                    // The switch mirrors OfflineEnabled on every evaluation, so a click that
                    // changes the setting shows up after the next PropertyChanged.
                    headerView.FindViewById<SwitchCompat>(Resource.Id.switch_offline).Checked = PlaylistItem.OfflineEnabled;
                }
            }
        }
    }
}
