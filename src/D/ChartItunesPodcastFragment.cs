/*
 * Chart fragment for iTunes podcasts. It routes every ChartFragmentBase hook to the chart store's
 * podcast members and shows items with the generic podcast adapter and action, typed to the chart
 * podcast item.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
  public sealed class ChartItunesPodcastFragment : ChartFragmentBase<ItunesPodcastChartPodcastItem>
  {
    public override ItemActionBase<ItunesPodcastChartPodcastItem> ItemAction { get; } = new PodcastItemAction<ItunesPodcastChartPodcastItem>();

    public static ChartItunesPodcastFragment NewInstance() => new ChartItunesPodcastFragment();

    protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
    {
      return new PodcastItemViewAdapter<ItunesPodcastChartPodcastItem>(this, recyclerView);
    }

    protected override async Task<IEnumerable<ItunesPodcastChartPodcastItem>> GetChart()
    {
      // The first await gets the store instance; the second gets the active podcast chart's items.
      return await (await ChartData.Store.GetInstanceAsync()).GetPodcastActiveChart();
    }

    protected override async Task<IChartItem> GetActiveChart()
    {
      return (await ChartData.Store.GetInstanceAsync()).ActiveItunesPodcastChart;
    }

    protected override Task<ICollection<IChartItem>> GetAllCharts()
    {
      return new ItunesPodcastChartItem().GetCharts();
    }

    protected override Task<bool> SetCurrentChart(string chartId)
    {
      // The base class clears and reloads the list only when this yields true.
      return ChartData.Store.Instance.SetCurrentPodcastChart_Save(chartId);
    }
  }
}
