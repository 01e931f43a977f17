/*
 * Builds the qbXML request text that adds an account. Each read of RequestString creates a new
 * XmlDocument, wraps it in the request envelope from QBXMLUtil, and appends an add-request element
 * keyed by ItemName. It then fills that element from the properties and serializes it with
 * XmlEx.ToStringXml. Changing a property between reads therefore changes the next result.
 */
using System.Xml;

namespace DralaNia.QuickBooksDesktop
{
    /// <summary>
    /// 账户新增
    /// </summary>
    public class AccountAddInfo : IAddItemInfo
    {
        /// <summary>
        /// 账户名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 父级 ID，没有父级可以为空
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// 账户类型
        /// </summary>
        public string AccountType { get; set; }

        /// <summary>
        /// 操作项名称
        /// </summary>
        public override string ItemName { get { return "Account"; } }

        /// <summary>
        /// 获取请求字符串
        /// </summary>
        public override string RequestString
        {
            get
            {
                XmlDocument xmldoc = new XmlDocument();
                XmlElement element = (XmlElement)QBXMLUtil.buildRqEnvelope(xmldoc);
                // All account fields are added under the element returned here, which is named
                // after ItemName ("Account").
                XmlElement bookAddRepair = QBXMLUtil.AppendAddRequestElement(xmldoc, (XmlElement)element, ItemName);
                ///账户名称
                QBXMLUtil.AddElement(xmldoc, (XmlElement)bookAddRepair, "Name", null, Name);
                ///父级 ID，可以为空
                if (!string.IsNullOrEmpty(ParentId))
                {
                    // ParentRef is written only for a non-empty ParentId, so a top-level account
                    // sends no parent reference.
                    QBXMLUtil.AddElement(xmldoc, (XmlElement)bookAddRepair, "ParentRef", "ListID", ParentId);
                }

                #region 设置账户类型
                // A null or empty AccountType falls back to "Income", so every request carries an
                // AccountType element.
                if (!string.IsNullOrEmpty(AccountType))
                {
                    QBXMLUtil.AddElement(xmldoc, (XmlElement)bookAddRepair, "AccountType", null, AccountType);
                }
                else
                {
                    ///不设置账户类型时，默认是收入账户类型
                    QBXMLUtil.AddElement(xmldoc, (XmlElement)bookAddRepair, "AccountType", null, "Income");
                }
                #endregion

                return XmlEx.ToStringXml(xmldoc);
            }
        }
    }
}
