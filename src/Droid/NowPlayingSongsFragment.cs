/*
 * Lists the shared play queue from the now-playing store as a song list with drag-and-drop
 * reordering, and scrolls to the current track once the activity is created. GetAdapter keeps the
 * adapter it creates in a field, and ScrollToCurrentTrack depends on that field, so it can be
 * called only after GetAdapter has run.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Music.Data;
using Music.Droid.FragmentBase;
using Plugin.MediaManager.Abstractions;
using System.Collections.Generic;
using Android.Support.Design.Widget;
using Android.Runtime;
using Android.Graphics;
using Android.Content.Res;
using Plugin.MediaManager;
using Android.App;

namespace Music.Droid
{
    public sealed class NowPlayingSongsFragment : SongListFragmentBase<IMediaFile>
    {
        public static NowPlayingSongsFragment NewInstance()
        {
            return new NowPlayingSongsFragment();
        }

        /// <summary>
        /// Read once when the fragment is constructed, so the fragment stays bound to that queue
        /// list object.
        /// </summary>
        public override IList<IMediaFile> Items { get; } = NowPlayingData.Store.Instance.PlayQueue;

        public override ItemActionBase<IMediaFile> ItemAction { get; } = new NowPlayingSongs_SongItemAction();

        public override bool EnableDragdrop => true;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // In the fragment lifecycle this runs after the view is created, which is when the
            // base class calls GetAdapter and sets the adapter field.
            ScrollToCurrentTrack();
        }

        public void ScrollToCurrentTrack()
        {
            adapter.ScrollToCurrentTrack();
        }

        /// <summary>
        /// Set only by GetAdapter; stays null until then.
        /// </summary>
        private NowPlayingSongItemViewAdapter adapter;
        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            adapter = new NowPlayingSongItemViewAdapter(this, recyclerView);
            return adapter;
        }
    }
}
