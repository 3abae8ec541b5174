/*
 * Provides the song-item view helper for the now-playing queue of media files. Items are matched
 * by their now-playing identifier. After the base class handles each track change or update,
 * ScrollToCurrentTrack subscribers are notified.
 */
namespace Music
{
    public class NowPlayingSongItemViewAdapterHelper : SongItemViewAdapterHelper<Plugin.MediaManager.Abstractions.IMediaFile>
    {
        public NowPlayingSongItemViewAdapterHelper(IItemChangedHandler itemChangedHandler) : base(itemChangedHandler)
        { }

        public event System.EventHandler ScrollToCurrentTrack;

        public override bool SongItemsEquals(SongItem song1, SongItem song2)
        {
            // Only two NowPlayingSongItem instances can match, so any other pairing returns false,
            // even for the same object.
            if (song1 is NowPlayingSongItem npSong1 && song2 is NowPlayingSongItem npSong2)
                return CommonUtilities.EqualsIgnoreCase(npSong1.NowPlayingId, npSong2.NowPlayingId);
            return false;
        }

        protected override void OnTracksChangedOrUpdated(NowPlayingSongItem previous, NowPlayingSongItem current)
        {
            base.OnTracksChangedOrUpdated(previous, current);

            // This is raised after the base update, so handlers see the new current track.
            ScrollToCurrentTrack?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
