/*
 * Repairs a freshly loaded chart state before use: any missing list is replaced with an empty one,
 * each active chart selection gets a fallback, and cached charts judged stale are pruned. Store is
 * the shared persistence point that every save in ChartData goes through.
 */
using System.Collections.Generic;
using System.Linq;

namespace Music;

public partial class ChartData
{
	public static readonly StorageInstance<ChartData> Store = new StorageInstance<ChartData>(OnLoaded);

	private static void OnLoaded(ChartData instance)
	{
		instance.CloudPlaylistCategoryList ??= new List<CloudPlaylistChartItem>();
		instance.ArticleImages ??= new List<BackdropImageItem>();

		instance.CachedCloudPlaylistCharts ??= new List<CloudPlaylistChartItem>();
		// An absent active chart falls back first to the first cached chart of its kind, then to
		// the first entry of that type's AllCharts; First throws if that collection is empty.
		instance.ActiveCloudPlaylistChart ??= instance.CachedCloudPlaylistCharts.FirstOrDefault();
		instance.ActiveCloudPlaylistChart ??= CloudPlaylistChartItem.AllCharts.First();

		instance.CachedBillboardCharts ??= new List<BillboardChartItem>();
		instance.ActiveBillboardChart ??= instance.CachedBillboardCharts.FirstOrDefault();
		instance.ActiveBillboardChart ??= BillboardChartItem.AllCharts.First();

		instance.CachedItunesSongCharts ??= new List<ItunesSongChartItem>();
		instance.ActiveItunesSongChart ??= instance.CachedItunesSongCharts.FirstOrDefault();
		instance.ActiveItunesSongChart ??= ItunesSongChartItem.AllCharts.First();

		instance.CachedItunesPodcastCharts ??= new List<ItunesPodcastChartItem>();
		instance.ActiveItunesPodcastChart ??= instance.CachedItunesPodcastCharts.FirstOrDefault();
		instance.ActiveItunesPodcastChart ??= ItunesPodcastChartItem.AllCharts.First();

		instance.CachedJamendoSongCharts ??= new List<JamendoSongChartItem>();
		instance.ActiveJamendoSongChart ??= instance.CachedJamendoSongCharts.FirstOrDefault();
		instance.ActiveJamendoSongChart ??= JamendoSongChartItem.AllCharts.First();

		// Pruning runs after the fallbacks, so an active chart may name an entry that is no longer
		// cached; a later lookup by its ChartId adds it back on demand.
		CleanupStaleCharts(instance.CachedCloudPlaylistCharts);
		CleanupStaleCharts(instance.CachedBillboardCharts);
		CleanupStaleCharts(instance.CachedItunesSongCharts);
		CleanupStaleCharts(instance.CachedItunesPodcastCharts);
		CleanupStaleCharts(instance.CachedJamendoSongCharts);
	}
}
