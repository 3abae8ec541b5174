/*
 * Shows the playlist list under a header that shows the library song count and offers shortcuts to
 * browse, shuffle-play or sync the library. GetHeaderViewFunc inflates the header and keeps its
 * HeaderViewHolder in a field. While the fragment is resumed, it listens for song additions and
 * deletions in the collection store and for sign-in changes. Each of these events only recomputes
 * the header's song count and YouTube sync button, and OnPause removes the song subscription and
 * repeats the sign-in registration call with resume: false.
 */
namespace Music.Droid
{
    using Android.OS;
    using Android.Support.V4.App;
    using Android.Views;
    using Android.Widget;
    using CollectionData;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class PlaylistsFragment : PlaylistsFragmentBase
    {
        /// <summary>
        /// The list shows the store's AllPlaylistsView directly, captured once when the fragment is
        /// constructed.
        /// </summary>
        public override IList<PlaylistItem> Items { get; } = CollectionData.Store.Instance.AllPlaylistsView;

        public override ItemActionBase<PlaylistItem> ItemAction { get; } = new PlaylistItemAction();

        /// <summary>
        /// Null until the header view is first inflated, so every handler uses a null-conditional
        /// call.
        /// </summary>
        private HeaderViewHolder headerViewHolder;

        public override Func<ViewGroup, View> GetHeaderViewFunc =>
            viewGroup =>
            {
                var view = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.playlistsheader, viewGroup, false);
                this.headerViewHolder = new HeaderViewHolder(view, this);
                this.headerViewHolder.Setup();
                return view;
            };

        public static PlaylistsFragment NewInstance()
        {
            var fragment = new PlaylistsFragment();
            return fragment;
        }

        public override void OnResume()
        {
            base.OnResume();

            var collectionStore = CollectionData.Store.Instance;
            collectionStore.SongsAddedOrDeleted += this.CollectionData_SongsAddedOrDeleted;
            // Runs once right away so that changes made while the fragment was paused appear in
            // the header.
            this.CollectionData_SongsAddedOrDeleted(this, null);
            // OnPause makes the same call with resume: false.
            AuthManager.RegisterAnySignInOutChanged(this.AuthManager_AnySignInOutChanged, resume: true);

            this.headerViewHolder?.EvaluateHeaderState();
        }

        public override void OnPause()
        {
            base.OnPause();

            var collectionStore = CollectionData.Store.Instance;
            collectionStore.SongsAddedOrDeleted -= this.CollectionData_SongsAddedOrDeleted;
            AuthManager.RegisterAnySignInOutChanged(this.AuthManager_AnySignInOutChanged, resume: false);
        }

        private void CollectionData_SongsAddedOrDeleted(object sender, System.Collections.Generic.ICollection<CollectionSongItem> songs)
        {
            this.headerViewHolder?.EvaluateHeaderState();
        }
        private void AuthManager_AnySignInOutChanged(object sender, EventArgs e)
        {
            this.headerViewHolder?.EvaluateHeaderState();
        }

        /// <summary>
        /// Binds the header's views and wires their clicks; a new holder is created each time the
        /// header view is inflated.
        /// </summary>
        private sealed class HeaderViewHolder
        {
            private readonly Android.Support.V4.App.Fragment owner;

            public HeaderViewHolder(View view, Fragment owner)
            {
                // Fills the ViewBinding-marked properties from the view, so it must run before
                // Setup uses them.
                ViewBindingAttribute.InitializeView(this, view);
                this.owner = owner;
            }

            [ViewBinding(ResourceId = Resource.Id.MusicLibraryText)]
            public TextView MusicLibraryText { get; set; }

            [ViewBinding(ResourceId = Resource.Id.MusicLibraryButton)]
            public View MusicLibraryButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.OfflineMusicButton)]
            public View OfflineMusicButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.PlayMusicLibraryButton)]
            public View PlayMusicLibraryButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.PlayOfflineMusicButton)]
            public View PlayOfflineMusicButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.SyncYouTubePlaylists)]
            public View SyncYouTubePlaylists { get; set; }

            [ViewBinding(ResourceId = Resource.Id.TitleLayout)]
            public View TitleLayout { get; set; }

            public void Setup()
            {     
                this.MusicLibraryButton.Click += (s, e) => MusicLibraryActivity.Start(landToOfflineMusic: false);
                this.OfflineMusicButton.Click += (s, e) => MusicLibraryActivity.Start(landToOfflineMusic: true);
                this.PlayMusicLibraryButton.Click += (s, e) => PlayRefineType(false);
                this.PlayOfflineMusicButton.Click += (s, e) => PlayRefineType(true);
                this.SyncYouTubePlaylists.Click += async (s, e) => await ContentRefresher.Instance.SyncYouTubePlaylistsFromUser();
                // Tapping the title shows a toast, then runs the user sync and refreshes the
                // subscribed cloud, YouTube and SoundCloud playlists one after another.
                this.TitleLayout.Click += async (s, e) =>
                {
                    UIManager.ShowRetailToastShort(AppResource.String.ToastCheckingForUpdates, autoHide: true);
                    await ContentRefresher.Instance.SyncFromUser();
                    await CloudPlaylistData.Store.Instance.RefreshSubscribedItems(true);
                    await YouTubePlaylistData.Store.Instance.RefreshSubscribedItems(true);
                    await SoundCloudPlaylistData.Store.Instance.RefreshSubscribedItems(true);
                };
                this.EvaluateHeaderState();
            }

            public void EvaluateHeaderState()
            {
                // The count uses the n0 format, so 12345 shows as 12,345 under an English culture.
                this.MusicLibraryText.Text = string.Format(AppResource.String.ButtonMyLibrarySongCount, CollectionData.Store.Instance.SongCount.ToString("n0"));
                // The YouTube sync button is shown only while no Google account is set.
                this.SyncYouTubePlaylists.Visibility = GoogleAuthManager.Instance.Account == null ? ViewStates.Visible : ViewStates.Gone;
            }

            /// <summary>
            /// Sets the store's refine to offline-only or none. It then shuffle-plays every song in
            /// the refined view, or opens the library page on that view when the view is empty.
            /// </summary>
            private static async void PlayRefineType(bool landToOfflineMusic)
            {
                var collection = CollectionData.Store.Instance;
                // SongsView is read after this call, so its count and contents reflect the new
                // refine.
                collection.ChangeRefine(landToOfflineMusic ? RefineType.OfflineOnly : RefineType.None);
                if (collection.SongsView.Count > 0)
                {
                    // A snapshot array is passed, so playback gets a fixed list rather than the
                    // live view.
                    var songsToPlay = collection.SongsView.ToArray();
                    await ItemActionHelper.NowPlaying_Reload_Shuffle_Save(songsToPlay, collection.GetRefineHeader(), false);
                }
                else
                {
                    MusicLibraryActivity.Start(landToOfflineMusic);
                }
            }
        }
    }
}
