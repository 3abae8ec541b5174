/*
 * Turns a parsed feed episode into the song item shape and sanitizes each text field. The
 * enclosure URL is both the retriever key and, through PlayableProvider, the play URI. The song's
 * unique id joins the owning feed URL to that key.
 */
namespace Music;

public class PodcastSongItemImpl : OnlineSongItemImpl
{
    public PodcastSongItemImpl(PodcastSong data)
    {
        // The enclosure URL identifies the episode, and it is later handed back unchanged as the
        // play URI.
        var encodedAudioFileUrl = data.enclosure.url;
        UriRetrieverKey = CommonUtilities.Sanitize(encodedAudioFileUrl);
        Name = CommonUtilities.Sanitize(data.title);
        PubDate = DateTimeFormatHelper.ParseInternetDateTime(data.pubDate);        
        Artist = CommonUtilities.Sanitize(data.itunesauthor);
        Album = string.Empty;
        // A non-blank summary is preferred over the plain description.
        if (!string.IsNullOrWhiteSpace(data.itunessummary))
        {
            HtmlLongDescription = CommonUtilities.Sanitize(data.itunessummary);
        }
        else
        {
            HtmlLongDescription = CommonUtilities.Sanitize(data.description);
        }

        // Without a duration tag, Duration stays TimeSpan.Zero.
        if (!string.IsNullOrEmpty(data.itunesduration))
        {
            Duration = DateTimeFormatHelper.ParseFeedItunesDuration(data.itunesduration);
        }

        AdditionalDescriptions = [];
        // Only the small cover comes from the feed image; the large cover stays empty.
        CoverArtUri = !string.IsNullOrWhiteSpace(data.itunesimage?.href) ? CommonUtilities.Sanitize(data.itunesimage?.href) : string.Empty;
        CoverArtUriLarge = string.Empty;
        Provider = new PlayableProvider(data.FeedUrl);
    }
    
    public override string ImplType { get; } = "SongItem";
    public override string UriRetrieverKey { get; }
    public override string Name { get; }
    public override string Artist { get; }
    public override string Album { get; }
    public override string HtmlLongDescription { get; }
    public override TimeSpan Duration { get; }
    public override string[] AdditionalDescriptions { get; }
    public override string CoverArtUri { get; }
    public override string CoverArtUriLarge { get; }
    public override MetadataType MissingMetadata => MetadataType.None;
    public override IPlayableProvider Provider { get; }
    
    public DateTimeOffset PubDate { get; }

    private class PlayableProvider : IPlayableProvider
    {
        private readonly string feedUrl;

        public PlayableProvider(string feedUrl)
        {
            this.feedUrl = feedUrl;
        }
        
        public Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download)
        {
            // The key is returned as the URI, whatever the user and download flags are.
            return Task.FromResult(new OperationResult<string>(ResultCode.Success, uriRetrieverKey));
        }

        public string GetSongUniqueId(string uriRetrieverKey)
        {
            // Example: feed "F" and key "K" give "F|<podcast>|K", so the same episode URL in two
            // feeds gets two ids.
            return feedUrl + "|<podcast>|" + uriRetrieverKey;
        }
    }
}
