/*
 * Drives the app through text commands to check search: suggestions while typing, results in each
 * online tab, adding a result to the library, the key prompt, empty and offline queries,
 * reachability, and choosing the suggestion source. Each test starts from the fixture's baseline,
 * and Wait polls the screen because results come over the network. The constructor saves the
 * search and key counters and Dispose writes them back, so no test leaves the key prompt's state
 * changed for the next one.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using AndroidX.AppCompat.Widget;
using Music.D;
using Xunit;
using Phone = Android.StandIn.Device;

namespace Music.Tests;

[Collection(nameof(AppCollection))]
public class SearchTests : IDisposable
{
    /// <summary>
    /// The first entry of the youTubeKeys array in data/accounts.json, read once and shared by
    /// every test in the class.
    /// </summary>
    static readonly string ValidKey = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "accounts.json"))).RootElement.GetProperty("youTubeKeys")[0].GetString()!;

    readonly AppFixture app;
    readonly AppSettingsData settings = AppSettingsData.Store.Instance;
    /// <summary>
    /// Holds SearchCount, UserYouTubeKey, IsUserYouTubeKeyValid and UserYouTubeKeyAttemptCount, in
    /// that order, as they were before the test.
    /// </summary>
    readonly (int, string?, bool, int) saved;

    public SearchTests(AppFixture app)
    {
        this.app = app.Baseline();
        this.saved = (settings.SearchCount, settings.UserYouTubeKey, settings.IsUserYouTubeKeyValid, settings.UserYouTubeKeyAttemptCount);
    }

    /// <summary>Searches of these tests leave the key prompt's counters as they were.</summary>
    public void Dispose() => (settings.SearchCount, settings.UserYouTubeKey, settings.IsUserYouTubeKeyValid, settings.UserYouTubeKeyAttemptCount) = saved;

    /// <summary>
    /// Returns, in screen order, the quoted text of each TextView whose id is #name or #list_name;
    /// a row such as #list_name TextView "Copper Road" yields "Copper Road".
    /// </summary>
    static string[] Names(string screen) => Regex.Matches(screen, "#(?:list_)?name TextView \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();

    /// <summary>Runs the command, then reads the screen again until it shows the text (answers come over the network).</summary>
    string Wait(string command, string text)
    {
        var screen = app.Do(command);
        // Tries at most 50 times, 100 ms apart, so about 5 seconds. If the text never shows, the
        // last screen is returned and the caller's asserts fail.
        for (var i = 0; i < 50 && !screen.Contains(text); i++)
        {
            Thread.Sleep(100);
            screen = app.Do("screen");
        }

        return screen;
    }

    [Fact]
    public void TypingSuggestsFromHistoryLibraryAndOnline()
    {
        app.Home("Hot music");
        Wait("submit drive", "Night Drive");
        app.Do("tap itemActionLibraryAdd 1");
        // Waits until the "Added to library" message is gone, so that it does not cover the home
        // screen.
        Phone.WaitUntil(() => Phone.Overlays.Count == 0, 5000);
        app.Home("Hot music");

        const string library = "#text_title TextView \"Night Drive\"\n    #text_artist_album TextView \"";
        const string online = "#text_title TextView \"The Drifting Pines\"\n    #image_icon_state";
        // The library row shows first. The online row only shows once the network answer arrives,
        // so it gets a second wait.
        Wait("type action_search dri", library);
        var screen = Wait("screen", online);
        // The top suggestion is "drive", the query submitted earlier, so history is listed before
        // the library and online rows.
        Assert.Equal("drive", Regex.Match(screen, "#text_title TextView \"([^\"]*)\"").Groups[1].Value);
        Assert.Contains(online, screen);
        Assert.Matches("#text_title TextView \"Night Drive\"\n    #text_artist_album TextView \"[^\"]*The Drifting Pines", screen);
        // Removes the song again, so later tests in the collection see the library as it was.
        CollectionData.Store.Instance.DeleteFromCollection_Save(s => s.Name == "Night Drive", DeleteIfStorageProviderOption.DoNotDelete, SaveOption.DoNotCreateUndo);
        app.Do("back");
    }

    [Fact]
    public void TwoQueriesListTheCatalogsOwnResultsInEachOnlineTab()
    {
        foreach (var (query, songs, playlist) in new[] { ("morning", new[] { "Morning Light", "Morning Static" }, "Morning Mix"), ("road", ["Copper Road"], "Road Trip") })
        {
            app.Home("Hot music");
            var screen = Wait($"submit {query}", songs[0]);
            // A submitted query opens with the YouTube tab selected.
            Assert.Contains("\"YouTube\" [selected] | \"Online music\" | \"Offline music\" | \"My library\" | \"Podcasts\"", screen);
            Assert.Equal(songs, Names(screen));
            // The playlist toggle swaps the song list for the catalog's single playlist. Switching
            // tabs brings the songs back.
            Assert.Equal([playlist], Names(Wait("tap button_toggle_playlists", playlist)));
            Assert.Equal(songs, Names(Wait("tap Online music", songs[0])));
            Assert.Equal([playlist], Names(Wait("tap button_toggle_playlists", playlist)));
            Assert.Equal(songs, Names(Wait("tap Offline music", songs[0])));
        }
    }

    [Fact]
    public void AResultIsAddedToTheLibraryFromItsItemAction()
    {
        app.Home("Hot music");
        Wait("submit city rain", "City Rain");
        Assert.Contains("message \"Added to library\"", app.Do("tap itemActionLibraryAdd 1"));
        Assert.Equal(["City Rain"], Names(Wait("tap My library", "City Rain")));
        CollectionData.Store.Instance.DeleteFromCollection_Save(s => s.Name == "City Rain", DeleteIfStorageProviderOption.DoNotDelete, SaveOption.DoNotCreateUndo);
        Phone.WaitUntil(() => Phone.Overlays.Count == 0, 5000);
    }

    [Fact]
    public void TheKeyPromptAfterTheEleventhSearchRefusesAnInvalidKeyStopsAfterThreeFailuresAndTakesTheValidOne()
    {
        (settings.SearchCount, settings.UserYouTubeKey, settings.IsUserYouTubeKeyValid, settings.UserYouTubeKeyAttemptCount) = (10, null, false, 2);
        app.Home("Hot music");
        Wait("submit copper", "YouTube only allows limited streaming");
        app.Do("tap Ok");
        // Replaces the key's last character with '#', so the key is refused.
        app.Do($"type edittext_key {ValidKey[..^1]}#");
        Assert.Contains("Invalid key!", Wait("tap Save", "Invalid key!"));
        Assert.Equal(3, settings.UserYouTubeKeyAttemptCount);
        // After the third failure, the prompt no longer allows itself to open again.
        Assert.False(DialogKeyFragment.AllowDialog);

        app.Do("tap Ok");
        Assert.Contains("Success! Enjoy unlimited streaming.", Wait($"type edittext_key {ValidKey}", "Success!"));
        Assert.True(settings.IsUserYouTubeKeyValid);
    }

    [Fact]
    public void AnEmptyQueryDoesNothing()
    {
        app.Home("Hot music");
        app.Do("type action_search x");
        // Takes the SearchView from the options menu item whose action view is one.
        var search = (SearchView)Phone.OptionsMenu!.Items.First(i => i.ActionView is SearchView).ActionView!;
        // Submits a query of only spaces. The app must stay on MainActivity without starting
        // another activity.
        Phone.Do(() => search.SetQuery("   ", true));
        Assert.Contains("== MainActivity", app.Do("screen"));
        Assert.Single(Phone.Activities);
    }

    [Fact]
    public async Task WithTheBackendStoppedASearchShowsTheNoConnectivityMessage()
    {
        app.Home("Hot music");
        // With ANDROID_NETWORK cleared, the device reports no network.
        Environment.SetEnvironmentVariable("ANDROID_NETWORK", null);
        try
        {
            // The phone has been offline a while: the app's last check found no network.
            Assert.Equal(ConnectivityState.Offline, await ConnectivityHelper.Instance.GetConnectivityState(true));
            var screen = Wait("submit morning", "#message");
            Assert.Contains("[2] TextView \"We can't connect to the service right now.", screen);
            Assert.Contains("#message TextView \"We can't connect to the service right now.", screen);
        }
        finally
        {
            // Restores the fixture's network and checks again, so later tests see the app online.
            Environment.SetEnvironmentVariable("ANDROID_NETWORK", app.Network);
            await ConnectivityHelper.Instance.GetConnectivityState(true);
        }
    }

    [Fact]
    public async Task ReachabilityIsCheckedOverTheDevicesNetwork()
    {
        Assert.True(await ConnectivityHelper.Instance.CheckIfReachable_Blocking("https://suggestqueries.google.com/complete/search?q=road"));
    }

    [Fact]
    public async Task TheConfigSelectsTheOnlineSuggestionSource()
    {
        var config = settings.AppConfig;
        var name = config.AutoCompleteProvider;
        try
        {
            // The provider name is accepted in lowercase.
            config.AutoCompleteProvider = "googleautocompleteprovider";
            var google = OnlineAutoCompleteProvider.CreateOnlineAutoCompleteProvider_Nullable()!;
            var answer = new TaskCompletionSource<ICollection<string>>();
            // TrySetResult keeps a second SuggestionsReady event from throwing.
            google.SuggestionsReady += (s, e) => answer.TrySetResult(e.suggestions);
            google.FireRequest("copper");
            // WaitAsync throws after 5 seconds if no suggestions arrive.
            Assert.Equal(["Copper Road"], await answer.Task.WaitAsync(TimeSpan.FromSeconds(5)));

            config.AutoCompleteProvider = "BingAutoCompleteProvider";
            // An unsupported provider name yields no provider at all.
            Assert.Null(OnlineAutoCompleteProvider.CreateOnlineAutoCompleteProvider_Nullable());
        }
        finally
        {
            // Puts the configured provider back even when an assert fails.
            config.AutoCompleteProvider = name;
        }
    }
}
