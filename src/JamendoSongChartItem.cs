/*
 * A chart entry for Jamendo genres, holding chart identity fields and the songs loaded for that
 * chart. Unlike the cloud playlist chart, the list of charts is fixed in code rather than read
 * from a store.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    public class JamendoSongChartItem : IChartItem
    {
        /// <summary>
        /// Derived from Songs and left out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public int Count => Songs.Count;

        public string ChartId { get; set; }

        public string ChartName { get; set; }

        public string ChartCategory { get; set; }

        public long LastUpdateTimeUtcTicks { get; set; }

        public List<DiscoveredSongItem> Songs { get; set; } = new List<DiscoveredSongItem>();

        public string GetChartName()
        {
            return ChartName;
        }

        /// <summary>
        /// Copies only the identity fields, so the clone has an empty Songs list and
        /// LastUpdateTimeUtcTicks of 0.
        /// </summary>
        public IChartItem Clone()
        {
            return new JamendoSongChartItem()
            {
                ChartId = ChartId,
                ChartName = ChartName,
                ChartCategory = ChartCategory
            };
        }

        public async Task<ICollection<IChartItem>> GetCharts()
        {
            // Completes synchronously; awaiting a completed task only satisfies the async
            // signature.
            await Task.CompletedTask;
            return AllCharts;
        }

        /// <summary>
        /// Thirteen entries, "all" first. Each id is the lower-case form of a name and category
        /// that are the same word, for example "hiphop" maps to "Hiphop".
        /// </summary>
        public static readonly JamendoSongChartItem[] AllCharts = new JamendoSongChartItem[]
        {
            new JamendoSongChartItem(){ ChartId = "all", ChartName = "All", ChartCategory = "All" },
            new JamendoSongChartItem(){ ChartId = "pop", ChartName = "Pop", ChartCategory = "Pop" },
            new JamendoSongChartItem(){ ChartId = "rock", ChartName = "Rock", ChartCategory = "Rock" },
            new JamendoSongChartItem(){ ChartId = "electronic", ChartName = "Electronic", ChartCategory = "Electronic" },
            new JamendoSongChartItem(){ ChartId = "hiphop", ChartName = "Hiphop", ChartCategory = "Hiphop" },
            new JamendoSongChartItem(){ ChartId = "jazz", ChartName = "Jazz", ChartCategory = "Jazz" },
            new JamendoSongChartItem(){ ChartId = "soundtrack", ChartName = "Soundtrack", ChartCategory = "Soundtrack" },
            new JamendoSongChartItem(){ ChartId = "classical", ChartName = "Classical", ChartCategory = "Classical" },
            new JamendoSongChartItem(){ ChartId = "relaxation", ChartName = "Relaxation", ChartCategory = "Relaxation" },
            new JamendoSongChartItem(){ ChartId = "lounge", ChartName = "Lounge", ChartCategory = "Lounge" },
            new JamendoSongChartItem(){ ChartId = "world", ChartName = "World", ChartCategory = "World" },
            new JamendoSongChartItem(){ ChartId = "metal", ChartName = "Metal", ChartCategory = "Metal" },
            new JamendoSongChartItem(){ ChartId = "songwriter", ChartName = "Songwriter", ChartCategory = "Songwriter" },
        };
    }
}
