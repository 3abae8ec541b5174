/*
 * Lists the songs in the collection store's current view under a header with setup shortcuts and a
 * refine selector. NewInstance sets the store's refine before the fragment exists, and the refine
 * popup in the header changes it later. While resumed, the fragment listens for refine changes,
 * song additions or deletions, and sign-in changes. Each of these events only recomputes which
 * header rows are visible and the refine label. OnPause removes the refine and song subscriptions
 * and repeats the sign-in registration call with resume: false.
 */
namespace Music.Droid
{
    using Android.OS;
    using Android.Support.V4.App;
    using Android.Views;
    using Android.Widget;
    using CollectionData;
    using CollectionData.AppResources;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SongsFragment: SongListFragmentBase<CollectionSongItem>
    {
        /// <summary>
        /// Bound to the store's SongsView, so the list shows the songs under whatever refine the
        /// store holds.
        /// </summary>
        public override IList<CollectionSongItem> Items { get; } = CollectionData.Store.Instance.SongsView;

        public override ItemActionBase<CollectionSongItem> ItemAction { get; } = new Songs_SongItemAction();

        /// <summary>
        /// Null until the header is inflated; the event handlers skip it until then.
        /// </summary>
        private HeaderViewHolder headerViewHolder;

        public override Func<ViewGroup, View> GetHeaderViewFunc =>
            viewGroup =>
            {
                var view = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.songsheader, viewGroup, false);
                this.headerViewHolder = new HeaderViewHolder(view, this);
                this.headerViewHolder.Setup();
                return view;
            };

        protected override string NoItemsStatusText { get; } = AppResource.String.ListenToMusicOfflineMessage;

        public static SongsFragment NewInstance(bool landToOfflineMusic)
        {
            // The refine is changed on the shared store, so it also affects every other reader of
            // SongsView, not only this fragment.
            CollectionData.Store.Instance.ChangeRefine(landToOfflineMusic ? RefineType.OfflineOnly : RefineType.None);

            var fragment = new SongsFragment();
            return fragment;
        }

        public override void OnResume()
        {
            base.OnResume();

            var collectionStore = CollectionData.Store.Instance;
            collectionStore.RefineChanged += this.CollectionData_RefineChanged;
            collectionStore.SongsAddedOrDeleted += this.Items_CollectionChanged;

            AuthManager.RegisterAnySignInOutChanged(this.AuthManager_AnySignInOutChanged, resume: true);

            // Refreshes the header for changes made while the fragment was paused, since no
            // handler runs while unsubscribed.
            this.headerViewHolder?.EvaluateHeaderState();
        }

        public override void OnPause()
        {
            base.OnPause();

            var collectionStore = CollectionData.Store.Instance;
            collectionStore.RefineChanged -= this.CollectionData_RefineChanged;
            collectionStore.SongsAddedOrDeleted -= this.Items_CollectionChanged;

            AuthManager.RegisterAnySignInOutChanged(this.AuthManager_AnySignInOutChanged, resume: false);
        }

        private void Items_CollectionChanged(object sender, ICollection<CollectionSongItem> e)
        {
            this.headerViewHolder?.EvaluateHeaderState();
        }

        private void CollectionData_RefineChanged(object sender, EventArgs e)
        {
            this.headerViewHolder?.EvaluateHeaderState();
        }

        private void AuthManager_AnySignInOutChanged(object sender, EventArgs e)
        {
            this.headerViewHolder?.EvaluateHeaderState();
        }

        private sealed class HeaderViewHolder
        {
            private readonly Android.Support.V4.App.Fragment owner;

            public HeaderViewHolder(View view, Fragment owner)
            {
                // Must run before Setup so that the ViewBinding properties are filled.
                ViewBindingAttribute.InitializeView(this, view);
                this.owner = owner;
            }

            [ViewBinding(ResourceId = Resource.Id.GetYourOfflineMusic)]
            public View GetYourOfflineMusic { get; set; }

            [ViewBinding(ResourceId = Resource.Id.LoadMusicFromDeviceView)]
            public View LoadMusicFromDeviceView { get; set; }

            [ViewBinding(ResourceId = Resource.Id.SyncYouTubePlaylists)]
            public View SyncYouTubePlaylists { get; set; }

            [ViewBinding(ResourceId = Resource.Id.RefineView)]
            public View RefineView { get; set; }

            [ViewBinding(ResourceId = Resource.Id.RefineText)]
            public TextView RefineText { get; set; }

            /// <summary>
            /// Wires the header buttons to the user sync, device loading, YouTube sync and the
            /// refine popup, then sets the initial row state.
            /// </summary>
            public void Setup()
            {
                this.GetYourOfflineMusic.Click += async (s, e) => await ContentRefresher.Instance.SyncFromUser();
                this.LoadMusicFromDeviceView.Click += async (s, e) => await StorageProvider.RefreshDevice(forceGoogleSignIn: true);
                this.SyncYouTubePlaylists.Click += async (s, e) => await ContentRefresher.Instance.SyncYouTubePlaylistsFromUser();
                this.RefineView.Click += this.RefineView_Click;
                this.EvaluateHeaderState();
            }

            /// <summary>
            /// Each row is recomputed from current state. The offline music prompt shows while
            /// nobody is signed in, device loading while read permission is missing, YouTube sync
            /// while no Google account is set, and the refine selector only when the library has
            /// songs.
            /// </summary>
            public void EvaluateHeaderState()
            {
                var refine_SignedIn = AuthManager.IsAnySignedIn();
                this.GetYourOfflineMusic.Visibility = refine_SignedIn ? ViewStates.Gone : ViewStates.Visible;

                var loadMusicFromDevice_NeedsPermission = !DeviceStorageProvider.Instance.ReadPermissionGranted;
                this.LoadMusicFromDeviceView.Visibility = loadMusicFromDevice_NeedsPermission ? ViewStates.Visible : ViewStates.Gone;

                this.SyncYouTubePlaylists.Visibility = GoogleAuthManager.Instance.Account == null ? ViewStates.Visible : ViewStates.Gone;

                var hasSongs = CollectionData.Store.Instance.SongCount > 0;

                this.RefineView.Visibility = hasSongs ? ViewStates.Visible : ViewStates.Gone;
                // The label is the store's refine header with a ▼ marking it as a dropdown.
                this.RefineText.Text = CollectionData.Store.Instance.GetRefineHeader() + "▼";
            }

            /// <summary>
            /// Ends the owner's action mode, so the owner's activity must be an ActivityBase. Then,
            /// when the library has songs, it opens a popup with one entry per HeaderToRefineTypes
            /// pair, and each entry applies that refine.
            /// </summary>
            private void RefineView_Click(object sender, EventArgs e)
            {
                ((ActivityBase)this.owner.Activity).FinishActionMode();

                if (CollectionData.Store.Instance.SongCount > 0)
                {
                    AndroidHelper.ShowPopup(
                        (View)sender,
                        CollectionData.HeaderToRefineTypes.Select(
                            k => (k.Key, new Action(() => CollectionData.Store.Instance.ChangeRefine(k.Value)))));
                }
            }
        }
    }
}
