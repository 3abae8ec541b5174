/*
 * Runs a search across every enabled online provider at once and merges their results into one
 * array. Providers come from the static AllProviders list and are enabled by their class name in
 * app settings. Each provider's searches run concurrently and are awaited together. Ordering keys
 * are then reset in round-robin order before the results are flattened.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Music
{
    public abstract class OnlineMusicSearchProvider : IPlayableProvider
    {
        public static readonly OnlineMusicSearchProvider[] AllProviders = new OnlineMusicSearchProvider[] { new SoundCloudProvider(), new JamendoProvider() };

        public abstract Task<OperationResult<List<DiscoveredSongItem>>> Search(string query);

        public abstract Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser);

        public abstract string GetSongUniqueId(string uriRetrieverKey);

        public static async Task<OperationResult<DiscoveredSongItem[]>> PerformSearch(string query)
        {
            var resultCode = ResultCode.Error;

            var discoveredItems = Array.Empty<DiscoveredSongItem>();

            // Filters providers by checking each class name against the configured SearchProviders
            // setting.
            var searchTasks = AllProviders.Where(k => CommonUtilities.ContainsIgnoreCase(AppSettingsData.Store.Instance.AppConfig.SearchProviders, k.GetType().Name));

            if (searchTasks.Any())
            {
                var itemResults = await Task.WhenAll(searchTasks.Select(k => k.Search(query)))
                                            .ConfigureAwait(false);

                // Success if any provider succeeded, else NoConnectivity if any reported it, else
                // Error; items from every provider are merged either way.
                if (itemResults.Any(k => k.Code == ResultCode.Success))
                {
                    resultCode = ResultCode.Success;
                }
                else if (itemResults.Any(k => k.Code == ResultCode.NoConnectivity))
                {
                    resultCode = ResultCode.NoConnectivity;
                }

                // The sequence is non-empty here, so Max has a value.
                var maxResultCount = itemResults.Select(k => k.Result.Count)
                                                .Max();

                // Visits items rank by rank across providers; with lists A of 2 and B of 1 the
                // order is A0, B0, A1.
                for (var i = 0; i < maxResultCount; i++)
                {
                    foreach (var item in itemResults)
                    {
                        if (i < item.Result.Count)
                        {
                            item.Result[i]
                                .ResetOrderingKey();
                        }
                    }
                }

                discoveredItems = itemResults.SelectMany(k => k.Result)
                                             .ToArray();
            }

            // With no enabled provider, returns Error and an empty array.
            return new OperationResult<DiscoveredSongItem[]>(resultCode, discoveredItems);
        }
    }
}
