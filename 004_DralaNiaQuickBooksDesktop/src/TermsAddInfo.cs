/*
 * Holds a standard payment term to create and builds its StandardTermsAdd request.
 * QBDesktopUtility.DoTermsAdd fills Name and StandardDueDays, then sends the object through
 * doItemAdd, which returns the new term's ListID from StandardTermsAddRs.
 */
using System.Xml;

namespace DralaNia.QuickBooksDesktop
{
    public class TermsAddInfo : IAddItemInfo
    {
        private string _name;
        private int _StandardDueDays;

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
        public int StandardDueDays
        {
            get
            {
                return this._StandardDueDays;
            }
            set
            {
                this._StandardDueDays = value;
            }
        }

        public override string ItemName
        {
            get
            {
                // doItemAdd reads the response as StandardTermsAddRs, so this name must match the
                // request target "StandardTerms".
                return "StandardTerms";
            }
        }

        public override string RequestString
        {
            get
            {
                var xmlDoc = new System.Xml.XmlDocument();
                System.Xml.XmlElement txnAddRq = QBXMLUtil.buildRqEnvelope(xmlDoc);
                // The literal here and ItemName have to stay the same string, because one names
                // the request and the other the response lookup.
                System.Xml.XmlElement addRq = QBXMLUtil.AppendAddRequestElement(xmlDoc, txnAddRq, "StandardTerms");
                QBXMLUtil.AddElement(xmlDoc, addRq, "Name", null, Name);
                // The day count is written as a plain integer string, so 30 becomes "30" in
                // StdDueDays.
                QBXMLUtil.AddElement(xmlDoc, addRq, "StdDueDays", null, StandardDueDays.ToString());
                return XmlEx.ToStringXml(xmlDoc);
            }
        }
    }
}
