/*
 * XML-mapped anonymous type whose href, rel and type values are read from element attributes.
 */
using System.Xml.Serialization;

namespace Music
{
    [XmlTypeAttribute(AnonymousType = true)]
    public class atomlink
    {

        [XmlAttributeAttribute()]
        public string href { get; set; }

        [XmlAttributeAttribute()]
        public string rel { get; set; }

        [XmlAttributeAttribute()]
        public string type { get; set; }
    }
}
