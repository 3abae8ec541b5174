/*
 * Finds a cover image URL for a query, trying Wikipedia before Bing image search. GetCoverArtUri
 * calls GetWikiImage, which runs an opensearch on the query plus " song", downloads the first
 * linked page and reads its og:image meta content. Only when that yields an empty string does it
 * log "Bing" and return GetBingImage's result as is, including error codes. Instance is one shared
 * object, and no mutable state is kept between calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace Music
{
    public class CoverArtManager
    {
        public static readonly CoverArtManager Instance = new CoverArtManager();

        private const string FormatUrlWiki = "https://en.wikipedia.org/w/api.php?action=opensearch&search={0}&limit=1&namespace=0";
        private const string SuffixKeywordWiki = " song";
        private const string FormatUrl = "https://api.cognitive.microsoft.com/bing/v7.0/images/search?count=1&q={0}";
        private const string SuffixKeyword = " album cover";

        public static void LogEvent(string source)
        {
            Logger.LogEvent_Silence(nameof(CoverArtManager), ("Source", source));
        }

        /// <summary>
        /// Any failed step leaves the result as an empty string rather than null, which is what
        /// GetCoverArtUri tests for.
        /// </summary>
        private async Task<string> GetWikiImage(string requestedQuery)
        {
            var result = string.Empty;

            // The suffix is appended before escaping, so "Yesterday" is sent as
            // "Yesterday%20song".
            var keywordSearch = await HttpHelper.HttpGet(string.Format(FormatUrlWiki, Uri.EscapeDataString(requestedQuery + SuffixKeywordWiki))).ConfigureAwait(false);

            var detectedUrl = string.Empty;
            if (keywordSearch.Code == ResultCode.Success)
            {
                var jArray = CommonUtilities.DeserializeJsonArray(keywordSearch.Result);

                // An opensearch reply is a four-element array of query, titles, descriptions and
                // links; with limit=1 the links array holds at most one entry, and any other shape
                // is ignored.
                if (jArray != null && jArray.Count == 4)
                {
                    if (jArray[3] is JArray array)
                    {
                        var detectedUri = array.FirstOrDefault() is JValue uri ? uri.Value as string : string.Empty;
                        if (!string.IsNullOrEmpty(detectedUri))
                        {
                            detectedUrl = detectedUri;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(detectedUrl))
            {
                var htmldoc = await HtmlHelper.DownloadHtmlDocument(detectedUrl).ConfigureAwait(false);

                if (htmldoc.Code == ResultCode.Success)
                {
                    // Each matching node overwrites result, so if several are visited the last
                    // non-empty content is returned.
                    HtmlHelper.TraverseToFindNodeNameWithAttributes(htmldoc.Result.DocumentNode, "meta", "property", "og:image", node =>
                    {
                        var content = node.GetAttributeValue("content", string.Empty);
                        if (!string.IsNullOrEmpty(content))
                        {
                            result = content;
                        }
                    },traverseAll:true);
                }
            }

            return result;
        }

        private async Task<OperationResult<string>> GetBingImage(string requestedQuery)
        {
            var detectedUri = string.Empty;
            var resultCode = ResultCode.Error;
            var accessKey = AppSettingsData.Store.Instance.AppConfig.BingImageSearchAccessKey;

            // Without an access key no request is made, and the call returns Error with an empty
            // string.
            if (!string.IsNullOrEmpty(accessKey))
            {
                // The request object is built here so the subscription key header can be set
                // before HttpGet sends it.
                var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(string.Format(FormatUrl, Uri.EscapeDataString(requestedQuery + SuffixKeyword)));
                request.Headers["Ocp-Apim-Subscription-Key"] = accessKey;

                var keywordSearch = await HttpHelper.HttpGet(request).ConfigureAwait(false);
                if (keywordSearch.Code != ResultCode.Success)
                {
                    resultCode = keywordSearch.Code;
                }
                else
                {
                    var bingImageSearchJson = CommonUtilities.ReadToObject<BingImageSearchJson>(keywordSearch.Result);
                    // Success is reported whenever the HTTP call succeeds; if the response has no
                    // results, the null-conditional chain yields null as the value.
                    detectedUri = bingImageSearchJson?.value?.FirstOrDefault()?.contentUrl.Sanitize();
                    resultCode = ResultCode.Success;
                }
            }

            return new OperationResult<string>(resultCode, detectedUri);
        }

        public async Task<OperationResult<string>> GetCoverArtUri(string requestedQuery)
        {
            var wiki = await GetWikiImage(requestedQuery).ConfigureAwait(false);
            if (!string.IsNullOrEmpty(wiki))
            {
                LogEvent("Wiki");
                return new OperationResult<string>(ResultCode.Success, wiki);
            }
            LogEvent("Bing");
            return await GetBingImage(requestedQuery).ConfigureAwait(false);
        }
    }
}
