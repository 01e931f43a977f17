/*
 * Builds the qbXML request text that adds a bill. The vendor and transaction date are always
 * written. Due date, reference number, terms and memo are written only when set. Then one
 * ExpenseLineAdd element is written per ExpenseLine, holding its account, amount and optional
 * memo. The calls run in a fixed order, and qbXML expects elements in schema order, so a new field
 * belongs at its schema position.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DralaNia.QuickBooksDesktop
{
    /// <summary>
    /// 账单新增
    /// </summary>
    public class BillAddInfo : IAddInfo
    {
        /// <summary>
        /// 供货商 ID
        /// </summary>
        public string VenderRefId { get; set; }

        /// <summary>
        /// 付款条件 ID
        /// </summary>
        public string TermsRefId { get; set; }

        /// <summary>
        /// 交易日期
        /// </summary>
        public DateTime? TxnDate { get; set; }

        /// <summary>
        /// 支付日期
        /// </summary>
        public DateTime? DueDate { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string RefNumber { get; set; }

        /// <summary>
        /// 备忘录
        /// </summary>
        public string Memo { get; set; }

        /// <summary>
        /// 账单列表
        /// <para>代表一个账单对象的 ExpenseLine(支出行)，可以添加多个。</para>
        /// </summary>
        public List<ExpenseLine> ExpenseLineList { get; set; }

        /// <summary>
        /// 操作项名称
        /// </summary>
        public override string ItemName { get { return "Bill"; } }

        /// <summary>
        /// 获取请求字符串
        /// </summary>
        public override string RequestString
        {
            get
            {
                XmlDocument xmldoc = new XmlDocument();
                XmlElement btXmlElement = (XmlElement)QBXMLUtil.buildRqEnvelope(xmldoc);
                // Every bill field is nested under the add element named after ItemName ("Bill").
                XmlElement btAddXmlElement = QBXMLUtil.AppendAddRequestElement(xmldoc, btXmlElement, ItemName);
                ///供货商 ID
                QBXMLUtil.AddElement(xmldoc, btAddXmlElement, "VendorRef", "ListID", VenderRefId);

                ///设置交易日期
                QBXMLUtil.AddElement(xmldoc, btAddXmlElement, "TxnDate", null, getDateString(TxnDate));

                #region 支付日期
                // DueDate is sent only when it has a value; TxnDate above is passed on even when
                // null.
                if (DueDate.HasValue)
                {
                    QBXMLUtil.AddElement(xmldoc, btAddXmlElement, "DueDate", null, getDateString(DueDate));
                }
                #endregion

                #region 编号
                if (!string.IsNullOrEmpty(RefNumber))
                {
                    QBXMLUtil.AddElement(xmldoc, btAddXmlElement, "RefNumber", null, RefNumber);
                }
                #endregion

                #region 付款条件 ID
                if (!string.IsNullOrEmpty(TermsRefId))
                {
                    QBXMLUtil.AddElement(xmldoc, btAddXmlElement, "TermsRef", "ListID", TermsRefId);
                }
                #endregion

                #region 备忘录
                if (!string.IsNullOrEmpty(Memo))
                {
                    QBXMLUtil.AddElement(xmldoc, btAddXmlElement, "Memo", null, Memo);
                }
                #endregion

                ///支出列表：代表一种支出
                foreach (ExpenseLine expenseLine in ExpenseLineList)
                {
                    // Each expense line gets its own empty container element, and that element is
                    // the parent for the line's AccountRef, Amount and Memo. ExpenseLineList must
                    // be set, even to an empty list, because foreach over null throws. Amount is
                    // written with "#0.00#", which gives two or three decimals: 12.5 gives
                    // "12.50", 3.1415 gives "3.142" and 0 gives "0.00".
                    XmlElement eXmlElement = QBXMLUtil.AddElement(xmldoc, btAddXmlElement, "ExpenseLineAdd", null, null);
                    ///费用科目 ID 
                    QBXMLUtil.AddElement(xmldoc, eXmlElement, "AccountRef", "ListID", expenseLine.AccountRefId);

                    ///费用金额
                    QBXMLUtil.AddElement(xmldoc, eXmlElement, "Amount", null, expenseLine.Amount.ToString("#0.00#"));

                    ///费用备忘
                    if (!string.IsNullOrEmpty(expenseLine.Memo))
                    {
                        // A line memo is added only when non-empty, so blank memos produce no Memo
                        // element for that line.
                        QBXMLUtil.AddElement(xmldoc, eXmlElement, "Memo", null, expenseLine.Memo);
                    }
                }

                // The serialized document is rebuilt from the current property values on every
                // read.
                return XmlEx.ToStringXml(xmldoc);
            }
        }
    }
}
