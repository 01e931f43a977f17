/*
 * Helpers shared by the actions' IXmlSerializable code; ParseTree walks the children of one
 * element and dispatches each by name to a handler taken from a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Action
{
internal delegate void XmlElementFoundEventHandler();

internal static class SerializationUtility
{
    public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
    {
        writer.WriteStartElement(name);
        writer.WriteValue(value);
        writer.WriteEndElement();
    }

    public static void SkipElement(XmlReader reader)
    {
        reader.Skip();
    }

    /// <summary>
    /// Must be called with the reader on the start element named elementName. Each handler has to
    /// move the reader past its own element, otherwise the loop sees the same node again.
    /// </summary>
    public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary, string elementName)
    {
        int depth = reader.Depth;
        reader.Read();

        do
        {
            if (readerDictionary.ContainsKey(reader.Name))
            {
                readerDictionary[reader.Name]();
            }
            else
            {
                SerializationUtility.SkipElement(reader);
            }

            if (reader.EOF)
            {
                break;
            }

            // Stops at the matching end element at the starting depth and consumes it, leaving the
            // reader on the node after the parent.
            if (depth == reader.Depth
                && reader.NodeType == XmlNodeType.EndElement
                && reader.Name.Equals(elementName))
            {
                reader.ReadEndElement();
                break;
            }
        } while (true);
    }
}
}
