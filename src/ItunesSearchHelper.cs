/*
 * Queries iTunes for top-100 song and podcast charts and for podcast search results, and turns the
 * JSON into app items. Each endpoint template keeps a {countrycode} placeholder, which
 * HttpGetWithCountryCode fills with the device's country and, if that request fails, with "us".
 * Every query returns an OperationResult with a non-null list. The code is the HTTP outcome when
 * the request failed, including NotModified_304, and Error when the JSON lacks the expected list.
 * In both cases the list is empty.
 */
namespace Music;

public static class ItunesSearchHelper
{
    private const string DefaultCountryCode = "us";
    /// <summary>
    /// {countrycode} and {genre} are replaced by ordinal string replacement, not string.Format.
    /// </summary>
    private const string PodcastChartsEndpoint100 = "https://itunes.apple.com/{countrycode}/rss/toppodcasts/limit=100/genre={genre}/json";
    private const string SongChartsEndpoint100 = "https://itunes.apple.com/{countrycode}/rss/topsongs/limit=100/genre={genre}/json";
    /// <summary>
    /// Positional format slots; the country slot is filled with the literal "{countrycode}" so that
    /// HttpGetWithCountryCode can replace it later.
    /// </summary>
    private const string PodcastSearchEndpoint = "https://itunes.apple.com/search?media=podcast&term={0}&limit={1}&country={2}";

    public static async Task<OperationResult<List<ItunesSongChartSongItem>>> QuerySongCharts(string genre, DateTimeOffset ifModifiedSince)
    {
        List<ItunesSongChartSongItem> items = [];
        var resultCode = ResultCode.Error;
        
        // Genre is substituted first; the raw template, without genre or country, is passed as the
        // URI to log.
        var response = await HttpGetWithCountryCode(SongChartsEndpoint100.Replace("{genre}", genre, StringComparison.Ordinal), SongChartsEndpoint100, ifModifiedSince).ConfigureAwait(false);
            
        if (response.Code != ResultCode.Success)
        {
            resultCode = response.Code;
        }
        else
        {
            // If the JSON does not parse or has no feed entry list, the code stays Error and the
            // list stays empty.
            var chart = CommonUtilities.ReadToObject<ItunesChartJson>(response.Result!);
            if (chart?.feed?.entry != null)
            {
                resultCode = ResultCode.Success;
                foreach (var entry in chart.feed.entry)
                {
                    // Entries with a blank imname label are dropped, but the result is still
                    // Success.
                    if (!string.IsNullOrWhiteSpace(entry?.imname?.label))
                    {
                        items.Add(ItunesSongChartSongItem.Create(entry));
                    }
                }
            }
        }
        
        return new OperationResult<List<ItunesSongChartSongItem>>(resultCode, items);
    }

    public static async Task<OperationResult<List<ItunesPodcastChartPodcastItem>>> QueryPodcastCharts(string genre, DateTimeOffset ifModifiedSince)
    {
        List<ItunesPodcastChartPodcastItem> items = [];
        var resultCode = ResultCode.Error;
        
        // Same flow as QuerySongCharts, but builds podcast chart items.
        var response = await HttpGetWithCountryCode(PodcastChartsEndpoint100.Replace("{genre}", genre, StringComparison.Ordinal), PodcastChartsEndpoint100, ifModifiedSince).ConfigureAwait(false);
            
        if (response.Code != ResultCode.Success)
        {
            resultCode = response.Code;
        }
        else
        {
            var chart = CommonUtilities.ReadToObject<ItunesChartJson>(response.Result!);
            if (chart?.feed?.entry != null)
            {
                resultCode = ResultCode.Success;
                foreach (var entry in chart.feed.entry)
                {
                    if (!string.IsNullOrWhiteSpace(entry?.imname?.label))
                    {
                        items.Add(ItunesPodcastChartPodcastItem.Create(entry));
                    }
                }
            }
        }
        
        return new OperationResult<List<ItunesPodcastChartPodcastItem>>(resultCode, items);
    }

    public static Task<OperationResult<List<DiscoveredPodcastItem>>> PodcastChartSearch(string title, string artist)
    {
        // Searches on title plus artist, limited to 5 results, unlike the 50 used for free-text
        // search.
        return PodcastSearchInternal(string.Format(CultureInfo.InvariantCulture, PodcastSearchEndpoint, Uri.EscapeDataString(title + " " + artist), 5, "{countrycode}"), PodcastSearchEndpoint);
    }

    public static Task<OperationResult<List<DiscoveredPodcastItem>>> PodcastSearch(string query)
    {
        return PodcastSearchInternal(string.Format(CultureInfo.InvariantCulture, PodcastSearchEndpoint, Uri.EscapeDataString(query), 50, "{countrycode}"), PodcastSearchEndpoint);
    }
    
    private static async Task<OperationResult<List<DiscoveredPodcastItem>>> PodcastSearchInternal(string endpoint, string requestUriToLog)
    {
        List<DiscoveredPodcastItem> items = [];
        var resultCode = ResultCode.Error;
        
        var response = await HttpGetWithCountryCode(endpoint, requestUriToLog).ConfigureAwait(false);
            
        if (response.Code != ResultCode.Success)
        {
            resultCode = response.Code;
        }
        else
        {
            var searchResult = CommonUtilities.ReadToObject<ItunesSearchResultJson>(response.Result!);
            if (searchResult?.results != null)
            {
                resultCode = ResultCode.Success;
                foreach (var json in searchResult.results)
                {
                    // Only results with a non-blank collectionName and a non-empty feedUrl become
                    // items.
                    if (json != null && !string.IsNullOrWhiteSpace(json.collectionName) && !string.IsNullOrEmpty(json.feedUrl))
                    {
                        items.Add(DiscoveredPodcastItem.Create(json));
                    }
                }
            }
        }
        
        return new OperationResult<List<DiscoveredPodcastItem>>(resultCode, items);
    }

    /// <summary>
    /// Makes at most two requests: one with the device's lowercased country code, then one with
    /// "us". Example: "de" fails with 400, the failure is debug-logged and the request is retried
    /// with "us". If the "us" request also fails, its code is returned with an empty string.
    /// </summary>
    private static async Task<OperationResult<string>> HttpGetWithCountryCode(string endpointWithoutCountryCode, string requestUriToLog, DateTimeOffset? ifModifiedSince = null)
    {
        var countryCode = PlatformUtilities.GetTwoLetterCountryCode().ToLowerInvariant();
        if (string.IsNullOrEmpty(countryCode))
        {
            countryCode = DefaultCountryCode;
        }
        
        while (true)
        {
            var unsupportedStatusCodes = !CommonUtilities.EqualsIgnoreCase(countryCode, DefaultCountryCode) ? new[] { HttpStatusCode.BadRequest } : null; // throw on 400 -- maybe an invalid localization for the country
            var response = await HttpHelper.HttpGet(endpointWithoutCountryCode.Replace("{countrycode}", countryCode, StringComparison.Ordinal), nameof(ItunesSearchHelper), ifModifiedSince, unsupportedStatusCodes, requestUriToLog).ConfigureAwait(false);
            
            // A 304 response is a final answer and does not trigger the fallback.
            if (response.Code == ResultCode.Success || response.Code == ResultCode.NotModified_304)
            {
                return response;
            }
                
            // When the failing request already used "us", including when the device country is
            // "us", no retry is made.
            if (CommonUtilities.EqualsIgnoreCase(countryCode, DefaultCountryCode))
            {
                return new OperationResult<string>(response.Code, string.Empty);
            }

            if (response.Code == ResultCode.BadRequest_400)
            {
                "ItunesChartCountryNotFound".LogDebug(countryCode);
            }
            
            // Any failure other than success or 304 falls back to "us", not only a 400.
            countryCode = DefaultCountryCode;
        }
    }
}
