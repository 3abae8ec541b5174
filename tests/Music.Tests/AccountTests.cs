/*
 * Drives the booted app through its Settings screen to test cloud sign-in, drive songs and library
 * sync, playlist sync to a second install, YouTube playlist import, the Wi-Fi switch, self-host
 * mode and token renewal. Settings is reached from the Hot music tab through the menu's Info
 * entry. The helpers wait on ContentRefresher.Instance.Syncing so that a check never runs in the
 * middle of a sync. One fixture app is shared by the whole collection and its tests never run in
 * parallel, so each test puts back what it changed (accounts, settings, playlists, store files) in
 * a finally block.
 */
using Music;
using Xunit;
using Phone = Android.StandIn.Device;

namespace Music.Tests;

[Collection(nameof(AppCollection))]
public class AccountTests(AppFixture app)
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so Baseline runs before every test, not
    /// once per class.
    /// </summary>
    private readonly AppFixture app = app.Baseline();

    /// <summary>
    /// The backend was started with --store under the same Root, so a file written here is what the
    /// backend serves; a file under drives/&lt;account&gt; turns up in that account's drive.
    /// </summary>
    private static string Store => Path.Combine(AppFixture.Root, "store");

    /// <summary>The fixture's Home, once no toast or snackbar is left (Back would close the screens under one).</summary>
    private string Home(string tab)
    {
        Phone.WaitUntil(() => !Phone.Overlays.Any(o => o is Android.Widget.Toast or Google.Android.Material.Snackbar.Snackbar));
        return app.Home(tab);
    }

    private string Settings()
    {
        // Going to Hot music first puts the main screen on top, so "menu" opens the menu that
        // holds Info; the screen returned is the one after tapping Info.
        Home("Hot music");
        app.Do("menu");
        return app.Do("tap Info");
    }

    /// <summary>Taps the row, then waits until the browser's round trip has signed in and the sync it starts has refreshed the drives.</summary>
    private void SignIn(string row, Func<AuthManager> manager)
    {
        // Waits out any sync left by an earlier test, so that the Syncing check below sees the
        // sync this sign-in starts.
        Assert.True(Phone.WaitUntil(() => !ContentRefresher.Instance.Syncing, 30000));
        Settings();
        app.Do($"tap {row}");
        // Both conditions are needed: waiting for the user alone could return before the sync
        // starts, and the next wait would then see Syncing false and return at once.
        Assert.True(Phone.WaitUntil(() => manager().Account?.User != null && ContentRefresher.Instance.Syncing, 20000));
        Assert.True(Phone.WaitUntil(() => !ContentRefresher.Instance.Syncing, 60000));
    }

    /// <summary>The screen once it shows the text (or after 20 s).</summary>
    private string Until(string text)
    {
        var screen = app.Do("screen");
        // 100 rounds of 200 ms give the 20 s of the summary; if the text never shows, the last
        // screen is returned and the caller's assertion fails on it.
        for (var i = 0; i < 100 && !screen.Contains(text); i++)
        {
            screen = app.Do("wait 200");
        }

        return screen;
    }

    /// <summary>Signs out from the row's dialog and returns the Settings screen once the row reads the text, leaving the main screen on top.</summary>
    private string SignOut(string row, string text)
    {
        Settings();
        app.Do($"tap {row}");
        app.Do("tap Sign out");
        var screen = Until(text);
        Home("Hot music");
        return screen;
    }

    /// <summary>
    /// Matches on the end of UniqueId, ignoring case, so a bare file name finds the song whatever
    /// the rest of its id holds.
    /// </summary>
    private static bool InLibrary(string file) => CollectionData.Store.Instance.SongsView.Any(s => s.UniqueId.EndsWith(file, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Each row gives the sign-in button id, the id of the label view, the account's folder, the
    /// drive name shown under a song, the song's title as the library lists it, and the label's
    /// text once signed out.
    /// </summary>
    [Theory]
    [InlineData("button_sign_in_onedrive", "one_drive_text_view", "alex", "OneDrive", "Harbor Lights", "Sign in with Microsoft")]
    [InlineData("button_sign_in_google", "google_drive_text_view", "alex", "Google Drive", "harbor-lights", "Sign in with Google")]
    [InlineData("button_sign_in_dropbox", "dropbox_text_view", "sam", "Dropbox", "summer-demo", "Sign in with Dropbox")]
    public async Task SigningInListsTheDrivesSongsWhichPlayANewFileShowsAfterRefreshAndSignOutRemovesThem(string row, string label, string account, string drive, string song, string signedOut)
    {
        // Picks the auth manager from the button id: "onedrive" gives Microsoft, "google" gives
        // Google, and anything else gives Dropbox.
        AuthManager Manager() => row.Contains("onedrive") ? MicrosoftAuthManager.Instance : row.Contains("google") ? GoogleAuthManager.Instance : DropboxAuthManager.Instance;
        // Only the folder is created here; the file is copied in after the first library check, so
        // it may only appear once the library is refreshed.
        var added = Path.Combine(Store, "drives", account, "copper-road.mp3");
        Directory.CreateDirectory(Path.GetDirectoryName(added)!);
        SignIn(row, Manager);
        string settings;
        try
        {
            Assert.Contains($"#{label} TextView \"{account}@example.com\"", Settings());

            Home("My music");
            var library = app.Do("tap My library");
            Assert.Contains($"#name TextView \"{song}\"", library);
            Assert.Contains($"#pubDate TextView \"{drive}\"", library);
            Assert.DoesNotContain("notes.txt", library);

            // A tap queues the song to play; the address the player opens is the drive file's content.
            app.Do($"tap {song}");
            // The last matching entry is taken because an earlier tap may already have queued the
            // same song.
            var track = Phone.Invoke(() => NowPlayingData.Store.Instance.PlayQueue.OfType<NowPlayingSongItem>().Last(t => t.Name == song));
            // Resolves the play address through the song's own provider, passing the item's
            // UriRetrieverKey.
            var uri = await ((StorageProvider)track.SongItemImpl.Provider).GetPlayUri(track.SongItemImpl.UriRetrieverKey, false, false);
            var bytes = await new HttpClient(new Xamarin.Android.Net.AndroidMessageHandler()).GetByteArrayAsync(uri.Result);
            // The downloaded bytes must equal one of the test data files for this account, which
            // shows the address serves that file's content.
            Assert.Contains(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data", "drives", account)), f => File.ReadAllBytes(f).SequenceEqual(bytes));

            // Overwrite is on so that a copy left behind by an earlier run does not throw.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "media", "copper-road.mp3"), added, true);
            Settings();
            app.Do("tap Sync your library");
            Assert.True(Phone.WaitUntil(() => ContentRefresher.Instance.Syncing));
            // The sync row reads "Syncing..." while a sync runs and goes back to "Sync your
            // library" once it ends.
            Assert.Contains("#sync_text_view TextView \"Syncing...\"", app.Do("screen"));
            // Waits for both the new song and the end of the sync, so the label check that follows
            // sees the final state.
            Assert.True(Phone.WaitUntil(() => InLibrary("copper-road.mp3") && !ContentRefresher.Instance.Syncing, 60000));
            Assert.Contains("#sync_text_view TextView \"Sync your library\"", app.Do("screen"));
        }
        finally
        {
            // The drive file is deleted and the account signed out even when an assertion failed,
            // so later tests start signed out; the screen is kept here and checked only after
            // cleanup.
            File.Delete(added);
            settings = SignOut(row, signedOut);
        }

        Assert.Contains($"#{label} TextView \"{signedOut}\"", settings);
        Assert.True(Phone.WaitUntil(() => !InLibrary("copper-road.mp3")));
        // Signing out must remove every drive song, not only the one added above.
        Assert.DoesNotContain(CollectionData.Store.Instance.SongsView, s => StorageProvider.IsDriveSong(s));
    }

    [Fact]
    public async Task SyncCarriesACustomPlaylistToAFreshInstallSignedInToTheSameAccount()
    {
        SignIn("button_sign_in_dropbox", () => DropboxAuthManager.Instance);
        var data = CollectionData.Store.Instance;
        // The playlist is added without saving; the next call adds the song and saves, and that
        // save starts the sync.
        var playlist = Phone.Invoke(() => data.AddPlaylist_NotSave("Road trip", PlaylistType.Custom));
        await Phone.Invoke(() => data.AddToPlaylist_Save_Notify(playlist, data.SongsView.Where(s => s.UniqueId.EndsWith("summer-demo.mp3")).ToArray(), false));
        try
        {
            // The save syncs on its own; the playlist is uploaded when nothing is left unsynced.
            Assert.True(Phone.WaitUntil(() => data.UnsyncedCustomPlaylistAddedSongs.Count == 0 && !ContentRefresher.Instance.Syncing, 30000));

            // A second process on its own data folder stands for a fresh install: it signs in with
            // Dropbox, waits 12 s, then opens My music, and the test expects the same account
            // there.
            var fresh = app.RunDeviceProcess(Path.Combine(AppFixture.Root, "fresh-device"), "wait 5000", "tap Sign in with Dropbox", "wait 12000", "tap My music");
            // Only the output after the last echo of "tap My music" is searched, so screens
            // printed earlier cannot match.
            var myMusic = fresh[fresh.LastIndexOf("> tap My music")..].Split('\n');
            var row = Array.FindIndex(myMusic, l => l.EndsWith("#list_name TextView \"Road trip\""));
            Assert.True(row > 0);
            // The song is expected three lines below the playlist's name in the printed tree: if
            // "Road trip" is at index 7, index 10 must hold "summer-demo".
            Assert.Contains("summer-demo", myMusic[row + 3]);
        }
        finally
        {
            // Cleanup removes the playlist, signs out and deletes the sync file this account left
            // in the backend store, so a later run does not receive the playlist.
            Phone.Run(() => data.Playlists.Remove(playlist));
            SignOut("button_sign_in_dropbox", "Sign in with Dropbox");
            File.Delete(Path.Combine(Store, "blobs", "sync", "dropbox-dbidsam.gz"));
        }
    }

    [Fact]
    public void ImportingYouTubePlaylistsSignsInToGoogleAndSubscribesToTheUsersPlaylists()
    {
        var data = YouTubePlaylistData.Store.Instance;
        // The import is judged finished when this tick count changes; the old value is put back
        // afterwards.
        var lastSync = data.LastYouTubePlaylistSyncTimeUtcTicks;
        Settings();
        app.Do("tap Sync your YouTube playlists");
        try
        {
            // The screen is passed as the failure message, so a timeout shows what the app was
            // displaying.
            Assert.True(Phone.WaitUntil(() => data.LastYouTubePlaylistSyncTimeUtcTicks != lastSync, 30000), app.Do("screen"));
            Assert.Equal(["PL503"], data.AllMyYouTubePlaylistIds);
            Assert.Contains("#list_name TextView \"Alex's Favourites\"", Home("My music"));
        }
        finally
        {
            // Unsubscribes from whatever ids were imported (none if the list is null), without
            // saving or syncing.
            Phone.Run(() => data.Unsubscribe_NoSaveNoSync(new OrdinalIgnoreCaseStringSet(data.AllMyYouTubePlaylistIds ?? [])));
            data.LastYouTubePlaylistSyncTimeUtcTicks = lastSync;
            // The import signed in to Google, so that account is signed out again.
            SignOut("button_sign_in_google", "Sign in with Google");
        }
    }

    [Fact]
    public void TheWiFiOnlySwitchIsStoredOnLeavingSettingsAndShownOnReturn()
    {
        Settings();
        app.Do("tap only_download_using_wifi_switch");
        // The value is checked right after Back, because the switch is stored when Settings is
        // left.
        app.Do("back");
        try
        {
            Assert.True(AppSettingsData.Store.Instance.OnlyDownloadSongsOverWiFi);
            Assert.Contains("#only_download_using_wifi_switch SwitchCompat \"Download only on Wi-Fi\" [checked]", Settings());
            app.Do("tap only_download_using_wifi_switch");
            app.Do("back");
            Assert.False(AppSettingsData.Store.Instance.OnlyDownloadSongsOverWiFi);
        }
        finally
        {
            // Turns the setting off even if an assertion failed between the two taps.
            AppSettingsData.Store.Instance.OnlyDownloadSongsOverWiFi = false;
        }
    }

    [Fact]
    public void TwelveTapsOnTheVersionTurnSelfHostOnAndTheLogDialogTurnsItOff()
    {
        Settings();
        try
        {
            // Runs 11 taps (i goes from 1 to 11), none of which may show Debug; the 12th tap below
            // turns on Debug and Root together.
            for (var i = 1; i < 12; i++)
            {
                Assert.DoesNotContain("Debug", app.Do("tap version_name"));
            }

            app.Do("tap version_name");
            Assert.Equal(SelfhostMode.Debug | SelfhostMode.Root, AppSettingsData.Store.Instance.SelfhostMode);
            Assert.Contains(") Debug, Root\"", Until("Debug, Root"));

            // Tapping again once Debug is on opens the log dialog, whose Disable button sets the
            // mode back to Off.
            app.Do("tap version_name");
            app.Do("tap Disable");
            Assert.Equal(SelfhostMode.Off, AppSettingsData.Store.Instance.SelfhostMode);
        }
        finally
        {
            AppSettingsData.Store.Instance.SelfhostMode = SelfhostMode.Off;
        }
    }

    [Fact]
    public async Task AnExpiredTokenIsRenewedWithTheRefreshTokenAndARejectedOneSignsTheAccountOut()
    {
        var settings = AppSettingsData.Store.Instance;
        // Starts with the stale token "at.old" and the refresh token "rt.alex"; the first call is
        // expected to return "at.alex", a token renewed through the refresh token.
        settings.MicrosoftAccount = new SignedInAccount { User = new MicrosoftUser { id = "alex" }, AccessToken = "at.old", RefreshToken = "rt.alex" };
        try
        {
            Assert.Equal("at.alex", (await MicrosoftAuthManager.Instance.GetAccessToken(false)).Result);

            // An expiry an hour away makes "at.nobody" count as valid, so the refresh uses it as
            // it is; it is rejected and the account is signed out.
            settings.MicrosoftAccount.AccessToken = "at.nobody";
            settings.MicrosoftAccount.AccessTokenExpirationTimeUtcTicks = DateTimeOffset.UtcNow.AddHours(1).UtcTicks;
            await StorageProvider.RefreshCloudProgramatically();
            Assert.Null(settings.MicrosoftAccount);
        }
        finally
        {
            settings.MicrosoftAccount = null;
        }
    }

    [Fact]
    public void ARedirectWhoseStateIsNotThePendingSignInIsIgnored()
    {
        // Sends a redirect with a code but a state that no pending sign-in holds; the 3 s wait
        // must run out with no Google account, and Home then closes whatever the redirect opened.
        Phone.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("info.bralabex.20863:/auth?code=code.alex&state=GoogleAuthManager-0123")));
        Assert.False(Phone.WaitUntil(() => GoogleAuthManager.Instance.Account != null, 3000));
        Home("Hot music");
    }
}
