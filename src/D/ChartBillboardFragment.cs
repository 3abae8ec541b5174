/*
 * Chart fragment for the Billboard source. Each ChartFragmentBase hook is forwarded to the chart
 * store's Billboard members, and rows use the chart song adapter and action.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
  public sealed class ChartBillboardFragment : ChartFragmentBase<ChartSongItemBase>
  {
    public override ItemActionBase<ChartSongItemBase> ItemAction { get; } = new Chart_ChartSongItemAction();

    public static ChartBillboardFragment NewInstance() => new ChartBillboardFragment();

    protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
    {
      return new ChartSongItemViewAdapter(this, recyclerView);
    }

    protected override async Task<IEnumerable<ChartSongItemBase>> GetChart()
    {
      // The first await gets the store instance; the second gets the active chart's songs.
      return await (await ChartData.Store.GetInstanceAsync()).GetBillboardActiveChart();
    }

    protected override async Task<IChartItem> GetActiveChart()
    {
      return (await ChartData.Store.GetInstanceAsync()).ActiveBillboardChart;
    }

    protected override Task<ICollection<IChartItem>> GetAllCharts()
    {
      return new BillboardChartItem().GetCharts();
    }

    protected override Task<bool> SetCurrentChart(string chartId)
    {
      // ChartFragmentBase reloads the list only when this yields true.
      return ChartData.Store.Instance.SetCurrentBillboardChart_Save(chartId);
    }
  }
}
