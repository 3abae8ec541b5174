/*
 * Shows the Store's play queue as a reorderable list. GetAdapter keeps its adapter in a field, so
 * that scroll requests after activity creation can reach it.
 */
using Plugin.MediaManager.Abstractions;
using System.Collections.Generic;
using static Music.NowPlayingData;
using Android.OS;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
    public sealed class NowPlayingFragment : ItemListFragmentBase<IMediaFile>
    {
        public static NowPlayingFragment NewInstance() => new NowPlayingFragment();

        public override IList<IMediaFile> Items { get; } = Store.Instance.PlayQueue;

        public override ItemActionBase<IMediaFile> ItemAction { get; } = new NowPlayingSongs_SongItemAction();

        public override bool EnableDragdrop => true;

        public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			ScrollToCurrentTrack();
		}

        /// <summary>
        /// Requires GetAdapter to have run first. Until then the adapter field is null.
        /// </summary>
        public void ScrollToCurrentTrack() => adapter.ScrollToCurrentTrack();

        /// <summary>
        /// Assigns the field and returns the same instance, so the base list and
        /// ScrollToCurrentTrack share one adapter.
        /// </summary>
        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView) => adapter = new NowPlayingSongItemViewAdapter(this, recyclerView);

        private NowPlayingSongItemViewAdapter adapter;
    }
}
