/*
 * Adds an XmlDocument extension method that serializes the whole document into a string.
 */
using System;
using System.Text;
using System.Xml;

namespace DralaNia.MYOB
{
    public static class XmlEx
    {
        #region Class for StringWriterUTF8

        /// <summary>
        /// StringWriter reports UTF-16 by default, so XmlDocument.Save would write
        /// encoding="utf-16" in the declaration; overriding Encoding makes the declaration say
        /// utf-8.
        /// </summary>
        private class StringWriterUTF8 : System.IO.StringWriter
        {
            public override System.Text.Encoding Encoding
            {
                get
                {
                    return System.Text.Encoding.UTF8;
                }
            }
        }

        #endregion Class for StringWriterUTF8

        #region Save to String(UTF8)

        public static string ToStringXml(this XmlDocument doc)
        {
            StringWriterUTF8 stringWriter = new StringWriterUTF8();
            doc.Save(stringWriter);
            string xmlString = stringWriter.ToString();
            stringWriter.Close();
            return xmlString;
        }

        #endregion Save to String(UTF8)
    }
}
