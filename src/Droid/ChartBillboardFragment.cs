/*
 * Feeds a chart list fragment with Billboard songs, using the chart song adapter and action. The
 * list of available charts comes from a new BillboardChartItem. The active chart and its songs
 * come from the store returned by GetInstanceAsync, and a chosen chart is saved through
 * Store.Instance.
 */
namespace Music.Droid
{
    using Android.Support.V7.Widget;
    using CollectionData;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public sealed class ChartBillboardFragment : ChartFragmentBase<ChartSongItemBase>
    {
        public override ItemActionBase<ChartSongItemBase> ItemAction { get; } = new Chart_ChartSongItemAction();

        public static ChartBillboardFragment NewInstance() => new ChartBillboardFragment();

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView) => new ChartSongItemViewAdapter(this, recyclerView);

        protected override async Task<IEnumerable<ChartSongItemBase>> GetChart()
        {
            var chartStore = await ChartData.Store.GetInstanceAsync();
            // The song fetch uses the active chart's ChartId, so it loads whichever chart the
            // store currently marks active.
            return await chartStore.GetBillboardChart(chartStore.ActiveBillboardChart.ChartId);
        }

        protected override async Task<IChartItem> GetActiveChart() => (await ChartData.Store.GetInstanceAsync()).ActiveBillboardChart;

        protected override Task<ICollection<IChartItem>> GetAllCharts() => (new BillboardChartItem()).GetCharts();

        protected override Task<bool> SetCurrentChart(string chartId) => ChartData.Store.Instance.SetCurrentBillboardChart_Save(chartId);
    }
}
