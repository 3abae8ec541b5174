/*
 * Chart fragment for iTunes songs. It routes every ChartFragmentBase hook to the chart store's
 * iTunes song members and reuses the chart song adapter and action.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
  public sealed class ChartItunesSongFragment : ChartFragmentBase<ChartSongItemBase>
  {
    public override ItemActionBase<ChartSongItemBase> ItemAction { get; } = new Chart_ChartSongItemAction();

    public static ChartItunesSongFragment NewInstance() => new ChartItunesSongFragment();

    protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
    {
      return new ChartSongItemViewAdapter(this, recyclerView);
    }

    protected override async Task<IEnumerable<ChartSongItemBase>> GetChart()
    {
      // The first await gets the store instance; the second gets the active iTunes song chart's
      // items.
      return await (await ChartData.Store.GetInstanceAsync()).GetItunesSongActiveChart();
    }

    protected override async Task<IChartItem> GetActiveChart()
    {
      return (await ChartData.Store.GetInstanceAsync()).ActiveItunesSongChart;
    }

    protected override Task<ICollection<IChartItem>> GetAllCharts()
    {
      return new ItunesSongChartItem().GetCharts();
    }

    protected override Task<bool> SetCurrentChart(string chartId)
    {
      // The base class clears and reloads the list only when this yields true.
      return ChartData.Store.Instance.SetCurrentItunesSongChart_Save(chartId);
    }
  }
}
