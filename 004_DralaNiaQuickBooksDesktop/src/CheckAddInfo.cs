/*
 * Holds one check to record in QuickBooks and turns it into a qbXML CheckAdd request. Callers set
 * the account, payee, date, memo and expense lines. QBDesktopUtility.DoAddTransaction then reads
 * RequestString, sends it, and uses ItemName to find CheckAddRs in the response. Each read of
 * RequestString builds a new XmlDocument, so it always reflects the property values at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DralaNia.QuickBooksDesktop
{
    public class CheckAddInfo : IAddInfo
    {
        private string _accountRefId;
        private string _payeeRefId;
        private DateTime? _txnDate;
        private string _memo;
        private List<ExpenseLine> _expenseLines;

        /// <summary>
        /// 支払口座の参照ID
        /// </summary>
        public string AccountRefId
        {
            get
            {
                return this._accountRefId;
            }
            set
            {
                this._accountRefId = value;
            }
        }

        /// <summary>
        /// 支払先の参照ID
        /// </summary>
        public string PayeeEntityRefId
        {
            get
            {
                return this._payeeRefId;
            }
            set
            {
                this._payeeRefId = value;
            }
        }

        /// <summary>
        /// 日付
        /// </summary>
        public DateTime? TxnDate
        {
            get
            {
                return this._txnDate;
            }
            set
            {
                this._txnDate = value;
            }
        }

        public string Memo
        {
            get
            {
                return this._memo;
            }
            set
            {
                this._memo = value;
            }
        }

        /// <summary>
        /// 経費明細のリスト
        /// </summary>
        public List<ExpenseLine> ExpenseLineList
        {
            get
            {
                return this._expenseLines;
            }
            set
            {
                this._expenseLines = value;
            }
        }

        /// <summary>
        /// リクエスト文字列を作る
        /// </summary>
        public override string RequestString
        {
            get
            {
                var xmlDoc = new System.Xml.XmlDocument();

                System.Xml.XmlElement reqElm;
                System.Xml.XmlElement txnAddRq = QBXMLUtil.buildRqEnvelope(xmlDoc);

                // ItemName "Check" yields CheckAddRq wrapping CheckAdd, and the fields below are
                // appended inside CheckAdd. qbXML checks the order of child elements, so a new
                // field has to be placed in its proper position, not simply added at the end.
                reqElm = QBXMLUtil.AppendAddRequestElement(xmlDoc, txnAddRq, ItemName);
                // Writes <AccountRef><ListID>id</ListID></AccountRef>; a null id still leaves an
                // empty ListID element.
                QBXMLUtil.AddElement(xmlDoc, reqElm, "AccountRef", "ListID", AccountRefId);
                QBXMLUtil.AddElement(xmlDoc, reqElm, "PayeeEntityRef", "ListID", PayeeEntityRefId);
                // A null TxnDate becomes today's date, so the request always carries a TxnDate.
                QBXMLUtil.AddElement(xmlDoc, reqElm, "TxnDate", null, getDateString(TxnDate));
                // Memo is left out entirely when it is null or empty, rather than sent blank.
                if (!string.IsNullOrEmpty(Memo))
                {
                    QBXMLUtil.AddElement(xmlDoc, reqElm, "Memo", null, Memo);
                }
                // ExpenseLineList must be set before RequestString is read, because a null list
                // throws here. An empty list gives a check with no expense lines.
                foreach (ExpenseLine line in ExpenseLineList)
                {
                    var lineElm = QBXMLUtil.AddElement(xmlDoc, reqElm, "ExpenseLineAdd", null, null);
                    QBXMLUtil.AddElement(xmlDoc, lineElm, "AccountRef", "ListID", line.AccountRefId);
                    // Written with two decimals: 12.5 becomes "12.50" and 3.456 becomes "3.46".
                    QBXMLUtil.AddElement(xmlDoc, lineElm, "Amount", null, line.Amount.ToString("0.00"));
                    if (!string.IsNullOrEmpty(line.Memo))
                    {
                        QBXMLUtil.AddElement(xmlDoc, lineElm, "Memo", null, line.Memo);
                    }
                }
                return XmlEx.ToStringXml(xmlDoc);
            }
        }

        public override string ItemName
        {
            get
            {
                return "Check";
            }
        }
    }
}
