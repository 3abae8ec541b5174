/*
 * Shows the user's playlists in a list below a header. The header has library shortcuts, the
 * library song count and a sync button. GetHeaderViewFunc creates the header and keeps it in
 * headerViewHolder. EvaluateHeaderState reruns on resume, when songs are added or deleted, when a
 * YouTube playlist sync succeeds, and when any sign-in state changes. OnResume subscribes to those
 * events and OnPause removes the same handlers. The header buttons open or play the library, or
 * start syncs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
    public sealed class MyMusicFragment : ItemListFragmentBase<PlaylistItem>
    {
        /// <summary>
        /// Null until the adapter asks for the header, which is why every use goes through the
        /// null-conditional.
        /// </summary>
        private HeaderViewHolder headerViewHolder;

        public override Func<ViewGroup, View> GetHeaderViewFunc => (viewGroup) =>
        {
            View view = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.MyMusicHeader, viewGroup, false);
            this.headerViewHolder = new HeaderViewHolder(view);
            return view;
        };

        public static MyMusicFragment NewInstance()
        {
            return new MyMusicFragment();
        }

        public override void OnResume()
        {
            base.OnResume();
            CollectionData.Store.Instance.SongsAddedOrDeleted += CollectionData_SongsAddedOrDeleted;
            // Called once directly so the header reflects changes made while the fragment was
            // paused.
            this.CollectionData_SongsAddedOrDeleted(this, null);
            YouTubePlaylistSyncManager.Instance.SyncSucceeded += this.SyncSucceeded_AuthManager_AnySignInOutChanged;
            // OnPause calls the same method with the same handler and false.
            AuthManager.RegisterAnySignInOutChanged(this.SyncSucceeded_AuthManager_AnySignInOutChanged, true);
            this.headerViewHolder?.EvaluateHeaderState();
        }

        public override void OnPause()
        {
            base.OnPause();
            CollectionData.Store.Instance.SongsAddedOrDeleted -= CollectionData_SongsAddedOrDeleted;
            YouTubePlaylistSyncManager.Instance.SyncSucceeded -= this.SyncSucceeded_AuthManager_AnySignInOutChanged;
            AuthManager.RegisterAnySignInOutChanged(this.SyncSucceeded_AuthManager_AnySignInOutChanged, false);
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new PlaylistItemViewAdapter(this, recyclerView);
        }

        private void CollectionData_SongsAddedOrDeleted(object sender, ICollection<CollectionSongItem> songs)
        {
            this.headerViewHolder?.EvaluateHeaderState();
        }

        private void SyncSucceeded_AuthManager_AnySignInOutChanged(object sender, EventArgs e)
        {
            this.headerViewHolder?.EvaluateHeaderState();
        }

        /// <summary>
        /// The store's shared AllPlaylistsView, captured once when the fragment is constructed. The
        /// base class relies on it raising collection change notifications.
        /// </summary>
        public override IList<PlaylistItem> Items { get; } = CollectionData.Store.Instance.AllPlaylistsView;

        public override ItemActionBase<PlaylistItem> ItemAction { get; } = new PlaylistItemAction();

        private sealed class HeaderViewHolder : ViewBindingPropertyBagBase
        {
            public HeaderViewHolder(View view) : base(view)
            {
                // true opens the library at offline music and false opens the full library. The
                // play buttons use the same flag.
                this.MusicLibraryButton.Click += (s, e) => ActivityMyLibrary.Start(false);
                this.OfflineMusicButton.Click += (s, e) => ActivityMyLibrary.Start(true);
                this.PlayMusicLibraryButton.Click += (s, e) => PlayRefineType(false);
                this.PlayOfflineMusicButton.Click += (s, e) => PlayRefineType(true);
                this.SyncYouTubePlaylists.Click += async (s, e) => await ContentRefresher.SyncYouTubePlaylistsFromUser();
                // Runs a full refresh in order: the collection sync first, then the subscribed
                // cloud, YouTube and SoundCloud playlists, each awaited before the next starts.
                this.TitleLayout.Click += async (s, e) =>
                {
                    UIManager.ShowRetailToast(AppResource.String.toast_checking_updates, true);
                    await ContentRefresher.Instance.SyncFromUser();
                    await CloudPlaylistData.Store.Instance.RefreshSubscribedItems(true);
                    await YouTubePlaylistData.Store.Instance.RefreshSubscribedItems(true);
                    await SoundCloudPlaylistData.Store.Instance.RefreshSubscribedItems(true);
                };

                this.EvaluateHeaderState();
            }

            public TextView MusicLibraryText => (TextView)this.GetUIElement(Resource.Id.textview_title_my_library);

            public View MusicLibraryButton => this.GetUIElement(Resource.Id.layout_my_library);

            public View OfflineMusicButton => this.GetUIElement(Resource.Id.layout_offline_music);

            public View PlayMusicLibraryButton => this.GetUIElement(Resource.Id.button_play_music_library);

            public View PlayOfflineMusicButton => this.GetUIElement(Resource.Id.button_play_offline_music);

            public View SyncYouTubePlaylists => this.GetUIElement(Resource.Id.layout_sync);

            public View TitleLayout => this.GetUIElement(Resource.Id.layout_title);

            /// <summary>
            /// The title becomes the localized library title followed by the song count in
            /// parentheses. For example, a count of 42 gives the title followed by "(42)", with
            /// UnicodeWrap applied to the count.
            /// </summary>
            public void EvaluateHeaderState()
            {
                this.MusicLibraryText.Text = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} ({1})",
                    AppResource.String.title_my_library,
                    PlatformUtilities.UnicodeWrap(CollectionData.Store.Instance.SongCount));

                // The sync button's visibility follows ShouldShowSyncButton(false) each time the
                // header is evaluated.
                this.SyncYouTubePlaylists.Visibility = YouTubePlaylistSyncManager.ShouldShowSyncButton(false) ? ViewStates.Visible : ViewStates.Gone;
            }

            /// <summary>
            /// Switches the refine filter first, because SongsView reflects it. If the filtered
            /// view has songs, they go to NowPlaying_Library_Reload_Shuffle_Save with the refine
            /// header. Otherwise the library page opens at the same filter.
            /// </summary>
            private static async void PlayRefineType(bool landToOfflineMusic)
            {
                var collectionData = CollectionData.Store.Instance;
                collectionData.ChangeRefine(landToOfflineMusic ? RefineType.OfflineMusic : RefineType.All);
                if (collectionData.SongsView.Count > 0)
                {
                    // ToArray copies the songs, so the call receives a fixed array rather than the
                    // live view.
                    SongItem[] songs = collectionData.SongsView.ToArray();
                    await ItemActionHelper.NowPlaying_Library_Reload_Shuffle_Save(songs, CollectionData.Store.Instance.GetRefineHeader());
                }
                else
                {
                    ActivityMyLibrary.Start(landToOfflineMusic);
                }
            }
        }
    }
}
