using System.Xml.Serialization;

namespace Music;

/// <summary>
/// Root of a podcast RSS feed, read through XmlSerializer; elements not mapped here are skipped.
/// </summary>
[XmlType(AnonymousType=true)]
[XmlRoot(Namespace="", IsNullable=false)]
public partial class rss
{
    public rssChannel? channel { get; set; }
}

[XmlType(AnonymousType=true)]
public partial class rssChannel
{
    public string? title { get; set; }
    public string? description { get; set; }
    [XmlElement("author", Namespace=rssChannelItem.ItunesNamespace)]
    public string? itunesauthor { get; set; }
    [XmlElement("summary", Namespace=rssChannelItem.ItunesNamespace)]
    public string? itunessummary { get; set; }
    [XmlElement("image", Namespace=rssChannelItem.ItunesNamespace)]
    public itunesImage? itunesimage { get; set; }
    [XmlElement("category", Namespace=rssChannelItem.ItunesNamespace)]
    public itunesCategory[]? itunescategory { get; set; }
    /// <summary>
    /// Episodes are read straight into PodcastSong, which adds the feed URL to the item fields.
    /// </summary>
    [XmlElement("item")]
    public PodcastSong[]? item { get; set; }
}

/// <summary>
/// One feed episode; the itunes fields are elements of the iTunes podcast namespace.
/// </summary>
public partial class rssChannelItem
{
    public const string ItunesNamespace = "http://www.itunes.com/dtds/podcast-1.0.dtd";

    public string? title { get; set; }
    public string? description { get; set; }
    public string? pubDate { get; set; }
    public rssChannelItemEnclosure? enclosure { get; set; }
    [XmlElement("author", Namespace=ItunesNamespace)]
    public string? itunesauthor { get; set; }
    [XmlElement("summary", Namespace=ItunesNamespace)]
    public string? itunessummary { get; set; }
    [XmlElement("duration", Namespace=ItunesNamespace)]
    public string? itunesduration { get; set; }
    [XmlElement("image", Namespace=ItunesNamespace)]
    public itunesImage? itunesimage { get; set; }
}
