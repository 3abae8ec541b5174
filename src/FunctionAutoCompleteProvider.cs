/*
 * Fetches search suggestions from the "autocomplete" Azure function and parses the response with
 * the Google provider's parser.
 */
using System.Threading.Tasks;

namespace Music
{
    public sealed class FunctionAutoCompleteProvider : OnlineAutoCompleteProvider
    {
        protected override async Task<OperationResult<System.Collections.Generic.ICollection<string>>> GetSuggestions(string requestedQuery)
        {
            ResultCode resultCode = ResultCode.Error;
            System.Collections.Generic.ICollection<string> results = System.Array.Empty<string>();
            OperationResult<string?> queryResult = await AzureHelper.HttpGetAzureFunction("autocomplete", "OnlineAutoCompleteProvider", requestedQuery).ConfigureAwait(false);
            // On a failed request, the failure code is returned with an empty array.
            if (queryResult.Code != ResultCode.Success) { resultCode = queryResult.Code; }
            else
            {
                results = GoogleAutoCompleteProvider.Parse(queryResult.Result);
                // A successful response that parses to no suggestions is still reported as Error,
                // with the empty collection.
                if (results.Count > 0) { resultCode = ResultCode.Success; }
            }
            return new OperationResult<System.Collections.Generic.ICollection<string>>(resultCode, results);
        }
    }
}
