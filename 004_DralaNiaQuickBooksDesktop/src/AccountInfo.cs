/*
 * Holds one account row and turns qbXML AccountQuery responses into a list of these rows. A caller
 * sends the text from QueryRequestString and passes the response to GetListFormRsXml. That method
 * walks the response with an XPathNavigator, descending through QBXML, QBXMLMsgsRs and
 * AccountQueryRs, and builds one AccountInfo per AccountRet element. Every value, SubLevel
 * included, is kept as a trimmed string, and a field missing from the response is left as an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;

namespace DralaNia.QuickBooksDesktop
{
    /// <summary>
    /// 账户显示，所有的费用科目
    /// </summary>
    public class AccountInfo
    {
        /// <summary>
        /// 账户 ID
        /// </summary>
        public string ListID { get; set; }

        /// <summary>
        /// 账户名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 账户完整名称
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// 父级 ID
        /// </summary>
        public string ParentID { get; set; }

        /// <summary>
        /// 父级 账户名称
        /// </summary>
        public string ParentName { get; set; }

        /// <summary>
        /// 层级
        /// </summary>
        public string SubLevel { get; set; }

        /// <summary>
        /// 账户类型
        /// </summary>
        public string AccountType { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">账户 ID</param>
        /// <param name="name">费用科目的名称</param>
        /// <param name="fullName">账户完整名称</param>
        /// <param name="parentid">父级 ID，没有则为空</param>
        /// <param name="parentName">父级名称</param>
        /// <param name="subLevel">层级，自上而下，层级越小越顶层</param>
        /// <param name="accountType">账户类型</param>
        public AccountInfo(string id,
                string name,
                string fullName,
                string parentid,
                string parentName,
                string subLevel,
                string accountType)
        {
            // The values are stored as given with no checks, so null or empty strings are
            // accepted.
            ListID = id;
            Name = name;
            FullName = fullName;
            ParentID = parentid;
            ParentName = parentName;
            SubLevel = subLevel;
            AccountType = accountType;
        }

        /// <summary>
        /// 查询费用科目列表
        /// </summary>
        public static string QueryRequestString
        {
            get
            {
                // Builds an AccountQuery asking for these six field names, with null for the last
                // argument. The names must match the cases read in GetListFormRsXml, including the
                // spelling "Sublevel"; a field left out here has no case to fill it there.
                return QBXMLUtil.buildQueryRqXML("AccountQuery",

                    new string[] { "ListID", "FullName", "Name", "Sublevel", "AccountType", "ParentRef" },

                    null);
            }
        }

        /// <summary>
        /// 通过请求返回的 xml 数据，获取账户列表
        /// </summary>
        /// <param name="xml">xml 文档</param>
        /// <returns>返回账户列表</returns>
        public static List<AccountInfo> GetListFormRsXml(string xml)
        {
            List<AccountInfo> accountList = new List<AccountInfo>();
            // A null xml makes StringReader throw ArgumentNullException, and malformed XML makes
            // XPathDocument throw XmlException, so no partial list is returned.
            XPathDocument doc = new XPathDocument(new StringReader(xml));
            XPathNavigator nav = doc.CreateNavigator();
            if (nav != null)
            {
                // The navigator starts at the document root. This move lands on its first child,
                // which may be a processing instruction before the QBXML element; the default case
                // below steps past it with MoveToNext.
                nav.MoveToFirstChild();
            }

            bool next = true;
            string localName;
            // The three wrapper names step down to their first child, and any other name steps to
            // the next sibling. The loop stops when a move fails. For QBXML > QBXMLMsgsRs >
            // AccountQueryRs > AccountRet, AccountRet, the walk descends three times and reads
            // both AccountRet elements. After the last one, MoveToNext fails and the loop ends, so
            // siblings of AccountQueryRs are never visited.
            while (next)
            {
                localName = nav.LocalName;
                switch (localName)
                {
                    case "QBXML":
                        next = nav.MoveToFirstChild();
                        break;
                    case "QBXMLMsgsRs":
                        next = nav.MoveToFirstChild();
                        break;
                    case "AccountQueryRs":
                        next = nav.MoveToFirstChild();
                        break;
                    case "AccountRet":
                        // Each field starts as an empty string, so an element absent from this
                        // AccountRet yields "" rather than null or a value from the previous
                        // account.
                        string id = string.Empty;
                        string name = string.Empty;
                        string fullName = string.Empty;
                        string parentid = string.Empty;
                        string parentName = string.Empty;
                        string subLevel = string.Empty;
                        string accountType = string.Empty;
                        if (!nav.MoveToFirstChild())
                        {
                            continue;
                        }

                        bool whileNextAll = true;
                        // Reads the children of AccountRet in any order, and unknown children are
                        // skipped. nav.Value on an element returns all of its descendant text,
                        // which is why ParentRef needs its own descent rather than a Value read.
                        while (whileNextAll)
                        {
                            localName = nav.LocalName;
                            switch (localName)
                            {
                                case "ListID":
                                    id = nav.Value.Trim();
                                    whileNextAll = nav.MoveToNext();
                                    break;
                                case "Name":
                                    name = nav.Value.Trim();
                                    whileNextAll = nav.MoveToNext();
                                    break;
                                case "FullName":
                                    fullName = nav.Value.Trim();
                                    whileNextAll = nav.MoveToNext();
                                    break;
                                case "Sublevel":
                                    subLevel = nav.Value.Trim();
                                    whileNextAll = nav.MoveToNext();
                                    break;
                                case "AccountType":
                                    accountType = nav.Value.Trim();
                                    whileNextAll = nav.MoveToNext();
                                    break;
                                case "ParentRef":
                                    if (!nav.MoveToFirstChild())
                                    {
                                        continue;
                                    }

                                    bool whileNextAll2 = true;
                                    // This loop has its own switch, so the FullName inside
                                    // ParentRef goes to parentName and does not overwrite the
                                    // account's own fullName.
                                    while (whileNextAll2)
                                    {
                                        localName = nav.LocalName;
                                        switch (localName)
                                        {
                                            case "ListID":
                                                parentid = nav.Value.Trim();
                                                whileNextAll2 = nav.MoveToNext();

                                                break;
                                            case "FullName":
                                                parentName = nav.Value.Trim();
                                                whileNextAll2 = nav.MoveToNext();
                                                break;
                                            default:
                                                whileNextAll2 = nav.MoveToNext();
                                                break;
                                        }
                                    }

                                    // The child loop leaves the navigator on ParentRef's last
                                    // child. Moving back to ParentRef lets MoveToNext continue
                                    // with the next sibling of ParentRef inside AccountRet.
                                    nav.MoveToParent();///回退到 parent
                                    whileNextAll = nav.MoveToNext();
                                    break;
                                default:
                                    whileNextAll = nav.MoveToNext();
                                    break;
                            }
                        }

                        // One AccountInfo is added per AccountRet even when every field is empty.
                        AccountInfo accountInfo = new AccountInfo(id, name, fullName, parentid, parentName, subLevel, accountType);
                        accountList.Add(accountInfo);

                        // The inner loop ends on AccountRet's last child, so stepping up to
                        // AccountRet is needed for MoveToNext to reach the next AccountRet
                        // sibling.
                        nav.MoveToParent();///回退到 parent

                        next = nav.MoveToNext();

                        break;
                    default:
                        next = nav.MoveToNext();
                        break;
                }
            }

            // Returns an empty list when the response holds no AccountRet element.
            return accountList;
        }
    }
}
