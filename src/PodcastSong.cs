using System.Xml.Serialization;

namespace Music;

[XmlType(AnonymousType=true)]
public partial class itunesImage
{
    /// <summary>
    /// Bound from an XML attribute; left null when the attribute is missing.
    /// </summary>
    [XmlAttribute]
    public string? href { get; set; }
}

[XmlType(AnonymousType=true)]
public partial class itunesCategory
{
    [XmlAttribute]
    public string? text { get; set; }
}

[XmlType(AnonymousType=true)]
public partial class rssChannelItemEnclosure
{
    [XmlAttribute]
    public string? url { get; set; }
}

/// <summary>
/// A feed episode as song data; FeedUrl is not in the feed and is set from the owning podcast.
/// </summary>
[SongItemImpl(Type = typeof(PodcastSongItemImpl))]
public class PodcastSong : rssChannelItem
{
    public string? FeedUrl { get; set; }
}
