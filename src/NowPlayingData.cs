using System.ComponentModel;
using System.Xml.Serialization;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;

namespace Music;

/// <summary>
/// The play queue and the transport. Every play goes through the media manager, which plays the
/// queue's current track; this store resolves each track's address before it plays, records what
/// was played, and is saved like the other stores, so the queue survives a restart.
/// </summary>
public class NowPlayingData
{
    public static readonly StorageInstance<NowPlayingData> Store = new StorageInstance<NowPlayingData>(OnLoaded);

    private static void OnLoaded(NowPlayingData instance)
    {
        instance.Songs ??= [];

        IMediaQueue queue = new MediaQueue();
        foreach (var song in instance.Songs)
            queue.Add(song);
        if (instance.CurrentIndex >= 0 && instance.CurrentIndex < queue.Count)
            queue.SetIndexAsCurrent(instance.CurrentIndex);

        instance.PlayQueue = queue;
        instance.lastCurrentTrack = instance.CurrentTrack;
        queue.PropertyChanged += instance.PlayQueue_PropertyChanged;
    }

    private IMediaManager mediaManager;
    private NowPlayingSongItem lastCurrentTrack;
    private NowPlayingSongItem startedTrack;
    private bool playFromUser;
    private TimeSpan pendingSeek;
    private TimeSpan position;
    private TimeSpan duration;

    /// <summary>
    /// The queue as saved; it is copied from PlayQueue by Save(true).
    /// </summary>
    public List<NowPlayingSongItem> Songs { get; set; }

    public int CurrentIndex { get; set; } = -1;

    /// <summary>
    /// The current track is a podcast episode, so previous and next seek within it.
    /// </summary>
    [XmlIgnore]
    public bool IsPodcast => CurrentTrack?.IsPodcast == true;

    [XmlIgnore]
    public IMediaQueue PlayQueue { get; private set; }

    [XmlIgnore]
    public NowPlayingSongItem CurrentTrack => (NowPlayingSongItem)PlayQueue.Current;

    [XmlIgnore]
    public MediaPlayerStatus Status => mediaManager?.Status ?? MediaPlayerStatus.Stopped;

    /// <summary>
    /// Loading counts as playing, so the controls show pause while a track buffers.
    /// </summary>
    [XmlIgnore]
    public bool IsPlayingState => Status == MediaPlayerStatus.Playing || Status == MediaPlayerStatus.Loading;

    public event EventHandler<(NowPlayingSongItem oldSong, NowPlayingSongItem newSong)> CurrentTrackChanged;
    public event EventHandler PlaybackStatusChanged;

    /// <summary>
    /// The argument is true when the change started playing a track the user picked.
    /// </summary>
    public event EventHandler<bool> PlayQueueChanged;

    private IMediaManager MediaManager
    {
        get
        {
            if (mediaManager == null)
            {
                var manager = CrossMediaManager.Current;
                manager.SetOnBeforePlay(OnBeforePlay);
                manager.StatusChanged += MediaManager_StatusChanged;
                manager.PlayingChanged += MediaManager_PlayingChanged;
                manager.MediaFinished += MediaManager_MediaFinished;
                manager.MediaFailed += MediaManager_MediaFailed;
                mediaManager = manager;
            }
            return mediaManager;
        }
    }

    /// <summary>
    /// The track last made current: a drag that takes it out of the queue and puts it back moves
    /// the queue's index meanwhile, and the moved item sets it back by this.
    /// </summary>
    public bool IsCurrentTrack(IMediaFile file) => file != null && file == lastCurrentTrack;

    /// <summary>
    /// Replaces the queue and plays from the start position; without one the songs are shuffled
    /// and play from the first. A position past the end starts at the first song.
    /// </summary>
    public async Task Reload_Save_Notify(SongItem[] songs, int? startPlayingPositionOrNullToShuffle, bool recentlyPlayedItem_Podcast, string reloadSource)
    {
        var items = songs.Select(NowPlayingSongItem.Create).ToArray();
        if (startPlayingPositionOrNullToShuffle == null)
            Random.Shared.Shuffle(items);

        var start = startPlayingPositionOrNullToShuffle ?? 0;
        if (start >= items.Length)
            start = 0;

        PlayQueue.IsShuffled = startPlayingPositionOrNullToShuffle == null;
        PlayQueue.Clear();
        foreach (var item in items)
            PlayQueue.Add(item);
        PlayQueue.SetIndexAsCurrent(start);

        Logger.LogEvent(nameof(NowPlayingData), (nameof(Reload_Save_Notify), reloadSource));
        var save = Save(true);
        PlayQueueChanged?.Invoke(this, true);
        await PlayCurrent(true);
        CommonUtilities.FireAndForget(DownloadManager.Instance.Reconcile(ReconcileDownloadOptions.DeletePreloadedSongs_NowPlaying));
        await save;
    }

    /// <summary>
    /// Appends the songs; playIfNew plays the first of them when the queue was empty. playFirst
    /// puts them right after the current track and plays the first of them now.
    /// </summary>
    public async Task AddToNowPlaying_Save_Notify(SongItem[] songs, bool playIfNew = true, bool playFirst = false)
    {
        var wasEmpty = PlayQueue.Count == 0;
        var position = playFirst ? PlayQueue.Index + 1 : PlayQueue.Count;
        Insert(songs, position);

        var play = playFirst || (playIfNew && wasEmpty);
        if (play || wasEmpty)
            PlayQueue.SetIndexAsCurrent(position);

        var save = Save(true);
        PlayQueueChanged?.Invoke(this, play);
        if (play)
            await PlayCurrent(true);
        await save;
    }

    /// <summary>
    /// Puts the songs right after the current track, in their order; an empty queue gets them with
    /// the first one current.
    /// </summary>
    public Task AddToPlayNext_Save(SongItem[] songs)
    {
        var position = PlayQueue.Index + 1;
        Insert(songs, position);
        if (PlayQueue.Index < 0)
            PlayQueue.SetIndexAsCurrent(0);

        var save = Save(true);
        PlayQueueChanged?.Invoke(this, false);
        return save;
    }

    /// <summary>
    /// Takes the songs out of the queue. If the current track goes, the one after it becomes
    /// current and plays if the removed one was playing. deleteFromLibrary also deletes them from
    /// the library, whose undo then applies; otherwise the removal itself can be undone.
    /// </summary>
    public async Task Remove_Save_Undo_Notify(NowPlayingSongItem[] songs, bool deleteFromLibrary = false)
    {
        var wasPlaying = IsPlayingState;
        var currentRemoved = songs.Any(IsCurrentTrack);
        var removed = new List<(int index, NowPlayingSongItem song)>();
        foreach (var song in songs)
        {
            var index = PlayQueue.IndexOf(song);
            if (index >= 0)
            {
                PlayQueue.RemoveAt(index);
                removed.Add((index, song));
            }
        }

        if (removed.Count == 0)
            return;

        NotifyIfCurrentTrackChanged();

        var save = Save(true);
        PlayQueueChanged?.Invoke(this, false);

        if (currentRemoved)
        {
            if (PlayQueue.Count == 0 || !wasPlaying)
                MediaManager.Stop();
            else
                await PlayCurrent(false);
        }

        if (deleteFromLibrary)
        {
            CollectionData.Store.Instance.DeleteFromCollection_Save(songs, DeleteIfStorageProviderOption.FromUser);
        }
        else
        {
            UndoManager.Instance.CreateTransaction(new UndoManager.UndoTransaction(removed.Count,
                () =>
                {
                    for (var i = removed.Count - 1; i >= 0; i--)
                        PlayQueue.Insert(removed[i].index, removed[i].song);
                    if (PlayQueue.Index < 0)
                        PlayQueue.SetIndexAsCurrent(0);
                    NotifyIfCurrentTrackChanged();
                    CommonUtilities.FireAndForget(Save(true));
                    PlayQueueChanged?.Invoke(this, false);
                },
                () => CommonUtilities.FireAndForget(DownloadManager.Instance.Reconcile(ReconcileDownloadOptions.DeletePreloadedSongs_NowPlaying))));
        }

        await save;
    }

    /// <summary>
    /// The current track toggles between playing and paused; another track becomes current and
    /// plays.
    /// </summary>
    public async Task OnTrackClicked(NowPlayingSongItem song)
    {
        if (IsCurrentTrack(song))
        {
            await PlayPause();
            return;
        }

        var index = PlayQueue.IndexOf(song);
        if (index < 0)
            return;

        PlayQueue.SetIndexAsCurrent(index);
        await PlayCurrent(true);
    }

    public Task PlayPause(bool fromExternal = false)
    {
        if (IsPlayingState)
            return Pause(false, false, nameof(PlayPause));

        return PlayCurrent(!fromExternal);
    }

    public Task PlayNext(bool fromExternal = false)
    {
        playFromUser = !fromExternal;
        return MediaManager.PlayNext(!fromExternal);
    }

    /// <summary>
    /// More than 3 seconds into the track it starts again; otherwise the previous track plays.
    /// </summary>
    public Task PlayPreviousOrSeekToStart(bool fromExternal = false)
    {
        if (Status != MediaPlayerStatus.Stopped && position > TimeSpan.FromSeconds(3))
        {
            MediaManager.SeekTo(0, IsPlayingState);
            return Task.CompletedTask;
        }

        playFromUser = !fromExternal;
        return MediaManager.PlayPrevious(!fromExternal);
    }

    /// <summary>
    /// stop also takes the player service out of the foreground; isEvent marks a pause that the
    /// system asked for, which is logged with its caller.
    /// </summary>
    public Task Pause(bool stop, bool isEvent, string caller)
    {
        if (isEvent)
            Logger.LogEvent(nameof(NowPlayingData), (nameof(Pause), caller));

        return MediaManager.Pause(stop, caller);
    }

    public Task Stop()
    {
        MediaManager.Stop();
        return Task.CompletedTask;
    }

    public Task Backward10() => SeekBy(TimeSpan.FromSeconds(-10));

    public Task Forward30() => SeekBy(TimeSpan.FromSeconds(30));

    /// <summary>
    /// queueChanged copies the queue's order into the saved list; the current index is always
    /// taken.
    /// </summary>
    public Task Save(bool queueChanged)
    {
        if (queueChanged)
            Songs = PlayQueue.Cast<NowPlayingSongItem>().ToList();
        CurrentIndex = PlayQueue.Index;
        return Store.SaveAsync();
    }

    private void Insert(SongItem[] songs, int position)
    {
        foreach (var song in songs)
            PlayQueue.Insert(position++, NowPlayingSongItem.Create(song));
    }

    private Task PlayCurrent(bool fromUser)
    {
        playFromUser = fromUser;
        return MediaManager.Play(fromUser);
    }

    private Task SeekBy(TimeSpan offset)
    {
        var target = position + offset;
        if (duration > TimeSpan.Zero && target > duration)
            target = duration;

        MediaManager.SeekTo((int)Math.Max(0, target.TotalSeconds), IsPlayingState);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A paused track resumes with the address it has. A track that starts gets its address
    /// (a download, a stream or a video id), is recorded as played, a podcast episode is set to
    /// resume where it was left, and the next track is preloaded.
    /// </summary>
    private async Task OnBeforePlay(IMediaFile file)
    {
        var song = (NowPlayingSongItem)file;
        if (song == startedTrack && Status != MediaPlayerStatus.Stopped)
            return;

        var uri = await song.GetUri(playFromUser, false);
        if (uri.Code != ResultCode.Success)
            throw new OperationResultException(uri.Code);

        song.Url = uri.Result;
        startedTrack = song;
        position = duration = TimeSpan.Zero;

        if (song.IsPodcast)
        {
            pendingSeek = PodcastPlayingData.Store.Instance.GetResumePosition(song.UniqueId);
            CommonUtilities.FireAndForget(PodcastData.Store.Instance.RegisterLastPlayed_Save(song));
        }
        else
        {
            pendingSeek = TimeSpan.Zero;
            CommonUtilities.FireAndForget(CollectionData.Store.Instance.RegisterLastPlayed_Save(song));
            CommonUtilities.FireAndForget(HistoryData.Store.Instance.RegisterPlay_Save(song));
        }

        var nextIndex = PlayQueue.IndexOf(song) + 1;
        if (nextIndex < PlayQueue.Count && PlayQueue[nextIndex] is NowPlayingSongItem next && next.AllowCache())
            CommonUtilities.FireAndForget(DownloadManager.Instance.Enqueue(next, false));
    }

    /// <summary>
    /// Only SetIndexAsCurrent names Current; a drag that takes the current track out and puts it
    /// back raises nothing here.
    /// </summary>
    private void PlayQueue_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IMediaQueue.Current))
            NotifyIfCurrentTrackChanged();
    }

    private void NotifyIfCurrentTrackChanged()
    {
        var current = CurrentTrack;
        if (current == lastCurrentTrack)
            return;

        var old = lastCurrentTrack;
        lastCurrentTrack = current;
        CommonUtilities.FireAndForget(Save(false));
        CurrentTrackChanged?.Invoke(this, (old, current));
    }

    private void MediaManager_StatusChanged(object sender, MediaPlayerStatus status)
    {
        if (status == MediaPlayerStatus.Playing && pendingSeek > TimeSpan.Zero && CurrentTrack == startedTrack)
        {
            var seconds = (int)pendingSeek.TotalSeconds;
            pendingSeek = TimeSpan.Zero;
            MediaManager.SeekTo(seconds, true);
        }
        else if (status != MediaPlayerStatus.Playing && status != MediaPlayerStatus.Loading && startedTrack?.IsPodcast == true)
        {
            CommonUtilities.FireAndForget(PodcastPlayingData.Store.SaveAsync());
        }

        PlaybackStatusChanged?.Invoke(this, EventArgs.Empty);
    }

    private void MediaManager_PlayingChanged(object sender, PlayingEventArgs e)
    {
        position = e.Position;
        duration = e.Duration;

        var song = CurrentTrack;
        if (song != null && song == startedTrack && song.IsPodcast && e.Duration > TimeSpan.Zero && pendingSeek == TimeSpan.Zero)
            PodcastPlayingData.Store.Instance.SetPosition(song.UniqueId, e.Position, e.Duration);
    }

    /// <summary>
    /// Runs before the media manager moves on, so the next track is not taken as the user's pick.
    /// </summary>
    private void MediaManager_MediaFinished(object sender, IMediaFile file)
    {
        playFromUser = false;
        var song = (NowPlayingSongItem)file;
        if (song.IsPodcast && duration > TimeSpan.Zero)
        {
            PodcastPlayingData.Store.Instance.SetPosition(song.UniqueId, duration, duration);
            CommonUtilities.FireAndForget(PodcastPlayingData.Store.SaveAsync());
        }
    }

    /// <summary>
    /// A song that the source no longer has is marked as not found, so lists say so.
    /// </summary>
    private void MediaManager_MediaFailed(object sender, MediaFailedEventArgs e)
    {
        var code = (e.Exception as OperationResultException)?.Code ?? ResultCode.Error;
        if ((code == ResultCode.NotFound_404 || code == ResultCode.YouTubeSongNotFound) && e.File is NowPlayingSongItem song)
            CommonUtilities.FireAndForget(DownloadManager.Instance.RegisterNotFound_Notify(song.UniqueId, true));

        UIManager.CheckResultAndShowMessageIfNeeded(code, stillCurrent: false);
        PlaybackStatusChanged?.Invoke(this, EventArgs.Empty);
    }
}
