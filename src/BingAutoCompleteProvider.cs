/*
 * Fetches query suggestions from the Bing Autosuggest endpoint as the online autocomplete
 * provider's implementation. It reads the access key from app settings and sends it as the
 * subscription header on a GET request. It then deserializes the response body and returns the
 * query strings of the first suggestion group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Music
{
    public class BingAutoCompleteProvider : OnlineAutoCompleteProvider
    {
        private const string FormatUrl = "https://api.cognitive.microsoft.com/bing/v7.0/suggestions/?q={0}";

        protected override async Task<OperationResult<ICollection<string>>> GetSuggestions(string requestedQuery)
        {
            ICollection<string> result = Array.Empty<string>();
            // Stays Error unless a key is set and suggestions parse; a failed HTTP code is passed
            // through unchanged, always with an empty list.
            var resultCode = ResultCode.Error;
            var accessKey = AppSettingsData.Store.Instance.AppConfig.BingAutosuggestAccessKey;

            if (!string.IsNullOrEmpty(accessKey))
            {
                // The query is escaped so spaces or ampersands cannot break the URL.
                var request = (HttpWebRequest)WebRequest.Create(string.Format(FormatUrl, Uri.EscapeDataString(requestedQuery)));

                request.Headers["Ocp-Apim-Subscription-Key"] = accessKey;

                var response = await HttpHelper.HttpGet(request)
                                               .ConfigureAwait(false);

                if (response.Code != ResultCode.Success)
                {
                    resultCode = response.Code;
                }
                else
                {
                    var parsed = CommonUtilities.ReadToObject<BingAutoCompleteResult>(response.Result);

                    // Only the first suggestion group is read; a null at any level leaves the
                    // Error result.
                    var items = parsed?.suggestionGroups?.FirstOrDefault()?.searchSuggestions;

                    if (items != null)
                    {
                        result = items.Select(k => k.query)
                                      .ToList();
                        resultCode = ResultCode.Success;
                    }
                }
            }

            return new OperationResult<ICollection<string>>(resultCode, result);
        }
    }
}
