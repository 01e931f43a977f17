/*
 * Represents one standard payment term read back from QuickBooks, and parses TermsQuery responses
 * into a list of them. QBDesktopUtility.GetTermsList sends QueryRequestString and passes the raw
 * response to GetListFormRsXml. The parser descends through QBXML, QBXMLMsgsRs and TermsQueryRs,
 * builds one TermsInfo per StandardTermsRet, and steps past any sibling with another name.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace DralaNia.QuickBooksDesktop
{
    /// <summary>
    /// 支払条件クラス
    /// </summary>
    public class TermsInfo
    {
        private string _listId;
        private string _name;
        private int _stdDueDays;
        /// <summary>
        /// Stays 0 when DiscountPct is absent from the response.
        /// </summary>
        private decimal _discountPercent;

        /// <summary>
        /// リストID
        /// </summary>
        public string ListID
        {
            get
            {
                return this._listId;
            }
            set
            {
                this._listId = value;
            }
        }

        /// <summary>
        /// 支払条件名
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// 支払い期限
        /// </summary>
        public int StdDueDays
        {
            get
            {
                return this._stdDueDays;
            }
            set
            {
                this._stdDueDays = value;
            }
        }

        /// <summary>
        /// 早期支払い条件で購入者に適用される割引のパーセンテージ。
        /// </summary>
        public decimal DiscountPercent
        {
            get
            {
                return this._discountPercent;
            }
            set
            {
                this._discountPercent = value;
            }
        }

        public TermsInfo(string id, string name, int days, decimal discount) 
        {
            ListID = id;
            Name = name;
            StdDueDays = days;
            DiscountPercent = discount;
        }

        /// <summary>
        /// Asks only for these four fields. The parser's inner switch handles the same four, so add
        /// to both together.
        /// </summary>
        public static string QueryRequestString
        {
            get
            {
                return QBXMLUtil.buildQueryRqXML("TermsQuery",
                    new string[]{ "Name", "ListID", "StdDueDays", "DiscountPct" }, null);
            }
        }

        public static List<TermsInfo> GetListFormRsXml(string xml)
        {
            // A null response string throws here.
            var stream = new System.IO.StringReader(xml);
            var reader1 = new System.Xml.XPath.XPathDocument(stream);
            var nav = reader1.CreateNavigator();
            string name;
            bool hasNodes;

            // 返却用の値
            var resultList = new List<TermsInfo>();

            // 最初のノードへたどる
            if (nav != null) nav.MoveToFirstChild();

            hasNodes = true;
            while (hasNodes)
            {
                //以下の名前の場合の処理
                name = nav.LocalName;
                switch (name)
                {
                    case "QBXML":
                        hasNodes = nav.MoveToFirstChild();
                        continue;
                    case "QBXMLMsgsRs":
                        hasNodes = nav.MoveToFirstChild();
                        continue;
                    // Inside TermsQueryRs, only StandardTermsRet is read; Ret elements with any
                    // other name fall to MoveToNext at the bottom and are skipped.
                    case "TermsQueryRs":
                        hasNodes = nav.MoveToFirstChild();
                        continue;
                    case "StandardTermsRet":
                        var id = string.Empty;
                        var name2 = string.Empty;
                        // Missing numeric fields stay 0 and missing strings stay empty.
                        var days = 0;
                        var discount = default(decimal);
                        if (!nav.MoveToFirstChild())
                        {
                            continue;
                        }

                        //以下の場合の分岐
                        while (hasNodes)
                        {
                            name = nav.LocalName;
                            switch (name)
                            {
                                case "ListID":
                                    id = nav.Value.Trim();
                                    hasNodes = nav.MoveToNext();
                                    continue;
                                case "Name":
                                    name2 = nav.Value.Trim();
                                    hasNodes = nav.MoveToNext();
                                    continue;
                                case "StdDueDays":
                                    // " 30 " trims and parses to 30. Text that is not an integer
                                    // throws FormatException, which ends the whole parse.
                                    days = int.Parse(nav.Value.Trim());
                                    hasNodes = nav.MoveToNext();
                                    continue;
                                case "DiscountPct":
                                    // "2.5" parses to 2.5m. Text that does not parse throws, which
                                    // ends the whole parse.
                                    discount = decimal.Parse(nav.Value.Trim());
                                    hasNodes = nav.MoveToNext();
                                    continue;
                            }
                        }
                        var info = new TermsInfo(id, name2, days, discount);
                        resultList.Add(info);
                        // Steps back to StandardTermsRet so MoveToNext reaches the next term. When
                        // there is none, hasNodes is false and the outer loop ends.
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
