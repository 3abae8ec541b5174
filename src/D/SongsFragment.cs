/*
 * Lists the collection's songs under a header that offers setup shortcuts and a refine popup.
 * NewInstance sets the refine mode on the shared store, and Items is the store's SongsView. While
 * the fragment is resumed it listens for refine changes, song additions or deletions, YouTube
 * playlist sync success and sign-in changes, and every one of these only re-evaluates the header.
 * OnPause removes the same subscriptions. The header holder exists only once the header view has
 * been inflated, so each use of it is null-checked.
 */
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Tabs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Music.D
{
    public class SongsFragment : ItemListFragmentBase<CollectionSongItem>
    {
        /// <summary>
        /// Set by GetHeaderViewFunc when the header is inflated; it is null until then.
        /// </summary>
        HeaderViewHolder headerViewHolder;

        #region Init

        public static SongsFragment NewInstance(bool landToOfflineMusic)
        {
            // Changes the refine mode on the shared store instance, so any other view that reads
            // that store sees the change too.
            CollectionData.Store.Instance.ChangeRefine(
                landToOfflineMusic ? RefineType.OfflineMusic : RefineType.All);
            return new SongsFragment();
        }

        #endregion

        #region Property

        /// <summary>
        /// Read from the store once, when the fragment is constructed.
        /// </summary>
        public override IList<CollectionSongItem> Items { get; } = CollectionData.Store.Instance.SongsView;

        protected override string NoItemsStatusText => AppResource.String.message_listen_music_offline;

        public override ItemActionBase<CollectionSongItem> ItemAction { get; } = new Songs_SongItemAction();

        /// <summary>
        /// Each call of the returned function inflates a new header and replaces headerViewHolder,
        /// so later refreshes reach only the newest header.
        /// </summary>
        public override Func<Android.Views.ViewGroup, Android.Views.View> GetHeaderViewFunc =>
            viewGroup => {
                var view = Android.Views.LayoutInflater.From(viewGroup.Context)
                .Inflate(Resource.Layout.fragment_songs_header, viewGroup, false);
                headerViewHolder = new HeaderViewHolder(view, this);
                return view;
            };

        #endregion

        #region Event handling

        public override void OnResume()
        {
            base.OnResume();
            var store = CollectionData.Store.Instance;
            store.RefineChanged += CollectionData_RefineChanged;
            store.SongsAddedOrDeleted += CollectionData_SongsAddedOrDeleted;

            YouTubePlaylistSyncManager.Instance.SyncSucceeded += SyncSucceeded_AuthManager_AnySignInOutChanged;
            // Passes true here and false in OnPause with the same handler, so subscribing and
            // unsubscribing stay paired.
            AuthManager.RegisterAnySignInOutChanged(SyncSucceeded_AuthManager_AnySignInOutChanged, true);
            // Refreshes the header on resume, because changes made while the fragment was paused
            // raised no handler calls here.
            headerViewHolder?.EvaluateHeaderState();
        }

        public override void OnPause()
        {
            base.OnPause();
            var store = CollectionData.Store.Instance;
            store.RefineChanged -= CollectionData_RefineChanged;
            store.SongsAddedOrDeleted -= CollectionData_SongsAddedOrDeleted;

            YouTubePlaylistSyncManager.Instance.SyncSucceeded -= SyncSucceeded_AuthManager_AnySignInOutChanged;
            AuthManager.RegisterAnySignInOutChanged(SyncSucceeded_AuthManager_AnySignInOutChanged, false);
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new SongItemViewAdapter<CollectionSongItem>(this, recyclerView);
        }

        private void CollectionData_SongsAddedOrDeleted(object sender, ICollection<CollectionSongItem> e)
        {
            headerViewHolder?.EvaluateHeaderState();
        }

        private void CollectionData_RefineChanged(object sender, EventArgs e)
        {
            headerViewHolder?.EvaluateHeaderState();
        }

        /// <summary>
        /// Shared by sync success and sign-in changes, since either can change which header buttons
        /// are visible.
        /// </summary>
        private void SyncSucceeded_AuthManager_AnySignInOutChanged(object sender, EventArgs e)
        {
            headerViewHolder?.EvaluateHeaderState();
        }

        #endregion

        /// <summary>
        /// Connects the header's buttons to their actions and sets which of them are visible from
        /// sign-in, storage permission, sync and song-count state.
        /// </summary>
        sealed class HeaderViewHolder : ViewBindingPropertyBagBase
        {
            #region Init

            readonly AndroidX.Fragment.App.Fragment owner;

            public HeaderViewHolder(
                Android.Views.View view, AndroidX.Fragment.App.Fragment owner) : base(view)
            {
                this.owner = owner;
                // The three click handlers are attached once per holder; a newly inflated header
                // gets a new holder with its own handlers.
                GetYourOfflineMusic.Click += async (s, e) => await ContentRefresher.Instance.SyncFromUser();
                LoadMusicFromDeviceView.Click += async (s, e) => await StorageProvider.RefreshDevice(true);
                SyncYouTubePlaylists.Click += async (s, e) => await ContentRefresher.SyncYouTubePlaylistsFromUser();
                RefineView.Click += RefineView_Click;
                // Runs once at construction, so the header is correct before any store or auth
                // event arrives.
                EvaluateHeaderState();
            }

            #endregion

            #region Property

            /// <summary>
            /// Each property looks up its view through GetUIElement by resource id.
            /// </summary>
            public Android.Views.View GetYourOfflineMusic => GetUIElement(Resource.Id.getYourOfflineView);
            public Android.Views.View LoadMusicFromDeviceView => GetUIElement(Resource.Id.loadMusicFromDeviceView);
            public Android.Views.View SyncYouTubePlaylists => GetUIElement(Resource.Id.syncYouTubePlaylists);
            public Android.Views.View RefineView => GetUIElement(Resource.Id.refineView);
            public Android.Widget.TextView RefineText => (Android.Widget.TextView)GetUIElement(Resource.Id.refineText);
            #endregion

            #region Methods

            /// <summary>
            /// Shows the offline-music prompt only when nobody is signed in, the device-load prompt
            /// only without storage read permission, the sync button when
            /// ShouldShowSyncButton(false) allows it, and the refine control only when SongCount is
            /// above 0. With 0 songs the refine control is hidden, but its text is still set.
            /// </summary>
            public void EvaluateHeaderState()
            {
                var isAnySignedIn = AuthManager.IsAnySignedIn();
                GetYourOfflineMusic.Visibility = isAnySignedIn ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;

                var grantedStorage = DeviceStorageProvider.Instance.ReadPermissionGranted;
                LoadMusicFromDeviceView.Visibility = !grantedStorage ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
                SyncYouTubePlaylists.Visibility = YouTubePlaylistSyncManager.ShouldShowSyncButton(false)
                    ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;

                var store = CollectionData.Store.Instance;
                var songCount = store.SongCount;
                RefineView.Visibility = songCount > 0 ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
                RefineText.Text = store.GetRefineHeader();
            }
            #endregion

            #region Event handling

            /// <summary>
            /// Ends action mode on the owning activity first, which requires the activity to be an
            /// ActivityBase. The song count is checked again at click time, and no popup opens when
            /// it is 0.
            /// </summary>
            private void RefineView_Click(object sender, EventArgs e)
            {
                ((ActivityBase)owner.Activity).FinishActionMode();
                if (CollectionData.Store.Instance.SongCount > 0)
                {
                    // Each pair in HeaderToRefineTypes becomes a popup entry labelled with its
                    // key, and choosing it calls ChangeRefine with its value.
                    AndroidHelper.ShowPopup((Android.Views.View)sender,
                        nameof(RefineView_Click),
                        from k in CollectionData.HeaderToRefineTypes
                        select (k.Key, new Action(() => CollectionData.Store.Instance.ChangeRefine(k.Value))));
                }
            }

            #endregion
        }
    }
}
