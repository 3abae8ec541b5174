/*
 * Tests the app's storage and HTTP helpers directly, without driving any screens. HelperStore is a
 * store shape that holds a case-insensitive dictionary, a string set and a sorted observable
 * collection. It is saved through StorageInstance and read back by a second instance, which checks
 * that each collection keeps its contents, its key comparison and its order. The HTTP test starts
 * a local HttpListener, routes the app's requests to it through ANDROID_NETWORK, and checks how
 * each status code becomes a ResultCode.
 */
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using Music;
using Xunit;

namespace Music.Tests;

public class HelperStoreItem : IComparable<HelperStoreItem>
{
    public string Name { get; set; } = string.Empty;
    public int Plays { get; set; }

    /// <summary>
    /// Orders items by ordinal comparison of Name. The sorted collection uses this order, so an
    /// item with an equal name counts as a duplicate.
    /// </summary>
    public int CompareTo(HelperStoreItem? other) => string.CompareOrdinal(Name, other?.Name);
}

/// <summary>
/// Holds the collection types whose save and load behaviour the store test checks.
/// </summary>
public class HelperStore
{
    /// <summary>
    /// Tuple values exercise how the store saves and loads a dictionary of tuples.
    /// </summary>
    public OrdinalIgnoreCaseDictionary<(string Progress, double Percentage, long SpeedLong)> Downloading { get; set; } = new();
    public OrdinalIgnoreCaseDictionary<HelperStoreItem> Items { get; set; } = new();
    public OrdinalIgnoreCaseStringSet Subscribed { get; set; } = new();
    public SortedSetObservableCollection<HelperStoreItem> Sorted { get; set; } = new();
}

public class CoreHelpersTests
{
    [Fact]
    public async Task StoreKeepsDictionariesSetsAndSortedListsAcrossSaveAndLoad()
    {
        // The file name comes from the type name. Deleting the file and its .back copy ensures the
        // first instance starts empty and the second reads only what this test saves.
        StorageFileManager.Delete_NoThrow(nameof(HelperStore) + ".v0.xml");
        StorageFileManager.Delete_NoThrow(nameof(HelperStore) + ".v0.xml.back");

        var store = new StorageInstance<HelperStore>(_ => { });
        var data = store.Instance;
        data.Downloading["Song:ABC"] = ("1 MB", 0.5, 2048);
        data.Items["Feed/One"] = new HelperStoreItem { Name = "one", Plays = 3 };
        data.Subscribed.Add("https://Feed.example/Rss");
        foreach (var name in new[] { "c", "a", "b" })
        {
            data.Sorted.InsertInOrder(new HelperStoreItem { Name = name });
        }

        await store.SaveAsync();

        // A second StorageInstance loads from the saved file, and NotSame confirms the result is a
        // different object, not the same one.
        var loaded = new StorageInstance<HelperStore>(_ => { }).Instance;
        Assert.NotSame(data, loaded);
        // Keys and set entries looked up in a different case still match, so the ignore-case
        // comparers survive the reload.
        Assert.Equal(("1 MB", 0.5, 2048L), loaded.Downloading["song:abc"]);
        Assert.Equal(3, loaded.Items["FEED/ONE"].Plays);
        Assert.Contains("https://feed.example/rss", loaded.Subscribed);
        // Items inserted as c, a, b come back as a, b, c.
        Assert.Equal(new[] { "a", "b", "c" }, loaded.Sorted.Select(k => k.Name));
        // InsertInOrder returns true for a new name and false for a name already present, and the
        // collection is left unchanged the second time.
        Assert.True(loaded.Sorted.InsertInOrder(new HelperStoreItem { Name = "ab" }));
        Assert.False(loaded.Sorted.InsertInOrder(new HelperStoreItem { Name = "ab" }));
        Assert.Equal(new[] { "a", "ab", "b", "c" }, loaded.Sorted.Select(k => k.Name));

        var events = new List<NotifyCollectionChangedAction>();
        loaded.Sorted.CollectionChanged += (s, e) => events.Add(e.Action);
        // Adds "d" and removes "ab" in one call with freezeCache set. Listeners get a single Reset
        // instead of one event for each change.
        loaded.Sorted.AddRangeInOrder(new[] { new HelperStoreItem { Name = "d" } }, freezeCache: true, remove: k => k.Name == "ab");
        Assert.Equal(new[] { "a", "b", "c", "d" }, loaded.Sorted.Select(k => k.Name));
        Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, events);
    }
}

/// <summary>
/// Turning parallelization off keeps these tests from running beside other collections, because
/// they change the process-wide ANDROID_NETWORK variable.
/// </summary>
[CollectionDefinition(nameof(DeviceNetworkCollection), DisableParallelization = true)]
public class DeviceNetworkCollection
{
}

[Collection(nameof(DeviceNetworkCollection))]
public class HttpHelperTests
{
    [Fact]
    public async Task HttpStatusesBecomeResultCodes()
    {
        // Binding to port 0 lets the OS pick a free port. The listener is stopped right away, and
        // HttpListener takes over that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        var requestedPaths = new List<string>();
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                requestedPaths.Add(context.Request.Url!.AbsolutePath);
                // The last path segment is the status to answer with: /status/404 gets 404. A 304
                // response gets no body, and a 403 gets a JSON reason.
                var status = int.Parse(context.Request.Url.Segments.Last());
                context.Response.StatusCode = status;
                if (status != 304)
                {
                    var body = System.Text.Encoding.UTF8.GetBytes(status == 403 ? "{\"reason\":\"insufficientPermissions\"}" : $"answer {status}");
                    await context.Response.OutputStream.WriteAsync(body);
                }

                context.Response.Close();
            }
        });

        var previous = Environment.GetEnvironmentVariable("ANDROID_NETWORK");
        try
        {
            Environment.SetEnvironmentVariable("ANDROID_NETWORK", $"http://127.0.0.1:{port}");
            var expected = new Dictionary<int, ResultCode>
            {
                [200] = ResultCode.Success,
                [304] = ResultCode.NotModified_304,
                [400] = ResultCode.BadRequest_400,
                [401] = ResultCode.Unauthorized_401,
                [403] = ResultCode.Forbidden_403,
                [404] = ResultCode.NotFound_404,
                [418] = ResultCode.HttpError,
                [500] = ResultCode.InternalServerError_500,
                [502] = ResultCode.BadGateway_502,
                [503] = ResultCode.ServiceUnavailable_503,
            };
            foreach (var (status, code) in expected)
            {
                var result = await HttpHelper.HttpGet($"https://api.example/status/{status}?key=1", "test");
                Assert.Equal(code, result.Code);
                if (status == 200)
                {
                    Assert.Equal("answer 200", result.Result);
                }
            }

            // Listing Forbidden as an expected error puts the 403 body into OptionalErrorResponse,
            // while Result stays null.
            var forbidden = await HttpHelper.HttpGet($"https://api.example/status/403", "test", null, [HttpStatusCode.Forbidden]);
            Assert.Contains("insufficientPermissions", forbidden.OptionalErrorResponse);
            Assert.Null(forbidden.Result);
            // Every request reached the local server with the original host prefixed to its path.
            Assert.All(requestedPaths, k => Assert.StartsWith("/api.example/status/", k));

            Environment.SetEnvironmentVariable("ANDROID_NETWORK", null);
            // Once the variable is cleared, the call reports NoConnectivity.
            Assert.Equal(ResultCode.NoConnectivity, (await HttpHelper.HttpGet("https://api.example/status/200", "test")).Code);
        }
        finally
        {
            Environment.SetEnvironmentVariable("ANDROID_NETWORK", previous);
            server.Stop();
            // Forces a fresh connectivity check so later tests do not see the state left by this
            // one.
            await ConnectivityHelper.Instance.GetConnectivityState(forceRefresh: true);
        }
    }
}
