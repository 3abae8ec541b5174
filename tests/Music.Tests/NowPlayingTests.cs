using Android.Runtime;
using Music;
using Music.D;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Xunit;

namespace Music.Tests;

/// <summary>
/// Records what the queue hands to the player, in place of D's AudioPlayer.
/// </summary>
public class RecordingPlaybackManager : IPlaybackManager
{
    public List<IMediaFile> Played { get; } = new();

    public MediaPlayerStatus Status { get; private set; }

    public event EventHandler<MediaPlayerStatus>? StatusChanged;
    public event EventHandler<PlayingEventArgs>? PlayingChanged;
    public event EventHandler<IMediaFile>? MediaFinished;
    public event EventHandler<MediaFailedEventArgs>? MediaFailed;

    public Task Play(bool fromUser, IMediaFile? mediaFile = null)
    {
        Played.Add(mediaFile!);
        SetStatus(MediaPlayerStatus.Playing);
        return Task.CompletedTask;
    }

    public Task Pause(bool stopForeground, string caller)
    {
        SetStatus(MediaPlayerStatus.Paused);
        return Task.CompletedTask;
    }

    public void SeekTo(int seconds, bool play) => PlayingChanged?.Invoke(this, new PlayingEventArgs(TimeSpan.FromSeconds(seconds), TimeSpan.Zero, TimeSpan.Zero));

    public void Stop() => SetStatus(MediaPlayerStatus.Stopped);

    public void Finish() => MediaFinished?.Invoke(this, Played.Last());

    private void SetStatus(MediaPlayerStatus status)
    {
        Status = status;
        StatusChanged?.Invoke(this, status);
    }
}

public class NowPlayingFixture
{
    public RecordingPlaybackManager Player { get; } = new();

    public NowPlayingFixture()
    {
        if (App.Instance == null)
            new App(0, JniHandleOwnership.DoNotTransfer).OnCreate();
        CrossMediaManager.Init(Player, null);
    }
}

[CollectionDefinition(nameof(NowPlayingCollection), DisableParallelization = true)]
public class NowPlayingCollection : ICollectionFixture<NowPlayingFixture>
{
}

[Collection(nameof(NowPlayingCollection))]
public class NowPlayingTests
{
    private readonly RecordingPlaybackManager player;
    private readonly NowPlayingData data = NowPlayingData.Store.Instance;

    public NowPlayingTests(NowPlayingFixture fixture)
    {
        player = fixture.Player;
        player.Played.Clear();
    }

    private static SongItem[] Songs(params string[] videoIds) =>
        videoIds.Select(id => (SongItem)DiscoveredSongItem.Create(new YouTubeSong { id = new VideoId { videoId = id } }, SongCreatedBy.Search)).ToArray();

    private string[] QueueUniqueIds() => data.PlayQueue.Select(k => ((NowPlayingSongItem)k).UniqueId).ToArray();

    [Fact]
    public async Task ReloadPlaysTheStartSongAndTheQueueIsSavedInOrder()
    {
        await data.Reload_Save_Notify(Songs("a", "b", "c", "d"), 2, false, "test");

        Assert.Equal("c", data.CurrentTrack.Url);
        Assert.Same(data.CurrentTrack, player.Played.Single());

        var saved = StorageFileManager.ReadXml_RetryNoThrow<NowPlayingData>(nameof(NowPlayingData) + ".v0.xml");
        Assert.Equal(QueueUniqueIds(), saved.Songs.Select(k => k.UniqueId));
        Assert.Equal(2, saved.CurrentIndex);
    }

    [Fact]
    public async Task PlayNextGoesRightAfterTheCurrentSongWithoutPlaying()
    {
        await data.Reload_Save_Notify(Songs("a", "b", "c"), 1, false, "test");
        var current = data.CurrentTrack;

        await data.AddToPlayNext_Save(Songs("x", "y"));

        Assert.Equal(new[] { "youtu.be/a", "youtu.be/b", "youtu.be/x", "youtu.be/y", "youtu.be/c" }, QueueUniqueIds());
        Assert.Same(current, data.CurrentTrack);
        Assert.Single(player.Played);
    }

    [Fact]
    public async Task RemovingKeepsTheCurrentSongAndRemovingItPlaysTheNext()
    {
        await data.Reload_Save_Notify(Songs("a", "b", "c", "d"), 2, false, "test");
        var c = data.CurrentTrack;

        await data.Remove_Save_Undo_Notify(new[] { (NowPlayingSongItem)data.PlayQueue[0] });
        Assert.Same(c, data.CurrentTrack);
        Assert.Equal(1, data.PlayQueue.Index);

        await data.Remove_Save_Undo_Notify(new[] { c });
        Assert.Equal("d", data.CurrentTrack.Url);
        Assert.Same(data.CurrentTrack, player.Played.Last());
    }

    [Fact]
    public async Task NextAfterTheLastStopsOnTheFirstAndPreviousOnTheFirstPlaysItAgain()
    {
        await data.Reload_Save_Notify(Songs("a", "b"), 1, false, "test");

        await data.PlayNext();
        Assert.Equal(MediaPlayerStatus.Stopped, player.Status);
        Assert.Same(data.PlayQueue[0], data.CurrentTrack);
        Assert.Single(player.Played);

        await data.PlayPreviousOrSeekToStart();
        Assert.Same(data.PlayQueue[0], player.Played.Last());
        Assert.Equal(MediaPlayerStatus.Playing, player.Status);
    }

    [Fact]
    public async Task AFinishedSongIsFollowedByTheNext()
    {
        await data.Reload_Save_Notify(Songs("a", "b"), 0, false, "test");

        player.Finish();
        await Task.Yield();

        Assert.Equal("b", data.CurrentTrack.Url);
        Assert.Same(data.CurrentTrack, player.Played.Last());
    }
}
