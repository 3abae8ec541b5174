using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Music.Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Music.Tests;

/// <summary>
/// The app booted once for the test process as stubs/Device boots it, on a fresh device data folder, with the
/// servers' replacement started in-process on a free loopback port and the device network pointed at it.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    public static readonly string Root = Directory.CreateTempSubdirectory("music-tests").FullName;

    /// <summary>
    /// Isolated storage takes its root once per process: keep it in Root even when a test stores data before the app boots.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void KeepStorageInRoot() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "files"));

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

    /// <summary>Goes back until the main screen is on top, then taps the tab; toasts and snackbars leave by themselves.</summary>
    public string Home(string tab)
    {
        while (Android.StandIn.Device.Activities.Count > 1 || Android.StandIn.Device.Overlays.Any(o => o is not (Android.Widget.Toast or Google.Android.Material.Snackbar.Snackbar)))
        {
            this.Phone.Execute("back");
        }

        return this.Phone.Execute($"tap {tab}");
    }
}

[CollectionDefinition(nameof(AppCollection))]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
