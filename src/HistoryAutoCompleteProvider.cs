/*
 * Suggests past queries from HistoryData: a null or empty query returns the whole history,
 * otherwise only entries starting with it under current-culture case-insensitive comparison, so
 * "ro" matches "Rock"; the result is always Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Music;

public class HistoryAutoCompleteProvider : AutoCompleteProvider<string>
{
    protected override async Task<OperationResult<ICollection<string>>> GetSuggestions(string requestedQuery)
    {
        HistoryData st = await HistoryData.Store.GetInstanceAsync();
        ICollection<string> suggestions = st.SearchHistory;
        if (string.IsNullOrEmpty(requestedQuery) == false)
        {
            suggestions = st.SearchHistory.Where(k => k.StartsWith(requestedQuery, StringComparison.CurrentCultureIgnoreCase)).ToArray();
        }

        return new OperationResult<ICollection<string>>(ResultCode.Success, suggestions);
    }
}
