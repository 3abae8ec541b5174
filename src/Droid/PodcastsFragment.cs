/*
 * Lists subscribed podcasts from the podcast store, under a header that shows the store's recently
 * played playlist and a refresh button. The header function creates a LastPlayedViewHolder, which
 * wires the row's clicks and binds the playlist. While the fragment is resumed, every
 * PropertyChanged on that playlist rebinds the holder; before the header is built the holder is
 * null and rebinding is skipped.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Music.Droid.BindingBase;
using System.Collections.Generic;
using System.ComponentModel;
using Plugin.MediaManager;
using Music.Droid.Helpers;

namespace Music.Droid
{
    public sealed class PodcastsFragment : ItemListFragmentBase<CollectionPodcastItem>
    {
        public static PodcastsFragment NewInstance()
        {
            return new PodcastsFragment();
        }

        public override void OnResume()
        {
            base.OnResume();

            // The handler is also called once directly, with the item as sender, so the header row
            // catches up after a pause.
            var lastPlayedPlaylistItem = PodcastData.Store.Instance.RecentlyPlayedPlaylistItem;
            lastPlayedPlaylistItem.PropertyChanged += LastPlayedPlaylistItem_PropertyChanged;
            LastPlayedPlaylistItem_PropertyChanged(lastPlayedPlaylistItem, null);
        }

        public override void OnPause()
        {
            base.OnPause();

            // Detaches the handler attached in OnResume, so a paused fragment stops rebinding the
            // row.
            PodcastData.Store.Instance.RecentlyPlayedPlaylistItem.PropertyChanged -= LastPlayedPlaylistItem_PropertyChanged;
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new PodcastItemViewAdapter<CollectionPodcastItem>(this, recyclerView);
        }

        private void LastPlayedPlaylistItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // sender must be a PlaylistItem; the null check skips rebinding until the header has
            // been built.
            lastPlayedViewHolder?.Bind((PlaylistItem)sender);
        }

        /// <summary>
        /// Read once at construction, so the list stays bound to that view object from the store.
        /// </summary>
        public override IList<CollectionPodcastItem> Items { get; } = PodcastData.Store.Instance.SubscribedPodcastsView;

        public override ItemActionBase<CollectionPodcastItem> ItemAction { get; } = new PodcastItemAction<CollectionPodcastItem>();

        /// <summary>
        /// Replaced each time the header is inflated, so rebinding always targets the latest header
        /// row.
        /// </summary>
        private LastPlayedViewHolder lastPlayedViewHolder;

        public override System.Func<ViewGroup, View> GetHeaderViewFunc
        {
            get
            {
                return (viewGroup) =>
                {
                    var view = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.layout_podcasts_header, viewGroup, false);

                    var lastPlayedView = view.FindViewById<View>(Resource.Id.linearLayout_lastPlayed);
                    lastPlayedViewHolder = new LastPlayedViewHolder(lastPlayedView, this);
                    lastPlayedViewHolder.Setup();

                    var refreshSubscribedView = view.FindViewById<View>(Resource.Id.viewgroup_refreshSubscribed);
                    // Shows a short toast first and then awaits the store's refresh of subscribed
                    // items, passing true.
                    refreshSubscribedView.Click += async (s, e) =>
                    {
                        UIManager.ShowRetailToastShort(AppResource.String.ToastCheckingForUpdates, true);
                        await PodcastData.Store.Instance.RefreshSubscribedItems(true);
                    };

                    return view;
                };
            }
        }

        /// <summary>
        /// Wraps the last-played row. Setup wires the clicks once and binds the playlist; Bind can
        /// then be called again to refresh the text and cover.
        /// </summary>
        private sealed class LastPlayedViewHolder
        {
            private readonly View view;
            private readonly Android.Support.V4.App.Fragment owner;

            public LastPlayedViewHolder(View view, Android.Support.V4.App.Fragment owner)
            {
                // This is what fills the ViewBinding properties below, since nothing else in the
                // class assigns them.
                ViewBindingAttribute.InitializeView(this, view);
                this.view = view;
                this.owner = owner;
            }

            [ViewBinding(ResourceId = Resource.Id.imageView_cover)]
            public ImageView Image { get; set; }

            [ViewBinding(ResourceId = Resource.Id.imageView_playlistType)]
            public ImageView ImagePlaylistType { get; set; }

            [ViewBinding(ResourceId = Resource.Id.textView_name)]
            public TextView Name { get; set; }

            [ViewBinding(ResourceId = Resource.Id.textview_line2)]
            public TextView Description { get; set; }

            [ViewBinding(ResourceId = Resource.Id.textView_songExample)]
            public TextView SongsExample { get; set; }

            [ViewBinding(ResourceId = Resource.Id.viewgroup_play)]
            public ViewGroup PlayButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.linearLayout_more)]
            public ViewGroup More { get; set; }

            public void Setup()
            {
                var itemAction = new PlaylistItemAction();
                // The playlist is captured when Setup runs, so the row's clicks act on that
                // object.
                var playlistItem = PodcastData.Store.Instance.RecentlyPlayedPlaylistItem;

                view.Click += (s, e) =>
                {
                    itemAction.InvokeClickAction(playlistItem);
                };
                PlayButton.Click += (s, e) =>
                {
                    // The play button invokes item action 2; a click on the whole row invokes the
                    // click action instead.
                    itemAction.InvokeItemAction(playlistItem, 2);
                };

                // The more menu is hidden on this row.
                More.Visibility = ViewStates.Gone;

                Bind(playlistItem);
            }

            public void Bind(PlaylistItem item)
            {
                Name.Text = item.Name;
                Description.Text = item.Description;
                SongsExample.Text = item.SongExample;
                ImageHelper.LoadAvartarPlaylist(Image, item.CoverArtUri, (int)AppResource.GetCoverArt(item), owner);

                // The playlist-type icon is hidden on every bind.
                ImagePlaylistType.Visibility = ViewStates.Gone;
            }
        }
    }
}
