/*
 * Control surface: play, pause and track changes return Tasks, while seeking, stopping and repeat
 * or shuffle toggles return nothing.
 */
using System.Threading.Tasks;

namespace Plugin.MediaManager.Abstractions
{
    public interface IPlaybackController
    {
        Task Play(bool fromUser);
        Task Pause(bool stopForeground, string caller);
        void SeekTo(int seconds, bool play);
        void Stop();
        Task PlayPrevious(bool fromUser);
        Task PlayNext(bool fromUser);
        void ToggleRepeat();
        void ToggleShuffle();
    }
}
