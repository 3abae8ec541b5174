/*
 * Chart fragment opened by the cloud playlist header's offline music button. It routes every
 * ChartFragmentBase hook to the chart store's Jamendo song members and shows discovered songs with
 * the search song action.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
  public sealed class ChartOfflineMusicFragment : ChartFragmentBase<DiscoveredSongItem>
  {
    public override ItemActionBase<DiscoveredSongItem> ItemAction { get; } = new Search_SongItemAction<DiscoveredSongItem>();

    public static ChartOfflineMusicFragment NewInstance() => new ChartOfflineMusicFragment();

    protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
    {
      return new SongItemViewAdapter<DiscoveredSongItem>(this, recyclerView);
    }

    protected override async Task<IEnumerable<DiscoveredSongItem>> GetChart()
    {
      // The first await gets the store instance; the second gets the active Jamendo song chart's
      // items.
      return await (await ChartData.Store.GetInstanceAsync()).GetJamendoSongActiveChart();
    }

    protected override async Task<IChartItem> GetActiveChart()
    {
      return (await ChartData.Store.GetInstanceAsync()).ActiveJamendoSongChart;
    }

    protected override Task<ICollection<IChartItem>> GetAllCharts()
    {
      return new JamendoSongChartItem().GetCharts();
    }

    protected override Task<bool> SetCurrentChart(string chartId)
    {
      // The base class clears and reloads the list only when this yields true.
      return ChartData.Store.Instance.SetCurrentJamendoSongChart_Save(chartId);
    }
  }
}
