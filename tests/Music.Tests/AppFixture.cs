using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Music.Device;
using Xunit;
using Handset = Android.StandIn.Device;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Music.Tests;

/// <summary>
/// The app booted once for the test process as stubs/Device boots it, on a fresh device data folder, with the
/// servers' replacement started in-process on a free loopback port and the device network pointed at it.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public static readonly string Root = Directory.CreateTempSubdirectory("music-tests").FullName;

    /// <summary>Isolated storage keeps the folder of its first use: in this run's folder, even if a test stores before the boot.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void KeepStorageInRoot() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "storage"));

    public DeviceConsole Phone { get; private set; } = null!;

    public WebApplication Backend { get; private set; } = null!;

    public string Network { get; private set; } = string.Empty;

    public async Task InitializeAsync()
    {
        this.Backend = global::Backend.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--store", Path.Combine(Root, "store") });
        await this.Backend.StartAsync();
        this.Network = this.Backend.Urls.First();
        Environment.SetEnvironmentVariable("ANDROID_NETWORK", this.Network);
        Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Root, "device"));
        Environment.SetEnvironmentVariable("ANDROID_MUSIC_DIR", Path.Combine(Root, "music"));
        Android.StandIn.Device.DataDir = Path.Combine(Root, "device");
        this.Phone = DeviceConsole.Boot(DeviceConsole.FindApplication(Assembly.Load("Music"))!);

        // A fresh install offers sign-in once, when the app is first activated: decline it.
        Android.StandIn.Device.WaitUntil(() => Android.StandIn.Device.Overlays.Count > 0, 5000);
        this.Home("Hot music");
    }

    public Task DisposeAsync() => this.Backend.StopAsync();

    /// <summary>
    /// Runs the start (stubs/Device) as its own process on the given device data folder, with the device network
    /// pointed at the in-process backend, feeds it the commands and returns all it printed: a restart of the program.
    /// </summary>
    public string RunDeviceProcess(string dataDir, params string[] commands)
    {
        var start = new System.Diagnostics.ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            Environment = { ["ANDROID_DATA_DIR"] = dataDir, ["ANDROID_NETWORK"] = this.Network, ["ANDROID_MUSIC_DIR"] = Path.Combine(Root, "music") },
        };
        using var process = System.Diagnostics.Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (var command in commands.Append("quit"))
        {
            process.StandardInput.WriteLine(command);
        }
        process.StandardInput.Close();
        process.WaitForExit(120000);
        return output.Result;
    }

    /// <summary>Runs a command and returns the screen after it.</summary>
    public string Do(string command) => this.Phone.Execute(command);

    // Every app test starts from Baseline(): a test class taking the fixture as `(AppFixture app)` declares `readonly AppFixture app = app.Baseline();`.

    /// <summary>
    /// Brings the app to where each test starts, whatever the last one left: the device network up and the app's view of it
    /// checked again, the search count away from the key prompt, nothing playing, snackbars swiped away (an undo bar's change is then kept), toasts gone, and the main screen on
    /// top with no dialog over it.
    /// </summary>
    public AppFixture Baseline()
    {
        Environment.SetEnvironmentVariable("ANDROID_NETWORK", this.Network);
        ConnectivityHelper.Instance.GetConnectivityState(forceRefresh: true).Wait();

        // The YouTube key prompt comes up on every eleventh search; a test that searches starts its count again.
        AppSettingsData.Store.Instance.SearchCount = 1;
        var nowPlaying = NowPlayingData.Store.Instance;
        if (Handset.Invoke(() => nowPlaying.IsPlayingState))
        {
            Handset.Invoke(() => nowPlaying.Pause(false, false, "test")).Wait();
            Handset.WaitUntil(() => !nowPlaying.IsPlayingState);
        }

        Handset.Run(() => Handset.Overlays.OfType<Google.Android.Material.Snackbar.Snackbar>().ToList().ForEach(s => s.Dismiss()));
        Handset.WaitUntil(() => !Handset.Overlays.Any(o => o is Android.Widget.Toast or Google.Android.Material.Snackbar.Snackbar), 5000);
        if (Handset.Activities.Count == 0)
        {
            Handset.StartActivity(new Android.Content.Intent(Handset.Application, typeof(Music.Droid.SplashActivity)));
            Handset.Idle();
        }

        this.Back();
        return this;
    }

    /// <summary>Goes back until the main screen is on top, then taps the tab; toasts and snackbars leave by themselves.</summary>
    public string Home(string tab)
    {
        this.Back();
        return this.Do($"tap {tab}");
    }

    /// <summary>Presses back until the main screen is on top with no dialog over it (toasts and snackbars may stay).</summary>
    void Back()
    {
        for (var i = 0; i < 10 && (Handset.Activities.Count > 1 || Handset.Overlays.Any(o => o is not (Android.Widget.Toast or Google.Android.Material.Snackbar.Snackbar))); i++)
        {
            this.Do("back");
        }
    }
}

[CollectionDefinition(nameof(AppCollection))]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
