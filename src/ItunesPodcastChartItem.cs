/*
 * Describes one podcast chart and supplies a fixed catalog of them through IChartItem. Each entry
 * pairs a ChartId with a display name and a grouping category. A chart's loaded podcasts and last
 * update time live on the same object, and its public settable properties, with XmlIgnore on the
 * computed Count, suit XmlSerializer. GetCharts hands out the catalog, and Clone yields a copy
 * carrying only the identifying fields, ready to be filled with podcasts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    public class ItunesPodcastChartItem : IChartItem
    {
        /// <summary>
        /// The first entry has both name and category set to All. A category with subcategories
        /// lists an entry named "Category • All" first, then one entry per subcategory, all sharing
        /// the same ChartCategory. A single-level category such as Comedy has one entry whose name
        /// equals its category. ChartName is the text shown, while ChartCategory lets callers group
        /// the entries.
        /// </summary>
        public static readonly ItunesPodcastChartItem[] AllCharts = new ItunesPodcastChartItem[]
        {
            new ItunesPodcastChartItem { ChartId = "26", ChartName = "All", ChartCategory = "All" },
            new ItunesPodcastChartItem { ChartId = "1301", ChartName = "Arts • All", ChartCategory = "Arts" },
            new ItunesPodcastChartItem { ChartId = "1306", ChartName = "Arts • Food", ChartCategory = "Arts" },
            new ItunesPodcastChartItem { ChartId = "1401", ChartName = "Arts • Literature", ChartCategory = "Arts" },
            new ItunesPodcastChartItem { ChartId = "1402", ChartName = "Arts • Design", ChartCategory = "Arts" },
            new ItunesPodcastChartItem { ChartId = "1405", ChartName = "Arts • Performing Arts", ChartCategory = "Arts" },
            new ItunesPodcastChartItem { ChartId = "1406", ChartName = "Arts • Visual Arts", ChartCategory = "Arts" },
            new ItunesPodcastChartItem { ChartId = "1459", ChartName = "Arts • Fashion & Beauty", ChartCategory = "Arts" },
            new ItunesPodcastChartItem { ChartId = "1303", ChartName = "Comedy", ChartCategory = "Comedy" },
            new ItunesPodcastChartItem { ChartId = "1304", ChartName = "Education • All", ChartCategory = "Education" },
            new ItunesPodcastChartItem { ChartId = "1415", ChartName = "Education • K–12", ChartCategory = "Education" },
            new ItunesPodcastChartItem { ChartId = "1416", ChartName = "Education • Higher Education", ChartCategory = "Education" },
            new ItunesPodcastChartItem { ChartId = "1468", ChartName = "Education • Educational Technology", ChartCategory = "Education" },
            new ItunesPodcastChartItem { ChartId = "1469", ChartName = "Education • Language Courses", ChartCategory = "Education" },
            new ItunesPodcastChartItem { ChartId = "1470", ChartName = "Education • Training", ChartCategory = "Education" },
            new ItunesPodcastChartItem { ChartId = "1305", ChartName = "Kids & Family", ChartCategory = "Kids & Family" },
            new ItunesPodcastChartItem { ChartId = "1307", ChartName = "Health • All", ChartCategory = "Health" },
            new ItunesPodcastChartItem { ChartId = "1417", ChartName = "Health • Fitness & Nutrition", ChartCategory = "Health" },
            new ItunesPodcastChartItem { ChartId = "1420", ChartName = "Health • Self-Help", ChartCategory = "Health" },
            new ItunesPodcastChartItem { ChartId = "1421", ChartName = "Health • Sexuality", ChartCategory = "Health" },
            new ItunesPodcastChartItem { ChartId = "1481", ChartName = "Health • Alternative Health", ChartCategory = "Health" },
            new ItunesPodcastChartItem { ChartId = "1309", ChartName = "TV & Film", ChartCategory = "TV & Film" },
            new ItunesPodcastChartItem { ChartId = "1310", ChartName = "Music", ChartCategory = "Music" },
            new ItunesPodcastChartItem { ChartId = "1311", ChartName = "News & Politics", ChartCategory = "News & Politics" },
            new ItunesPodcastChartItem { ChartId = "1314", ChartName = "Religion & Spirituality • All", ChartCategory = "Religion & Spirituality" },
            new ItunesPodcastChartItem { ChartId = "1438", ChartName = "Religion & Spirituality • Buddhism", ChartCategory = "Religion & Spirituality" },
            new ItunesPodcastChartItem { ChartId = "1439", ChartName = "Religion & Spirituality • Christianity", ChartCategory = "Religion & Spirituality" },
            new ItunesPodcastChartItem { ChartId = "1440", ChartName = "Religion & Spirituality • Islam", ChartCategory = "Religion & Spirituality" },
            new ItunesPodcastChartItem { ChartId = "1441", ChartName = "Religion & Spirituality • Judaism", ChartCategory = "Religion & Spirituality" },
            new ItunesPodcastChartItem { ChartId = "1444", ChartName = "Religion & Spirituality • Spirituality", ChartCategory = "Religion & Spirituality" },
            new ItunesPodcastChartItem { ChartId = "1463", ChartName = "Religion & Spirituality • Hinduism", ChartCategory = "Religion & Spirituality" },
            new ItunesPodcastChartItem { ChartId = "1464", ChartName = "Religion & Spirituality • Other", ChartCategory = "Religion & Spirituality" },
            new ItunesPodcastChartItem { ChartId = "1315", ChartName = "Science & Medicine • All", ChartCategory = "Science & Medicine" },
            new ItunesPodcastChartItem { ChartId = "1477", ChartName = "Science & Medicine • Natural Sciences", ChartCategory = "Science & Medicine" },
            new ItunesPodcastChartItem { ChartId = "1478", ChartName = "Science & Medicine • Medicine", ChartCategory = "Science & Medicine" },
            new ItunesPodcastChartItem { ChartId = "1479", ChartName = "Science & Medicine • Social Sciences", ChartCategory = "Science & Medicine" },
            new ItunesPodcastChartItem { ChartId = "1316", ChartName = "Sports & Recreation • All", ChartCategory = "Sports & Recreation" },
            new ItunesPodcastChartItem { ChartId = "1456", ChartName = "Sports & Recreation • Outdoor", ChartCategory = "Sports & Recreation" },
            new ItunesPodcastChartItem { ChartId = "1465", ChartName = "Sports & Recreation • Professional", ChartCategory = "Sports & Recreation" },
            new ItunesPodcastChartItem { ChartId = "1466", ChartName = "Sports & Recreation • College & High School", ChartCategory = "Sports & Recreation" },
            new ItunesPodcastChartItem { ChartId = "1467", ChartName = "Sports & Recreation • Amateur", ChartCategory = "Sports & Recreation" },
            new ItunesPodcastChartItem { ChartId = "1318", ChartName = "Technology • All", ChartCategory = "Technology" },
            new ItunesPodcastChartItem { ChartId = "1446", ChartName = "Technology • Gadgets", ChartCategory = "Technology" },
            new ItunesPodcastChartItem { ChartId = "1448", ChartName = "Technology • Tech News", ChartCategory = "Technology" },
            new ItunesPodcastChartItem { ChartId = "1450", ChartName = "Technology • Podcasting", ChartCategory = "Technology" },
            new ItunesPodcastChartItem { ChartId = "1480", ChartName = "Technology • Software How-To", ChartCategory = "Technology" },
            new ItunesPodcastChartItem { ChartId = "1321", ChartName = "Business • All", ChartCategory = "Business" },
            new ItunesPodcastChartItem { ChartId = "1410", ChartName = "Business • Careers", ChartCategory = "Business" },
            new ItunesPodcastChartItem { ChartId = "1412", ChartName = "Business • Investing", ChartCategory = "Business" },
            new ItunesPodcastChartItem { ChartId = "1413", ChartName = "Business • Management & Marketing", ChartCategory = "Business" },
            new ItunesPodcastChartItem { ChartId = "1471", ChartName = "Business • Business News", ChartCategory = "Business" },
            new ItunesPodcastChartItem { ChartId = "1472", ChartName = "Business • Shopping", ChartCategory = "Business" },
            new ItunesPodcastChartItem { ChartId = "1323", ChartName = "Games & Hobbies • All", ChartCategory = "Games & Hobbies" },
            new ItunesPodcastChartItem { ChartId = "1404", ChartName = "Games & Hobbies • Video Games", ChartCategory = "Games & Hobbies" },
            new ItunesPodcastChartItem { ChartId = "1454", ChartName = "Games & Hobbies • Automotive", ChartCategory = "Games & Hobbies" },
            new ItunesPodcastChartItem { ChartId = "1455", ChartName = "Games & Hobbies • Aviation", ChartCategory = "Games & Hobbies" },
            new ItunesPodcastChartItem { ChartId = "1460", ChartName = "Games & Hobbies • Hobbies", ChartCategory = "Games & Hobbies" },
            new ItunesPodcastChartItem { ChartId = "1461", ChartName = "Games & Hobbies • Other Games", ChartCategory = "Games & Hobbies" },
            new ItunesPodcastChartItem { ChartId = "1324", ChartName = "Society & Culture • All", ChartCategory = "Society & Culture" },
            new ItunesPodcastChartItem { ChartId = "1302", ChartName = "Society & Culture • Personal Journals", ChartCategory = "Society & Culture" },
            new ItunesPodcastChartItem { ChartId = "1320", ChartName = "Society & Culture • Places & Travel", ChartCategory = "Society & Culture" },
            new ItunesPodcastChartItem { ChartId = "1443", ChartName = "Society & Culture • Philosophy", ChartCategory = "Society & Culture" },
            new ItunesPodcastChartItem { ChartId = "1462", ChartName = "Society & Culture • History", ChartCategory = "Society & Culture" },
            new ItunesPodcastChartItem { ChartId = "1325", ChartName = "Government & Organizations • All", ChartCategory = "Government & Organizations" },
            new ItunesPodcastChartItem { ChartId = "1473", ChartName = "Government & Organizations • National", ChartCategory = "Government & Organizations" },
            new ItunesPodcastChartItem { ChartId = "1474", ChartName = "Government & Organizations • Regional", ChartCategory = "Government & Organizations" },
            new ItunesPodcastChartItem { ChartId = "1475", ChartName = "Government & Organizations • Local", ChartCategory = "Government & Organizations" },
            new ItunesPodcastChartItem { ChartId = "1476", ChartName = "Government & Organizations • Non-Profit", ChartCategory = "Government & Organizations" }
        };

        /// <summary>
        /// null! only silences nullable warnings. Every catalog entry and every Clone sets this,
        /// but an instance built through the parameterless constructor, as XmlSerializer does,
        /// holds null until a value is assigned.
        /// </summary>
        public string ChartId { get; set; } = null!;
        /// <summary>
        /// Display text; a subcategory entry joins category and subcategory with a bullet, as in
        /// "Arts • Food".
        /// </summary>
        public string ChartName { get; set; } = null!;
        /// <summary>
        /// Every entry of one category has the same value, so it works as a grouping key; for
        /// example, all Arts entries carry "Arts".
        /// </summary>
        public string ChartCategory { get; set; } = null!;
        /// <summary>
        /// Starts as an empty list rather than null, so Count is 0 on a fresh or cloned chart.
        /// </summary>
        public List<ItunesPodcastChartPodcastItem> Podcasts { get; set; } = new List<ItunesPodcastChartPodcastItem>();
        /// <summary>
        /// Count is derived from Podcasts and marked XmlIgnore, so it never appears in the
        /// serialized form.
        /// </summary>
        [XmlIgnore]
        public int Count => Podcasts.Count;
        /// <summary>
        /// Stored as raw UTC ticks in a long; a fresh or cloned chart holds 0 until something sets
        /// it.
        /// </summary>
        public long LastUpdateTimeUtcTicks { get; set; }

        /// <summary>
        /// Satisfies IChartItem by returning the display name, such as "Arts • Food".
        /// </summary>
        public string GetChartName() => ChartName;

        /// <summary>
        /// Copies only ChartId, ChartName and ChartCategory. The clone gets its own empty Podcasts
        /// list and zero LastUpdateTimeUtcTicks, so filling it never changes a catalog entry.
        /// </summary>
        public IChartItem Clone() => new ItunesPodcastChartItem
        {
            ChartId = ChartId,
            ChartName = ChartName,
            ChartCategory = ChartCategory
        };

        /// <summary>
        /// Returns the static array itself, not a copy, so every call and every caller share the
        /// same instances. Add or Remove through the returned ICollection throws
        /// NotSupportedException because arrays are fixed-size.
        /// </summary>
        public async Task<System.Collections.Generic.ICollection<IChartItem>> GetCharts()
        {
            // Task.CompletedTask is already complete, so the method finishes synchronously; the
            // await only satisfies the async signature.
            await Task.CompletedTask;
            return AllCharts;
        }
    }
}
