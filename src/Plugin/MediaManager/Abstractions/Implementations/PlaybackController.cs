/*
 * A thin controller that forwards play, pause, seek, stop, next and previous to the media manager
 * it was given. It also toggles repeat and shuffle directly on that manager's queue.
 */
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions.Enums;

namespace Plugin.MediaManager.Abstractions.Implementations
{
    public class PlaybackController : IPlaybackController
    {
        private readonly IMediaManager mediaManager;

        public PlaybackController(IMediaManager mediaManager)
        {
            this.mediaManager = mediaManager;
        }

        /// <summary>
        /// Read anew on each access, so toggles act on whatever queue the manager currently holds.
        /// </summary>
        private IMediaQueue Queue => mediaManager.MediaQueue;

        public Task Play(bool fromUser = false) => mediaManager.Play(fromUser);

        public Task Pause(bool stopForeground = false, string caller = null) => mediaManager.Pause(stopForeground, caller);

        public void SeekTo(int seconds, bool play = false) => mediaManager.SeekTo(seconds, play);

        public void Stop() => mediaManager.Stop();

        public Task PlayNext(bool fromUser = false) => mediaManager.PlayNext(fromUser);

        public Task PlayPrevious(bool fromUser = false) => mediaManager.PlayPrevious(fromUser);

        /// <summary>
        /// Cycles None to RepeatAll, RepeatAll to RepeatOne, and RepeatOne back to None; any other
        /// value is left unchanged.
        /// </summary>
        public void ToggleRepeat()
        {
            switch (Queue.Repeat)
            {
                case RepeatType.None:
                    Queue.Repeat = RepeatType.RepeatAll;
                    break;

                case RepeatType.RepeatAll:
                    Queue.Repeat = RepeatType.RepeatOne;
                    break;

                case RepeatType.RepeatOne:
                    Queue.Repeat = RepeatType.None;
                    break;
            }
        }

        /// <summary>
        /// Flips the queue's shuffle flag; calling this twice restores the original state.
        /// </summary>
        public void ToggleShuffle() => Queue.IsShuffled = !Queue.IsShuffled;
    }
}
