/*
 * Lists the subscribed podcasts from the shared Store and adds a header with two rows: the
 * recently played playlist and a refresh row for updated podcasts. The header function creates the
 * view holder for the recently played item. OnResume subscribes to that item's PropertyChanged and
 * rebinds the holder at once. OnPause removes the handler, so changes to the Store item reach the
 * header only while the fragment is resumed.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using static Music.PodcastData;

namespace Music.D
{
    public sealed class MyPodcastsFragment : ItemListFragmentBase<CollectionPodcastItem>
    {
        public override Func<ViewGroup, View> GetHeaderViewFunc => viewGroup =>
        {
            // Runs whenever the list asks for its header, and replaces lastPlayedViewHolder with a
            // holder for the new view.
            var view = LayoutInflater.From(viewGroup.Context).Inflate(2131427395, viewGroup, false);
            var viewRecentlyPlayed = view.FindViewById(2131231315);
            lastPlayedViewHolder = new SinglePlaylistViewHolder(viewRecentlyPlayed, this, Store.Instance.RecentlyPlayedPlaylistItem);
            var viewUpdatedAll = view.FindViewById(2131231493);
            viewUpdatedAll.FindViewById<TextView>(2131231452).Text = AppResource.String.title_recently_updated;
            // The toast is shown before the refresh starts. The refresh is awaited inside the
            // handler, so the click returns straight away.
            viewUpdatedAll.Click += async (s, e) =>
            {
                UIManager.ShowRetailToast(AppResource.String.toast_checking_updates, true);
                await Store.Instance.RefreshSubscribedItems(true);
            };
            return view;
        };

        private SinglePlaylistViewHolder lastPlayedViewHolder;

        protected override string NoItemsStatusText => AppResource.String.message_listen_music_offline;

        public static MyPodcastsFragment NewInstance() => new MyPodcastsFragment();

        /// <summary>
        /// The initializer reads Store.Instance when the fragment is constructed, so the list is
        /// the Store's own subscribed-podcasts view rather than a snapshot.
        /// </summary>
        public override IList<CollectionPodcastItem> Items { get; } = Store.Instance.SubscribedPodcastsView;

        public override ItemActionBase<CollectionPodcastItem> ItemAction { get; } = new PodcastItemAction<CollectionPodcastItem>();

        public override void OnResume()
        {
            base.OnResume();
            var lastPlayedPlaylistItem = Store.Instance.RecentlyPlayedPlaylistItem;
            lastPlayedPlaylistItem.PropertyChanged += LastPlayedPlaylistItem_PropertyChanged;
            // Calling the handler once with null arguments shows the current state without waiting
            // for the first property change.
            LastPlayedPlaylistItem_PropertyChanged(lastPlayedPlaylistItem, null);
        }

        public override void OnPause()
        {
            base.OnPause();
            Store.Instance.RecentlyPlayedPlaylistItem.PropertyChanged -= LastPlayedPlaylistItem_PropertyChanged;
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView) => new PodcastItemViewAdapter<CollectionPodcastItem>(this, recyclerView);

        /// <summary>
        /// Uses a null-conditional call because the holder stays null until the header function has
        /// run, and OnResume can fire before that.
        /// </summary>
        private void LastPlayedPlaylistItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => lastPlayedViewHolder?.Bind((PlaylistItem)sender);
    }
}
