using System.Net;

namespace Music
{
    /// <summary>
    /// The app's own web functions and blob store, at the addresses the app's config holds.
    /// A function is called as GET {AzureFunctionsUrl}/api/{name}?q={query}[&amp;q2={query2}].
    /// </summary>
    public static class AzureHelper
    {
        public static string GetPlaylistsStorageUrl(string containerName, string blobName)
        {
            return $"{AppSettingsData.Store.Instance.AppConfig.PlaylistsStorageUrl.TrimEnd('/')}/{containerName}/{blobName}";
        }

        public static Task<OperationResult<string>> HttpGetAzureFunction(string functionName, string caller, string query, string query2 = "", HttpStatusCode[] expectedStatusCodes = null)
        {
            var url = $"{AppSettingsData.Store.Instance.AppConfig.AzureFunctionsUrl.TrimEnd('/')}/api/{functionName}?q={Uri.EscapeDataString(query ?? string.Empty)}";
            if (!string.IsNullOrEmpty(query2))
            {
                url += "&q2=" + Uri.EscapeDataString(query2);
            }

            return HttpHelper.HttpGet(url, caller, null, expectedStatusCodes, "function " + functionName);
        }

        /// <summary>
        /// The address of a cover picture for the song, or empty when the function finds none.
        /// </summary>
        public static async Task<string> HttpGetCoverArtAzureFunction(string title, string artist)
        {
            var result = await HttpGetAzureFunction("coverart", nameof(AzureHelper), title, artist).ConfigureAwait(false);
            return result.Code == ResultCode.Success ? result.Result.Trim() : string.Empty;
        }
    }
}
