using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Music;

/// <summary>
/// What one user's devices share: the library songs, the custom playlists' songs and the
/// subscriptions, each with the deletions other devices still have to apply. It is kept as an XML
/// blob per user in the app's blob store, which SyncManager reads, merges and writes back.
/// </summary>
public class SyncData
{
    private const string ContainerName = "sync";

    /// <summary>
    /// The content last read or written per blob name, to tell whether the server changed since.
    /// </summary>
    private static readonly Dictionary<string, string> lastContentHashes = new Dictionary<string, string>(StringComparer.Ordinal);

    private static string lastUserYouTubeKey;

    public HashSet<CollectionSongItem> Songs { get; set; } = [];
    public HashSet<CollectionSongItem> DeletedSongs { get; set; } = [];

    public HashSet<CustomPlaylistSongSyncItem> CustomPlaylistSongs { get; set; } = [];
    public HashSet<CustomPlaylistSongSyncItem> CustomPlaylistDeletedSongs { get; set; } = [];

    /// <summary>
    /// Songs of custom playlists that are not in the library, so another device can rebuild them.
    /// </summary>
    public OrdinalIgnoreCaseDictionary<PlaylistSongItem> CustomPlaylistSongsData { get; set; } = [];

    public OrdinalIgnoreCaseStringSet SubscribedPodcasts { get; set; } = [];
    public OrdinalIgnoreCaseStringSet UnsubscribedPodcasts { get; set; } = [];
    public OrdinalIgnoreCaseStringSet SubscribedCloudPlaylists { get; set; } = [];
    public OrdinalIgnoreCaseStringSet UnsubscribedCloudPlaylists { get; set; } = [];
    public OrdinalIgnoreCaseStringSet SubscribedYouTubePlaylists { get; set; } = [];
    public OrdinalIgnoreCaseStringSet UnsubscribedYouTubePlaylists { get; set; } = [];
    public OrdinalIgnoreCaseStringSet SubscribedSoundCloudPlaylists { get; set; } = [];
    public OrdinalIgnoreCaseStringSet UnsubscribedSoundCloudPlaylists { get; set; } = [];

    /// <summary>
    /// A YouTube key that the user entered and that was found valid on one of the devices.
    /// </summary>
    public string UserYouTubeKey { get; set; }

    /// <summary>
    /// The YouTube key of the last sync data read, empty if none.
    /// </summary>
    public static string GetUserYouTubeKey() => lastUserYouTubeKey ?? string.Empty;

    /// <summary>
    /// A missing blob gives empty data to fill; a blob equal to the one last read or written
    /// gives ServerNotChanged. The blob may be gzip-compressed or plain XML.
    /// </summary>
    public static async Task<(GetSyncDataResult, SyncData)> GetSyncData(string blobName)
    {
        var url = AzureHelper.GetPlaylistsStorageUrl(ContainerName, blobName);
        var result = await HttpHelper.HttpGet(CreateRequest(url, "GET", null), nameof(SyncData), async stream =>
        {
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream).ConfigureAwait(false);
                return memoryStream.ToArray();
            }
        }, [HttpStatusCode.NotFound]).ConfigureAwait(false);

        if (result.Code == ResultCode.NotFound_404)
            return (GetSyncDataResult.BlobNotFound, new SyncData());

        if (result.Code != ResultCode.Success)
            return (GetSyncDataResult.SyncError, null);

        SyncData syncData;
        try
        {
            var bytes = result.Result;
            using (var stream = bytes.Length > 1 && bytes[0] == 0x1f && bytes[1] == 0x8b ? new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress) : (Stream)new MemoryStream(bytes))
            {
                syncData = (SyncData)new System.Xml.Serialization.XmlSerializer(typeof(SyncData)).Deserialize(new StreamReader(stream));
            }
        }
        catch (Exception e)
        {
            e.LogException((nameof(GetSyncData), blobName));
            return (GetSyncDataResult.SyncError, null);
        }

        lastUserYouTubeKey = syncData.UserYouTubeKey;

        var hash = GetHash(result.Result);
        var changed = !lastContentHashes.TryGetValue(blobName, out var lastHash) || lastHash != hash;
        lastContentHashes[blobName] = hash;

        return (changed ? GetSyncDataResult.ServerChanged : GetSyncDataResult.ServerNotChanged, syncData);
    }

    /// <summary>
    /// Writes the data to every blob; true only if all were written. A valid key of this device
    /// goes with it.
    /// </summary>
    public async Task<bool> UploadSyncData((string BlobName, string UserId)[] blobs)
    {
        var settings = AppSettingsData.Store.Instance;
        if (settings.IsUserYouTubeKeyValid && !string.IsNullOrEmpty(settings.UserYouTubeKey))
            UserYouTubeKey = settings.UserYouTubeKey;

        string xml;
        using (var writer = new StringWriter())
        {
            new System.Xml.Serialization.XmlSerializer(typeof(SyncData)).Serialize(writer, this);
            xml = writer.ToString();
        }

        var bytes = Encoding.UTF8.GetBytes(xml);
        var allUploaded = true;
        foreach (var (blobName, userId) in blobs)
        {
            var url = AzureHelper.GetPlaylistsStorageUrl(ContainerName, blobName);
            var request = CreateRequest(url, "PUT", bytes.Length, ("x-ms-blob-type", "BlockBlob"), ("x-ms-meta-userid", userId));
            var result = await HttpHelper.HttpPost(request, nameof(SyncData), xml, "application/xml").ConfigureAwait(false);
            if (result.Code == ResultCode.Success)
                lastContentHashes[blobName] = GetHash(bytes);
            else
                allUploaded = false;
        }

        lastUserYouTubeKey = UserYouTubeKey;
        return allUploaded;
    }

    /// <summary>
    /// Signs the request with the blob store's shared key from the app's config.
    /// </summary>
    private static HttpHelper.HttpRequest CreateRequest(string url, string method, long? contentLength, params (string Name, string Value)[] extraHeaders)
    {
        var config = AppSettingsData.Store.Instance.AppConfig;
        var headers = new Dictionary<string, string>
        {
            { "x-ms-date", DateTime.UtcNow.ToString("R", System.Globalization.CultureInfo.InvariantCulture) },
            { "x-ms-version", "2019-12-12" },
        };
        foreach (var (name, value) in extraHeaders)
            headers[name] = value ?? string.Empty;

        headers["Authorization"] = AzureStorageAuthenticationHelper.GetAuthorizationHeader(config.SyncStorageAccountName, config.SyncStorageAccountKey, url, method, headers, contentLength);
        return new HttpHelper.HttpRequest(url, method, headers);
    }

    private static string GetHash(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes));
}
