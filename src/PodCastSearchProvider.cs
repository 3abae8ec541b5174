/*
 * Runs a podcast search on every provider in AllProviders at once and merges their results into
 * one collection with a single result code; the array holds one provider.
 */
using System.Linq;

namespace Music
{
    public abstract class PodcastSearchProvider
    {
        public abstract Task<OperationResult<List<DiscoveredPodcastItem>>> Search(string query);

        static readonly PodcastSearchProvider[] AllProviders = new PodcastSearchProvider[]
        {
            new ItunesPodcastSearchProvider()
        };

        public static async Task<OperationResult<ICollection<DiscoveredPodcastItem>>> PerformSearch(string query)
        {
            var datas = await Task.WhenAll(AllProviders.Select(k => k.Search(query))).ConfigureAwait(false);

            // The code is Success if any provider succeeded, else NoConnectivity if any reported
            // it, else Error; for example, Error plus NoConnectivity gives NoConnectivity.
            ResultCode resultCode = ResultCode.Error;
            if (datas.Any(k => k.Code == ResultCode.Success))
            {
                resultCode = ResultCode.Success;
            }
            else if (datas.Any(k => k.Code == ResultCode.NoConnectivity))
            {
                resultCode = ResultCode.NoConnectivity;
            }

            // reset order
            {
                // Ordering keys are reset round-robin by rank: item 0 of each provider, then item
                // 1 of each, up to the length of the longest list.
                var maxCount = datas.Select(k => k.Result.Count).Max();
                for (int i = 0; i < maxCount; ++i)
                {
                    foreach (var data in datas)
                    {
                        if (i < data.Result.Count)
                        {
                            data.Result[i].ResetOrderingKey();
                        }
                    }
                }
            }

            var r = datas.SelectMany(k => k.Result).ToArray();

            return new OperationResult<ICollection<DiscoveredPodcastItem>>(resultCode, r, "");
        }
    }
}
