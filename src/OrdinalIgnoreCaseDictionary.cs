/*
 * Saves the dictionary to XML and loads it back, one Item element per entry. WriteXml writes each
 * key as an attribute and hands the value to a static serializer rooted at Value. ReadXml walks
 * the Item elements with the same serializer, so the two methods must agree on element and
 * attribute names.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// A dictionary keyed by strings compared without regard to case. XmlSerializer cannot store a
    /// dictionary, so it writes itself as &lt;Item Key="..."&gt;&lt;Value&gt;...&lt;/Value&gt;&lt;/Item&gt; elements.
    /// </summary>
    public class OrdinalIgnoreCaseDictionary<T> : Dictionary<string, T>, IXmlSerializable
    {
        private static readonly XmlSerializer ValueSerializer = new XmlSerializer(typeof(T), new XmlRootAttribute("Value"));
        /// <summary>
        /// Keeps the serializer from adding namespace declarations to every Value element.
        /// </summary>
        private static readonly XmlSerializerNamespaces NoNamespaces = new XmlSerializerNamespaces([XmlQualifiedName.Empty]);

        public OrdinalIgnoreCaseDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            // Checked before ReadStartElement moves past the element; a self-closing element has
            // no end tag to read.
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                var key = reader.GetAttribute("Key");
                reader.ReadStartElement("Item");
                // Assigning instead of Add lets a later key that differs only in case replace the
                // earlier one.
                this[key] = (T)ValueSerializer.Deserialize(reader);
                reader.ReadEndElement();
            }

            // Consumes the dictionary's own end tag so the outer reader continues after it.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var pair in this)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Key", pair.Key);
                ValueSerializer.Serialize(writer, pair.Value, NoNamespaces);
                writer.WriteEndElement();
            }
        }
    }
}
