using System.Xml.Serialization;

namespace act.web.api.Models
{
    [XmlRoot("customerSettings")]
    public class CustomerSettings : System.Collections.Generic.Dictionary<string, string>, IXmlSerializable
    {
        /// <summary>
        /// Null is the usual IXmlSerializable answer when no schema is given.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    // A missing key attribute gives null and Add throws; a repeated key throws
                    // too.
                    string key = reader.GetAttribute("key");
                    string value = reader.GetAttribute("value");
                    Add(key, value);
                }
            }
        }

        /// <summary>
        /// Writes one add element per entry, the shape ReadXml reads back.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (string key in Keys)
            {
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", key);
                writer.WriteAttributeString("value", this[key]);
                writer.WriteEndElement();
            }
        }
    }
}
