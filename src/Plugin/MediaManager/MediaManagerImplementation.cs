using System;
using System.Threading.Tasks;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Implementations;

namespace Plugin.MediaManager
{
    /// <summary>
    /// Plays the files of the app's play queue through the playback manager, moves through the
    /// queue, and keeps the notification in step with the status. The queue is the one that
    /// NowPlayingData keeps and saves.
    /// </summary>
    public class MediaManagerImplementation : IMediaManager
    {
        private readonly Func<IMediaNotificationManager> notificationManager;
        private Func<IMediaFile, Task> beforePlay;
        private IMediaFile handedFile;

        public MediaManagerImplementation(IPlaybackManager playbackManager, Func<IMediaNotificationManager> notificationManager)
        {
            PlaybackManager = playbackManager;
            this.notificationManager = notificationManager;
            PlaybackController = new PlaybackController(this);

            playbackManager.StatusChanged += (s, status) =>
            {
                MediaNotificationManager?.UpdateNotifications(MediaQueue.Current, status);
                StatusChanged?.Invoke(this, status);
            };
            playbackManager.PlayingChanged += (s, e) => PlayingChanged?.Invoke(this, e);
            playbackManager.MediaFailed += (s, e) => MediaFailed?.Invoke(this, e);
            playbackManager.MediaFinished += PlaybackManager_MediaFinished;
        }

        public event EventHandler<MediaPlayerStatus> StatusChanged;
        public event EventHandler<PlayingEventArgs> PlayingChanged;
        public event EventHandler<IMediaFile> MediaFinished;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;
        public event EventHandler<string> MediaRaceCondition;

        public IPlaybackManager PlaybackManager { get; }

        public IMediaQueue MediaQueue => Music.NowPlayingData.Store.Instance.PlayQueue;

        /// <summary>
        /// Read each time, because the notification manager comes with the media session, which is
        /// created on the first play.
        /// </summary>
        public IMediaNotificationManager MediaNotificationManager => notificationManager?.Invoke();

        public IPlaybackController PlaybackController { get; }

        public MediaPlayerStatus Status => PlaybackManager.Status;

        public void SetOnBeforePlay(Func<IMediaFile, Task> beforePlay) => this.beforePlay = beforePlay;

        /// <summary>
        /// Without a file the queue's current file plays. A failure of the before-play hook is
        /// reported through MediaFailed; if the queue moved on while the hook ran, the newer call
        /// plays and this one reports a race.
        /// </summary>
        public async Task Play(bool fromUser, IMediaFile mediaFile = null)
        {
            var file = mediaFile ?? MediaQueue.Current;
            if (file == null)
                return;

            try
            {
                if (beforePlay != null)
                    await beforePlay(file);
            }
            catch (Exception e)
            {
                MediaFailed?.Invoke(this, new MediaFailedEventArgs(file, e));
                return;
            }

            if (mediaFile == null && file != MediaQueue.Current)
            {
                MediaRaceCondition?.Invoke(this, nameof(Play));
                return;
            }

            handedFile = file;
            await PlaybackManager.Play(fromUser, file);
        }

        public Task Pause(bool stopForeground, string caller) => PlaybackManager.Pause(stopForeground, caller);

        public void SeekTo(int seconds, bool play) => PlaybackManager.SeekTo(seconds, play);

        public void Stop()
        {
            handedFile = null;
            PlaybackManager.Stop();
            MediaNotificationManager?.StopNotifications();
        }

        /// <summary>
        /// After the last file the queue goes back to the first and stops, unless it repeats all.
        /// </summary>
        public async Task PlayNext(bool fromUser)
        {
            var queue = MediaQueue;
            if (queue.Count == 0)
                return;

            if (queue.Index + 1 < queue.Count)
            {
                queue.SetIndexAsCurrent(queue.Index + 1);
            }
            else if (queue.Repeat == RepeatType.RepeatAll)
            {
                queue.SetIndexAsCurrent(0);
            }
            else
            {
                Stop();
                queue.SetIndexAsCurrent(0);
                return;
            }

            await Play(fromUser);
        }

        /// <summary>
        /// At the first file, the first file starts again from its beginning, or plays if the
        /// player holds another file (a stopped YouTube video stays loaded, paused).
        /// </summary>
        public async Task PlayPrevious(bool fromUser)
        {
            var queue = MediaQueue;
            if (queue.Count == 0)
                return;

            if (queue.Index > 0)
            {
                queue.SetIndexAsCurrent(queue.Index - 1);
            }
            else if (queue.Repeat == RepeatType.RepeatAll)
            {
                queue.SetIndexAsCurrent(queue.Count - 1);
            }
            else if (Status != MediaPlayerStatus.Stopped && handedFile == queue.Current)
            {
                SeekTo(0, true);
                return;
            }

            await Play(fromUser);
        }

        private async void PlaybackManager_MediaFinished(object sender, IMediaFile file)
        {
            MediaFinished?.Invoke(this, file);

            if (file != MediaQueue.Current)
            {
                MediaRaceCondition?.Invoke(this, nameof(MediaFinished));
                return;
            }

            if (MediaQueue.Repeat == RepeatType.RepeatOne)
                SeekTo(0, true);
            else
                await PlayNext(false);
        }
    }
}
