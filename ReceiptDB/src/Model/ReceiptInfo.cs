using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace ReceiptDB.Model
{
    /// <summary>
    /// One receipt or invoice: the values read or typed in, the areas the OCR read them from, its
    /// state, and its page images.
    /// </summary>
    public class ReceiptInfo
    {
        /// <summary>
        /// Bits of ExportedState used by the MYOB AccountRight desktop send.
        /// </summary>
        public enum SAVE_FLG
        {
            EXP = ExportedService.Myob,
        }

        [BsonCtor]
        public ReceiptInfo(DateTime createdDate, DateTime modifiedDate)
        {
            CreatedDate = createdDate;
            ModifiedDate = modifiedDate;
        }

        /// <summary>
        /// A copy with the same Id; the image list is a new list of the same images.
        /// </summary>
        public ReceiptInfo(ReceiptInfo src)
        {
            foreach (var property in typeof(ReceiptInfo).GetProperties().Where(p => p.CanWrite))
            {
                property.SetValue(this, property.GetValue(src));
            }
            Images = new List<ImageInfo>(src.Images ?? new List<ImageInfo>());
        }

        public long Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public AccountingDocumentType DocumentType { get; set; } = AccountingDocumentType.Receipt;
        public DocumentStatus Status { get; set; } = DocumentStatus.Unchecked;
        /// <summary>
        /// ExportedService bits.
        /// </summary>
        public int ExportedState { get; set; }

        public string Vendor { get; set; }
        public DateTime? DateIssued { get; set; }
        public DateTime? DueDate { get; set; }
        /// <summary>
        /// Days until payment is due.
        /// </summary>
        public int Terms { get; set; }
        public string InvoiceNo { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public string Currency { get; set; }
        public decimal Total { get; set; }
        public decimal Tax { get; set; }
        public decimal Tax_GST { get; set; }
        public decimal Tax_HST { get; set; }
        public decimal Tax_PST { get; set; }
        public decimal Tax_QST { get; set; }
        public decimal Tax_Other { get; set; }
        public string SalesTax { get; set; }
        public int TaxCategory { get; set; }
        public decimal Tip { get; set; }
        public ExpenseType ExpenseType { get; set; }
        public string Description { get; set; }
        public string Comments { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentAccount { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }

        public DBRect VendorRect { get; set; }
        public DBRect DateIssuedRect { get; set; }
        public DBRect DueDateRect { get; set; }
        public DBRect TermsRect { get; set; }
        public DBRect InvoiceNoRect { get; set; }
        public DBRect TotalRect { get; set; }
        public DBRect TaxRect { get; set; }
        public DBRect Tax_GSTRect { get; set; }
        public DBRect Tax_HSTRect { get; set; }
        public DBRect Tax_PSTRect { get; set; }
        public DBRect Tax_QSTRect { get; set; }
        public DBRect Tax_OtherRect { get; set; }
        public DBRect CardTypeRect { get; set; }
        public DBRect CardNumberRect { get; set; }

        /// <summary>
        /// The page images in page order. They are stored apart from the receipt, so the
        /// database fills this list when it reads a receipt.
        /// </summary>
        [BsonIgnore]
        public List<ImageInfo> Images { get; set; } = new List<ImageInfo>();

        public void UpdateModify()
        {
            ModifiedDate = DateTime.Now;
        }
    }
}
