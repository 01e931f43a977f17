/*
 * Helpers for hand-written XML serialization. ParseTree walks the children of an element and hands
 * each one to the handler registered under its name, skipping any it does not know. The write
 * helpers emit booleans and base64 blobs tagged with their byte count, which the matching reader
 * checks.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using Mivolix.Action;

namespace Mivolix.Action {

    // This delegate is for parsing xml fragments.
    internal delegate void XmlElementFoundEventHandler();

    internal static class SerializationUtility {
        public static void WriteBooleanElement(XmlWriter writer, string name, bool value) {
            writer.WriteStartElement(name);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        public static void SkipElement(XmlReader reader) {
            reader.Skip();
        }

        /// <summary>
        /// Each handler must move the reader past its whole element, because between handlers the
        /// loop only checks for end of file or the closing tag at the starting depth.
        /// </summary>
        public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary, string elementName) {
            int initialDepth = reader.Depth;
            // Moves off the wrapper's start tag onto its first child, so the loop starts with
            // content.
            reader.Read();

            while ( true ) {
                if (readerDictionary.ContainsKey(reader.Name)) {
                    // delegate reading the contents of the element to the registered handler
                    readerDictionary[reader.Name]();
                }
                else {
                    // skip elements that have no handler
                    SerializationUtility.SkipElement( reader );
                }

                if (reader.EOF) {
                    break;
                }

                // Stops only on an end tag named elementName at the depth where parsing began, so
                // a nested end tag with the same name is passed over.
                if (initialDepth == reader.Depth && reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals(elementName)) {
                    reader.ReadEndElement();
                    break;
                }
            }
        }

        public static byte[] ReadElementContentsAsBaseEncodedBinary(System.Xml.XmlReader reader, int byteCount) {
            byte[] result = System.Convert.FromBase64String(reader.ReadElementContentAsString());
            // The decoded length must equal the stored bytecount; for example, bytecount 3 with
            // base64 that decodes to 4 bytes throws InvalidOperationException.
            if (byteCount != result.Length) {
                throw new InvalidOperationException();
            }
            return result;
        }

        /// <summary>
        /// Writes bytecount ahead of the base64 text so ReadElementContentsAsBaseEncodedBinary can
        /// verify the length on load.
        /// </summary>
        public static void WriteElementContentsAsBaseEncodedBinary(XmlWriter writer, string name, byte[] data) {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("bytecount", data.Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteBase64(data, 0, data.Length);
            writer.WriteEndElement();
        }

    } // SerializationUtility class
} // namespace
