/*
 * Abstract base for podcast entries. Subclasses store the feed and metadata fields, and this class
 * derives the display text from them. PubDateDescription and TrackCountAndGenreOrLonely are
 * computed on first read and then kept in CachedPropertyBag under their own names. Later reads
 * return the cached text even if the underlying fields change. Members marked XmlIgnore are left
 * out of XML serialization.
 */
using System.Xml.Serialization;

namespace Music;

public abstract class PodcastItem: NotifyPropertyChangedBase, IFeedable, IRecentlyPlayedItem
{
    public abstract string FeedUrl { get; set; }
    public abstract string Name { get; set; }
    public abstract string Artist { get; set; }
    public abstract string CoverArtUri { get; set; }
    public abstract string CoverArtUriLarge { get; set; }
    public abstract string PrimaryGenreName { get; set; }
    public abstract int TrackCount { get; set; }
    public abstract long PubDateUtcTicks { get; set; }
    public abstract ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe);

    [XmlIgnore]
    public long LastPlayedTimeUtcTicks { get; set; }
    
    [XmlIgnore]
    public bool IsRecentlyPlayed { get; set; }

    [XmlIgnore]
    public FeedType FeedType => FeedType.Podcast;
    
    [XmlIgnore]
    public string ArtistOrUnknown => CommonUtilities.GetOrDefault(Artist, AppResource.String.title_unknown_artist);

    [XmlIgnore]
    public string PubDateDescription
    {
        get
        {
            object value;
            if (!CachedPropertyBag.TryGetValue(nameof(PubDateDescription), out value))
            {
                // The ticks are read as UTC, and only the second element of the formatted tuple is
                // kept.
                value = DateTimeFormatHelper.ToReadableString(new DateTimeOffset(PubDateUtcTicks, TimeSpan.Zero)).Item2;
                CachedPropertyBag[nameof(PubDateDescription)] = value;
            }

            return (string)value!;
        }
    }
    
    [XmlIgnore]
    public string TrackCountAndGenreOrLonely
    {
        get
        {
            object value;
            if (!CachedPropertyBag.TryGetValue(nameof(TrackCountAndGenreOrLonely), out value))
            {
                List<string> segments = [];
                if (!string.IsNullOrEmpty(PrimaryGenreName))
                {
                    segments.Add(PrimaryGenreName);
                }

                var trackCount = TrackCount;
                if (trackCount > 0)
                {
                    // Example: genre "Comedy" with a track count of 120 joins the genre and the
                    // formatted episode count with " • ".
                    segments.Add(PlatformUtilities.FormatUnicodeWrap(AppResource.String.podcast_info_num_episodes, trackCount, "n0"));
                }

                if (segments.Count == 0)
                {
                    // When there is neither a genre nor a positive track count, the fallback
                    // resource text is shown.
                    segments.Add(AppResource.String.hint_message_search_no_results);
                }
                
                value = PlatformUtilities.JoinUnicodeWrap(segments, " • ");
                CachedPropertyBag[nameof(TrackCountAndGenreOrLonely)] = value;
            }
            
            return (string)value!;
        }
    }
    
    /// <summary>
    /// By default the stored FeedUrl is returned as Success; this is virtual so subclasses can look
    /// the URL up.
    /// </summary>
    public virtual Task<OperationResult<string>> UpdateFeedUrlIfNeeded()
    {
        return Task.FromResult(new OperationResult<string>(ResultCode.Success, FeedUrl));
    }
}
