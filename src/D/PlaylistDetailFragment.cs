/*
 * Shows the songs of a single playlist. The playlist is rebuilt in OnCreate from a name, type and
 * id stored in the fragment arguments. OnCreate also works out, once, which actions the playlist
 * supports: add songs, follow, search, open on YouTube, offline. The header function and
 * EvaluateHeaderState both read these flags and test them in the same priority order, so the
 * primary button's label and its click action always match. OnResume attaches EvaluateHeaderState
 * to the playlist's PropertyChanged, and OnPause detaches it, so the header follows changes only
 * while the fragment is visible.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.AppCompat.Widget;
using System.Threading.Tasks;
using System.ComponentModel;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Android.OS;

namespace Music.D
{
    public class PlaylistDetailFragment : ItemListFragmentBase<PlaylistSongItem>
    {
        /// <summary>
        /// Reads the songs live from PlaylistItem, which exists only after OnCreate has run.
        /// </summary>
        public override IList<PlaylistSongItem> Items => PlaylistItem.Songs;

        public override ItemActionBase<PlaylistSongItem> ItemAction => itemAction;

        /// <summary>
        /// Drag-and-drop reordering is offered only for custom playlists.
        /// </summary>
        public override bool EnableDragdrop => PlaylistItem.Type == PlaylistType.Custom;

        public override Func<ViewGroup, View> GetHeaderViewFunc => viewGroup =>
        {
            headerView = LayoutInflater.From(viewGroup.Context).Inflate(2131427396, viewGroup, false);

            // For subscribable items, tapping the description section opens the full HTML
            // description.
            if (PlaylistItem is ISubscribableItem)
            {
                headerView.FindViewById<ViewGroup>(2131231118).Click += async (s, e) => await ItemActionHelper.ShowHtmlLongDescription(PlaylistItem);
            }

            var buttonHeader = headerView.FindViewById(2131230895);
            // The primary button starts hidden and stays hidden when no flag holds. The branches
            // are tested as add songs, then follow, then search, then YouTube, so a playlist that
            // supports both adding songs and subscribing gets only the add-songs action. This
            // order must match the one in EvaluateHeaderState.
            buttonHeader.Visibility = ViewStates.Gone;
            if (isAddSongsSupported)
            {
                buttonHeader.Visibility = ViewStates.Visible;
                buttonHeader.Click += (s, e) => playlistDetailToolbarItemAction.InvokeItemAction(PlaylistItem, ActionType.AddSongs);
            }
            else if (isSubscribeSupported)
            {
                buttonHeader.Visibility = ViewStates.Visible;
                buttonHeader.Click += (s, e) => playlistDetailToolbarItemAction.InvokeItemAction(PlaylistItem, ActionType.ToggleSubscribe);
            }
            else if (isSearchArtistAlbumSupported)
            {
                buttonHeader.Visibility = ViewStates.Visible;
                buttonHeader.Click += async (s, e) => await ItemActionHelper.ShowSearchPage(PlaylistItem.Name);
            }
            else if (isOpenYouTubeAppSupported)
            {
                buttonHeader.Visibility = ViewStates.Visible;
                buttonHeader.Click += (s, e) => UIManager.OpenYouTubePlaylistWebsite(PlaylistItem.PlaylistId);
            }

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

            // The offline switch is shown only when the toolbar action reports ToggleOffline as
            // visible for this playlist.
            var toggleButton = headerView.FindViewById<SwitchCompat>(2131231422);
            toggleButton.Visibility = ViewStates.Gone;
            if (isOfflineSupported)
            {
                toggleButton.Visibility = ViewStates.Visible;
                toggleButton.Text = $"{AppResource.String.menu_download}    ";
                toggleButton.Click += (s, e) => playlistDetailToolbarItemAction.InvokeItemAction(PlaylistItem, ActionType.ToggleOffline);
            }

            var moreButton = headerView.FindViewById<LinearLayout>(2131230896);
            // The popup is built on each click from the activity supplied to the callback. It is
            // anchored to the more button and filled by the toolbar item action for this playlist.
            moreButton.Click += (s, e) =>
            {
                ActivityBase.ExecuteIfCurrentAndRunning("More_PlaylistDetail", activity =>
                {
                    var moreMenu = new AndroidX.AppCompat.Widget.PopupMenu(activity, moreButton);
                    playlistDetailToolbarItemAction.ItemActionInflater.CreateMenu(moreMenu.MenuInflater, moreMenu.Menu, PlaylistItem);
                    moreMenu.Show();
                }, Activity);
            };

            // OnResume may already have called EvaluateHeaderState while headerView was still
            // null, so the new header is filled here.
            EvaluateHeaderState(this, null);

            return headerView;
        };
        
        /// <summary>
        /// The message shown for an empty list depends on the playlist. A subscribable playlist
        /// shows the no-connectivity message when the last known state is offline, and a generic
        /// error otherwise. Any other playlist shows the listen-offline message.
        /// </summary>
        protected override string NoItemsStatusText
        {
            get
            {
                if (PlaylistItem is ISubscribableItem)
                {
                    if (!ConnectivityHelper.Instance.IsLastKnownOffline_UI())
                    {
                        return AppResource.String.message_generic_error;
                    }
                    else
                    {
                        return AppResource.String.message_no_connectivity;
                    }
                }

                return AppResource.String.message_listen_music_offline;
            }
        }

        protected PlaylistItem PlaylistItem { get; private set; }

        /// <summary>
        /// Only the name, type and id are stored, under nameof keys, so the fragment can be
        /// recreated from its Bundle and look the item up again in OnCreate.
        /// </summary>
        public static PlaylistDetailFragment NewInstance(PlaylistItem playlistItem)
        {
            var fragment = new PlaylistDetailFragment()
            {
                Arguments = new Bundle()
            };
            fragment.Arguments.PutString(nameof(PlaylistItem.Name), playlistItem.Name);
            fragment.Arguments.PutInt(nameof(PlaylistItem.Type), (int)playlistItem.Type);
            fragment.Arguments.PutString(nameof(PlaylistItem.PlaylistId), playlistItem.PlaylistId);
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var name = Arguments.GetString(nameof(PlaylistItem.Name));
            var type = (PlaylistType)Arguments.GetInt(nameof(PlaylistItem.Type));
            // GetOrEmpty returns a tuple, and only its playlistItem part is used here.
            PlaylistItem = PlaylistItem.GetOrEmpty(name, type, Arguments.GetString(nameof(PlaylistItem.PlaylistId))).playlistItem;

            itemAction = new PlaylistDetail_SongItemAction(PlaylistItem);
            playlistDetailToolbarItemAction = new PlaylistDetail_ToolbarPlaylistItemAction();

            // The flags are computed once per OnCreate. A later change to the playlist does not
            // switch the header to a different primary action.
            isAddSongsSupported = playlistDetailToolbarItemAction.GetItemActionVisible(PlaylistItem, ActionType.AddSongs);
            isSubscribeSupported = playlistDetailToolbarItemAction.GetItemActionVisible(PlaylistItem, ActionType.ToggleSubscribe);
            isOfflineSupported = playlistDetailToolbarItemAction.GetItemActionVisible(PlaylistItem, ActionType.ToggleOffline);
            // && binds tighter than ||. An Artist whose name is the unknown-artist title therefore
            // gives false, and an Album with a real name gives true.
            isSearchArtistAlbumSupported =
                type == PlaylistType.Artist && name != AppResource.String.title_unknown_artist ||
                type == PlaylistType.Album && name != AppResource.String.title_unknown_album;
            // Reached only for the user's own YouTube playlists, which offer no subscribe.
            isOpenYouTubeAppSupported = PlaylistItem is CollectionYouTubePlaylistItem;

            // The fragment navigates back first and waits one second. Only then does the delete
            // action run, so the playlist is removed after its detail screen has been left.
            playlistDetailToolbarItemAction.OnDeleteAction += async (s, deleteAction) =>
            {
                Activity.OnBackPressed();
                await Task.Delay(1000);
                deleteAction.Invoke();
            };
        }

        public override void OnResume()
        {
            base.OnResume();
            // Each OnResume adds one handler and OnPause removes it, which keeps exactly one
            // subscription per resume.
            PlaylistItem.PropertyChanged += EvaluateHeaderState;
            EvaluateHeaderState(this, null);
        }

        public override void OnPause()
        {
            base.OnPause();
            PlaylistItem.PropertyChanged -= EvaluateHeaderState;
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView) => new SongItemViewAdapter<PlaylistSongItem>(this, recyclerView);

        /// <summary>
        /// Runs on every property change of the playlist, and once directly from the header
        /// function and from OnResume.
        /// </summary>
        private void EvaluateHeaderState(object sender, PropertyChangedEventArgs e)
        {
            // The cast assumes that any item for which ToggleSubscribe is visible implements
            // ISubscribableItem. The loading indicator stays on while that item's Loading is
            // non-null.
            if (isSubscribeSupported)
            {
                Loading = ((ISubscribableItem)PlaylistItem).Loading != null;
            }

            // Until the header has been inflated, only the loading state is updated.
            if (headerView != null)
            {
                headerView.FindViewById<TextView>(2131231481).Text = PlaylistItem.Name;
                headerView.FindViewById<TextView>(2131231454).Text = PlaylistItem.PlaylistTypeDescription;
                headerView.FindViewById<TextView>(2131231482).Text = PlaylistItem.DisplaySongCountString;

                var description = PlaylistItem.NormalizedHtmlLongDescription;
                // The description section is hidden when the normalized description is null or
                // empty.
                headerView.FindViewById<ViewGroup>(2131231118).Visibility
                        = !string.IsNullOrEmpty(description) ? ViewStates.Visible : ViewStates.Gone;

                headerView.FindViewById<TextView>(2131231460).Text = description;

                if (isAddSongsSupported)
                {
                    var actionText = headerView.FindViewById<TextView>(2131231453);
                    var actionImage = headerView.FindViewById<ImageView>(2131231073);
                    actionText.Text = AppResource.String.title_add_songs;
                    actionImage.SetImageResource(2131165409);
                }
                else if (isSubscribeSupported)
                {
                    var actionText = headerView.FindViewById<TextView>(2131231453);
                    var actionImage = headerView.FindViewById<ImageView>(2131231073);
                    // The label and icon follow the subscription state: Following when subscribed,
                    // Follow when not.
                    if (((ISubscribableItem)PlaylistItem).Subscribed)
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
                else if (isSearchArtistAlbumSupported)
                {
                    var actionText = headerView.FindViewById<TextView>(2131231453);
                    var actionImage = headerView.FindViewById<ImageView>(2131231073);
                    actionText.Text = AppResource.String.menu_search;
                    actionImage.SetImageResource(2131165444);
                }
                else if (isOpenYouTubeAppSupported)
                {
                    var actionText = headerView.FindViewById<TextView>(2131231453);
                    var actionImage = headerView.FindViewById<ImageView>(2131231073);
                    actionText.Text = AppResource.String.title_youtube;
                    actionImage.SetImageResource(2131165477);
                }

                if (isOfflineSupported)
                {
                    // Setting Checked from code does not raise the switch's Click event, so
                    // refreshing the header does not toggle offline mode again.
                    headerView.FindViewById<SwitchCompat>(2131231422).Checked = PlaylistItem.OfflineEnabled;
                }
            }
        }

        private ItemActionBase<PlaylistSongItem> itemAction;
        private View headerView;
        private PlaylistDetail_ToolbarPlaylistItemAction playlistDetailToolbarItemAction;
        /// <summary>
        /// These flags are set in OnCreate and only read afterwards, by the header function and
        /// EvaluateHeaderState.
        /// </summary>
        private bool isAddSongsSupported;
        private bool isSubscribeSupported;
        private bool isSearchArtistAlbumSupported;
        private bool isOpenYouTubeAppSupported;
        private bool isOfflineSupported;
    }
}
