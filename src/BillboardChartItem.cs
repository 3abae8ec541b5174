/*
 * Describes a music chart by a string id, a display name and a category, with a list of song
 * entries and a tick timestamp, and supplies a fixed static catalog of such charts. The catalog
 * array is built once, before its first use, and each entry in it starts with an empty song list
 * and a zero timestamp. GetCharts hands that same array to callers as a collection of IChartItem.
 * Clone makes a new instance with the same id, name and category but its own empty song list.
 * Filling songs into a clone leaves the catalog entry as it was, while filling them into an entry
 * taken straight from the catalog changes that shared object for every later caller of GetCharts.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System;
using System.Threading.Tasks;

namespace Music
{
    /// <summary>
    /// Plays two roles through the IChartItem interface: an instance is a single chart that can
    /// carry songs, and the static AllCharts array together with GetCharts acts as the list of
    /// charts on offer. GetCharts is an instance method, but its result does not depend on the
    /// instance it is called on, so any instance, even an empty one made with new, returns the same
    /// catalog. All properties have public setters and none are checked, so an instance can hold
    /// null or empty strings and a null song list unless callers avoid that.
    /// </summary>
    public class BillboardChartItem : IChartItem
    {
        /// <summary>
        /// Key of the chart, such as "hot-100" or "billboard-global-200"; every entry in AllCharts
        /// uses lowercase words joined by hyphens. Nothing in this class looks charts up by this
        /// value or checks it for uniqueness, so any lookup or deduplication by id has to be done
        /// by the caller. Clone copies it unchanged, so a clone and its source share the same key.
        /// </summary>
        public string ChartId { get; set; }
        /// <summary>
        /// Human-readable title shown for the chart, such as "The Hot 100" for the id "hot-100". It
        /// is what GetChartName returns, so changing it on a catalog entry changes the name that
        /// every holder of that shared object sees.
        /// </summary>
        public string ChartName { get; set; }
        /// <summary>
        /// Group label such as "Top Charts", "Country" or "International". In AllCharts the entries
        /// are written in runs that share a category, but the value is a plain string with no fixed
        /// set of allowed values, so grouping by it depends on exact, case-sensitive matches. The
        /// catalog includes "R&amp;B/Hip-Hop" and "Christian/Gospel" with slashes and ampersands,
        /// so code that turns a category into a path or a key must handle those characters.
        /// </summary>
        public string ChartCategory { get; set; }
        
        /// <summary>
        /// Song entries of the chart, created empty for each new instance so that Count reads 0
        /// rather than throwing. Each instance gets its own list from this initializer, including
        /// each catalog entry and each clone. The setter can still replace the list with another
        /// list or with null. A null list makes Count throw a NullReferenceException. A list
        /// assigned to two charts is shared, so adding to it through one chart shows up in the
        /// other.
        /// </summary>
        public List<BillboardSongItem> BillboardSongs { get; set; } = new List<BillboardSongItem>();
        
        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing this computed value. System.Text.Json does
        /// not read that attribute, and it writes public getter-only properties by default, so a
        /// JSON serializer writes Count unless it is configured otherwise. On reading either format
        /// back, the value is recomputed from BillboardSongs rather than restored. For example, a
        /// chart holding three songs reports 3, and a freshly created chart reports 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Count => BillboardSongs.Count;
        
        /// <summary>
        /// Timestamp as a raw tick count, stored as a long so it can be serialized as a plain
        /// number. It stays 0 until a caller assigns it, because nothing in this class sets it, and
        /// Clone does not copy it. That means a clone always starts at 0, whatever value its source
        /// held. A 0 therefore marks an instance whose time was never recorded, including every
        /// entry in AllCharts until a caller writes to it.
        /// </summary>
        public long LastUpdateTimeUtcTicks { get; set; }
        
        /// <summary>
        /// Returns the display title held in ChartName, not the ChartId key. For the first catalog
        /// entry this gives "The Hot 100" rather than "hot-100". The property is returned as it
        /// stands, so an instance whose ChartName was never set gives null and one set to an empty
        /// string gives an empty string.
        /// </summary>
        public string GetChartName()
        {
            return ChartName;
        }
        
        /// <summary>
        /// Makes a new chart that copies only ChartId, ChartName and ChartCategory. The copy gets a
        /// fresh empty BillboardSongs list from the property initializer and a
        /// LastUpdateTimeUtcTicks of 0, so no songs and no timestamp carry over from the source.
        /// Cloning the "hot-100" entry with fifty songs, for example, gives a "hot-100" chart with
        /// Count 0. The strings themselves are shared, which is harmless because strings cannot be
        /// changed. The result is typed as IChartItem, so a caller needs a cast to reach
        /// BillboardSongs or the other members that are not on the interface.
        /// </summary>
        public IChartItem Clone()
        {
            // The object initializer runs after the parameterless constructor, so the
            // BillboardSongs initializer has already given the new instance its own empty list.
            // Only the three named properties are then overwritten. Adding songs to this clone
            // therefore leaves the source chart, and any catalog entry it came from, as it was.
            return new BillboardChartItem 
            { 
                ChartId = this.ChartId,
                ChartName = this.ChartName,
                ChartCategory = this.ChartCategory
            };
        }
        
        // Static array of all available charts
        public static readonly BillboardChartItem[] AllCharts = {
            // Top Charts
            new BillboardChartItem { ChartId = "hot-100", ChartName = "The Hot 100", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "billboard-200", ChartName = "Billboard 200", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "streaming-songs", ChartName = "Streaming Songs", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "radio-songs", ChartName = "Radio Songs", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "digital-song-sales", ChartName = "Digital Song Sales", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "top-album-sales", ChartName = "Top Album Sales", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "current-albums", ChartName = "Top Current Album Sales", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "catalog-albums", ChartName = "Catalog Albums", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "independent-albums", ChartName = "Independent Albums", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "soundtracks", ChartName = "Soundtracks", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "vinyl-albums", ChartName = "Vinyl Albums", ChartCategory = "Top Charts" },
            new BillboardChartItem { ChartId = "summer-songs", ChartName = "Songs Of The Summer", ChartCategory = "Songs Of The Summer" },
            
            // Global Charts
            new BillboardChartItem { ChartId = "billboard-global-200", ChartName = "Billboard Global 200", ChartCategory = "Global" },
            new BillboardChartItem { ChartId = "billboard-global-excl-us", ChartName = "Billboard Global Excl. US", ChartCategory = "Global" },
            
            // Greatest of All Time
            new BillboardChartItem { ChartId = "greatest-billboard-200-albums", ChartName = "Greatest of All Time Billboard 200 Albums", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-hot-100-singles", ChartName = "Greatest of All Time Hot 100 Songs", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-hot-100-songs-by-women", ChartName = "Greatest of All Time Hot 100 Songs by Women", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-billboard-200-albums-by-women", ChartName = "Greatest of All Time Billboard 200 Albums by Women", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-billboards-top-songs-80s", ChartName = "Billboard's Top Songs of the '80s", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-billboards-top-songs-90s", ChartName = "Billboard's Top Songs of the '90s", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-of-all-time-pop-songs", ChartName = "Greatest of All Time Pop Songs", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-adult-pop-songs", ChartName = "Greatest of All Time Adult Pop Songs", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-country-songs", ChartName = "Greatest of All Time Hot Country Songs", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-country-albums", ChartName = "Greatest of All Time Top Country Albums", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-hot-latin-songs", ChartName = "Greatest Of All Time Hot Latin Songs", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-r-b-hip-hop-songs", ChartName = "Greatest of All Time Hot R&B/Hip-Hop Songs", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-r-b-hip-hop-albums", ChartName = "Greatest of All Time Top R&B/Hip-Hop Albums", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-alternative-songs", ChartName = "Greatest of All Time Alternative Songs", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-of-all-time-adult-alternative-songs", ChartName = "Greatest of All Time Adult Alternative Songs", ChartCategory = "Greatest of All Time" },
            new BillboardChartItem { ChartId = "greatest-of-all-time-mainstream-rock-songs", ChartName = "Greatest of All Time Mainstream Rock Songs", ChartCategory = "Greatest of All Time" },
            
            // Pop
            new BillboardChartItem { ChartId = "pop-songs", ChartName = "Pop Airplay", ChartCategory = "Pop" },
            new BillboardChartItem { ChartId = "adult-contemporary", ChartName = "Adult Contemporary", ChartCategory = "Pop" },
            new BillboardChartItem { ChartId = "adult-pop-songs", ChartName = "Adult Pop Airplay", ChartCategory = "Pop" },
            
            // Country
            new BillboardChartItem { ChartId = "country-songs", ChartName = "Hot Country Songs", ChartCategory = "Country" },
            new BillboardChartItem { ChartId = "country-albums", ChartName = "Top Country Albums", ChartCategory = "Country" },
            new BillboardChartItem { ChartId = "country-streaming-songs", ChartName = "Country Streaming Songs", ChartCategory = "Country" },
            new BillboardChartItem { ChartId = "country-airplay", ChartName = "Country Airplay", ChartCategory = "Country" },
            new BillboardChartItem { ChartId = "country-digital-song-sales", ChartName = "Country Digital Song Sales", ChartCategory = "Country" },
            new BillboardChartItem { ChartId = "bluegrass-albums", ChartName = "Bluegrass Albums", ChartCategory = "Country" },
            new BillboardChartItem { ChartId = "americana-folk-albums", ChartName = "Americana/Folk Albums", ChartCategory = "Country" },
            
            // Rock
            new BillboardChartItem { ChartId = "rock-songs", ChartName = "Hot Rock & Alternative Songs", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "rock-albums", ChartName = "Top Rock Albums", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "rock-streaming-songs", ChartName = "Rock Streaming Songs", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "rock-airplay", ChartName = "Rock & Alternative Airplay", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "rock-digital-song-sales", ChartName = "Rock Digital Song Sales", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "hot-alternative-songs", ChartName = "Hot Alternative Songs", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "alternative-albums", ChartName = "Top Alternative Albums", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "alternative-streaming-songs", ChartName = "Alternative Streaming Songs", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "alternative-airplay", ChartName = "Alternative Airplay", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "alternative-digital-song-sales", ChartName = "Alternative Digital Song Sales", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "hot-hard-rock-songs", ChartName = "Hot Hard Rock Songs", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "hard-rock-albums", ChartName = "Top Hard Rock Albums", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "hard-rock-streaming-songs", ChartName = "Hard Rock Streaming Songs", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "hard-rock-digital-song-sales", ChartName = "Hard Rock Digital Song Sales", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "triple-a", ChartName = "Adult Alternative Airplay", ChartCategory = "Rock" },
            new BillboardChartItem { ChartId = "hot-mainstream-rock-tracks", ChartName = "Mainstream Rock Airplay", ChartCategory = "Rock" },
            
            // R&B/Hip-Hop
            new BillboardChartItem { ChartId = "r-b-hip-hop-songs", ChartName = "Hot R&B/Hip-Hop Songs", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "r-b-hip-hop-albums", ChartName = "Top R&B/Hip-Hop Albums", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "r-and-b-hip-hop-streaming-songs", ChartName = "R&B/Hip-Hop Streaming Songs", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "hot-r-and-b-hip-hop-airplay", ChartName = "R&B/Hip-Hop Airplay", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "r-and-b-hip-hop-digital-song-sales", ChartName = "R&B/Hip-Hop Digital Song Sales", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "r-and-b-songs", ChartName = "Hot R&B Songs", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "r-and-b-albums", ChartName = "Top R&B Albums", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "r-and-b-streaming-songs", ChartName = "R&B Streaming Songs", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "r-and-b-digital-song-sales", ChartName = "R&B Digital Song Sales", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "rap-song", ChartName = "Hot Rap Songs", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "rap-albums", ChartName = "Top Rap Albums", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "rap-streaming-songs", ChartName = "Rap Streaming Songs", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "hot-rap-tracks", ChartName = "Rap Airplay", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "rap-digital-song-sales", ChartName = "Rap Digital Song Sales", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "mainstream-r-and-b-hip-hop", ChartName = "Mainstream R&B/Hip-Hop Airplay", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "hot-adult-r-and-b-airplay", ChartName = "Adult R&B Airplay", ChartCategory = "R&B/Hip-Hop" },
            new BillboardChartItem { ChartId = "rhythmic-40", ChartName = "Rhythmic Airplay", ChartCategory = "R&B/Hip-Hop" },
            
            // Latin
            new BillboardChartItem { ChartId = "latin-songs", ChartName = "Hot Latin Songs", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-albums", ChartName = "Top Latin Albums", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-streaming-songs", ChartName = "Latin Streaming Songs", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-airplay", ChartName = "Latin Airplay", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-digital-song-sales", ChartName = "Latin Digital Song Sales", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "regional-mexican-albums", ChartName = "Regional Mexican Albums", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-regional-mexican-airplay", ChartName = "Regional Mexican Airplay", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-pop-albums", ChartName = "Latin Pop Albums", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-pop-airplay", ChartName = "Latin Pop Airplay", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "tropical-albums", ChartName = "Tropical Albums", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-tropical-airplay", ChartName = "Tropical Airplay", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-rhythm-albums", ChartName = "Latin Rhythm Albums", ChartCategory = "Latin" },
            new BillboardChartItem { ChartId = "latin-rhythm-airplay", ChartName = "Latin Rhythm Airplay", ChartCategory = "Latin" },
            
            // Dance/Electronic
            new BillboardChartItem { ChartId = "dance-electronic-songs", ChartName = "Hot Dance/Electronic Songs", ChartCategory = "Dance/Electronic" },
            new BillboardChartItem { ChartId = "dance-electronic-albums", ChartName = "Top Dance/Electronic Albums", ChartCategory = "Dance/Electronic" },
            new BillboardChartItem { ChartId = "dance-electronic-streaming-songs", ChartName = "Dance/Electronic Streaming Songs", ChartCategory = "Dance/Electronic" },
            new BillboardChartItem { ChartId = "dance-electronic-digital-song-sales", ChartName = "Dance/Electronic Digital Song Sales", ChartCategory = "Dance/Electronic" },
            new BillboardChartItem { ChartId = "hot-dance-airplay", ChartName = "Dance/Mix Show Airplay", ChartCategory = "Dance/Electronic" },
            new BillboardChartItem { ChartId = "dance-club-play-songs", ChartName = "Dance Club Songs", ChartCategory = "Dance/Electronic" },
            
            // Christian/Gospel
            new BillboardChartItem { ChartId = "christian-songs", ChartName = "Hot Christian Songs", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "christian-albums", ChartName = "Top Christian Albums", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "christian-streaming-songs", ChartName = "Christian Streaming Songs", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "christian-airplay", ChartName = "Christian Airplay", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "christian-digital-song-sales", ChartName = "Christian Digital Song Sales", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "hot-christian-adult-contemporary", ChartName = "Christian AC Airplay", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "gospel-songs", ChartName = "Hot Gospel Songs", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "gospel-albums", ChartName = "Top Gospel Albums", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "gospel-streaming-songs", ChartName = "Gospel Streaming Songs", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "gospel-airplay", ChartName = "Gospel Airplay", ChartCategory = "Christian/Gospel" },
            new BillboardChartItem { ChartId = "gospel-digital-song-sales", ChartName = "Gospel Digital Song Sales", ChartCategory = "Christian/Gospel" },
            
            // Classical
            new BillboardChartItem { ChartId = "classical-albums", ChartName = "Classical Albums", ChartCategory = "Classical" },
            new BillboardChartItem { ChartId = "classical-crossover-albums", ChartName = "Classical Crossover Albums", ChartCategory = "Classical" },
            new BillboardChartItem { ChartId = "traditional-classic-albums", ChartName = "Traditional Classical Albums", ChartCategory = "Classical" },
            
            // Jazz
            new BillboardChartItem { ChartId = "jazz-albums", ChartName = "Jazz Albums", ChartCategory = "Jazz" },
            new BillboardChartItem { ChartId = "contemporary-jazz", ChartName = "Contemporary Jazz Albums", ChartCategory = "Jazz" },
            new BillboardChartItem { ChartId = "traditional-jazz-albums", ChartName = "Traditional Jazz Albums", ChartCategory = "Jazz" },
            new BillboardChartItem { ChartId = "jazz-songs", ChartName = "Smooth Jazz Airplay", ChartCategory = "Jazz" },
            
            // Breaking and Entering
            new BillboardChartItem { ChartId = "heatseekers-albums", ChartName = "Heatseekers Albums", ChartCategory = "Breaking and Entering" },
            
            // Web
            new BillboardChartItem { ChartId = "top-triller-global", ChartName = "Top Triller Global", ChartCategory = "Web" },
            new BillboardChartItem { ChartId = "top-triller-us", ChartName = "Top Triller U.S.", ChartCategory = "Web" },
            new BillboardChartItem { ChartId = "lyricfind-global", ChartName = "LyricFind Global", ChartCategory = "Web" },
            new BillboardChartItem { ChartId = "lyricfind-us", ChartName = "LyricFind U.S.", ChartCategory = "Web" },
            
            // Holiday
            new BillboardChartItem { ChartId = "hot-holiday-songs", ChartName = "Holiday 100", ChartCategory = "Holiday" },
            new BillboardChartItem { ChartId = "holiday-albums", ChartName = "Top Holiday Albums", ChartCategory = "Holiday" },
            new BillboardChartItem { ChartId = "holiday-streaming-songs", ChartName = "Holiday Streaming Songs", ChartCategory = "Holiday" },
            new BillboardChartItem { ChartId = "holiday-songs", ChartName = "Holiday Airplay", ChartCategory = "Holiday" },
            new BillboardChartItem { ChartId = "holiday-season-digital-song-sales", ChartName = "Holiday Digital Song Sales", ChartCategory = "Holiday" },
            
            // International
            new BillboardChartItem { ChartId = "canadian-hot-100", ChartName = "Billboard Canadian Hot 100", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "canadian-albums", ChartName = "Billboard Canadian Albums", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "hot-canada-digital-song-sales", ChartName = "Canadian Digital Song Sales", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "canada-ac", ChartName = "Canada AC", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "canada-all-format-airplay", ChartName = "Canada All-Format Airplay", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "canada-chr-top-40", ChartName = "Canada CHR/Top 40", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "canada-country", ChartName = "Canada Country", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "canada-hot-ac", ChartName = "Canada Hot AC", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "canada-rock", ChartName = "Canada Rock", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "mexico", ChartName = "Mexico Airplay", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "mexico-ingles", ChartName = "Mexico Ingles Airplay", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "mexico-popular", ChartName = "Mexico Popular Airplay", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "mexico-espanol", ChartName = "Mexico Espanol Airplay", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "japan-hot-100", ChartName = "Billboard Japan Hot 100", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "billboard-korea-100", ChartName = "Billboard K-Pop 100", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "billboard-argentina-hot-100", ChartName = "Billboard Argentina Hot 100", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "official-uk-songs", ChartName = "The Official U.K. Singles Chart", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "official-uk-albums", ChartName = "The Official U.K. Albums Chart", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "uk-digital-song-sales", ChartName = "U.K. Digital Song Sales", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "euro-digital-song-sales", ChartName = "Euro Digital Song Sales", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "france-digital-song-sales", ChartName = "France Digital Song Sales", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "germany-songs", ChartName = "Germany Songs", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "german-albums", ChartName = "Germany Albums", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "greece-albums", ChartName = "Greece Albums", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "italy-albums", ChartName = "Italy Albums", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "italy-digital-song-sales", ChartName = "Italy Digital Song Sales", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "spain-digital-song-sales", ChartName = "Spain Digital Song Sales", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "switzerland-digital-song-sales", ChartName = "Switzerland Digital Song Sales", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "australian-albums", ChartName = "Australia Albums", ChartCategory = "International" },
            new BillboardChartItem { ChartId = "australia-digital-song-sales", ChartName = "Australia Digital Song Sales", ChartCategory = "International" },
            
            // Additional Charts
            new BillboardChartItem { ChartId = "blues-albums", ChartName = "Blues Albums", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "bubbling-under-hot-100-singles", ChartName = "Bubbling Under Hot 100", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "cast-albums", ChartName = "Cast Albums", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "comedy-albums", ChartName = "Comedy Albums", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "compilation-albums", ChartName = "Compilation Albums", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "hot-singles-recurrents", ChartName = "Hot 100 Recurrents", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "kids-albums", ChartName = "Kid Albums", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "new-age-albums", ChartName = "New Age Albums", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "reggae-albums", ChartName = "Reggae Albums", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "tastemaker-albums", ChartName = "Tastemaker Albums", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "world-albums", ChartName = "World Albums", ChartCategory = "Additional Charts" },
            new BillboardChartItem { ChartId = "world-digital-song-sales", ChartName = "World Digital Song Sales", ChartCategory = "Additional Charts" }
        };
        
        /// <summary>
        /// Supplies the catalog of charts through the asynchronous IChartItem shape without doing
        /// any input or output. Every call returns the same AllCharts array, so all callers share
        /// the same chart objects. It does not read the instance it is called on: ChartId,
        /// ChartName and the song list of the receiver make no difference to the result.
        /// </summary>
        public async Task<ICollection<IChartItem>> GetCharts()
        {
            // Awaiting an already completed task does not yield, so the whole method runs
            // synchronously on the caller's thread and the returned task is already complete when
            // the caller gets it. Any exception thrown after this point would be stored in that
            // task instead of being thrown at the call site.
            await Task.CompletedTask;
            // The BillboardChartItem array converts to ICollection<IChartItem> through array
            // covariance, so no copy is made and the caller gets the static array itself. Arrays
            // have a fixed size, so Add, Remove and Clear on the returned collection throw
            // NotSupportedException. If a caller casts it to IList<IChartItem> and stores an
            // IChartItem of another class into a slot, the runtime throws
            // ArrayTypeMismatchException. Changing the properties or song list of an element, by
            // contrast, succeeds and changes that chart for every later caller.
            return AllCharts;
        }
    }
}
