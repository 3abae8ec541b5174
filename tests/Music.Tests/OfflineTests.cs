/*
 * Tests of offline music: downloading, removing and playing Jamendo songs, a playlist's download
 * switch, the Wi-Fi-only setting, which sources offer downloads, progress reporting, and songs
 * placed in the device's music folder. Most tests drive the in-process app and read download state
 * from DownloadData on the device thread. Tests that need a fresh start run a separate device
 * process on a data folder of their own. Each test undoes the downloads, playlists and settings it
 * changed in a finally block.
 */
using System.Buffers.Binary;
using System.Text;
using Plugin.MediaManager.Abstractions.Enums;
using Xunit;
using Phone = Android.StandIn.Device;

namespace Music.Tests;

[Collection(nameof(AppCollection))]
public class OfflineTests(AppFixture app)
{
    /// <summary>
    /// Like the other fixtures, member bodies use this field, which holds the result of Baseline().
    /// </summary>
    readonly AppFixture app = app.Baseline();

    /// <summary>
    /// Creating the folder at class load means PutSong can write into it without a check.
    /// </summary>
    static readonly string MusicDir = Directory.CreateDirectory(Path.Combine(AppFixture.Root, "music")).FullName;

    /// <summary>
    /// Maps song ids such as "jamendo.com:103" to the uri of the downloaded file.
    /// </summary>
    static OrdinalIgnoreCaseDictionary<string> Downloaded => DownloadData.Store.Instance.DownloadedItems;

    /// <summary>Searches and shows the "Offline music" (Jamendo) results.</summary>
    string SearchOffline(string query)
    {
        app.Home("Hot music");
        app.Do("tap action_search");
        app.Do($"submit {query}");
        return app.Do("tap Offline music");
    }

    /// <summary>An audio file in the device's music folder with ID3v2.3 title, artist, album and a 3 s length.</summary>
    static string PutSong(string name, string title, string artist, string album)
    {
        // Each frame has a 4-character id and a 4-byte size, written big-endian on a little-endian
        // host by ReverseEndianness, then 2 flag bytes and the value. The value starts with a
        // one-byte text encoding marker.
        var tag = new MemoryStream();
        foreach (var (id, text) in new[] { ("TIT2", title), ("TPE1", artist), ("TALB", album), ("TLEN", "3000") })
        {
            var value = Encoding.UTF8.GetBytes("\u0003" + text);
            tag.Write(Encoding.ASCII.GetBytes(id));
            tag.Write(BitConverter.GetBytes(BinaryPrimitives.ReverseEndianness(value.Length)));
            tag.Write(new byte[2]);
            tag.Write(value);
        }

        var size = (int)tag.Length;
        var path = Path.Combine(MusicDir, name);
        // The header is "ID3", version 3.0, no flags, then the size as four 7-bit bytes. For
        // example, a size of 300 is written as 0, 0, 2, 44, since 2 × 128 + 44 = 300. The tag is
        // followed by 400 zero bytes.
        File.WriteAllBytes(path, [.. "ID3"u8, 3, 0, 0, (byte)(size >> 21), (byte)(size >> 14 & 127), (byte)(size >> 7 & 127), (byte)(size & 127), .. tag.ToArray(), .. new byte[400]]);
        return path;
    }

    /// <summary>
    /// Removes the Unicode bidi isolate marks that wrap numbers and names in the dump.
    /// </summary>
    static string Plain(string screen) => screen.Replace("\u2068", string.Empty).Replace("\u2069", string.Empty);

    [Fact]
    public void ASongDownloadsPlaysFromItsFileWithTheBackendStoppedAndIsRemovedAgain()
    {
        const string copperRoad = "jamendo.com:103";
        SearchOffline("copper");
        Assert.Contains("Downloading...", app.Do("tap itemActionDownload"));
        // The download finishes asynchronously, so the test waits for the id to appear among the
        // downloaded items.
        Assert.True(Phone.WaitUntil(() => Downloaded.ContainsKey(copperRoad)));
        var uri = Phone.Invoke(() => Downloaded[copperRoad]);
        // The file lies under the fixture's device folder.
        Assert.StartsWith(Path.Combine(AppFixture.Root, "device"), new Uri(uri).LocalPath);
        Assert.True(File.Exists(new Uri(uri).LocalPath));
        Assert.Contains("Remove download", app.Do("tap button_more"));

        var statuses = new List<MediaPlayerStatus>();
        var nowPlaying = NowPlayingData.Store.Instance;
        EventHandler record = (s, e) => statuses.Add(nowPlaying.Status);
        var network = Environment.GetEnvironmentVariable("ANDROID_NETWORK");
        // Points the network at loopback port 9 for the playback part. The Url check then confirms
        // the track plays from the downloaded file.
        Environment.SetEnvironmentVariable("ANDROID_NETWORK", "http://127.0.0.1:9");
        nowPlaying.PlaybackStatusChanged += record;
        try
        {
            app.Home("My music");
            app.Do("tap Offline music");
            Assert.DoesNotContain("Oops", app.Do("tap Copper Road"));
            // The handler records each status change, and the wait ends once Playing has been
            // seen.
            Assert.True(Phone.WaitUntil(() => statuses.Contains(MediaPlayerStatus.Playing)));
            Assert.Equal(uri, Phone.Invoke(() => nowPlaying.CurrentTrack.Url));
        }
        finally
        {
            nowPlaying.PlaybackStatusChanged -= record;
            Environment.SetEnvironmentVariable("ANDROID_NETWORK", network);
            // Restores the real network and refreshes the cached connectivity state before the
            // search below.
            ConnectivityHelper.Instance.GetConnectivityState(forceRefresh: true).Wait();
        }

        SearchOffline("copper");
        app.Do("tap button_more");
        app.Do("tap Remove download");
        // After the removal, both the downloaded entry and its file are gone, and the menu no
        // longer offers removal.
        Assert.True(Phone.WaitUntil(() => !Downloaded.ContainsKey(copperRoad)));
        Assert.False(File.Exists(new Uri(uri).LocalPath));
        Assert.DoesNotContain("Remove download", app.Do("tap button_more"));
    }

    [Fact]
    public async Task ThePlaylistsDownloadSwitchDownloadsAllItsSongs()
    {
        string[] ids = ["jamendo.com:105", "jamendo.com:106"];
        // The playlist is created on the device thread and not saved, and the finally block
        // deletes it again.
        var playlist = Phone.Invoke(() => CollectionData.Store.Instance.AddPlaylist_NotSave("Quiet offline", PlaylistType.Custom));
        try
        {
            // "hour" and "boats" find the two songs whose ids are listed above, and each is added
            // to the playlist.
            foreach (var query in new[] { "hour", "boats" })
            {
                SearchOffline(query);
                app.Do("tap button_more");
                app.Do("tap Add to");
                app.Do("tap Quiet offline");
            }

            app.Home("My music");
            app.Do("tap Quiet offline");
            Assert.Contains("#switch_offline SwitchCompat \"Download    \" [checked]", app.Do("tap switch_offline"));
            // Turning on the switch downloads every song in the playlist, so the wait ends when
            // both ids are downloaded.
            Assert.True(Phone.WaitUntil(() => ids.All(Downloaded.ContainsKey)));
        }
        finally
        {
            await Phone.Invoke(() => DownloadManager.Instance.DeleteIfDownloaded_Notify(ids));
            Phone.Run(() => CollectionData.Store.Instance.DeletePlaylists_Save_Undo([playlist]));
        }
    }

    [Fact]
    public async Task WiFiOnlyHoldsADownloadBackWhileTheNetworkIsMetered()
    {
        const string nightDrive = "jamendo.com:104";
        app.Home("Hot music");
        app.Do("menu");
        app.Do("tap Info");
        // The setting is opened from the Info screen, and the tap turns it on.
        Assert.Contains("\"Download only on Wi-Fi\" [checked]", app.Do("tap only_download_using_wifi_switch"));
        Android.App.DownloadManager.ActiveNetworkMetered = true;
        try
        {
            SearchOffline("night");
            app.Do("tap itemActionDownload");
            // While the network is metered, the song stays in DownloadingItems after 3 s and is
            // not moved to the downloaded items.
            await Task.Delay(3000);
            Assert.True(Phone.Invoke(() => DownloadData.Store.Instance.DownloadingItems.ContainsKey(nightDrive)));
            Assert.False(Downloaded.ContainsKey(nightDrive));

            Android.App.DownloadManager.ActiveNetworkMetered = false;
            // Clearing the metered flag lets the held download finish.
            Assert.True(Phone.WaitUntil(() => Downloaded.ContainsKey(nightDrive)));
        }
        finally
        {
            Android.App.DownloadManager.ActiveNetworkMetered = false;
            await Phone.Invoke(() => DownloadManager.Instance.DeleteIfDownloaded_Notify([nightDrive]));
            app.Home("Hot music");
            app.Do("menu");
            app.Do("tap Info");
            // Tapping the switch again turns Wi-Fi-only back off for the other tests.
            app.Do("tap only_download_using_wifi_switch");
        }
    }

    [Fact]
    public void YouTubeNeverOffersDownloadSoundCloudOnlyInRootSelfHostModeJamendoAlways()
    {
        var settings = AppSettingsData.Store.Instance;
        // With self-hosting off, the offline results offer a download and the second tab's results
        // do not.
        Assert.Contains("itemActionDownload", SearchOffline("pulse"));
        var online = app.Do("tap tab_layout 2");
        Assert.Contains("Pulse Engine", online);
        Assert.DoesNotContain("itemActionDownload", online);

        // In Root mode, the results shown after submitting still lack a download action, but the
        // second tab now offers one.
        settings.SelfhostMode = SelfhostMode.Root;
        try
        {
            app.Home("Hot music");
            app.Do("tap action_search");
            var youTube = app.Do("submit pulse");
            Assert.Contains("Pulse Engine", youTube);
            Assert.DoesNotContain("itemActionDownload", youTube);
            Assert.Contains("itemActionDownload", app.Do("tap tab_layout 2"));
        }
        finally
        {
            settings.SelfhostMode = SelfhostMode.Off;
        }
    }

    [Fact]
    public void ProgressIsStoredAsAFractionOnlyWhenTheTotalIsKnownAndNotifiedOnlyWhenItChanges()
    {
        var probe = new ProgressProbe();
        var notified = 0;
        probe.DownloadStateChanged += (s, id) => notified++;
        var downloading = DownloadData.Store.Instance.DownloadingItems;
        Phone.Run(() =>
        {
            // Seeds an entry, because progress is reported only for ids already in
            // DownloadingItems.
            downloading["probe:1"] = ("1", 0, 0);
            // A report with total 0 leaves the progress fraction unset. The next report stores 512
            // / 2048 = 0.25 and notifies, and the identical third report changes nothing and does
            // not notify.
            probe.Report("probe:1", 512, 0);
            probe.Report("probe:1", 512, 2048);
            probe.Report("probe:1", 512, 2048);
        });
        var item = downloading["probe:1"];
        Phone.Run(() => downloading.Remove("probe:1"));

        Assert.Equal((0.25, 2048L), (item.progress, item.total));
        Assert.Equal(1, notified);
    }

    [Fact]
    public void TwoSongsInTheDevicesMusicFolderListWithTitleArtistAndAlbumAndPlay()
    {
        string[] files = [PutSong("lake.mp3", "Lake Song", "River Band", "Waters"), PutSong("hill.mp3", "Hill Song", "Stone Choir", "Heights")];
        try
        {
            // A separate device process started with its own data folder lists the songs placed in
            // the music folder.
            var output = Plain(app.RunDeviceProcess(Path.Combine(AppFixture.Root, "device-music"),
                "wait 4000", "tap Later", "tap My music", "tap Offline music", "wait 1000", "tap Hill Song", "wait 1000"));
            // The first "> wait 1000" follows the tap on Offline music (the earlier wait is "wait
            // 4000"), so this slice is the offline list screen.
            var list = output[output.IndexOf("> wait 1000")..output.IndexOf("> tap Hill Song")];
            Assert.Contains("#name TextView \"Lake Song\"", list);
            Assert.Contains("#artistAlbum TextView \"River Band • Waters\"", list);
            Assert.Contains("#artistAlbum TextView \"Stone Choir • Heights\"", list);
            var played = output[output.IndexOf("> tap Hill Song")..];
            Assert.Contains("#nowPlayingTitle TextView \"Hill Song\"", played);
            Assert.DoesNotContain("Oops", played);
        }
        finally
        {
            // Removes the files so other device-music tests see only their own.
            Array.ForEach(files, File.Delete);
        }
    }

    [Fact]
    public void DeletingADeviceSongFromTheLibraryDeletesItsFile()
    {
        var file = PutSong("stone.mp3", "Stone Song", "Stone Choir", "Heights");
        try
        {
            // "button_more 1" opens the item's menu, and the long wait gives the deletion time to
            // finish before the process ends.
            var output = app.RunDeviceProcess(Path.Combine(AppFixture.Root, "device-delete"),
                "wait 4000", "tap Later", "tap My music", "tap Offline music", "wait 1000", "tap button_more 1", "tap Delete from library", "wait 6000");
            Assert.Contains("#name TextView \"Stone Song\"", output);
            Assert.False(File.Exists(file));
        }
        finally
        {
            // File.Delete does not throw when the app has already deleted the file.
            File.Delete(file);
        }
    }

    /// <summary>
    /// Lets the test call OnProgressChanged directly. The download members throw, because this test
    /// never enqueues anything.
    /// </summary>
    sealed class ProgressProbe : DownloadManager
    {
        public void Report(string id, long done, long total) => OnProgressChanged([new(id, (done, total))]);

        protected override Task<string> EnqueueThrowableInternal(SongItem songItem, string url, bool explicitDownload) => throw new NotSupportedException();

        protected override Task<OrdinalIgnoreCaseStringSet> GetDownloadingReferences_NoThrow() => throw new NotSupportedException();

        protected override Task<string> GetDownloadFolderPath() => throw new NotSupportedException();

        protected override string GetUriFromFilePath(string filePath) => throw new NotSupportedException();
    }
}
