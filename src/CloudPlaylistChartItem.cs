/*
 * A chart entry for cloud playlist categories, holding chart identity fields and the playlists
 * loaded for that chart. GetCharts lists the available charts from the chart store, and falls back
 * to a built-in top-lists chart when the store has none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    public class CloudPlaylistChartItem : IChartItem
    {
        private const string TopListsChartId = "cloudcategory-toplists";

        /// <summary>
        /// Derived from Playlists and excluded from XML serialization, so it is never persisted
        /// separately.
        /// </summary>
        [XmlIgnore]
        public int Count => Playlists.Count;

        public string ChartId { get; set; }

        public string ChartName { get; set; }

        public string ChartCategory { get; set; }

        public long LastUpdateTimeUtcTicks { get; set; }

        public List<ChartCloudPlaylistItem> Playlists { get; set; } = new List<ChartCloudPlaylistItem>();

        public string GetChartName()
        {
            return ChartName;
        }

        /// <summary>
        /// Copies only the identity fields, so the clone starts with an empty Playlists list and
        /// LastUpdateTimeUtcTicks of 0.
        /// </summary>
        public IChartItem Clone()
        {
            return new CloudPlaylistChartItem()
            {
                ChartId = ChartId,
                ChartName = ChartName,
                ChartCategory = ChartCategory
            };
        }

        public async Task<ICollection<IChartItem>> GetCharts()
        {
            var playlistChartItems = await ChartData.Store.Instance.GetCloudPlaylistCategoryList();
            IChartItem[] results;
            // An empty store list means no categories are saved yet, so the single built-in entry
            // is returned instead.
            if (playlistChartItems.Count <= 0)
            {
                results = AllCharts;//If it's the first time, default to TopLists
            }
            else
            {
                results = playlistChartItems.Cast<IChartItem>().ToArray();
            }
            return results;
        }

        /// <summary>
        /// Exactly one default chart; its name and category both come from the same localized
        /// string.
        /// </summary>
        public static readonly CloudPlaylistChartItem[] AllCharts = new CloudPlaylistChartItem[]
        {
            new CloudPlaylistChartItem(){ ChartId = TopListsChartId, ChartName = AppResource.String.hot_music_dropdown_top_lists, ChartCategory = AppResource.String.hot_music_dropdown_top_lists },
        };
    }
}
