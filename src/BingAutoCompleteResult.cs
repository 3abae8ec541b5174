/*
 * Plain data classes nesting a result into suggestion groups, each holding a list of suggestions
 * with display text, query, URL and kind; properties keep lowercase key-style names, and _type
 * keeps its leading underscore as written.
 */
using System.Collections.Generic;

namespace Music
{
    public class BingAutoCompleteResult
    {
        public string _type { get; set; }
        public Instrumentation instrumentation { get; set; }
        public QueryContext queryContext { get; set; }
        /// <summary>
        /// Lists start null until assigned because no constructor creates them, so callers must
        /// check before iterating.
        /// </summary>
        public List<SuggestionGroup> suggestionGroups { get; set; }
    }

    public class Instrumentation
    {
        public string pingUrlBase { get; set; }
        public string pageLoadPingUrl { get; set; }
    }

    public class QueryContext
    {
        public string originalQuery { get; set; }
    }

    public class SearchSuggestion
    {
        public string url { get; set; }
        public string urlPingSuffix { get; set; }
        public string displayText { get; set; }
        public string query { get; set; }
        public string searchKind { get; set; }
    }

    public class SuggestionGroup
    {
        public string name { get; set; }
        public List<SearchSuggestion> searchSuggestions { get; set; }
    }
}
