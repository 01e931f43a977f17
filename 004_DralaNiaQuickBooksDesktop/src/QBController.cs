/*
 * Builds qbXML request strings and parses a vendor query response. VendorCreditAddInfo holds the
 * fields of a vendor credit, and RequestString turns them into an add request inside an envelope
 * from QBXMLUtil. That request is returned as text through the ToStringXml extension in XmlEx.
 * VendorInfo gives a static vendor query request and reads the matching response with an
 * XPathNavigator into a list of ListID and Name pairs.
 */
using System;


using System.Collections.Generic;


using System.Text;
using System.Xml;
using System.IO;
using System.Xml.XPath;

namespace DralaNia.QuickBooksDesktop
{
    public class VendorCreditAddInfo : IAddInfo
    {
        private string m_VenderRefId;


        private Nullable<DateTime> m_TxnDate;


        private string m_RefNumber;


        private string m_Memo;


        private List<ExpenseLine> m_ExpenseLineList;


        public VendorCreditAddInfo()
        {
        }

        public string VenderRefId
        {
            get
            {
                return m_VenderRefId;
            }
            set
            {
                m_VenderRefId = value;
            }
        }

        public Nullable<DateTime> TxnDate
        {
            get
            {
                return m_TxnDate;
            }
            set
            {
                m_TxnDate = value;
            }
        }

        public string RefNumber
        {
            get
            {
                return m_RefNumber;
            }
            set
            {
                m_RefNumber = value;
            }
        }

        public string Memo
        {
            get
            {

                return m_Memo;
            }
            set
            {
                m_Memo = value;
            }
        }

        public List<ExpenseLine> ExpenseLineList
        {
            get
            {
                return m_ExpenseLineList;
            }
            set
            {
                m_ExpenseLineList = value;
            }
        }

        /// <summary>
        /// This value is passed to AppendAddRequestElement as the request element name, so the add
        /// element is named from it.
        /// </summary>
        public override string ItemName
        {
            get
            {
                return "VendorCredit";
            }
        }

        /// <summary>
        /// ExpenseLineList must be set before this is read, because the foreach loop below throws
        /// on a null list. An empty list gives a request with no expense lines.
        /// </summary>
        public override string RequestString
        {
            get
            {

                var doc = new XmlDocument();
                var envelope = QBXMLUtil.buildRqEnvelope(doc);

                // Elements are appended in call order, so the child order in the output follows
                // these statements.
                var billElement = QBXMLUtil.AppendAddRequestElement(doc, envelope, this.ItemName);
                QBXMLUtil.AddElement(doc, billElement, "VendorRef", "ListID", VenderRefId);
                // TxnDate is always written, unlike RefNumber and Memo, which are left out when
                // null or empty.
                QBXMLUtil.AddElement(doc, billElement, "TxnDate", null, getDateString(TxnDate));
                if (!String.IsNullOrEmpty(RefNumber))
                {
                    QBXMLUtil.AddElement(doc, billElement, "RefNumber", null, RefNumber);
                }
                if (!String.IsNullOrEmpty(Memo))
                {
                    QBXMLUtil.AddElement(doc, billElement, "Memo", null, Memo);
                }
                foreach (ExpenseLine exLine in ExpenseLineList)
                {
                    // The ExpenseLineAdd element is created with no text and serves only as the
                    // parent for the line's account, amount and memo.
                    var expenseLineElement = QBXMLUtil.AddElement(doc, billElement, "ExpenseLineAdd", null, null);
                    QBXMLUtil.AddElement(doc, expenseLineElement, "AccountRef", "ListID", exLine.AccountRefId);
                    // Amount is written with two decimals. For example, 12.5 becomes "12.50" and
                    // 3.456 rounds to "3.46".
                    QBXMLUtil.AddElement(doc, expenseLineElement, "Amount", null, exLine.Amount.ToString("0.00"));
                    if (!String.IsNullOrEmpty(exLine.Memo))
                    {
                        QBXMLUtil.AddElement(doc, expenseLineElement, "Memo", null, exLine.Memo);
                    }
                }



                return doc.ToStringXml();
            }
        }
    }





    public class VendorInfo
    {
        private string m_ListID;


        private string m_Name;


        /// <summary>
        /// Sets values through the properties rather than the fields, so both paths store the same
        /// way.
        /// </summary>
        public VendorInfo(string id, string name)
        {
            ListID = id;
            Name = name;
        }

        public string ListID
        {
            get
            {
                return m_ListID;
            }
            set
            {
                m_ListID = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

          public static string QueryRequestString
        {
            get
            {
                // Asks the vendor query to return only the Name and ListID fields.
                return QBXMLUtil.buildQueryRqXML("VendorQuery", new string[] { "Name", "ListID" }, null);
            }
        }


        /// <summary>
        /// Walks the response one node at a time. It descends into QBXML, QBXMLMsgsRs and
        /// VendorQueryRs through their first child, reads each VendorRet's children, and skips any
        /// other node by moving to its next sibling. The walk stops when a move fails.
        /// </summary>
        public static List<VendorInfo> GetListFormRsXml(string xml)
        {
            XPathDocument doc = new XPathDocument(new StringReader(xml));
            XPathNavigator docNav = doc.CreateNavigator();

            string docName;


            // From the document root, the first child may be something other than QBXML, such as a
            // processing instruction. The default case steps past it.
            if (docNav != null)
            { docNav.MoveToFirstChild(); }

            bool lbContinue = true;

            List<VendorInfo> vendorList = new List<VendorInfo>();

            while (lbContinue)
            {

                docName = docNav.LocalName;

                switch (docName)
                {
                    case "QBXML":
                        lbContinue = docNav.MoveToFirstChild();
                        break;
                    case "QBXMLMsgsRs":
                        lbContinue = docNav.MoveToFirstChild();
                        break;
                    case "VendorQueryRs":
                        lbContinue = docNav.MoveToFirstChild();
                        break;
                    case "VendorRet":
                        string id = string.Empty;
                        string name = string.Empty;

                        if (!docNav.MoveToFirstChild()) { continue; }

                        bool m_Continue = true;

                        while (m_Continue)
                        {
                            docName = docNav.LocalName;

                            switch (docName)
                            {
                                case "ListID":
                                    // An element's Value is its text content, trimmed here. If no
                                    // ListID or Name child appears, that value stays an empty
                                    // string.
                                    id = docNav.Value.Trim();
                                    m_Continue = docNav.MoveToNext();
                                    break;
                                case "Name":
                                    name = docNav.Value.Trim();
                                    m_Continue = docNav.MoveToNext();
                                    break;
                                default:
                                    m_Continue = docNav.MoveToNext();
                                    break;
                            }
                        }
                        // Each VendorRet adds exactly one entry, even when its ListID or Name is
                        // missing.
                        VendorInfo vendorInfo = new VendorInfo(id, name);
                        vendorList.Add(vendorInfo);

                        // Goes back up to the VendorRet node so that MoveToNext reaches the next
                        // sibling record rather than a field inside this one.
                        docNav.MoveToParent();
                        lbContinue = docNav.MoveToNext();
                        break;

                    default:
                        lbContinue = docNav.MoveToNext();
                        break;
                }
            }


            return vendorList;
        }
    }

    public static class XmlEx
    {
        /// <summary>
        /// Saves the document into the writer and returns the writer's text. The XML declaration
        /// reports the writer's Encoding, which XmlStringWriter sets to UTF-8.
        /// </summary>
        public static string ToStringXml(this XmlDocument doc)
        {
            XmlStringWriter sw = new XmlStringWriter();
            doc.Save(sw);

            string res = sw.ToString();
            sw.Close();
            return res;
        }

        /// <summary>
        /// A plain StringWriter reports UTF-16, so this override changes only the encoding named in
        /// the saved declaration, not how the string is held.
        /// </summary>
        private sealed class XmlStringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get
                {
                    return Encoding.UTF8;
                }

            }


        }
    }

}
