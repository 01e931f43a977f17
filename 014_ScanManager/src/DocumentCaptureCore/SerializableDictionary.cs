/*
 * Stores the dictionary's entries as XML. WriteXml writes each pair as an item element that holds
 * a key element and a value element, each filled by an XmlSerializer for that type. ReadXml reads
 * the same layout back into the dictionary, so both methods must use the same three tags.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DocumentCaptureCore
{
    /// <summary>
    /// A dictionary that XmlSerializer can write, as a list of item elements holding a key and a
    /// value element each.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string ItemTag = "item";
        private const string KeyTag = "key";
        private const string ValueTag = "value";

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // The flag has to be taken before Read moves past the start tag, because an empty
            // element such as <dictionary/> has no end tag for the final ReadEndElement to
            // consume.
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty)
            {
                return;
            }

            reader.MoveToContent();
            // Reading stops at the dictionary's closing tag, or at the end of the input.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                reader.ReadStartElement(ItemTag);
                reader.ReadStartElement(KeyTag);
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement(ValueTag);
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // The indexer is used instead of Add, so a repeated key keeps its last value
                // rather than throwing.
                this[key] = value;
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Only the items are written here, because the caller's serializer writes the
            // enclosing element itself.
            foreach (var pair in this)
            {
                writer.WriteStartElement(ItemTag);
                writer.WriteStartElement(KeyTag);
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement(ValueTag);
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
