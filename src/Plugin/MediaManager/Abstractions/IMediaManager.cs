/*
 * Extends IPlaybackManager with queue, notification and controller accessors, next/previous
 * playback flagged by fromUser, a race-condition event carrying a string, and an async before-play
 * callback hook.
 */
using Music;
using System;
using System.Threading.Tasks;

namespace Plugin.MediaManager.Abstractions
{
    public interface IMediaManager : IPlaybackManager
    {
        event EventHandler<string> MediaRaceCondition;
        IPlaybackManager PlaybackManager { get; }
        IMediaQueue MediaQueue { get; }
        IMediaNotificationManager MediaNotificationManager { get; }
        IPlaybackController PlaybackController { get; }
        Task PlayNext(bool fromUser);
        Task PlayPrevious(bool fromUser);
        void SetOnBeforePlay(Func<IMediaFile, Task> beforePlay);
    }
}
