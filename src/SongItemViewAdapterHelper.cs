using System;

namespace Music
{
    /// <summary>
    /// Tells a song list which rows to rebind when the playing track, the playback state, a
    /// download, song metadata or connectivity changes. It listens only between Register and
    /// Unregister.
    /// </summary>
    public class SongItemViewAdapterHelper<T>
    {
        private readonly IItemChangedHandler itemChangedHandler;

        public SongItemViewAdapterHelper(IItemChangedHandler itemChangedHandler)
        {
            this.itemChangedHandler = itemChangedHandler;
        }

        /// <summary>
        /// The list rebinds every row whose song the predicate accepts.
        /// </summary>
        public event EventHandler<Func<SongItem, bool>> FindToNotifyItemChanged;

        public void Register()
        {
            NowPlayingData.Store.Instance.CurrentTrackChanged += NowPlayingData_CurrentTrackChanged;
            NowPlayingData.Store.Instance.PlaybackStatusChanged += NowPlayingData_PlaybackStatusChanged;
            DownloadManager.Instance.DownloadStateChanged += SongStateChanged;
            SongMetadataData.Store.Instance.SongMetadataChanged += SongStateChanged;
            ConnectivityHelper.Instance.ConnectivityChanged += ConnectivityHelper_ConnectivityChanged;
        }

        public void Unregister()
        {
            NowPlayingData.Store.Instance.CurrentTrackChanged -= NowPlayingData_CurrentTrackChanged;
            NowPlayingData.Store.Instance.PlaybackStatusChanged -= NowPlayingData_PlaybackStatusChanged;
            DownloadManager.Instance.DownloadStateChanged -= SongStateChanged;
            SongMetadataData.Store.Instance.SongMetadataChanged -= SongStateChanged;
            ConnectivityHelper.Instance.ConnectivityChanged -= ConnectivityHelper_ConnectivityChanged;
        }

        /// <summary>
        /// Decides which row shows as the current track; the base matches any song with the same
        /// unique id.
        /// </summary>
        public virtual bool SongItemsEquals(SongItem song1, SongItem song2)
        {
            return CommonUtilities.EqualsIgnoreCase(song1.UniqueId, song2.UniqueId);
        }

        /// <summary>
        /// Rebinds the rows of the previous and the current track; either may be null.
        /// </summary>
        protected virtual void OnTracksChangedOrUpdated(NowPlayingSongItem previous, NowPlayingSongItem current)
        {
            FindToNotifyItemChanged?.Invoke(this, song => (previous != null && SongItemsEquals(previous, song)) || (current != null && SongItemsEquals(current, song)));
        }

        private void NowPlayingData_CurrentTrackChanged(object sender, (NowPlayingSongItem oldSong, NowPlayingSongItem newSong) e)
        {
            OnTracksChangedOrUpdated(e.oldSong, e.newSong);
        }

        private void NowPlayingData_PlaybackStatusChanged(object sender, EventArgs e)
        {
            var currentTrack = NowPlayingData.Store.Instance.CurrentTrack;
            OnTracksChangedOrUpdated(currentTrack, currentTrack);
        }

        private void SongStateChanged(object sender, string songUniqueId)
        {
            FindToNotifyItemChanged?.Invoke(this, song => CommonUtilities.EqualsIgnoreCase(song.UniqueId, songUniqueId));
        }

        /// <summary>
        /// Streamed songs are greyed out while offline, so every row is rebound.
        /// </summary>
        private void ConnectivityHelper_ConnectivityChanged(object sender, ConnectivityState e)
        {
            itemChangedHandler.NotifyDataSetChangedInternal();
        }
    }
}
