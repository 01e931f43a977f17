/*
 * Carries the product name, country and version strings that QuickBooks reports about itself. It
 * also supplies both the HostQuery request text and a parser for the response.
 * QBDesktopUtility.ConnectToQB sends QueryRequestString right after a session begins and copies
 * the parsed values into its own fields. The parser walks the response with an XPathNavigator,
 * stepping down through QBXML, QBXMLMsgsRs and HostQueryRs, and turns each HostRet element into
 * one HostInfo.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace DralaNia.QuickBooksDesktop
{
    /// <summary>
    /// QuickBooksのホスト情報クラス
    /// </summary>
    public class HostInfo
    {
        private string _productName;
        private string _country;
        private string _majorVersion;
        private string _minorVersion;

        /// <summary>
        /// 製品名
        /// </summary>
        public string ProductName
        {
            get
            {
                return this._productName;
            }
            set
            {
                this._productName = value;
            }
        }

        /// <summary>
        /// 国
        /// </summary>
        public string Country
        {
            get
            {
                return this._country;
            }
            set
            {
                this._country = value;
            }
        }

        /// <summary>
        /// メジャーバージョン
        /// </summary>
        public string MajorVersion
        {
            get
            {
                return this._majorVersion;
            }
            set
            {
                this._majorVersion = value;
            }
        }

        /// <summary>
        /// マイナーバージョン
        /// </summary>
        public string MinorVersion
        {
            get
            {
                return this._minorVersion;
            }
            set
            {
                this._minorVersion = value;
            }
        }

        /// <summary>
        /// Values are stored as given. The parser passes trimmed strings, or empty strings for
        /// elements that were absent.
        /// </summary>
        public HostInfo(string productName, string country, string majorVersion, string minorVersion)
        {
            ProductName = productName;
            Country = country;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        /// <summary>
        /// Builds a new HostQueryRq that asks only for these four elements through
        /// IncludeRetElement. This list and the parser's inner switch name the same elements, so
        /// add to both together.
        /// </summary>
        public static string QueryRequestString
        {
            get
            {
                return QBXMLUtil.buildQueryRqXML("HostQuery",
                    new string[] { "ProductName", "Country", "MajorVersion", "MinorVersion" }, null);
            }
        }
        public static List<HostInfo> GetListFormRsXml(string xml)
        {
            // A null xml throws here from StringReader, which is what GetHostInfo passes on when
            // getRequest returns null.
            var stream = new System.IO.StringReader(xml);
            var reader1 = new System.Xml.XPath.XPathDocument(stream);
            var nav = reader1.CreateNavigator();
            string name;
            bool hasNodes;

            var resultList = new List<HostInfo>();

            if (nav != null) nav.MoveToFirstChild();

            hasNodes = true;
            while (hasNodes)
            {
                // The outer loop descends into each known wrapper with MoveToFirstChild and
                // otherwise moves across siblings with MoveToNext. Any node before QBXML, such as
                // a processing instruction, is passed over this way.
                name = nav.LocalName;
                switch (name)
                {
                    case "QBXML":
                        hasNodes = nav.MoveToFirstChild();
                        continue;
                    case "QBXMLMsgsRs":
                        hasNodes = nav.MoveToFirstChild();
                        continue;
                    case "HostQueryRs":
                        hasNodes = nav.MoveToFirstChild();
                        continue;
                    case "HostRet":
                        // These defaults stay empty strings when a field is missing, so callers
                        // can Trim them without a null check.
                        var productName = string.Empty;
                        var country = string.Empty;
                        var majorVer = string.Empty;
                        var minorVer = string.Empty;

                        if (!nav.MoveToFirstChild())
                        {
                            continue;
                        }
                        // hasNodes is reused here. It becomes false after the last child, which
                        // ends this inner loop, and it is reassigned below before the outer loop
                        // tests it again.
                        while (hasNodes)
                        {
                            name = nav.LocalName;
                            switch (name)
                            {
                                case "ProductName":
                                    // An element's Value is its text content, so "  13 " trims to
                                    // "13".
                                    productName = nav.Value.Trim();
                                    hasNodes = nav.MoveToNext();
                                    continue;
                                case "Country":
                                    country = nav.Value.Trim();
                                    hasNodes = nav.MoveToNext();
                                    continue;
                                case "MajorVersion":
                                    majorVer = nav.Value.Trim();
                                    hasNodes = nav.MoveToNext();
                                    continue;
                                case "MinorVersion":
                                    minorVer = nav.Value.Trim();
                                    hasNodes = nav.MoveToNext();
                                    continue;
                            }
                        }
                        var info = new HostInfo(productName, country, majorVer, minorVer);
                        resultList.Add(info);
                        // Steps back up to HostRet before moving to its next sibling, so several
                        // HostRet elements each produce an entry. When no sibling remains,
                        // hasNodes is false and the outer loop ends.
                        nav.MoveToParent();
                        hasNodes = nav.MoveToNext();
                        continue;
                }
                hasNodes = nav.MoveToNext();
            }
            return resultList;
        }
    }
}
