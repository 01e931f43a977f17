/*
 * Builds a VendorAdd request for a new vendor from a single name. QBDesktopUtility.DoVendorAdd
 * sets Name and passes the object to doItemAdd, which returns the new vendor's ListID.
 */
using System.Xml;

namespace DralaNia.QuickBooksDesktop
{
    public class VendorAddInfo : IAddItemInfo
    {
        private string _name;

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

        public override string ItemName
        {
            get
            {
                return "Vendor";
            }
        }

        public override string RequestString
        {
            get
            {
                var xmlDoc = new System.Xml.XmlDocument();
                System.Xml.XmlElement envelope = QBXMLUtil.buildRqEnvelope(xmlDoc);
                // Here ItemName is "Vendor", so this builds VendorAddRq/VendorAdd.
                // doItemAdd then looks for VendorAddRs in the response.
                System.Xml.XmlElement addRq = QBXMLUtil.AppendAddRequestElement(xmlDoc, envelope, this.ItemName);

                System.Xml.XmlElement name = xmlDoc.CreateElement("Name");
                // Name is written here and again as CompanyName below, so the vendor's list name
                // and company name are always the same value.
                addRq.AppendChild(name).InnerText = Name;

                System.Xml.XmlElement companyName = xmlDoc.CreateElement("CompanyName");
                addRq.AppendChild(companyName).InnerText = Name;

                return XmlEx.ToStringXml(xmlDoc);

            }
        }
    }
}
