/*
 * Base for chart screens. Subclasses supply how to fetch the items, the active chart and every
 * available chart, and how to select a chart. This class drives loading, the title header and
 * chart switching. The header click opens a category popup, then a chart popup when a category
 * holds several charts, and a successful switch clears the items and reloads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
  public abstract class ChartFragmentBase<T> : ItemListFragmentBase<T> where T : IEquatable<T>, IComparable<T>
  {
    private TextView textViewTitle;

    /// <summary>
    /// Kept sorted by T's comparison; Reload casts back to this type to refill it.
    /// </summary>
    public override IList<T> Items { get; } = new SortedSetObservableCollection<T>();
    protected abstract Task<IEnumerable<T>> GetChart();
    protected abstract Task<IChartItem> GetActiveChart();
    protected abstract Task<ICollection<IChartItem>> GetAllCharts();
    protected abstract Task<bool> SetCurrentChart(string chartId);
    public override Func<ViewGroup, View> GetHeaderViewFunc
    {
      get
      {
        return (viewGroup) =>
        {
          var view = LayoutInflater.From(viewGroup.Context).Inflate(AppResource.Layout.main_chart_header, viewGroup, false);

          textViewTitle = view.FindViewById<TextView>(AppResource.Id.main_chart_refine_text);

          view.Click += SwitchChart_Click;

          // Called as soon as the header exists, so the title does not wait for the next reload.
          UpdateTitle();

          return view;
        };
      }
    }
    protected override string NoItemsStatusText => ConnectivityHelper.Instance.IsLastKnownOffline_UI() ? AppResource.String.message_no_connectivity : AppResource.String.message_generic_error;

    public override async void OnActivityCreated(Bundle savedInstanceState)
    {
      base.OnActivityCreated(savedInstanceState);

      // Passing true re-saves the active chart before loading and refreshes the title if that
      // succeeds.
      await Reload(true);
    }

    protected virtual async void UpdateTitle()
    {
      if (textViewTitle != null)
      {
        // Does nothing before the header exists; otherwise loading text shows only while the title
        // is empty, followed by the active chart's name.
        if (string.IsNullOrEmpty(textViewTitle.Text))
        {
          textViewTitle.Text = LoadingText;
        }
        textViewTitle.Text = (await GetActiveChart()).ChartName;
      }
    }

    protected async void SwitchChart_Click(object sender, EventArgs e)
    {
      ((ActivityBase)Activity).FinishActionMode();

      var allCharts = await GetAllCharts();

      // One popup entry per distinct category, each using the chart list fetched here.
      AndroidHelper.ShowPopup((View)sender, nameof(SwitchChart_Click), allCharts.Select(x => x.ChartCategory).Distinct().Select(category => (category, new Action(() => OnChartMenuClick((View)sender, category, allCharts)))));
    }

    private async Task Reload(bool ensureActiveChartValid = false)
    {
      UpdateTitle();

      Loading = true;

      if (ensureActiveChartValid)
      {
        var currentChart = await GetActiveChart();
        if (await SetCurrentChart(currentChart.ChartId))
        {
          UpdateTitle();
        }
      }

      var items = (SortedSetObservableCollection<T>)Items;
      items.ReloadInOrder((await GetChart()));

      Loading = false;
    }

    private void OnChartMenuClick(View sender, string category, ICollection<IChartItem> allCharts)
    {
      var matches = allCharts.Where(k => k.ChartCategory == category).ToArray();

      // A category with one chart is applied at once; with two or more, a second popup lists their
      // names.
      if (matches.Length == 1)
      {
        SetCurrentChartAndReload(matches[0].ChartId);
      }
      else
      {
        AndroidHelper.ShowPopup(sender, nameof(OnChartMenuClick), matches.Select(k => (k.ChartName, new Action(() => SetCurrentChartAndReload(k.ChartId)))));
      }
    }

    private async void SetCurrentChartAndReload(string chartId)
    {
      var chartType = GetType().Name;
      Logger.LogEvent("ChartAndPlaylistSubscription", ("Type_Chart", chartType), ("SetCurrentChart_" + chartType, chartId));

      // The list is cleared only when the store accepts the chart; a false result leaves
      // everything as it was.
      if (await SetCurrentChart(chartId))
      {
        Items.Clear();
        await Reload();
      }
    }
  }
}
