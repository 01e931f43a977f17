using System;

namespace ReceiptDB.Model
{
    /// <summary>
    /// A bill is a vendor's invoice, so Bill and Invoice are one type; the ACC_DOCUMENT_* and
    /// AccountingDocumentType_* names are the same members under the names some callers use.
    /// </summary>
    public enum AccountingDocumentType
    {
        Unknown = 0,
        Receipt = 1,
        Invoice = 2,
        Bill = Invoice,
        ACC_DOCUMENT_UNKNOWN = Unknown,
        ACC_DOCUMENT_INVOICE = Invoice,
        AccountingDocumentType_Receipt = Receipt,
    }

    /// <summary>
    /// Ordered: callers compare with &lt; and &gt;. Everything up to Pending is not yet reviewed
    /// (Initial is that upper end, as the list filter uses it), and Reviewed is Confirmed.
    /// </summary>
    public enum DocumentStatus
    {
        Unchecked = 0,
        NeedsProcessing = 1,
        Pending = 2,
        Confirmed = 3,
        Initial = Pending,
        Reviewed = Confirmed,
    }

    /// <summary>
    /// The two choices of the edit view's expense radio buttons.
    /// </summary>
    public enum ExpenseType
    {
        Business = 0,
        Personal = 1,
    }

    /// <summary>
    /// Non is the tax category value of a receipt that has none (TaxCategory at or below it).
    /// </summary>
    public enum TaxType
    {
        Non = 0,
    }

    public enum RotateType
    {
        Rotate0 = 0,
        Rotate90 = 1,
        Rotate180 = 2,
        Rotate270 = 3,
    }

    /// <summary>
    /// The bits of ReceiptInfo.ExportedState, one for each place a receipt went; the list shows
    /// the first five by name.
    /// </summary>
    [Flags]
    public enum ExportedService
    {
        QuickbooksOnline = 0b000001,
        QuickbooksDesktop = 0b000010,
        Quicken = 0b000100,
        TurboTax = 0b001000,
        Xero = 0b010000,
        Myob = 0b100000,
    }

    /// <summary>
    /// ExportedState bits under the names the QuickBooks controllers use.
    /// </summary>
    public static class ExportedState
    {
        /// <summary>
        /// Set by the QuickBooks Online upload.
        /// </summary>
        public const int ExportedToAnyApp = (int)ExportedService.QuickbooksOnline;
        public const int ExportedState_QuickBooks = (int)ExportedService.QuickbooksDesktop;
    }

    /// <summary>
    /// ExportedState bit under the name the Xero upload uses.
    /// </summary>
    public static class ExportReqType
    {
        public const int Xero_Invoice = (int)ExportedService.Xero;
    }

    /// <summary>
    /// ExportedState bit under the name the TurboTax export uses.
    /// </summary>
    public static class ExportedType
    {
        public const int TurboTax = (int)ExportedService.TurboTax;
    }
}
