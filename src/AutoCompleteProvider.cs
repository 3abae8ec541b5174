/*
 * Base for suggestion sources: subclasses implement GetSuggestions, and FireRequest awaits it and
 * raises SuggestionsReady with the query and suggestions only when the code is Success, so any
 * other result raises nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music;

public abstract class AutoCompleteProvider<T> : IFireRequest
{
    public event System.EventHandler<(string requestedQuery, ICollection<T> suggestions)>? SuggestionsReady;

    protected abstract Task<OperationResult<ICollection<T>>> GetSuggestions(string requestedQuery);

    public override async void FireRequest(string requestedQuery)
    {
        OperationResult<ICollection<T>> result = await this.GetSuggestions(requestedQuery);
        if (result.Code == ResultCode.Success)
        {
            SuggestionsReady?.Invoke(this, (requestedQuery: requestedQuery, suggestions: result.Result!));
        }
    }
}
