/*
 * End-to-end playback tests that drive the app with text commands through the shared fixture and
 * read back a text dump of the screen. They check the result both in that dump and in the app's
 * single NowPlayingData store and the media manager's events. Before and after each test the queue
 * is emptied and the undo bar dismissed, so tests do not see each other's songs. UI tests go
 * through the Search, Add and Home helpers. Store tests call NowPlayingData on the device thread
 * via Phone.Invoke, and regexes pull the title and queue out of the dump.
 */
using System.Text.RegularExpressions;
using Android.Views;
using AndroidYouTubePlayer;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Xunit;
using Phone = Android.StandIn.Device;

namespace Music.Tests;

/// <summary>
/// Playing songs, the now-playing sheet and notification, and the queue, from the start. The user has let the app
/// draw over other apps, so the YouTube player view needs no permission prompt.
/// </summary>
[Collection(nameof(AppCollection))]
public class PlaybackTests(AppFixture app) : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new instance per test, so Baseline runs on the shared fixture before every
    /// test.
    /// </summary>
    private readonly AppFixture app = app.Baseline();

    /// <summary>
    /// This is the same store the app uses, so whatever one test leaves in it is seen by the next
    /// unless Clear empties it.
    /// </summary>
    private readonly NowPlayingData data = NowPlayingData.Store.Instance;

    public Task InitializeAsync()
    {
        // The floating YouTube window checked in the YouTube test needs this setting on before any
        // song starts.
        Android.Provider.Settings.DrawOverlaysAllowed = true;
        // Returning Clear's task makes xUnit wait for the queue and overlays to be gone before the
        // test body runs.
        return this.Clear();
    }

    public async Task DisposeAsync()
    {
        await this.Clear();
        // Revoked only after Clear, so the queue is emptied under the same setting the test ran
        // with.
        Android.Provider.Settings.DrawOverlaysAllowed = false;
    }

    [Fact]
    public void TappingASongPlaysItAndTheSheetShowsItAndTheQueue()
    {
        this.Search("morning");
        var screen = app.Do("tap Morning Light");
        Assert.Equal("Morning Light", Title(screen));
        Assert.True(this.Playing());
        Assert.Contains("notification [1] \"Morning Light\" \"Nova Lane\" actions: Previous | Pause", app.Do("notify"));

        screen = app.Do("tap Morning Static");
        Assert.Equal("Morning Static", Title(screen));
        // Tapping a second search result adds it after the playing song rather than replacing the
        // queue.
        Assert.Equal(new[] { "Morning Light", "Morning Static" }, Queue(screen));
    }

    [Fact]
    public void PauseResumeNextPreviousAndSeekActOnWhatTheSheetAndTheNotificationShow()
    {
        this.Search("morning");
        app.Do("tap Morning Light");
        // The queue becomes Morning Light (playing), Morning Static, then Night Drive after the
        // second search.
        this.Add("Morning Static", "Play last");
        app.Do("submit night");
        this.Add("Night Drive", "Play last");

        Assert.Equal("Morning Static", Title(app.Do("tap nowPlayingNext")));
        Assert.True(this.Playing());
        // Pausing swaps the notification's Pause action for Play; the returned dump includes the
        // notification text.
        Assert.Contains("\"Morning Static\" \"Kilowatt Kids\" actions: Previous | Play |", app.Do("tap nowPlayingPlayPause"));
        Assert.Equal(MediaPlayerStatus.Paused, this.data.Status);
        // Tapping Play in the notification resumes, and the action turns back to Pause.
        Assert.Contains("\"Morning Static\" \"Kilowatt Kids\" actions: Previous | Pause |", app.Do("notify tap Play"));
        Assert.True(this.Playing());
        Assert.Equal("Night Drive", Title(app.Do("notify tap Next")));
        Assert.Equal("Morning Static", Title(app.Do("notify tap Previous")));

        // More than 3 seconds in, previous seeks to the start; right after, it goes back a song.
        Thread.Sleep(5000);
        // Five seconds in, previous only rewinds, so the title stays Morning Static.
        Assert.Equal("Morning Static", Title(app.Do("tap nowPlayingPrevious")));
        // Pressed again right away, under three seconds in, previous moves back to Morning Light.
        Assert.Equal("Morning Light", Title(app.Do("tap nowPlayingPrevious")));
        Assert.Contains("notification [1] \"Morning Light\" \"Nova Lane\" actions: Previous | Pause", app.Do("notify"));
    }

    [Fact]
    public void AQueueOfThreeSongsPlaysThroughToTheEndInOrder()
    {
        // Online music streams the backend's media files, each as long as the catalog says: a second before its end, the next follows.
        this.Search("ro");
        // Switches the search results to the online source before picking the first song.
        app.Do("tap Online music");
        app.Do("tap Copper Road");
        this.Add("Blue Hour", "Play last");
        this.Add("Paper Boats", "Play last");

        // A finished song still shows Playing while the next one's stream is asked for: the length tells which one plays.
        var duration = TimeSpan.Zero;
        // Keeps the last reported duration, because Status alone stays Playing across the switch
        // to the next stream.
        EventHandler<PlayingEventArgs> playing = (s, e) => duration = e.Duration;
        CrossMediaManager.Current.PlayingChanged += playing;
        foreach (var (song, seconds) in new[] { ("Copper Road", 240), ("Blue Hour", 305), ("Paper Boats", 198) })
        {
            // For example, Blue Hour counts only once the store names it, it plays, and the player
            // reports 305 s.
            Assert.True(Phone.WaitUntil(() => this.data.CurrentTrack.Name == song && this.data.Status == MediaPlayerStatus.Playing && duration == TimeSpan.FromSeconds(seconds)));
            // Jumps to one second before the end (304 s for Blue Hour) so the song finishes at
            // once and the next one starts.
            Phone.Run(() => CrossMediaManager.Current.SeekTo(seconds - 1, true));
        }
        // Unsubscribed so the handler, which writes to this test's local, does not outlive the
        // test.
        CrossMediaManager.Current.PlayingChanged -= playing;

        Assert.True(Phone.WaitUntil(() => this.data.Status == MediaPlayerStatus.Stopped, 5000));
        // Plain strips the isolation marks so the bullet-joined names below match as typed.
        var screen = Plain(this.Home("My music"));
        Assert.Equal("Copper Road", Title(screen));
        Assert.Contains("#list_name TextView \"Recently played\"", screen);
        // Recently played lists the songs newest first, joined by bullets.
        Assert.Contains("\"Paper Boats • Blue Hour • Copper Road", screen);
    }

    [Fact]
    public void AYouTubeSongPlaysInThePlayerViewAndTheNextFollowsWhenItEnds()
    {
        this.Search("morning");
        app.Do("tap Morning Light");
        this.Add("Morning Static", "Play last");
        Assert.True(this.Playing());
        // Holder searches the activity's view tree; while the app is open the player sits in the
        // sheet's big holder.
        Assert.Equal("nowPlayingYouTubeBigHolder", Phone.Invoke(() => Holder(Phone.CurrentActivity!.Window.DecorView)));

        // Closed, the app keeps the video playing in a floating window; the notification opens it again.
        this.Home("Hot music");
        app.Do("back");
        // Once the activity is closed, the player view is the root of a window added through the
        // window manager, so Holder reports "window" for it.
        Assert.Equal("window", Phone.Invoke(() => Android.StandIn.WindowManager.Views.Select(Holder).FirstOrDefault(h => h != null)));
        Assert.True(this.Playing());
        // Tapping the notification reopens the app and moves the player back into the sheet.
        app.Do("notify tap Morning Light");
        Assert.Equal("nowPlayingYouTubeBigHolder", Phone.Invoke(() => Holder(Phone.CurrentActivity!.Window.DecorView)));

        // The player takes the video's length from its page: a second before the end, the next song follows.
        Phone.Run(() => CrossMediaManager.Current.SeekTo(184, true));
        Assert.True(Phone.WaitUntil(() => this.data.CurrentTrack.Name == "Morning Static", 5000));
        Assert.True(this.Playing());
    }

    [Fact]
    public void PlayNextAddToQueueRemoveAndReorderTheQueue()
    {
        this.Search("morning");
        app.Do("tap Morning Light");
        this.Add("Morning Static", "Play last");
        app.Do("submit night");
        // Play next inserts right after the current song, ahead of Morning Static.
        var screen = this.Add("Night Drive", "Play next");
        Assert.Equal(new[] { "Morning Light", "Night Drive", "Morning Static" }, Queue(screen));

        // Dragging the third row to the top reorders the queue but leaves Morning Light playing.
        screen = app.Do("drag button_drag_handle 3 to button_drag_handle 1");
        Assert.Equal(new[] { "Morning Static", "Morning Light", "Night Drive" }, Queue(screen));
        Assert.Equal("Morning Light", Title(screen));

        this.Home("My podcasts");
        app.Do("long Night Drive");
        screen = app.Do("tap Remove");
        // Removing a song that is not current leaves the current one playing.
        Assert.Equal(new[] { "Morning Static", "Morning Light" }, Queue(screen));
        Assert.Equal("Morning Light", this.data.CurrentTrack.Name);
        Assert.True(this.Playing());

        // Moving Morning Light to the top makes Morning Static the next song.
        app.Do("drag button_drag_handle 2 to button_drag_handle 1");
        Assert.Equal("Morning Static", Title(app.Do("tap nowPlayingNext")));
        Assert.True(this.Playing());
    }

    [Fact]
    public void TheQueueIsTheSameAfterARestart()
    {
        // Its own data folder keeps the saved queue of both device processes apart from the other
        // tests.
        var dataDir = Path.Combine(AppFixture.Root, "restart");
        // The resulting queue is Night Drive, then Copper Road (Play next), then City Rain (Play
        // last).
        app.RunDeviceProcess(dataDir, "wait 3000", "back", "submit in", "tap Night Drive", "tap Later",
            "long City Rain", "tap Add to", "tap Play last", "long Copper Road", "tap Add to", "tap Play next", "wait 2000");

        // A second process on the same folder has to rebuild the queue from what the first one
        // saved.
        var screen = app.RunDeviceProcess(dataDir, "wait 1000");
        // Keeps only the output after the final wait command, so Queue and Title read the restored
        // screen.
        screen = screen[screen.LastIndexOf("> wait 1000")..];
        Assert.Equal(new[] { "Night Drive", "Copper Road", "City Rain" }, Queue(screen));
        Assert.Equal("Night Drive", Title(screen));
    }

    [Fact]
    public async Task ReloadPlaysTheStartSongAndSavesTheQueueInOrder()
    {
        // A start index of 1 makes yt102 the current song in a three-song queue.
        await Phone.Invoke(() => this.data.Reload_Save_Notify(Songs("yt101", "yt102", "yt103"), 1, false, "test"));

        Assert.Same(this.data.PlayQueue[1], this.data.CurrentTrack);
        Assert.True(this.Playing());
        var saved = StorageFileManager.ReadXml_RetryNoThrow<NowPlayingData>(nameof(NowPlayingData) + ".v0.xml");
        // The saved file keeps the queue's ids in order, and CurrentIndex points at the playing
        // song.
        Assert.Equal(this.data.PlayQueue.Cast<NowPlayingSongItem>().Select(k => k.UniqueId), saved.Songs.Select(k => k.UniqueId));
        Assert.Equal(1, saved.CurrentIndex);
    }

    [Fact]
    public async Task RemovingTheCurrentSongPlaysTheNextOnlyWhenItWasPlaying()
    {
        await Phone.Invoke(() => this.data.Reload_Save_Notify(Songs("yt101", "yt102", "yt103"), 0, false, "test"));
        Assert.True(this.Playing());

        // Removing the current song while it plays moves to the next one and keeps playing.
        await Phone.Invoke(() => this.data.Remove_Save_Undo_Notify([this.data.CurrentTrack]));
        Assert.Equal("youtu.be/yt102", this.data.CurrentTrack.UniqueId);
        Assert.True(this.Playing());

        await Phone.Invoke(() => this.data.Pause(false, false, "test"));
        Assert.True(Phone.WaitUntil(() => this.data.Status == MediaPlayerStatus.Paused));
        // Removing it while paused still moves to the next song but does not start it.
        await Phone.Invoke(() => this.data.Remove_Save_Undo_Notify([this.data.CurrentTrack]));
        Assert.Equal("youtu.be/yt103", this.data.CurrentTrack.UniqueId);
        Assert.False(this.data.IsPlayingState);
    }

    [Fact]
    public async Task NextAfterTheLastStopsOnTheFirstAndPreviousThenPlaysIt()
    {
        await Phone.Invoke(() => this.data.Reload_Save_Notify(Songs("yt101", "yt102"), 1, false, "test"));
        Assert.True(this.Playing());

        // Next from the last song wraps to the first and stops there instead of playing.
        await Phone.Invoke(() => this.data.PlayNext());
        Assert.True(Phone.WaitUntil(() => !this.data.IsPlayingState));
        Assert.Same(this.data.PlayQueue[0], this.data.CurrentTrack);

        // The player plays the first video (185 s long), not the one it stopped on.
        var duration = TimeSpan.Zero;
        EventHandler<PlayingEventArgs> playing = (s, e) => duration = e.Duration;
        CrossMediaManager.Current.PlayingChanged += playing;
        // Previous after that stop plays the first song rather than going back one more.
        await Phone.Invoke(() => this.data.PlayPreviousOrSeekToStart());
        Assert.Same(this.data.PlayQueue[0], this.data.CurrentTrack);
        Assert.True(this.Playing());
        // The 185 s length shows the player loaded the first video, not the last one again.
        Assert.True(Phone.WaitUntil(() => duration == TimeSpan.FromSeconds(185), 3000));
        CrossMediaManager.Current.PlayingChanged -= playing;
    }

    [Fact]
    public async Task AVideoTheSourceNoLongerHasIsReportedAndMarkedNotFound()
    {
        // yt999 is an id the source does not have, so playback must fail.
        await Phone.Invoke(() => this.data.Reload_Save_Notify(Songs("yt999"), 0, false, "test"));

        // The failed id is recorded as not found, playback stops, and the user sees a message.
        Assert.True(Phone.WaitUntil(() => DownloadData.Store.Instance.NotFoundItems.Contains("youtu.be/yt999")));
        Assert.Equal(MediaPlayerStatus.Stopped, this.data.Status);
        Assert.Contains(AppResource.String.message_item_no_longer_available, Phone.Messages);
    }

    /// <summary>
    /// Each id becomes a song item created by search; its UniqueId is "youtu.be/" plus the id, as
    /// the removal test checks.
    /// </summary>
    private static SongItem[] Songs(params string[] videoIds) =>
        videoIds.Select(id => (SongItem)DiscoveredSongItem.Create(new YouTubeSong { id = new VideoId { videoId = id } }, SongCreatedBy.Search)).ToArray();

    /// <summary>
    /// A failed match yields an empty string, so a missing title fails the comparison instead of
    /// throwing.
    /// </summary>
    private static string Title(string screen) => Regex.Match(screen, "#nowPlayingTitle TextView \"([^\"]*)\"").Groups[1].Value;

    /// <summary>The song names the now-playing queue lists, in order.</summary>
    private static string[] Queue(string screen)
    {
        // The queue rows sit between these two markers in the dump, so names from the track part
        // are not counted.
        var queue = screen[screen.IndexOf("#nowPlayingQueueFrameLayout")..screen.IndexOf("#nowPlayingTrackFrameLayout")];
        return Regex.Matches(queue, "#name TextView \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
    }

    /// <summary>The screen without the direction marks that formatted texts carry.</summary>
    private static string Plain(string screen) => screen.Replace("\u2068", string.Empty).Replace("\u2069", string.Empty);

    /// <summary>The id of the view holding the shown YouTube player view under the root ("window" for the root itself), or null.</summary>
    private static string? Holder(View root) => Find(root) is { Visibility: ViewStates.Visible, Parent: View holder }
        ? (holder == root ? "window" : holder.Resources.GetResourceEntryName(holder.Id))
        : null;

    /// <summary>
    /// Depth-first search in child order that returns the first player view found, or null when a
    /// branch has none.
    /// </summary>
    private static YouTubePlayerView? Find(View view) => view as YouTubePlayerView
        ?? (view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(i => Find(group.GetChildAt(i)!)).FirstOrDefault(v => v != null) : null);

    /// <summary>Goes to the main screen's tab once passing messages are gone, since the back key that Home presses leaves them.</summary>
    private string Home(string tab)
    {
        // The wait's result is ignored, so after five seconds it goes on even if a message still
        // shows.
        Phone.WaitUntil(() => !Phone.Overlays.Any(o => o is Android.Widget.Toast or Google.Android.Material.Snackbar.Snackbar), 5000);
        return app.Home(tab);
    }

    /// <summary>
    /// True only if Status reaches Playing within WaitUntil's default wait.
    /// </summary>
    private bool Playing() => Phone.WaitUntil(() => this.data.Status == MediaPlayerStatus.Playing);

    private void Search(string query)
    {
        // Always starts from the Hot music tab, so the search box is in a known place.
        this.Home("Hot music");
        app.Do($"submit {query}");
    }

    /// <summary>Adds a song of the list to the queue through its "Add to" dialog: "Play next" or "Play last".</summary>
    private string Add(string song, string how)
    {
        app.Do($"long {song}");
        app.Do("tap Add to");
        return app.Do($"tap {how}");
    }

    /// <summary>Empties the queue as the user would, swipes the undo bar away once it shows, and waits for the rest to go.</summary>
    private async Task Clear()
    {
        // Copied to an array on the device thread, so removing the songs cannot change what is
        // passed.
        var songs = Phone.Invoke(() => this.data.PlayQueue.Cast<NowPlayingSongItem>().ToArray());
        if (songs.Length > 0)
        {
            await Phone.Invoke(() => this.data.Remove_Save_Undo_Notify(songs));
            // Removing songs raises an undo snackbar; this waits up to three seconds for it to
            // appear.
            Phone.WaitUntil(() => Phone.Overlays.Any(o => o is Google.Android.Material.Snackbar.Snackbar), 3000);
        }

        // Dismissed by hand because the snackbar would otherwise stay and offer an undo into the
        // next test.
        Phone.Run(() => Phone.Overlays.OfType<Google.Android.Material.Snackbar.Snackbar>().ToList().ForEach(s => s.Dismiss()));
        // Waits up to five seconds for the remaining overlays, such as toasts, to leave on their
        // own.
        Phone.WaitUntil(() => Phone.Overlays.Count == 0, 5000);
    }
}
