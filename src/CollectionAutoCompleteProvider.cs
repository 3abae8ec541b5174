/*
 * Supplies suggestions from CollectionSongSearchHelper.Search, called with
 * excludeOnlineIfNoConnectivity false, and always reports Success, so SuggestionsReady is raised
 * even when nothing matches.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music;

public sealed class CollectionAutoCompleteProvider : AutoCompleteProvider<DiscoveredSongItem>
{
    protected override async Task<OperationResult<ICollection<DiscoveredSongItem>>> GetSuggestions(string requestedQuery)
    {
        ICollection<DiscoveredSongItem> result = await CollectionSongSearchHelper.Search(requestedQuery, excludeOnlineIfNoConnectivity: false);
        return new OperationResult<ICollection<DiscoveredSongItem>>(ResultCode.Success, result);
    }
}
