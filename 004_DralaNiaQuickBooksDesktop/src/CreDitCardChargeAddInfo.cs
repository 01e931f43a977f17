/*
 * Holds a credit card charge and its expense lines and writes them out as a qbXML
 * CreditCardChargeAdd request. ExpenseLine, also defined here, is the per-line account, amount and
 * memo that CheckAddInfo uses as well. QBDesktopUtility.DoAddTransaction reads RequestString,
 * sends it, and matches the response by ItemName. The request is rebuilt from the current property
 * values on every read, so changes made after one read show up in the next.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DralaNia.QuickBooksDesktop
{
    /// <summary>
    /// クレジットカード支払クラス
    /// </summary>
    public class CreDitCardChargeAddInfo : IAddInfo
    {
        private string _accountRefId;
        private string _payeeRefId;
        private DateTime? _txnDate;
        private string _refNumber;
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

        /// <summary>
        /// 番号（小切手番号等）
        /// </summary>
        public string RefNumber
        {
            get
            {
                return this._refNumber;
            }
            set
            {
                this._refNumber = value;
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

                // ItemName "CreditCardCharge" plus the helper's suffixes gives the
                // CreditCardChargeAddRq/CreditCardChargeAdd pair. The caller looks for the
                // response as ItemName + "AddRs".
                reqElm = QBXMLUtil.AppendAddRequestElement(xmlDoc, txnAddRq, ItemName);
                // AccountRef is the card account being charged and PayeeEntityRef is the party
                // paid. Both are written as nested ListID elements, which stay empty if the id is
                // null.
                QBXMLUtil.AddElement(xmlDoc, reqElm, "AccountRef", "ListID", AccountRefId);
                QBXMLUtil.AddElement(xmlDoc, reqElm, "PayeeEntityRef", "ListID", PayeeEntityRefId);
                // A null TxnDate falls back to today's date through getDateString.
                QBXMLUtil.AddElement(xmlDoc, reqElm, "TxnDate", null, getDateString(TxnDate));
                // RefNumber and Memo are written only when they are non-empty. They keep their
                // place after TxnDate because qbXML checks the order of child elements.
                if (!string.IsNullOrEmpty(RefNumber))
                {
                    QBXMLUtil.AddElement(xmlDoc, reqElm, "RefNumber", null, RefNumber);
                }
                if (!string.IsNullOrEmpty(Memo))
                {
                    QBXMLUtil.AddElement(xmlDoc, reqElm, "Memo", null, Memo);
                }
                // A null ExpenseLineList throws here. Each entry adds one ExpenseLineAdd
                // container, and its children are filled in below.
                foreach (ExpenseLine line in ExpenseLineList)
                {
                    // Passing null for both the sub-element and the text makes AddElement create
                    // an empty element. That element is returned so the line's fields can be
                    // nested inside it.
                    var lineElm = QBXMLUtil.AddElement(xmlDoc, reqElm, "ExpenseLineAdd", null, null);
                    QBXMLUtil.AddElement(xmlDoc, lineElm, "AccountRef", "ListID", line.AccountRefId);
                    // Written with two decimals, for example 100 becomes "100.00" and 12.5 becomes
                    // "12.50".
                    QBXMLUtil.AddElement(xmlDoc, lineElm, "Amount", null, line.Amount.ToString("0.00"));
                    if (!string.IsNullOrEmpty(line.Memo))
                    {
                        QBXMLUtil.AddElement(xmlDoc, lineElm, "Memo", null, line.Memo);
                    }
                }
                return XmlEx.ToStringXml(xmlDoc);
            }
        }

        /// <summary>
        /// This must be the exact qbXML type name, letter case included, because it is turned
        /// straight into the request and response element names.
        /// </summary>
        public override string ItemName
        {
            get
            {
                return "CreditCardCharge";
            }
        }
    }

    /// <summary>
    /// 経費明細クラス
    /// </summary>
    public class ExpenseLine
    {
        private string _accountRefId;
        /// <summary>
        /// Amount is a decimal, so currency values stay exact until the Add classes format them to
        /// two places.
        /// </summary>
        private decimal _amount;
        private string _memo;

        /// <summary>
        /// 口座ID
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
        /// 金額
        /// </summary>
        public decimal Amount
        {
            get
            {
                return this._amount;
            }
            set
            {
                this._amount = value;
            }
        }

        /// <summary>
        /// This field is optional: a null or empty memo makes the Add classes skip the line's Memo
        /// element.
        /// </summary>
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
    }
}
