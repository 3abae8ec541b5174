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
