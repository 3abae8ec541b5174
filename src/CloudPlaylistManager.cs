using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Music
{
    /// <summary>
    /// Fetches the curated playlists from the app's blob store: a category list, one blob per
    /// category with its playlists, and one blob per playlist with its songs. Every blob is
    /// gzip-compressed XML.
    /// </summary>
    public static class CloudPlaylistManager
    {
        const string BlobContainerName = "cloudplaylists";
        const string CategoriesBlobName = "cloudcategories";

        public static async Task<OperationResult<CloudPlaylistChartItem[]>> GetPlaylistCategories(DateTimeOffset ifModifiedSince)
        {
            var result = await GetBlob<CloudCategories>(CategoriesBlobName, ifModifiedSince);

            // A category's blob name is its chart id; categories are not grouped further, so the
            // name is also the category.
            return new OperationResult<CloudPlaylistChartItem[]>(result.Code, result.Result?.Categories?
                .Select(k => new CloudPlaylistChartItem { ChartId = k.BlobName, ChartName = k.Name, ChartCategory = k.Name }).ToArray());
        }

        public static async Task<OperationResult<List<ChartCloudPlaylistItem>>> GetPlaylistCategory(string categoryId, DateTimeOffset ifModifiedSince)
        {
            var result = await GetBlob<CloudCategory>(categoryId, ifModifiedSince);

            return new OperationResult<List<ChartCloudPlaylistItem>>(result.Code, result.Result?.Playlists?.Select(ChartCloudPlaylistItem.Create).ToList());
        }

        /// <summary>
        /// Returns the playlist blob decompressed, as the XML of one CloudPlaylist.
        /// </summary>
        public static Task<OperationResult<byte[]>> GetPlaylist(string blobName, DateTimeOffset ifModifiedSince)
        {
            return HttpHelper.HttpGet(new HttpHelper.HttpRequest(AzureHelper.GetPlaylistsStorageUrl(BlobContainerName, blobName), "GET", null, ifModifiedSince), nameof(AzureHelper), async stream =>
            {
                using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true))
                using (var memoryStream = new MemoryStream())
                {
                    await gzipStream.CopyToAsync(memoryStream);
                    return memoryStream.ToArray();
                }
            });
        }

        static Task<OperationResult<T>> GetBlob<T>(string blobName, DateTimeOffset ifModifiedSince)
        {
            return HttpHelper.HttpGet<T>(new HttpHelper.HttpRequest(AzureHelper.GetPlaylistsStorageUrl(BlobContainerName, blobName), "GET", null, ifModifiedSince), nameof(AzureHelper), stream =>
            {
                // leaveOpen keeps the response stream for HttpHelper to close.
                using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true))
                {
                    return Task.FromResult(CommonUtilities.Deserialize_Throwable<T>(gzipStream));
                }
            });
        }
    }
}
