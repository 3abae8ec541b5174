/*
 * Feeds the generic chart fragment base with iTunes podcast chart data. Items come from whichever
 * podcast chart the store marks active, the chart list comes from a new chart item, and a chart
 * selection is saved through the store.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Support.V7.Widget;
using RalvoDor_WS.Chart;

namespace Music.Droid
{
    public sealed class ChartItunesPodcastFragment : ChartFragmentBase<ItunesPodcastChartPodcastItem>
    {
        public static ChartItunesPodcastFragment NewInstance() => new ChartItunesPodcastFragment();

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView) =>
            new PodcastItemViewAdapter<ItunesPodcastChartPodcastItem>(this, recyclerView);

        protected override async Task<IEnumerable<ItunesPodcastChartPodcastItem>> GetChart()
        {
            var store = await ChartData.Store.GetInstanceAsync();

            // Fetches items for the chart currently active in the store, so switching charts
            // changes what this returns.
            return await store.GetPodcastChart(store.ActiveItunesPodcastChart.ChartId);
        }

        protected override async Task<IChartItem> GetActiveChart() =>
            (await ChartData.Store.GetInstanceAsync()).ActiveItunesPodcastChart;

        protected override Task<System.Collections.Generic.ICollection<IChartItem>> GetAllCharts() => new ItunesPodcastChartItem().GetCharts();

        /// <summary>
        /// Reads the store through Instance directly, unlike the other overrides here, which await
        /// GetInstanceAsync.
        /// </summary>
        protected override Task<bool> SetCurrentChart(string chartId) => ChartData.Store.Instance.SetCurrentPodcastChart_Save(chartId);

        public override ItemActionBase<ItunesPodcastChartPodcastItem> ItemAction { get; } = new PodcastItemAction<ItunesPodcastChartPodcastItem>();
    }
}
