/*
 * Chart fragment for cloud playlists whose list header also shows the recommended playlist, plus
 * buttons that open other chart screens. The header holder is created when the header view is
 * built. While the fragment is resumed, it follows the recommended playlist's property changes to
 * rebind. Grid or list layout depends on the AllowSpotifyCoverArt setting read when the fragment
 * is built, through the type of ItemAction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Music.D
{
  public sealed class ChartCloudPlaylistFragment : ChartFragmentBase<PlaylistItem>
  {
    /// <summary>
    /// Null until the header view is built; the handlers below use null-conditional calls, so they
    /// do nothing before then.
    /// </summary>
    private HeaderViewHolder headerViewHolder;
    public override ItemActionBase<PlaylistItem> ItemAction { get; } = AppSettingsData.AllowSpotifyCoverArt ? new PlaylistGridItemAction() : new PlaylistItemAction();

    public override System.Func<ViewGroup, View> GetHeaderViewFunc
    {
      get
      {
        return (viewGroup) =>
        {
          var view = LayoutInflater.From(viewGroup.Context).Inflate(AppResource.Layout.main_cloudplaylist_header, viewGroup, false);

          headerViewHolder = new HeaderViewHolder(view, this, CloudPlaylistData.Store.Instance.RecommendedPlaylistItem);

          return view;
        };
      }
    }

    /// <summary>
    /// Derived from ItemAction, so the layout and the adapter always match the action chosen at
    /// construction.
    /// </summary>
    protected override bool EnableGridLayout
    {
      get
      {
        return ItemAction is PlaylistGridItemAction;
      }
    }

    public static ChartCloudPlaylistFragment NewInstance() => new ChartCloudPlaylistFragment();

    public override void OnResume()
    {
      base.OnResume();

      var recommendedPlaylistItem = CloudPlaylistData.Store.Instance.RecommendedPlaylistItem;
      recommendedPlaylistItem.PropertyChanged += RecommendedPlaylistItem_PropertyChanged;
      // Called once directly so the header shows the current item without waiting for a change; e
      // is null here and is not read.
      RecommendedPlaylistItem_PropertyChanged(recommendedPlaylistItem, null);
    }

    public override void OnPause()
    {
      base.OnPause();
      // Pairs with the subscription in OnResume, so the store's item stops calling into the
      // fragment while it is paused.
      CloudPlaylistData.Store.Instance.RecommendedPlaylistItem.PropertyChanged -= RecommendedPlaylistItem_PropertyChanged;
    }

    protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
    {
      if (EnableGridLayout)
      {
        return new PlaylistGridItemViewAdapter(this, recyclerView);
      }
      else
      {
        return new PlaylistItemViewAdapter(this, recyclerView);
      }
    }

    protected override async Task<IEnumerable<PlaylistItem>> GetChart()
    {
      return await (await ChartData.Store.GetInstanceAsync()).GetCloudPlaylistActiveChart();
    }

    protected override async Task<IChartItem> GetActiveChart()
    {
      return (await ChartData.Store.GetInstanceAsync()).ActiveCloudPlaylistChart;
    }

    protected override Task<ICollection<IChartItem>> GetAllCharts()
    {
      return new CloudPlaylistChartItem().GetCharts();
    }

    protected override Task<bool> SetCurrentChart(string chartId)
    {
      return ChartData.Store.Instance.SetCurrentCloudPlaylistChart_Save(chartId);
    }

    /// <summary>
    /// Replaces the base title logic, because here the chart name is shown in the header holder's
    /// refine text.
    /// </summary>
    protected override void UpdateTitle()
    {
      headerViewHolder?.EvaluateHeaderState();
    }

    private void RecommendedPlaylistItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The sender is cast, so it must be a CollectionCloudPlaylistItem.
      headerViewHolder?.Bind((CollectionCloudPlaylistItem)sender);
    }

    /// <summary>
    /// Binds the recommended playlist through SinglePlaylistViewHolder and adds chart navigation
    /// buttons plus a refine control that opens the owner's chart switcher.
    /// </summary>
    private sealed class HeaderViewHolder : SinglePlaylistViewHolder
    {
      private readonly ChartCloudPlaylistFragment owner;
      public View OfflineMusicChartsButton => GetUIElement(AppResource.Id.main_cloudplaylist_chart_offlinemusic);
      public View BillboardButton => GetUIElement(AppResource.Id.main_cloudplaylist_chart_billboard);
      public View ItunesButton => GetUIElement(AppResource.Id.main_cloudplaylist_chart_itunes);
      public View RefineView => GetUIElement(AppResource.Id.main_cloudplaylist_chart_refine);
      public TextView RefineText => (TextView)GetUIElement(AppResource.Id.main_cloudplaylist_chart_refine_text);
      public View RecommendedPlaylistView => GetUIElement(AppResource.Id.main_cloudplaylist_recommendedplaylist);

      public HeaderViewHolder(View view, ChartCloudPlaylistFragment owner, PlaylistItem item) : base(view, owner, item)
      {
        this.owner = owner;
        OfflineMusicChartsButton.Click += async (s, e) => await ActivityTopCharts.Start(typeof(ChartOfflineMusicFragment));
        BillboardButton.Click += async (s, e) => await ActivityTopCharts.Start(typeof(ChartBillboardFragment));
        ItunesButton.Click += async (s, e) => await ActivityTopCharts.Start(typeof(ChartItunesSongFragment));
        RefineView.Click += owner.SwitchChart_Click;

        EvaluateHeaderState();
      }

      public override void Bind(PlaylistItem item)
      {
        base.Bind(item);

        var playlistItem = (CollectionCloudPlaylistItem)item;
        // The recommended section is hidden when it has nothing to show, for example when
        // DisplaySongCount is 0.
        RecommendedPlaylistView.Visibility = playlistItem.DisplaySongCount > 0 ? ViewStates.Visible : ViewStates.Gone;
      }

      public async void EvaluateHeaderState()
      {
        // Loading text appears only while the refine text is empty, so a chart switch keeps the
        // old name until the new one arrives.
        if (string.IsNullOrEmpty(RefineText.Text))
        {
          RefineText.Text = owner.LoadingText;
        }
        RefineText.Text = (await owner.GetActiveChart()).ChartName;
      }
    }
  }
}
