/*
 * Core playback contract: a readable Status, events for status, playing, finished and failed
 * media, and play, pause, seek and stop operations.
 */
using System;
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;

namespace Plugin.MediaManager.Abstractions
{
    public interface IPlaybackManager
    {
        event EventHandler<MediaPlayerStatus> StatusChanged;
        event EventHandler<PlayingEventArgs> PlayingChanged;
        event EventHandler<IMediaFile> MediaFinished;
        event EventHandler<MediaFailedEventArgs> MediaFailed;

        MediaPlayerStatus Status { get; }
        /// <summary>
        /// mediaFile defaults to null, so callers may invoke Play with only the fromUser flag.
        /// </summary>
        Task Play(bool fromUser, IMediaFile mediaFile = null);
        Task Pause(bool stopForeground, string caller);
        void SeekTo(int seconds, bool play);
        void Stop();
    }
}
