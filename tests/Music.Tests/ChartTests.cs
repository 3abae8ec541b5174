/*
 * Acceptance tests for the chart screens, cloud playlists and followed YouTube and SoundCloud
 * playlists, driven through the fixture's text commands. Each command returns a text dump of the
 * screen, and the tests match that dump with regular expressions and string positions. Until polls
 * the dump until content that loads asynchronously appears. SwitchChart opens a chart's refine
 * menu and picks entries from it. Tests that follow a playlist or change a chart switch it back at
 * the end, and Dispose unfollows whatever a failed test left followed, so each test starts from
 * the same state.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Music.Tests;

[Collection(nameof(AppCollection))]
public class ChartTests(AppFixture app) : IDisposable
{
    /// <summary>
    /// Member bodies use this field rather than the primary-constructor parameter, because a field
    /// of the same name hides the parameter outside initializers, so every command goes through the
    /// result of Baseline().
    /// </summary>
    private readonly AppFixture app = app.Baseline();

    /// <summary>Unfollows the playlists the tests follow, where a failed test left them followed.</summary>
    public void Dispose()
    {
        // xUnit creates a new instance for each test and calls Dispose after each one, so this
        // cleanup runs even when an assertion has thrown partway through a test.
        Unfollow(CloudPlaylistData.Store.Instance);
        Unfollow(SoundCloudPlaylistData.Store.Instance);
        Unfollow(YouTubePlaylistData.Store.Instance);
    }

    /// <summary>
    /// Runs on the device thread and unfollows only subscribed items whose names start with the two
    /// test playlist names, which also catches the renamed "Live" variants. ToArray snapshots the
    /// matches before any toggle runs.
    /// </summary>
    private static void Unfollow<T>(SubscribableData<T> data) where T : ISubscribableItem => Android.StandIn.Device.Run(() =>
        Array.ForEach(data.FeedItems.Values.Where(k => k.Subscribed && (k.Name.StartsWith("Road Trip") || k.Name.StartsWith("Morning Mix"))).ToArray(), k => data.ToggleSubscribe_SaveSync(k, false)));

    /// <summary>
    /// Counts text views whose exact quoted text is the name. Regex.Escape makes the name match
    /// literally. A dump holding two lines of TextView "Road Trip" yields 2.
    /// </summary>
    private static int Count(string screen, string name) => Regex.Matches(screen, $"TextView \"{Regex.Escape(name)}\"").Count;

    /// <summary>
    /// The ordinal position of the quoted name in the dump stands for its row, so comparing two
    /// positions checks the display order.
    /// </summary>
    private static int Row(string screen, string name) => screen.IndexOf($"\"{name}\"", StringComparison.Ordinal);

    /// <summary>Runs the command, then waits until the screen matches the pattern.</summary>
    private string Until(string command, string pattern)
    {
        var screen = app.Do(command);
        // Polls at most 50 more times with a 200 ms wait each, about 10 s in all, and stops as
        // soon as the pattern matches.
        for (var i = 0; i < 50 && !Regex.IsMatch(screen, pattern); i++)
        {
            screen = app.Do("wait 200");
        }

        // The dump is passed as the failure message, so a timeout shows the last screen seen.
        Assert.True(Regex.IsMatch(screen, pattern), screen);
        return screen;
    }

    /// <summary>Refreshes My music (declining the sign-in that the sync part may offer) until the screen matches the pattern.</summary>
    private string Refresh(string pattern)
    {
        // The pattern is widened with the sign-in marker so the wait also ends when the sign-in
        // prompt appears. Pressing back declines the prompt, and the wait then resumes for the
        // real pattern.
        var screen = Until("tap layout_title", $"{pattern}|#microsoft_signIn");
        return screen.Contains("#microsoft_signIn") ? Until("back", pattern) : screen;
    }

    private string SwitchChart(string refine, params string[] menu)
    {
        app.Do($"tap {refine}");
        // Each entry is tapped with the argument 1. Aggregate discards earlier screens and returns
        // only the last tap's dump, or an empty string when no entry is given.
        return menu.Aggregate(string.Empty, (_, item) => app.Do($"tap {item} 1"));
    }

    [Fact]
    public void HotMusicShowsTheCloudChartAndTheRecommendedPlaylistAndSwitchesCategory()
    {
        app.Home("My music");
        // (?s) lets . cross lines. [^\[]* requires "Road Trip" to follow the recommended-playlist
        // marker without crossing a '[', and "Morning Mix" must come later still.
        var screen = Until("tap Hot music", "(?s)#main_cloudplaylist_recommendedplaylist[^\\[]*\"Road Trip\".*\"Morning Mix\"");
        // In the top-lists category "Road Trip" appears twice on the screen, and in Moods each
        // playlist appears once.
        Assert.Equal(2, Count(screen, "Road Trip"));

        screen = SwitchChart("main_cloudplaylist_chart_refine", "Moods");
        Assert.Contains("#main_cloudplaylist_chart_refine_text TextView \"Moods\"", screen);
        Assert.Equal(1, Count(screen, "Morning Mix"));
        Assert.Equal(1, Count(screen, "Road Trip"));

        // Switching back restores the default category for the tests that follow, and the count of
        // 2 confirms it.
        screen = SwitchChart("main_cloudplaylist_chart_refine", "Top lists");
        Assert.Equal(2, Count(screen, "Road Trip"));
    }

    [Fact]
    public void ACloudPlaylistOpensWithItsSongsAndFollowingPutsItUnderMyMusicUntilUnfollowed()
    {
        Until("tap Hot music", "\"Morning Mix\"");
        var detail = app.Do("tap Morning Mix");
        Assert.Contains("== ActivityCloudPlaylistDetail \"Morning Mix\"", detail);
        // The song order in the detail must be Morning Light, then Morning Static, then Blue Hour.
        Assert.True(Row(detail, "Morning Light") < Row(detail, "Morning Static") && Row(detail, "Morning Static") < Row(detail, "Blue Hour"));
        Assert.Contains("\"Following\"", app.Do("tap button_header"));

        // The song count is wrapped in Unicode bidi isolate marks, so the pattern includes them
        // around the 3.
        Assert.Matches("\"Morning Mix\"[^\\[]*\"\u20683\u2069 songs\"", app.Home("My music"));
        Assert.Contains("== ActivityCloudPlaylistDetail", app.Do("tap Morning Mix"));
        // Tapping the header again unfollows, so the playlist leaves My music and Dispose finds
        // nothing left to undo.
        Assert.Contains("\"Follow\"", app.Do("tap button_header"));
        Assert.DoesNotContain("\"Morning Mix\"", app.Home("My music"));
    }

    [Fact]
    public void TopChartsShowTheirSongsSwitchChartsAndAChartSongOpensItsSearch()
    {
        app.Home("Hot music");
        var jamendo = Until("tap Downloadable music", "\"Morning Light\"");
        Assert.Contains("== ActivityTopCharts", jamendo);
        // Checks two independent orderings in the Jamendo chart, not one chain of four songs.
        Assert.True(Row(jamendo, "Morning Static") < Row(jamendo, "Blue Hour") && Row(jamendo, "Copper Road") < Row(jamendo, "Morning Light"));
        var rock = SwitchChart("main_chart_refine_text", "Rock");
        Assert.Contains("\"Night Drive\"", rock);
        Assert.DoesNotContain("\"Morning Light\"", rock);
        // Resets the genre to All so later tests see the full Jamendo chart.
        SwitchChart("main_chart_refine_text", "All");

        var itunes = Until("tap iTunes charts", "\"Morning Static\"");
        Assert.True(Row(itunes, "Morning Light") < Row(itunes, "Pulse Engine"));
        Assert.DoesNotContain("error:", itunes);

        Until("tap Billboard charts", "\"The Hot 100\"");
        // Billboard charts are nested: "Top Charts" opens the group, and "Billboard 200" is picked
        // inside it.
        var billboard = SwitchChart("main_chart_refine_text", "Top Charts", "Billboard 200");
        Assert.Contains("#main_chart_refine_text TextView \"Billboard 200\"", billboard);
        Assert.True(Row(billboard, "Blue Hour") < Row(billboard, "Copper Road"));
        Assert.DoesNotContain("\"Pulse Engine\"", billboard);

        var search = Until("tap Blue Hour", "\"Mira Solace\"");
        // A chart song opens a search whose query is the title followed by the artist.
        Assert.Contains("== ActivitySearch \"Blue Hour Mira Solace\"", search);
        app.Do("back");
        // Restores The Hot 100 as the chosen Billboard chart.
        SwitchChart("main_chart_refine_text", "Top Charts", "The Hot 100");
    }

    [Fact]
    public void AChartTheServerDoesNotHaveShowsTheErrorAndStaysChosen()
    {
        app.Home("Hot music");
        Until("tap Billboard charts", "\"Pulse Engine\"");
        var screen = SwitchChart("main_chart_refine_text", "Top Charts", "Radio Songs");
        Assert.Contains("\"Radio Songs\"", screen);
        // The chosen chart stays selected even though loading it failed: the screen keeps its
        // name, and the stored ChartId remains "radio-songs".
        Assert.Contains(AppResource.String.message_generic_error, screen);
        Assert.Equal("radio-songs", ChartData.Store.Instance.ActiveBillboardChart.ChartId);
        // Switches back so the failing chart is not left as the stored choice.
        SwitchChart("main_chart_refine_text", "Top Charts", "The Hot 100");

        // Each iTunes chart has an id of its own, so a sub-chart is chosen as itself, not as another genre's chart.
        Until("tap iTunes charts", "\"Morning Static\"");
        Assert.Contains("#main_chart_refine_text TextView \"Brazilian • Axé\"", SwitchChart("main_chart_refine_text", "Brazilian", "Brazilian • Axé"));
        SwitchChart("main_chart_refine_text", "All");
    }

    [Fact]
    public void AYouTubeAndASoundCloudPlaylistFoundBySearchAreFollowedRefreshedAndUnfollowed()
    {
        app.Home("Hot music");
        app.Do("tap action_search");
        app.Do("submit Road");
        Until("tap button_toggle_playlists", "\"Road Trip\"");
        Assert.Contains("== ActivityPlaylistDetail \"Road Trip\"", Until("tap Road Trip", "\"Night Drive\""));
        Assert.Contains("\"Following\"", app.Do("tap button_header"));
        app.Do("back");
        app.Do("tap action_search");
        app.Do("submit Morning");
        app.Do("tap Online music");
        Until("tap button_toggle_playlists", "\"Morning Mix\"");
        Until("tap Morning Mix", "\"Blue Hour\"");
        Assert.Contains("\"Following\"", app.Do("tap button_header"));

        var mine = app.Home("My music");
        // [^\[]* keeps the song within the playlist's row, before the next '['.
        Assert.Matches("\"Road Trip\"[^\\[]*Night Drive", mine);
        Assert.Matches("\"Morning Mix\"[^\\[]*Blue Hour", mine);

        // The backend serves data/catalog.json from the test output folder, so rewriting the file
        // changes what the next refresh returns.
        var catalog = Path.Combine(AppContext.BaseDirectory, "data", "catalog.json");
        var text = File.ReadAllText(catalog);
        try
        {
            File.WriteAllText(catalog, text.Replace("\"Road Trip\"", "\"Road Trip Live\"").Replace("\"Morning Mix\"", "\"Morning Mix Live\""));
            // The alternation accepts either order, because this assertion does not depend on the
            // order in My music.
            Refresh("(?s)(\"Road Trip Live\".*\"Morning Mix Live\"|\"Morning Mix Live\".*\"Road Trip Live\")");
        }
        finally
        {
            // Runs even when the refresh fails, so later tests always see the original catalog.
            File.WriteAllText(catalog, text);
        }

        // A second refresh brings back the original names. Without it, the unfollow loop would
        // look for names that are no longer shown.
        Refresh("(?s)(\"Road Trip\".*\"Morning Mix\"|\"Morning Mix\".*\"Road Trip\")");
        foreach (var name in new[] { "Road Trip", "Morning Mix" })
        {
            app.Home("My music");
            app.Do($"tap {name}");
            Assert.Contains("\"Follow\"", app.Do("tap button_header"));
        }

        mine = app.Home("My music");
        Assert.DoesNotContain("Road Trip", mine);
        Assert.DoesNotContain("Morning Mix", mine);
    }

    [Fact]
    public void AFollowedPlaylistAndAChosenChartAreKeptAfterARestart()
    {
        var data = Directory.CreateTempSubdirectory("music-restart").FullName;
        // The first device process starts on the given data folder, dismisses the prompt with
        // "Later", picks the Jazz genre, and follows "Road Trip". The final waits give the saves
        // time to finish before the process ends.
        app.RunDeviceProcess(data, "wait 5000", "tap Later", "tap iTunes charts", "wait 1000", "back", "tap Downloadable music", "wait 1000", "tap main_chart_refine_text", "tap Jazz 1", "back",
            "tap action_search", "submit Road", "tap button_toggle_playlists", "wait 1000", "tap Road Trip", "wait 1000", "tap button_header", "wait 2000");

        // The second process reuses the same data folder. Splitting its output at "> tap Hot
        // music" puts the My music screen in part 0 and the Downloadable music screen in part 1.
        var restarted = app.RunDeviceProcess(data, "tap My music", "tap Hot music", "tap Downloadable music", "wait 1000").Split("> tap Hot music");
        // The last part after "> tap My music" holds only that command's screen, not the startup
        // output before it.
        Assert.Matches("\"Road Trip\"[^\\[]*Night Drive", restarted[0].Split("> tap My music").Last());
        // [^=]* keeps both matches within one screen section, since each "== Activity" header
        // starts with '='.
        Assert.Matches("\"Jazz\"[^=]*\"Paper Boats\"", restarted[1]);
    }

    [Fact]
    public async Task AnUnknownChartIdFallsBackToTheFirstChart()
    {
        var data = await ChartData.Store.GetInstanceAsync();
        var active = data.ActiveJamendoSongChart.ChartId;
        // The call returns whether the active chart changed. An unknown id falls back to "all", so
        // the result is true unless "all" was already active.
        Assert.Equal(active != "all", await data.SetCurrentJamendoSongChart_Save("no-such-chart"));
        Assert.Equal("all", data.ActiveJamendoSongChart.ChartId);
        // Puts back the chart that was active before, for the other tests.
        await data.SetCurrentJamendoSongChart_Save(active);
    }
}
