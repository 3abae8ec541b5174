/*
 * Caches music charts, cloud playlist categories and article images, and refreshes them from
 * remote providers on a timer. The public getters return cached data at once and start a
 * background refresh when the data is older than its interval; they wait for that refresh only
 * when the cache is empty. Each getter keeps its running task in a field that a UI-thread
 * continuation clears, so repeated calls share one task. Chart lookups go through GetChart and
 * GetOrAddChartItemFromCache, which find or create a cache entry for each chart. The
 * provider-specific Update methods then fill that entry, stamp its time and save through Store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Music;

public partial class ChartData
{
	/// <summary>
	/// These hold the in-flight refresh tasks and are non-null while a refresh runs, so concurrent
	/// getters join it instead of sending another request.
	/// </summary>
	private Task updateCloudPlaylistCategoryListTask;
	private Task updateArticleImagesTask;

	/// <summary>
	/// These hold the in-flight GetChart tasks, one per chart kind; a UI-thread continuation clears
	/// each field once its task finishes.
	/// </summary>
	private Task<CloudPlaylistChartItem> cloudPlaylistActiveChartTask;
	private Task<BillboardChartItem> billboardActiveChartTask;
	private Task<ItunesSongChartItem> itunesSongActiveChartTask;
	private Task<ItunesPodcastChartItem> podcastActiveChart;
	private Task<JamendoSongChartItem> jamendoSongActiveChart;

	public List<CloudPlaylistChartItem> CloudPlaylistCategoryList { get; set; }
	/// <summary>
	/// Holds the UtcTicks of the last Success or NotModified_304 refresh, which is sent back as the
	/// since-time of the next request while the list is non-empty.
	/// </summary>
	public long LastCloudPlaylistCategoryListUpdateTimeUtcTicks { get; set; }

	public List<BackdropImageItem> ArticleImages { get; set; }
	public long LastArticleImagesUpdateTimeUtcTicks { get; set; }

	public List<CloudPlaylistChartItem> CachedCloudPlaylistCharts { get; set; }
	public CloudPlaylistChartItem ActiveCloudPlaylistChart { get; set; }

	public List<BillboardChartItem> CachedBillboardCharts { get; set; }
	public BillboardChartItem ActiveBillboardChart { get; set; }

	public List<ItunesSongChartItem> CachedItunesSongCharts { get; set; }
	public ItunesSongChartItem ActiveItunesSongChart { get; set; }

	public List<ItunesPodcastChartItem> CachedItunesPodcastCharts { get; set; }
	public ItunesPodcastChartItem ActiveItunesPodcastChart { get; set; }
	
	public List<JamendoSongChartItem> CachedJamendoSongCharts { get; set; }
	public JamendoSongChartItem ActiveJamendoSongChart { get; set; }

	/// <summary>
	/// Returns the cached category list and triggers a refresh when TimePassThan reports the update
	/// interval has elapsed or the list is empty.
	/// </summary>
	public async Task<ICollection<CloudPlaylistChartItem>> GetCloudPlaylistCategoryList()
	{
		if (CommonUtilities.TimePassThan(LastCloudPlaylistCategoryListUpdateTimeUtcTicks, Constants.DurationBetweenCloudPlaylistUpdate) ||
		    CloudPlaylistCategoryList.Count == 0)
		{
			if (updateCloudPlaylistCategoryListTask is null)
			{
				updateCloudPlaylistCategoryListTask = UpdateCloudPlaylistCategoryList();
				CommonUtilities.ContinueWithUIThread(updateCloudPlaylistCategoryListTask,
					t => updateCloudPlaylistCategoryListTask = null);
			}

			// Only an empty list makes the caller wait; otherwise the stale list is returned at
			// once and the refresh fills it in place later.
			if (CloudPlaylistCategoryList.Count == 0)
			{
				await updateCloudPlaylistCategoryListTask;
			}
		}

		return CloudPlaylistCategoryList;
	}

	public async Task<List<BackdropImageItem>> GetArticleImages()
	{
		if (CommonUtilities.TimePassThan(LastArticleImagesUpdateTimeUtcTicks, Constants.DurationBetweenArticleImagesUpdate) ||
		    ArticleImages.Count == 0)
		{
			if (updateArticleImagesTask is null)
			{
				updateArticleImagesTask = UpdateArticleImages();
				CommonUtilities.ContinueWithUIThread(updateArticleImagesTask, t => updateArticleImagesTask = null);
			}

			if (ArticleImages.Count == 0)
			{
				await updateArticleImagesTask;
			}
		}

		return ArticleImages;
	}

	/// <summary>
	/// Resolves the active chart's cache entry through GetChart and returns its playlists; the
	/// active item supplies only the ChartId, and the data comes from the cache entry.
	/// </summary>
	public async Task<IList<ChartCloudPlaylistItem>> GetCloudPlaylistActiveChart()
	{
		if (cloudPlaylistActiveChartTask is null)
		{
			cloudPlaylistActiveChartTask = GetChart(ActiveCloudPlaylistChart.ChartId, CachedCloudPlaylistCharts,
				UpdateCloudPlaylistChart);
			CommonUtilities.ContinueWithUIThread(cloudPlaylistActiveChartTask,
				t => cloudPlaylistActiveChartTask = null);
		}

		// Because only the continuation resets the field, a caller that arrives mid-refresh awaits
		// the same task and receives the same cached list.
		return (await cloudPlaylistActiveChartTask).Playlists;
	}

	public async Task<IList<BillboardSongItem>> GetBillboardActiveChart()
	{
		if (billboardActiveChartTask is null)
		{
			billboardActiveChartTask = GetChart(ActiveBillboardChart.ChartId, CachedBillboardCharts,
				UpdateBillboardChart);
			CommonUtilities.ContinueWithUIThread(billboardActiveChartTask, t => billboardActiveChartTask = null);
		}

		return (await billboardActiveChartTask).BillboardSongs;
	}

	public async Task<IList<ItunesSongChartSongItem>> GetItunesSongActiveChart()
	{
		if (itunesSongActiveChartTask is null)
		{
			itunesSongActiveChartTask = GetChart(ActiveItunesSongChart.ChartId, CachedItunesSongCharts,
				UpdateItunesSongChart);
			CommonUtilities.ContinueWithUIThread(itunesSongActiveChartTask, t => itunesSongActiveChartTask = null);
		}

		return (await itunesSongActiveChartTask).Songs;
	}

	public async Task<IList<ItunesPodcastChartPodcastItem>> GetPodcastActiveChart()
	{
		if (podcastActiveChart is null)
		{
			podcastActiveChart = GetChart(ActiveItunesPodcastChart.ChartId, CachedItunesPodcastCharts,
				UpdateItunesPodcastChart);
			CommonUtilities.ContinueWithUIThread(podcastActiveChart, t => podcastActiveChart = null);
		}

		return (await podcastActiveChart).Podcasts;
	}

	public async Task<IList<DiscoveredSongItem>> GetJamendoSongActiveChart()
	{
		if (jamendoSongActiveChart is null)
		{
			jamendoSongActiveChart = GetChart(ActiveJamendoSongChart.ChartId, CachedJamendoSongCharts,
				UpdateJamendoSongChart);
			CommonUtilities.ContinueWithUIThread(jamendoSongActiveChart, t => jamendoSongActiveChart = null);
		}

		return (await jamendoSongActiveChart).Songs;
	}

	/// <summary>
	/// Switches the active chart to the one resolved for chartId and saves only if the id changed;
	/// the return value tells whether it changed.
	/// </summary>
	public async Task<bool> SetCurrentCloudPlaylistChart_Save(string chartId)
	{
		var activeChart = await GetOrAddChartItemFromCache(chartId, false, CachedCloudPlaylistCharts);
		// The resolved id replaces the argument because lookups ignore case: asking for "TOP" when
		// "top" is cached compares "top", and an unknown id resolves to the first catalogue chart.
		chartId = activeChart.ChartId;
		if (ActiveCloudPlaylistChart.ChartId != chartId)
		{
			// The lookup is passed false, so saving happens here, and one save covers both a new
			// cache entry and the new selection.
			ActiveCloudPlaylistChart = (CloudPlaylistChartItem)activeChart.Clone();
			CommonUtilities.FireAndForget(Store.SaveAsync());
			return true;
		}

		return false;
	}

	public async Task<bool> SetCurrentBillboardChart_Save(string chartId)
	{
		var activeChart = await GetOrAddChartItemFromCache(chartId, false, CachedBillboardCharts);
		chartId = activeChart.ChartId;
		if (ActiveBillboardChart.ChartId != chartId)
		{
			ActiveBillboardChart = (BillboardChartItem)activeChart.Clone();
			CommonUtilities.FireAndForget(Store.SaveAsync());
			return true;
		}

		return false;
	}

	public async Task<bool> SetCurrentItunesSongChart_Save(string chartId)
	{
		var activeChart = await GetOrAddChartItemFromCache(chartId, false, CachedItunesSongCharts);
		chartId = activeChart.ChartId;
		if (ActiveItunesSongChart.ChartId != chartId)
		{
			ActiveItunesSongChart = (ItunesSongChartItem)activeChart.Clone();
			CommonUtilities.FireAndForget(Store.SaveAsync());
			return true;
		}

		return false;
	}

	public async Task<bool> SetCurrentPodcastChart_Save(string chartId)
	{
		var activeChart = await GetOrAddChartItemFromCache(chartId, false, CachedItunesPodcastCharts);
		chartId = activeChart.ChartId;
		if (ActiveItunesPodcastChart.ChartId != chartId)
		{
			ActiveItunesPodcastChart = (ItunesPodcastChartItem)activeChart.Clone();
			CommonUtilities.FireAndForget(Store.SaveAsync());
			return true;
		}

		return false;
	}

	public async Task<bool> SetCurrentJamendoSongChart_Save(string chartId)
	{
		var activeChart = await GetOrAddChartItemFromCache(chartId, false, CachedJamendoSongCharts);
		chartId = activeChart.ChartId;
		if (ActiveJamendoSongChart.ChartId != chartId)
		{
			ActiveJamendoSongChart = (JamendoSongChartItem)activeChart.Clone();
			CommonUtilities.FireAndForget(Store.SaveAsync());
			return true;
		}

		return false;
	}

	/// <summary>
	/// Finds or creates the cache entry, then starts updateFunc when the entry is older than
	/// DurationBetweenChartUpdate or empty. Only an empty entry is awaited; otherwise the entry is
	/// returned at once and updated in place when the refresh completes.
	/// </summary>
	private static async Task<T> GetChart<T>(string chartId, IList<T> cache, Func<T, Task> updateFunc)
		where T : IChartItem, new()
	{
		var cachedChartItem = await GetOrAddChartItemFromCache(chartId, true, cache);
		if (CommonUtilities.TimePassThan(cachedChartItem.LastUpdateTimeUtcTicks,
			Constants.DurationBetweenChartUpdate) || cachedChartItem.Count == 0)
		{
			var updateTask = updateFunc(cachedChartItem);
			if (cachedChartItem.Count == 0)
			{
				await updateTask;
			}
		}

		return cachedChartItem;
	}

	/// <summary>
	/// Looks up chartId ignoring case. On a miss it loads the chart catalogue from a new T, takes
	/// the matching chart or else the first one, clones it into the cache and starts a save when
	/// save is true.
	/// </summary>
	private static async Task<T> GetOrAddChartItemFromCache<T>(string chartId, bool save, IList<T> cache)
		where T : IChartItem, new()
	{
		var activeChart = cache.FirstOrDefault(key => key.ChartId.EqualsIgnoreCase(chartId));
		if (activeChart is null)
		{
			var value = await new T().GetCharts();
			// First throws when GetCharts returns an empty catalogue; because of the fallback, a
			// missing id yields the first chart rather than null.
			var chartData = value.FirstOrDefault(key => key.ChartId.EqualsIgnoreCase(chartId)) ?? value.First();
			activeChart = (T)chartData.Clone();
			cache.Add(activeChart);
			if (save)
			{
				CommonUtilities.FireAndForget(Store.SaveAsync());
			}
		}

		return activeChart;
	}

	/// <summary>
	/// Removes each entry whose last update is older than DurationBetweenChartStaleClean; walking
	/// from the end keeps RemoveAt from shifting entries not yet checked.
	/// </summary>
	private static void CleanupStaleCharts<T>(IList<T> cache) where T : IChartItem
	{
		for (var i = cache.Count - 1; i >= 0; i--)
		{
			var chartItem = cache[i];
			if (CommonUtilities.TimePassThan(chartItem.LastUpdateTimeUtcTicks,
				Constants.DurationBetweenChartStaleClean))
			{
				cache.RemoveAt(i);
			}
		}
	}

	private async Task UpdateCloudPlaylistCategoryList()
	{
		// An empty list sends tick zero as the since-time instead of the stored time, so the
		// request does not depend on a timestamp with no data behind it.
		var start = 0L;
		if (CloudPlaylistCategoryList.Count > 0)
		{
			start = LastCloudPlaylistCategoryListUpdateTimeUtcTicks;
		}

		var operation = await CloudPlaylistManager.GetPlaylistCategories(new DateTimeOffset(start, TimeSpan.Zero));
		// The list is replaced only by a non-empty result, so a not-modified reply or an empty
		// payload keeps the current items.
		if (operation.Result is {Length: > 0})
		{
			CloudPlaylistCategoryList.Clear();
			CloudPlaylistCategoryList.AddRange(operation.Result);
		}

		// The timestamp advances and a save starts only on Success or NotModified_304; any other
		// code leaves the data stale, and the next getter call retries.
		if (operation.Code is ResultCode.Success or ResultCode.NotModified_304)
		{
			LastCloudPlaylistCategoryListUpdateTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
			CommonUtilities.FireAndForget(Store.SaveAsync());
		}
	}

	/// <summary>
	/// Applies the same refresh pattern as the category list to ArticleImages, using
	/// BillboardManager as the source.
	/// </summary>
	private async Task UpdateArticleImages()
	{
		var start = 0L;
		if (ArticleImages.Count > 0)
		{
			start = LastArticleImagesUpdateTimeUtcTicks;
		}

		var operation = await BillboardManager.LoadArticleImages(new DateTimeOffset(start, TimeSpan.Zero));
		if (operation.Result?.Count > 0)
		{
			ArticleImages.Clear();
			ArticleImages.AddRange(operation.Result);
		}

		if (operation.Code is ResultCode.Success or ResultCode.NotModified_304)
		{
			LastArticleImagesUpdateTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
			CommonUtilities.FireAndForget(Store.SaveAsync());
		}
	}

	/// <summary>
	/// The chart updaters share one pattern: send tick zero or the entry's last update time,
	/// replace the item list only with a non-empty result, and stamp the time and save only on
	/// Success or NotModified_304. They change the cached entry that GetChart has already returned.
	/// </summary>
	private async Task UpdateCloudPlaylistChart(CloudPlaylistChartItem cachedChartItem)
	{
		var start = 0L;
		if (cachedChartItem.Playlists.Count > 0)
		{
			start = cachedChartItem.LastUpdateTimeUtcTicks;
		}

		var operation =
			await CloudPlaylistManager.GetPlaylistCategory(cachedChartItem.ChartId, new DateTimeOffset(start, TimeSpan.Zero));
		if (operation.Result?.Count > 0)
		{
			cachedChartItem.Playlists.Clear();
			cachedChartItem.Playlists.AddRange(operation.Result);
		}

		if (operation.Code is ResultCode.Success or ResultCode.NotModified_304)
		{
			cachedChartItem.LastUpdateTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
			CommonUtilities.FireAndForget(Store.SaveAsync());
		}
	}

	private async Task UpdateBillboardChart(BillboardChartItem cachedChartItem)
	{
		var start = 0L;
		if (cachedChartItem.BillboardSongs.Count > 0)
		{
			start = cachedChartItem.LastUpdateTimeUtcTicks;
		}

		var operation =
			await BillboardManager.GetBillboardChart(cachedChartItem.ChartId, new DateTimeOffset(start, TimeSpan.Zero));
		if (operation.Result?.Count > 0)
		{
			cachedChartItem.BillboardSongs.Clear();
			cachedChartItem.BillboardSongs.AddRange(operation.Result);
		}

		if (operation.Code is ResultCode.Success or ResultCode.NotModified_304)
		{
			cachedChartItem.LastUpdateTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
			CommonUtilities.FireAndForget(Store.SaveAsync());
		}
	}

	private async Task UpdateItunesSongChart(ItunesSongChartItem cachedChartItem)
	{
		var start = 0L;
		if (cachedChartItem.Songs.Count > 0)
		{
			start = cachedChartItem.LastUpdateTimeUtcTicks;
		}

		var operation =
			await ItunesSearchHelper.QuerySongCharts(cachedChartItem.ChartId, new DateTimeOffset(start, TimeSpan.Zero));
		if (operation.Result?.Count > 0)
		{
			var oldSongItems = cachedChartItem.Songs.ToDictionary(k => k.Data.id);
			cachedChartItem.Songs.Clear();
			cachedChartItem.Songs.AddRange(operation.Result);
		}

		if (operation.Code is ResultCode.Success or ResultCode.NotModified_304)
		{
			cachedChartItem.LastUpdateTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
			CommonUtilities.FireAndForget(Store.SaveAsync());
		}
	}

	/// <summary>
	/// Unlike the other updaters, this one merges podcasts: an incoming podcast whose id matches an
	/// old item updates that old object's Data and reuses it, while new ids use the incoming item.
	/// </summary>
	private async Task UpdateItunesPodcastChart(ItunesPodcastChartItem cachedChartItem)
	{
		var start = 0L;
		if (cachedChartItem.Podcasts.Count > 0)
		{
			start = cachedChartItem.LastUpdateTimeUtcTicks;
		}

		var operation =
			await ItunesSearchHelper.QueryPodcastCharts(cachedChartItem.ChartId, new DateTimeOffset(start, TimeSpan.Zero));
		if (operation.Result?.Count > 0)
		{
			// ToDictionary throws on duplicate keys, so the cached podcasts must have distinct
			// Data.id.attributes.id values.
			var oldPodcastItems = cachedChartItem.Podcasts.ToDictionary(k => k.Data.id.attributes.id);
			cachedChartItem.Podcasts.Clear();

			foreach (var p in operation.Result)
			{
				if (oldPodcastItems.TryGetValue(p.Data.id.attributes.id, out ItunesPodcastChartPodcastItem oldItem))
				{
					oldItem.Data = p.Data;
				}
				else
				{
					oldItem = p;
				}

				// Each kept or new podcast receives a new key from GetNextOrderingKey in result
				// order, so a reused object does not keep its earlier position.
				oldItem.OrderingKey = OrderingAware.GetNextOrderingKey();
				cachedChartItem.Podcasts.Add(oldItem);
			}
		}

		if (operation.Code is ResultCode.Success or ResultCode.NotModified_304)
		{
			cachedChartItem.LastUpdateTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
			CommonUtilities.FireAndForget(Store.SaveAsync());
		}
	}

	/// <summary>
	/// Refreshes Jamendo songs through JamendoProvider.Instance and replaces the song list whole,
	/// like the other updaters except the podcast one.
	/// </summary>
	private async Task UpdateJamendoSongChart(JamendoSongChartItem cachedChartItem)
	{
		var start = 0L;
		if (cachedChartItem.Songs.Count > 0)
		{
			start = cachedChartItem.LastUpdateTimeUtcTicks;
		}

		var operation = await JamendoProvider.Instance.GetJamendoChart(cachedChartItem.ChartId, new DateTimeOffset(start, TimeSpan.Zero));
		if (operation.Result?.Count > 0)
		{
			cachedChartItem.Songs.Clear();
			cachedChartItem.Songs.AddRange(operation.Result);
		}

		if (operation.Code is ResultCode.Success or ResultCode.NotModified_304)
		{
			cachedChartItem.LastUpdateTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
			CommonUtilities.FireAndForget(Store.SaveAsync());
		}
	}
}
