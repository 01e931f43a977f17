/*
 * Builds the qbXML request documents that every Info class sends. buildRqEnvelope writes the
 * declaration, the qbxml version instruction and the QBXML/QBXMLMsgsRq wrapper into an empty
 * XmlDocument, and returns the message-set element. Callers then add one request under it: either
 * a query through buildQueryRqXML, or an Add through AppendAddRequestElement followed by an
 * AddElement call for each field.
 */
using System.Xml;

namespace DralaNia.QuickBooksDesktop
{
    public class QBXMLUtil
    {
        //API最新バージョンを先行してHardCodeで定義しておく
        //API5.0(2014)　API6.0(2015)　API7.0(2016)　API8.0(2017)　API9.0(2018)　API10.0(2019)　API13.0(2020)　API14.0(2021)　API15.0(2022)　API16.0(2023)
        public static string maxVer = "16.0";//API最新バージョン

        /// <summary>
        /// Queryリクエストを作る
        /// </summary>
        public static string buildQueryRqXML(
            string QueryRequest
            , string[] includeRetElement
            , string fullName
            )
        {
            // For example, ("HostQuery", four names, null) yields a HostQueryRq holding four
            // IncludeRetElement children. A non-null fullName adds FullName before them.
            // includeRetElement must not be null, since its Length is read.
            var xDoc = new XmlDocument();
            int count;
            XmlElement QueryElement;
            XmlElement QueryRq = buildRqEnvelope(xDoc);

            QueryElement = xDoc.CreateElement(QueryRequest + "Rq");
            QueryRq.AppendChild(QueryElement);

            if (fullName != null)
            {
                XmlElement FullNameElement = xDoc.CreateElement("FullName");
                QueryElement.AppendChild(FullNameElement).InnerText = fullName;
            }

            //引数のstring[] includeRetElementで詰められている要素をひとつひとつ回す処理
            for (count = 0; count < includeRetElement.Length; count++)
            {
                XmlElement IncludeElement = xDoc.CreateElement("IncludeRetElement");
                QueryElement.AppendChild(IncludeElement).InnerText = includeRetElement[count];
            }
            return XmlEx.ToStringXml(xDoc);
        }

        // (必ず必要になるQBXML文書の最低限必要要素)をXMLDocに作る処理
        public static XmlElement buildRqEnvelope(XmlDocument doc)
        {
            // doc must be empty, because XmlDocument rejects a second declaration or a second
            // root. That is why each request builds its own document.
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
            // Every request declares maxVer as its qbXML version.
            doc.AppendChild(doc.CreateProcessingInstruction("qbxml", "version=\"" + maxVer + "\""));

            XmlElement qbXml = doc.CreateElement("QBXML");
            doc.AppendChild(qbXml);
            XmlElement qbxmlMsgsRq = doc.CreateElement("QBXMLMsgsRq");
            qbXml.AppendChild(qbxmlMsgsRq);
            // stopOnError makes QuickBooks stop processing the rest of the message set after the
            // first request that fails.
            qbxmlMsgsRq.SetAttribute("onError", "stopOnError");
            return qbxmlMsgsRq;
        }

        /// <summary>
        /// Requestが必要となるのは最低限必要な大文字/小文字を編集して作る必要があり、詳細はAPIリファレンスのRequest文面を参照
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elm"></param>
        /// <param name="RequestTarget"></param>
        /// <returns></returns>
        public static XmlElement AppendAddRequestElement(XmlDocument doc, XmlElement elm, string RequestTarget)
        {
            // TxnAddRq要素パーツ
            XmlElement TxnAddRq = doc.CreateElement(RequestTarget + "AddRq");
            // For example, "Check" gives CheckAddRq containing CheckAdd. The inner element is
            // returned so the fields go inside it, and RequestTarget is case-sensitive because it
            // becomes an element name.
            elm.AppendChild(TxnAddRq);
            // Txn要素パーツ
            XmlElement Txn = doc.CreateElement(RequestTarget + "Add");
            TxnAddRq.AppendChild(Txn);
            return Txn;
        }

        /// <summary>
        /// 情報を追加しつつの作成する方法
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elem"></param>
        /// <param name="elementName"></param>
        /// <param name="subElementName"></param>
        /// <param name="innerText"></param>
        /// <returns></returns>
        public static XmlElement AddElement(XmlDocument doc, XmlElement elem, string elementName, string subElementName, string innerText)
        {
            XmlElement newElem = doc.CreateElement(elementName);
            // There are three shapes. With subElementName it writes
            // <elementName><sub>text</sub></elementName>, as for AccountRef/ListID. Without it but
            // with text it writes <elementName>text</elementName>. With neither it writes an empty
            // container. An empty-string text is still assigned, unlike null.
            if (!string.IsNullOrEmpty(subElementName))
            {
                XmlElement subElem = doc.CreateElement(subElementName);
                if (innerText != null)
                {
                    subElem.InnerText = innerText;
                }
                newElem.AppendChild(subElem);
            }
            else if (innerText != null)
            {
                newElem.InnerText = innerText;
            }
            elem.AppendChild(newElem);
            // The new outer element is returned so callers can nest children inside it.
            return newElem;
        }

    }

}
