/*
 * Fetches gzip-compressed chart data from a blob container and deserializes it. LoadArticleImages
 * reads one fixed news blob into a list of backdrop images, and GetBillboardChart builds a
 * per-chart blob name and returns that chart's song list. Both pass the caller's ifModifiedSince
 * to HttpHelper.HttpGet and decompress the response stream inside the callback they give it.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Music
{
    public static class BillboardManager
    {
        const string BlobContainerName = "billboardcharts";
        const string ChartFormatBlobName = "billboard-chart-{0}.gz";
        const string BillboardNewsBlobName = "billboard-news.gz";

        public static Task<OperationResult<System.Collections.Generic.List<BackdropImageItem>>> LoadArticleImages(DateTimeOffset ifModifiedSince)
        {
            var url = AzureHelper.GetPlaylistsStorageUrl(BlobContainerName, BillboardNewsBlobName);

            return HttpHelper.HttpGet(new HttpHelper.HttpRequest(url, "GET", null, ifModifiedSince), nameof(AzureHelper), stream =>
            {
                using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true))
                {
                    return Task.FromResult(CommonUtilities.Deserialize_Throwable<System.Collections.Generic.List<BackdropImageItem>>(gzipStream));
                }
            });
        }

        public static Task<OperationResult<System.Collections.Generic.List<BillboardSongItem>>> GetBillboardChart(string chartId, DateTimeOffset ifModifiedSince)
        {
            // Invariant culture inserts the chart id verbatim, so for chartId "42" the blob name
            // becomes billboard-chart-42.gz.
            var blobName = string.Format(System.Globalization.CultureInfo.InvariantCulture, ChartFormatBlobName, chartId);
            var url = AzureHelper.GetPlaylistsStorageUrl(BlobContainerName, blobName);

            return HttpHelper.HttpGet<System.Collections.Generic.List<BillboardSongItem>>(new HttpHelper.HttpRequest(url, "GET", null, ifModifiedSince), nameof(AzureHelper), stream =>
            {
                // leaveOpen: true disposes only the decompressor and leaves the response stream's
                // lifetime to HttpHelper. Only the BillboardSongs list of the deserialized chart
                // reaches the caller.
                using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true))
                {
                    return Task.FromResult(CommonUtilities.Deserialize_Throwable<BillboardChartItem>(gzipStream).BillboardSongs);
                }
            });
        }
    }
}
