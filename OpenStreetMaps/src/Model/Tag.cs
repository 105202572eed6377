/*
 * A key-value pair from an OSM tag element, serialized with Key as the k attribute and Value as
 * the v attribute.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace OpenStreetMaps.Model
{
    public class Tag : IXmlSerializable
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // If an attribute is absent, the property keeps its current value instead of being
            // cleared.
            if (reader["k"] != null) Key = reader["k"];
            if (reader["v"] != null) Value = reader["v"];
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("k", Key);
            writer.WriteAttributeString("v", Value);
        }
    }
}
