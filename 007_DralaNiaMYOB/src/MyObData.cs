/*
 * These types are plain data shapes that Newtonsoft.Json turns into request bodies, with no logic
 * of their own. A bill (MyObForBill), a spend-money payment (MyObForSpendMoney) and a new supplier
 * (MyObForCreateSupplier) refer to existing records through small wrapper objects that hold only a
 * UID. The old Essentials bill nests its fields as data, then attributes, then fields, and refers
 * to records by a lower-case id. The null-ignore setting only drops reference members, so number
 * and bool members are always written.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ScanManagerReceipt.MYOB
{
    // The request bodies MyObUploadHelper and MyobSendController send to MYOB. AccountRight (v2)
    // takes PascalCase names; the old Essentials API (v1) takes JSON:API bodies with camelCase
    // names. Null members are left out of the request.

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Account
    {
        /// <summary>
        /// Only the UID is written, so the object points at an existing record rather than
        /// describing one; with a null UID it serializes as {}.
        /// </summary>
        public string UID { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TaxCode
    {
        public string UID { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class FreightTaxCode
    {
        public string UID { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Contact
    {
        public string UID { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Supplier
    {
        public string UID { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CreateSupplierTaxCode
    {
        public string UID { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CreateSupplierFreightTaxCode
    {
        public string UID { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BuyingDetails
    {
        /// <summary>
        /// Without this attribute Newtonsoft would write the lower-case property name; it makes the
        /// key "TaxCode", matching its PascalCase sibling FreightTaxCode.
        /// </summary>
        [JsonProperty("TaxCode")]
        public CreateSupplierTaxCode taxCode { get; set; }
        public CreateSupplierFreightTaxCode FreightTaxCode { get; set; }
    }

    /// <summary>
    /// A new supplier (POST Contact/Supplier).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class MyObForCreateSupplier
    {
        public string CompanyName { get; set; }
        public BuyingDetails BuyingDetails { get; set; }
    }

    /// <summary>
    /// Payment terms: the number of days until the balance is due.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Terms
    {
        /// <summary>
        /// An int is never null, so the ignore setting never drops it: a Terms object left unset
        /// still sends 0.
        /// </summary>
        public int BalanceDueDate { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Line
    {
        public string Description { get; set; }
        /// <summary>
        /// A decimal is written as a JSON number and is always sent, 0 included, even when the
        /// caller never sets it.
        /// </summary>
        public decimal Total { get; set; }
        public TaxCode TaxCode { get; set; }
        public Account Account { get; set; }
    }

    /// <summary>
    /// A service bill (POST Purchase/Bill/Service).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class MyObForBill
    {
        public string Date { get; set; }
        public string SupplierInvoiceNumber { get; set; }
        public Supplier Supplier { get; set; }
        public List<Line> Lines { get; set; }
        public Terms Terms { get; set; }
        public FreightTaxCode FreightTaxCode { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// A bool is always written, and it is false when left unset.
        /// </summary>
        public bool IsTaxInclusive { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class SpendMoneyLine
    {
        public Account Account { get; set; }
        public TaxCode TaxCode { get; set; }
        /// <summary>
        /// Unlike Line.Total, this amount is a string, so it goes out as a JSON string in whatever
        /// format the caller gives it.
        /// </summary>
        public string Amount { get; set; }
        public string Memo { get; set; }
    }

    /// <summary>
    /// A payment from a bank or card account (POST Banking/SpendMoneyTxn).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class MyObForSpendMoney
    {
        public Contact Contact { get; set; }
        public string Date { get; set; }
        public Account BankAccount { get; set; }
        public string Memo { get; set; }
        public List<SpendMoneyLine> Lines { get; set; }
        public bool IsTaxInclusive { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class IDReffernceForOldEssentials
    {
        /// <summary>
        /// The lower-case property names of the Essentials types are the JSON keys as written,
        /// because Newtonsoft keeps a property's own name unless JsonProperty overrides it.
        /// </summary>
        public string id { get; set; }
    }

    /// <summary>
    /// A new contact of the old Essentials API (POST contacts).
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class SupplierForOldEssentials
    {
        public string name { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class LineItemsForOldEssentials
    {
        public string description { get; set; }
        public decimal unitPrice { get; set; }
        public IDReffernceForOldEssentials account { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BillAttributeForOldMYOBEssentials
    {
        public string supplierInvoiceNumber { get; set; }
        public string dateIssued { get; set; }
        public string dateDue { get; set; }
        /// <summary>
        /// Renames the PascalCase property to the camelCase key that the other members of this type
        /// already use.
        /// </summary>
        [JsonProperty("supplier")]
        public IDReffernceForOldEssentials Supplier { get; set; }
        public List<LineItemsForOldEssentials> lineItems { get; set; }
        public string notes { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BilldataForOldMYOBEssentials
    {
        public BillAttributeForOldMYOBEssentials attributes { get; set; }
    }

    /// <summary>
    /// A bill of the old Essentials API (POST purchases/bills), as a JSON:API document.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BillForOldMYOBEssentials
    {
        /// <summary>
        /// Serializes as {"data":{"attributes":{...}}}; a null data drops the key and leaves {}.
        /// </summary>
        public BilldataForOldMYOBEssentials data { get; set; }
    }
}
