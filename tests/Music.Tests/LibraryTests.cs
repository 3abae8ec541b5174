/*
 * Drives the shared booted app through the same text commands the device console reads and checks
 * the printed screen as plain text. Each test starts from the fixture's Baseline, builds its state
 * through helpers such as Find, NewPlaylist and AddTo, and removes the songs and playlists it
 * added, because every test in the collection shares one app and its stored library. Tests that
 * need a fresh player or a restart run the start as separate processes on their own data folders
 * and cut each command's screen out of the output with After.
 */
using System.Text.RegularExpressions;
using Xunit;
using Phone = Android.StandIn.Device;

namespace Music.Tests;

[Collection(nameof(AppCollection))]
public class LibraryTests(AppFixture app)
{
    private readonly AppFixture app = app.Baseline();

    [Fact]
    public void AddedSongShowsUnderMyLibrarySongsArtistsAlbumsAndTheRefineFilter()
    {
        // The count is read before adding so the test holds whatever other tests left in the
        // library.
        var count = LibraryCount(this.Home("My music"));
        this.Find("Paper Boats");
        Assert.Contains("message \"Added to library\"", this.Do(Row("itemActionLibraryAdd", "Paper Boats")));

        Assert.Equal(count + 1, LibraryCount(this.Home("My music")));
        Assert.Contains("#name TextView \"Paper Boats\"", this.Do("tap layout_my_library"));
        Assert.Contains("#list_name TextView \"Mira Solace\"", this.Do("tap Artists"));
        Assert.Contains("#list_name TextView \"Unknown album\"", this.Do("tap Albums"));
        this.Do("tap Songs");
        // The refine filter is set to Online music, then YouTube, then back to All, so later tests
        // are not left with a narrowed list.
        this.Do("tap refineView");
        Assert.DoesNotContain("Paper Boats", this.Do("tap Online music"));
        this.Do("tap refineView");
        Assert.Contains("\"Paper Boats\"", this.Do("tap YouTube"));
        this.Do("tap refineView");
        this.Do("tap All");
        this.DeleteFromLibrary("Paper Boats");
    }

    [Fact]
    public void PlaylistIsCreatedFromAddToRenamedAndDeletedWithUndo()
    {
        this.NewPlaylist("Blue Hour", "Evening list");
        Assert.Contains("#textview_song_count TextView \"1 songs\"", this.Do("screen"));

        this.Home("My music");
        this.Do(Row("button_more", "Evening list"));
        this.Do("tap Rename");
        this.Do("type edittext_playlist_name Late list");
        var screen = this.Do("tap button_save_playlist");
        Assert.Contains("#list_name TextView \"Late list\"", screen);
        Assert.DoesNotContain("Evening list", screen);

        this.Do(Row("button_more", "Late list"));
        this.Do("tap Delete");
        screen = this.Snackbar();
        Assert.DoesNotContain("Late list", screen);
        // The number is matched with \d+ because the snackbar also counts removals that other
        // tests left pending.
        Assert.Matches("#snackbar_text TextView \"\\d+ removed\"\n  Button \"Undo\"", screen);
        Assert.Contains("#list_name TextView \"Late list\"", this.Do("tap Undo"));

        // Chosen together with Favorites, which may not be deleted, only the other playlist goes.
        Phone.Run(() => _ = CollectionData.Store.Instance.FavoritesPlaylistItem);
        // A long press starts a selection on Favorites and the next tap adds Late list to it, so
        // delete_menu acts on both rows.
        this.Do("long Favorites");
        this.Do("tap Late list");
        screen = this.Do("tap delete_menu");
        Assert.DoesNotContain("Late list", screen);
        Assert.Contains("#list_name TextView \"Favorites\"", screen);
        // Waiting for the snackbar to leave lets the deletion be saved before the library is
        // cleaned.
        Assert.True(Phone.WaitUntil(() => !Phone.Overlays.OfType<Google.Android.Material.Snackbar.Snackbar>().Any()));
        this.DeleteFromLibrary("Blue Hour");
    }

    [Fact]
    public void RepeatedPlaylistNameShowsItsMessageAndChangesNothing()
    {
        this.NewPlaylist("Pulse Engine", "Dup list");
        this.Find("Night Drive");
        this.Do(Row("button_more", "Night Drive"));
        this.Do("tap Add to");
        this.Do("tap New playlist");
        // The name differs from "Dup list" only in case, so the refusal shows the names are
        // compared without case.
        this.Do("type edittext_playlist_name dup LIST");
        var screen = this.Do("tap button_save_playlist");
        Assert.Contains("TextView \"You already have a playlist with this name. Please enter a new name.\"", screen);
        // The dialog stays open, so its save button is still on screen.
        Assert.Contains("#button_save_playlist Button \"New playlist\"", screen);

        screen = this.Home("My music");
        // Exactly one row matches "dup list" ignoring case, so no second playlist was made.
        Assert.Single(Regex.Matches(screen, "(?i)\"dup list\""));
        Assert.Contains("#list_name TextView \"Dup list\"\n        #list_description TextView \"My playlist\"\n        #list_song_count TextView \"1 songs\"", screen);
        this.DeletePlaylist("Dup list");
        this.DeleteFromLibrary("Pulse Engine");
    }

    [Fact]
    public void NewPlaylistIsRefusedForANameHeldByAPlayedPlaylist()
    {
        var store = CollectionData.Store.Instance;
        var (held, again, listed) = Phone.Invoke(() =>
        {
            // Run on the device thread through the store directly; a second AddPlaylist_NotSave
            // with a taken name is expected to return null.
            var held = store.AddPlaylist_NotSave("Played list", PlaylistType.Custom);
            held.IsRecentlyPlayed = true;
            var again = store.AddPlaylist_NotSave("Played list", PlaylistType.Custom);
            // Taken off recently played, it stays among all playlists.
            store.UnregisterRecentlyPlayedPlaylist_Save_Undo(held);
            return (held, again, store.AllPlaylistsView.Contains(held));
        });
        var kept = Phone.Invoke(() => store.Playlists.Where(k => k.Name == "Played list").ToList());
        // The playlist was never saved, so removing it from Playlists is enough cleanup.
        Phone.Run(() => store.Playlists.Remove(held));

        Assert.Null(again);
        Assert.Same(held, Assert.Single(kept));
        Assert.True(listed);
    }

    [Fact]
    public void SongsGoIntoAPlaylistFromAddToAndAddSongsAndAreReorderedRemovedAndRestored()
    {
        this.Find("City Rain");
        this.Do(Row("itemActionLibraryAdd", "City Rain"));
        this.NewPlaylist("Night Drive", "Drive list");
        this.AddTo("Copper Road", "Drive list");

        this.Do("tap Add songs");
        // The action mode title shows how many songs are selected.
        Assert.Contains("action mode \"1\"", this.Do("tap City Rain"));
        this.Do("tap menu_add_to");
        Phone.WaitUntil(() => Phone.CurrentActivity is Music.D.ActivityPlaylistDetail);
        var screen = this.Do("screen");
        Assert.Contains("#textview_song_count TextView \"3 songs\"", screen);
        // The song added last comes first: City Rain, then Copper Road, then Night Drive.
        AssertOrder(screen, "City Rain", "Copper Road", "Night Drive");

        // Handle 1 belongs to City Rain, the top row; dropped on Night Drive it lands at the end.
        AssertOrder(this.Do("drag button_drag_handle 1 to Night Drive"), "Copper Road", "Night Drive", "City Rain");
        this.Do(Row("button_more", "Night Drive"));
        this.Do("tap Remove");
        screen = this.Snackbar();
        Assert.Contains("#textview_song_count TextView \"2 songs\"", screen);
        AssertOrder(screen, "Copper Road", "City Rain", "#snackbar_text");
        // Undo puts Night Drive back in its place between the other two.
        screen = this.Do("tap Undo");
        Assert.Contains("#textview_song_count TextView \"3 songs\"", screen);
        AssertOrder(screen, "Copper Road", "Night Drive", "City Rain");

        this.DeletePlaylist("Drive list");
        this.DeleteFromLibrary("City Rain", "Night Drive", "Copper Road");
    }

    /// <summary>Played in a program of its own, so that the shared app's player stays untouched.</summary>
    [Fact]
    public void PlaylistPlaysAndShufflesFromMyMusicAndSongsGoNextOrLastInTheQueue()
    {
        // Its own data folder gives a fresh install, so after the first wait "tap Later" declines
        // the sign-in offer.
        var output = Plain(app.RunDeviceProcess(
            Path.Combine(AppFixture.Root, "play"),
            "wait 3000",
            "tap Later",
            "submit Morning Light",
            "tap YouTube",
            "tap itemActionLibraryAdd 1",
            "submit City Rain",
            "tap itemActionLibraryAdd 1",
            "submit Paper Boats",
            "tap itemActionLibraryAdd 1",
            "submit Pulse Engine",
            "tap itemActionLibraryAdd 1",
            "back",
            "tap My music",
            "tap layout_my_library",
            "tap itemActionAddTo 2",
            "tap New playlist",
            "type edittext_playlist_name Rain list",
            "tap button_save_playlist",
            "back",
            "tap itemActionAddTo 1",
            "tap Rain list",
            "wait 500",
            "back",
            "back",
            "tap button_item_play 2",
            "wait 2000",
            "tap Later",
            "tap button_more 1",
            "tap Shuffle play",
            "back",
            "tap layout_my_library",
            "tap itemActionAddTo 3",
            "tap Play last",
            "tap itemActionAddTo 4",
            "tap Play next",
            "back",
            "tap button_play_music_library"));

        var screen = After(output, "tap button_item_play 2");
        Assert.Contains("== ActivityPlaylistDetail \"Rain list\"", screen);
        Assert.Equal(new[] { "City Rain", "Morning Light" }, Queue(screen));
        Assert.Contains("#nowPlayingTitle TextView \"City Rain\"", screen);
        // Shuffle order is random, so the queue is compared after sorting.
        Assert.Equal(new[] { "City Rain", "Morning Light" }, Queue(After(output, "tap Shuffle play")).Order());
        Assert.Equal("Paper Boats", Queue(After(output, "tap Play last")).Last());
        screen = After(output, "tap Play next");
        var queue = Queue(screen).ToList();
        // The queue entry right after the now-playing title must be the song sent to play next.
        Assert.Equal("Pulse Engine", queue[queue.IndexOf(Regex.Match(screen, "#nowPlayingTitle TextView \"([^\"]*)\"").Groups[1].Value) + 1]);
        // Playing the library queues all four songs, in an order the test sorts away.
        Assert.Equal(new[] { "City Rain", "Morning Light", "Paper Boats", "Pulse Engine" }, Queue(After(output, "tap button_play_music_library")).Order());
    }

    [Fact]
    public void LibraryAndPlaylistsSurviveARestart()
    {
        // Both runs share this folder, so the second process starts on what the first one stored.
        var dataDir = Path.Combine(AppFixture.Root, "restart");
        app.RunDeviceProcess(
            dataDir,
            "wait 3000",
            "tap Later",
            "submit Paper Boats",
            "tap button_more 1",
            "tap Add to",
            "tap New playlist",
            "type edittext_playlist_name Kept list",
            "tap button_save_playlist",
            "submit Morning Static",
            "tap button_more 1",
            "tap Add to",
            "tap Kept list",
            "wait 500",
            "drag button_drag_handle 1 to Paper Boats",
            "wait 2000");

        var output = Plain(app.RunDeviceProcess(dataDir, "tap My music", "tap layout_my_library", "tap Artists", "back", "tap Kept list"));
        // LastIndexOf takes the last printed detail screen, the one after "tap Kept list".
        var detail = output[output.LastIndexOf("== ActivityPlaylistDetail \"Kept list\"")..];
        // The slice runs from the echo of "tap Artists" to the echo of the last "back", so it
        // holds only the artists screen.
        var artists = output[output.LastIndexOf("> tap Artists")..output.LastIndexOf("> back")];
        Assert.Contains("\"Mira Solace\"", artists);
        Assert.Contains("\"Kilowatt Kids\"", artists);
        // Adding the two songs to a playlist is expected to count them in My library too.
        Assert.Equal(2, LibraryCount(output));
        Assert.Contains("#textview_song_count TextView \"2 songs\"", detail);
        AssertOrder(detail, "Paper Boats", "Morning Static");
    }

    /// <summary>
    /// Every screen is passed through Plain so that assertions see text without directional isolate
    /// marks.
    /// </summary>
    private string Do(string command) => Plain(app.Do(command));

    private string Home(string tab) => Plain(app.Home(tab));

    /// <summary>Runs the command, then looks again until the screen shows the text (what comes of it may take a moment).</summary>
    private string Until(string command, string text)
    {
        var screen = this.Do(command);
        // At most 50 waits of 200 ms, about ten seconds, before the last screen is returned
        // whether or not it holds the text.
        for (var i = 0; i < 50 && !screen.Contains(text); i++)
        {
            screen = this.Do("wait 200");
        }

        return screen;
    }

    /// <summary>Searches for the song and shows the YouTube results.</summary>
    private void Find(string song)
    {
        // Returns to the main screen on Hot music before each search so a search starts from the
        // same place.
        app.Home("Hot music");
        this.Until($"submit {song}", $"== ActivitySearch \"{song}\"");
        Assert.Contains($"#name TextView \"{song}\"", this.Until("tap YouTube", $"#name TextView \"{song}\""));
    }

    /// <summary>Puts the song found online into a new playlist through its "Add to" action, which opens the playlist.</summary>
    private void NewPlaylist(string song, string name)
    {
        this.Find(song);
        this.Do(Row("button_more", song));
        this.Do("tap Add to");
        this.Do("tap New playlist");
        this.Do($"type edittext_playlist_name {name}");
        Assert.Contains($"== ActivityPlaylistDetail \"{name}\"", this.Until("tap button_save_playlist", $"== ActivityPlaylistDetail \"{name}\""));
    }

    /// <summary>Adds the song found online to the playlist through its "Add to" dialog.</summary>
    private void AddTo(string song, string playlist)
    {
        this.Find(song);
        this.Do(Row("button_more", song));
        this.Do("tap Add to");
        this.Do($"tap {playlist}");
        // Waits on the store rather than on the screen, so the song is in the playlist before the
        // next step reads it.
        Phone.WaitUntil(() => CollectionData.Store.Instance.Playlists.Any(p => p.Name == playlist && p.Songs.Any(k => k.Name == song)));
    }

    /// <summary>Deletes the playlist from its row on My music and lets the undo snackbar time out, which saves the deletion.</summary>
    private void DeletePlaylist(string name)
    {
        this.Home("My music");
        this.Do(Row("button_more", name));
        this.Do("tap Delete");
        this.Snackbar();
        // The undo bar timing out saves the deletion, so the playlist is gone for later tests.
        Assert.True(Phone.WaitUntil(() => !Phone.Overlays.OfType<Google.Android.Material.Snackbar.Snackbar>().Any()));
    }

    /// <summary>
    /// The screen once the undo snackbar shows, after the burst of removals it gathers (its count takes in removals other
    /// tests of the process left pending).
    /// </summary>
    private string Snackbar()
    {
        Phone.WaitUntil(() => Phone.Overlays.OfType<Google.Android.Material.Snackbar.Snackbar>().Any());
        return this.Do("screen");
    }

    private void DeleteFromLibrary(params string[] songs)
    {
        // Removes every library song with one of the names on the device thread, without an undo
        // bar, then gives the screen a short wait.
        Phone.Run(() => CollectionData.Store.Instance.DeleteFromCollection_Save(k => songs.Contains(k.Name), DeleteIfStorageProviderOption.DoNotDelete, SaveOption.DoNotCreateUndo));
        app.Do("wait 300");
    }

    /// <summary>"tap id n" for the view of that id in the row showing the text, on the current screen.</summary>
    private string Row(string id, string text)
    {
        var screen = this.Do("screen");
        // Counts the views of that id printed before the first quoted text and adds one; for rows
        // that print the name before the id, rows "A" then "B" give one match before "B" and so
        // "tap button_more 2". If the text is not on screen, IndexOf gives -1 and the range
        // throws.
        return $"tap {id} {Regex.Matches(screen[..screen.IndexOf($"\"{text}\"")], $"#{id} ").Count + 1}";
    }

    /// <summary>The screen printed after the command in the output of the start.</summary>
    private static string After(string output, string command)
    {
        // The first echo of the command is used, so a command repeated in the run always points at
        // its first screen.
        var start = output.IndexOf($"> {command}\n");
        Assert.True(start >= 0, command);
        // The screen ends at the next echoed command, or at the end of the output for the last
        // command.
        var end = output.IndexOf("\n> ", start + 1);
        return output[start..(end < 0 ? output.Length : end)];
    }

    /// <summary>
    /// Removes U+2068 and U+2069, the Unicode first-strong and pop directional isolates that wrap
    /// some printed text.
    /// </summary>
    private static string Plain(string screen) => screen.Replace("\u2068", string.Empty).Replace("\u2069", string.Empty);

    /// <summary>
    /// Takes the last "My library (n)" on the screen or output; with none, Last throws.
    /// </summary>
    private static int LibraryCount(string screen) => int.Parse(Regex.Matches(screen, @"My library \((\d+)\)").Last().Groups[1].Value);

    /// <summary>
    /// Reads song names in printed order between the queue frame and the track frame, which must
    /// come in that order.
    /// </summary>
    private static string[] Queue(string screen) =>
        Regex.Matches(screen[screen.IndexOf("#nowPlayingQueueFrameLayout")..screen.IndexOf("#nowPlayingTrackFrameLayout")], "#name TextView \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();

    private static void AssertOrder(string screen, params string[] texts)
    {
        // Texts starting with '#' are looked up as written, others as a name row; each position is
        // its first occurrence.
        var positions = texts.Select(t => screen.IndexOf(t.StartsWith('#') ? t : $"#name TextView \"{t}\"")).ToArray();
        Assert.DoesNotContain(-1, positions);
        // Positions must rise in the order given, so the texts appear on screen in that order.
        Assert.Equal(positions.Order(), positions);
    }
}
