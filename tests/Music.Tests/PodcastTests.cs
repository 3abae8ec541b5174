/*
 * Tests of podcasts: the top chart, search, following and unfollowing, downloading the newest
 * episode, reconciling downloads at start-up, picking up a new feed episode, and saving the
 * playback position. Feed contents come from bundled data, and WriteGardenFeed overrides one feed
 * in the backend's store with a newer file time. Follow and Unfollow drive the screens and wait
 * for the downloads they cause. DisposeAsync unfollows both feeds and deletes their downloaded
 * episodes whatever a test left behind. Restart tests run separate device processes that share a
 * data folder.
 */
using Xunit;

namespace Music.Tests;

[Collection(nameof(AppCollection))]
public class PodcastTests(AppFixture app) : IAsyncLifetime
{
    /// <summary>
    /// Member bodies use this field, which holds the result of Baseline().
    /// </summary>
    private readonly AppFixture app = app.Baseline();

    private const string GardenFeed = "https://feeds.example/garden-hours.xml";
    private const string TechFeed = "https://feeds.example/tech-talk-weekly.xml";

    /// <summary>
    /// No setup is needed; xUnit calls DisposeAsync after each test.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>Leaves both podcasts unfollowed with no episode downloaded, where a failed test did not.</summary>
    public async Task DisposeAsync()
    {
        var data = PodcastData.Store.Instance;
        // Only feeds still followed are toggled, so a test that cleaned up after itself causes no
        // extra save.
        foreach (var feed in new[] { TechFeed, GardenFeed }.Where(data.IsSubscribe))
        {
            await Android.StandIn.Device.Invoke(() => data.ToggleSubscribe_SaveSync(feed, false));
        }

        // Episode ids begin with their feed url, so a prefix match finds every download from
        // either feed.
        await Android.StandIn.Device.Invoke(() => DownloadManager.Instance.DeleteIfDownloaded_Notify(
            DownloadData.Store.Instance.DownloadedItems.Keys.Where(k => k.StartsWith(TechFeed) || k.StartsWith(GardenFeed)).ToArray()));
    }

    private static string Plain(string screen) => screen.Replace("\u2068", "").Replace("\u2069", "");

    /// <summary>
    /// Builds an episode id from the feed url, a fixed "&lt;podcast&gt;" part and the media url, so
    /// "ttw-003.mp3" gives the id of that file's download.
    /// </summary>
    private static string EpisodeId(string feed, string file) => $"{feed}|<podcast>|https://media.example/{file}";

    private static bool Downloaded(string id) => DownloadData.Store.Instance.DownloadedItems.ContainsKey(id);

    /// <summary>
    /// Writes the data's Garden Hours feed, with a newer episode or as it is, into the backend's store where it overrides the data's;
    /// dated ahead, as the app asks for the feed only if it changed since its last load.
    /// </summary>
    private static string WriteGardenFeed(bool withNewEpisode, int minutesAhead)
    {
        var feed = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "feeds", "garden-hours.xml"));
        var episode = "<item><title>Autumn Bulbs</title><pubDate>Sat, 15 Jun 2024 07:00:00 GMT</pubDate>"
            + "<enclosure url=\"https://media.example/ttw-001.mp3\" length=\"172\" type=\"audio/mpeg\"/><itunes:duration>00:35:02</itunes:duration></item>";
        var path = Path.Combine(AppFixture.Root, "store", "feeds", "garden-hours.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The new episode is inserted before the first item, which puts it at the top of the feed.
        File.WriteAllText(path, withNewEpisode ? feed.Insert(feed.IndexOf("<item>"), episode) : feed);
        // minutesAhead pushes the file time into the future. The restore call uses 2 against the
        // edit's 1, so the restored file still counts as newer than the edited one.
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(minutesAhead));
        return path;
    }

    /// <summary>Subscribes from the chart and waits for the newest episode's download that subscribing starts.</summary>
    private string Follow(string name, string newestEpisodeId)
    {
        app.Home("Top podcasts");
        app.Do($"tap {name}");
        var screen = app.Do("tap Follow");
        // Following starts a download of the newest episode, and the wait ends once it is recorded
        // as downloaded.
        Assert.True(Android.StandIn.Device.WaitUntil(() => Downloaded(newestEpisodeId)));
        return screen;
    }

    private void Unfollow(string name)
    {
        app.Home("My podcasts");
        app.Do($"tap {name}");
        // Tapping Following opens a confirmation with the unsubscribe button. Confirming returns
        // the header to "Follow".
        Assert.Contains(AppResource.String.unsubscribe_podcast_button, app.Do("tap Following"));
        Assert.Contains("\"Follow\"", app.Do($"tap {AppResource.String.unsubscribe_podcast_button}"));
    }

    [Fact]
    public void TopPodcastsListsTheChartAndAPodcastOpensWithTheEpisodesOfItsFeed()
    {
        var chart = app.Home("Top podcasts");
        Assert.Contains("\"Tech Talk Weekly\"", chart);
        Assert.Contains("\"Garden Hours\"", chart);

        var detail = Plain(app.Do("tap Garden Hours"));
        Assert.Contains("== ActivityPodcastDetail \"Garden Hours\"", detail);
        Assert.Contains("Leisure • 2 episodes", detail);
        // The index of "Tomatoes in June" lies between 0 and the index of "Compost", so it appears
        // and is listed first.
        Assert.InRange(detail.IndexOf("\"Tomatoes in June\""), 0, detail.IndexOf("\"Compost\""));
        Assert.Contains("\"19:30\"", detail);
    }

    [Fact]
    public void SearchFromMyPodcastsFindsThePodcastsMatchingTheQuery()
    {
        app.Home("My podcasts");
        app.Do("tap Search");
        // The query matches Garden Hours only. The Podcasts tab is selected and Tech Talk Weekly
        // does not appear.
        var screen = app.Do("submit green thumb");
        Assert.Contains("\"Podcasts\" [selected]", screen);
        Assert.Contains("\"Garden Hours\"", screen);
        Assert.DoesNotContain("Tech Talk Weekly", screen);
    }

    [Fact]
    public void SubscribingListsThePodcastInMyPodcastsAndUnsubscribingRemovesIt()
    {
        Assert.Contains("\"Following\"", Follow("Tech Talk Weekly", EpisodeId(TechFeed, "ttw-003.mp3")));
        Assert.Contains("\"Tech Talk Weekly\"", app.Home("My podcasts"));

        Unfollow("Tech Talk Weekly");
        Assert.DoesNotContain("Tech Talk Weekly", app.Home("My podcasts"));
        Assert.False(PodcastData.Store.Instance.IsSubscribe(TechFeed));
    }

    [Fact]
    public void SubscribingDownloadsTheNewestEpisodeAndUnsubscribingDeletesItOnlyWhenConfirmed()
    {
        var newest = EpisodeId(TechFeed, "ttw-003.mp3");
        Follow("Tech Talk Weekly", newest);
        var file = new Uri(DownloadData.Store.Instance.DownloadedItems[newest]).LocalPath;
        // The downloaded file has the same bytes as the bundled media, and only the newest episode
        // was downloaded.
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "media", "ttw-003.mp3")), File.ReadAllBytes(file));
        Assert.False(Downloaded(EpisodeId(TechFeed, "ttw-002.mp3")));

        app.Do("tap Following");
        // Cancelling the confirmation keeps the podcast followed and the file on disk.
        Assert.Contains("\"Following\"", app.Do($"tap {AppResource.String.button_cancel}"));
        Assert.True(File.Exists(file));

        Unfollow("Tech Talk Weekly");
        // Confirmed unfollowing deletes the file asynchronously, hence the wait.
        Assert.True(Android.StandIn.Device.WaitUntil(() => !File.Exists(file)));
        Assert.False(Downloaded(newest));
    }

    [Fact]
    public void StartUpReconcileKeepsTheTwoNewestPreloadedEpisodesAndDeletesOlderUnplayedOnes()
    {
        Follow("Tech Talk Weekly", EpisodeId(TechFeed, "ttw-003.mp3"));
        var podcast = PodcastData.Store.Instance.GetFeedItem(TechFeed);
        foreach (var song in podcast.Songs.ToArray())
        {
            // Enqueues every episode so that the reconcile step below has older episodes to
            // delete.
            Android.StandIn.Device.Invoke(() => DownloadManager.Instance.Enqueue(song, false));
        }

        Assert.True(Android.StandIn.Device.WaitUntil(() => podcast.Songs.All(k => Downloaded(k.UniqueId))));
        // Waits for the reconcile run to finish before checking which files remain.
        Android.StandIn.Device.Invoke(() => DownloadManager.Instance.Reconcile(ReconcileDownloadOptions.ReconcilePodcastDownloadedItems_OnStartUp)).Wait();

        // Of the three episodes, ttw-001 is deleted and the two newest are kept.
        Assert.True(Android.StandIn.Device.WaitUntil(() => !Downloaded(EpisodeId(TechFeed, "ttw-001.mp3"))));
        Assert.True(Downloaded(EpisodeId(TechFeed, "ttw-002.mp3")) && Downloaded(EpisodeId(TechFeed, "ttw-003.mp3")));
        Unfollow("Tech Talk Weekly");
    }

    [Fact]
    public void RecentlyUpdatedPicksUpANewEpisodeAddedToTheFeed()
    {
        Follow("Garden Hours", EpisodeId(GardenFeed, "gh-002.mp3"));
        var edited = WriteGardenFeed(true, 1);
        try
        {
            // Before the refresh, My podcasts still shows the 2 episodes loaded earlier. "Recently
            // updated" fetches the changed feed and shows 3.
            Assert.Contains("Leisure • 2 episodes", Plain(app.Home("My podcasts")));
            Assert.Contains("Leisure • 3 episodes", Plain(app.Do("tap Recently updated")));
            app.Do("wait 2000");
            var detail = app.Do("tap Garden Hours");
            // The new episode is listed before the former newest one.
            Assert.InRange(detail.IndexOf("\"Autumn Bulbs\""), 0, detail.IndexOf("\"Tomatoes in June\""));
        }
        finally
        {
            // Restores the unedited feed with a later file time and refreshes, so the app drops
            // the added episode before the override file is deleted.
            WriteGardenFeed(false, 2);
            app.Home("My podcasts");
            app.Do("tap Recently updated");
            app.Do("wait 2000");
            File.Delete(edited);
            Unfollow("Garden Hours");
        }
    }

    [Fact]
    public void AnEpisodePlaysSkipsBack10AndForward30AndKeepsItsPositionAcrossARestart()
    {
        // In a process of its own: the in-process app's player is left to the now-playing tests.
        var dataDir = Directory.CreateTempSubdirectory("music-podcasts").FullName;
        // Two Forward taps and one Backword tap, together with the time spent playing, leave the
        // position between 50 and 59 seconds, which the test reads from the saved XML. Pausing
        // before the process ends makes the position get saved.
        var first = app.RunDeviceProcess(dataDir, "wait 3000", "tap Later", "tap Top podcasts", "tap Garden Hours", "tap Tomatoes in June", "notify",
            "notify tap Forward", "notify tap Forward", "notify tap Backword", "tap nowPlayingPeekPlayPause", "wait 1500");
        Assert.Contains("#nowPlayingPeekTitle TextView \"Tomatoes in June\"", first);
        Assert.Contains("actions: Backword | Pause | Forward", first);
        var saved = System.Xml.Linq.XDocument.Load(Directory.GetFiles(dataDir, "PodcastPlayingData.v0.xml", SearchOption.AllDirectories).Single());
        Assert.InRange(TimeSpan.FromTicks((long)saved.Descendants("PositionTicks").Single()).TotalSeconds, 50, 59);

        // The restarted process on the same data folder shows the episode in the now-playing bar
        // with the time left from the saved position.
        var restarted = Plain(app.RunDeviceProcess(dataDir, "tap Top podcasts", "tap Garden Hours"));
        Assert.Contains("#nowPlayingPeekTitle TextView \"Tomatoes in June\"", restarted);
        Assert.Contains("#subtitle TextView \"21 min left\"", restarted);
    }

    [Fact]
    public void TheSubscriptionAndANewEpisodeSurviveRestarts()
    {
        var dataDir = Directory.CreateTempSubdirectory("music-podcasts").FullName;
        // The first process follows Garden Hours, and its saved subscription is what the later
        // runs start from.
        var first = app.RunDeviceProcess(dataDir, "wait 3000", "tap Later", "tap Top podcasts", "tap Garden Hours", "tap Follow", "wait 1500");
        Assert.Contains("\"Following\"", first);
        var edited = WriteGardenFeed(true, 1);
        try
        {
            // The second run shows the stored 2 episodes, and then 3 after "Recently updated"
            // fetches the edited feed.
            var second = Plain(app.RunDeviceProcess(dataDir, "tap My podcasts", "tap Recently updated", "wait 1500"));
            Assert.Contains("Leisure • 2 episodes", second);
            Assert.Contains("Leisure • 3 episodes", second);

            // The third run shows 3 episodes, the new one and the follow state without a refresh,
            // so all of them were saved.
            var third = Plain(app.RunDeviceProcess(dataDir, "tap My podcasts", "tap Garden Hours"));
            Assert.Contains("Leisure • 3 episodes", third);
            Assert.Contains("\"Autumn Bulbs\"", third);
            Assert.Contains("\"Following\"", third);
        }
        finally
        {
            File.Delete(edited);
        }
    }

    [Fact]
    public void AnEpisodeLeftWithinItsLastTenSecondsCountsAsPlayedAndStartsAgain()
    {
        var data = new PodcastPlayingData { PlayingItems = new OrdinalIgnoreCaseDictionary<PodcastPlayingItem>() };
        // 1311 of 1320 s leaves 9 s, inside the last ten seconds, so the episode counts as played
        // and resumes from zero. 1309 s leaves 11 s, so it resumes at 1309.
        data.SetPosition("near-end", TimeSpan.FromSeconds(1311), TimeSpan.FromSeconds(1320));
        data.SetPosition("midway", TimeSpan.FromSeconds(1309), TimeSpan.FromSeconds(1320));

        Assert.Equal(TimeSpan.Zero, data.GetResumePosition("near-end"));
        Assert.True(data.TryGetPlayingText("near-end", out var played));
        Assert.StartsWith("Played", played);
        Assert.Equal(TimeSpan.FromSeconds(1309), data.GetResumePosition("midway"));
        // An id with no saved position has no playing text.
        Assert.False(data.TryGetPlayingText("never", out _));
    }
}
