// Stand-in for the receipt and invoice OCR engine (Mivolix.OCR.Accounting), an outside host that
// reads the vendor, dates, amounts and taxes of a receipt image into a ReceiptInfo. This stand-in
// recognises no text: DoOCR reads nothing from the image and leaves the receipt's fields as they
// are, so imports and re-reads still create and keep receipts.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using ReceiptDB;
using ReceiptDB.Model;

namespace Mivolix.OCR.Accounting
{
    /// <summary>Languages the engine reads.</summary>
    public enum AccountingOcrLanguage
    {
        English,
        CanadianEnglish,
        CanadianFrench,
        AustraliaEnglish,
    }

    /// <summary>The kind of document the engine expects; AutoDetection lets it decide.</summary>
    public enum AccountingOcrType
    {
        AutoDetection,
        Generic,
        Receipt,
        Invoice,
    }

    /// <summary>Size and resolution of an image to be read.</summary>
    public interface IImageInfo
    {
        int Width { get; }
        int Height { get; }
        int XResolution { get; }
        int YResolution { get; }
    }

    /// <summary>One engine session for a language and document type.</summary>
    public class OCRController
    {
        /// <param name="vendorExtensionInfo">Known vendors with their category.</param>
        public OCRController(AccountingOcrLanguage language, AccountingOcrType ocrType, Dictionary<string, string> vendorExtensionInfo)
        {
            Language = language;
            OcrType = ocrType;
            VendorExtensionInfo = vendorExtensionInfo ?? new Dictionary<string, string>();
        }

        public AccountingOcrLanguage Language { get; }
        public AccountingOcrType OcrType { get; }
        public Dictionary<string, string> VendorExtensionInfo { get; }

        /// <summary>
        /// Reads page <paramref name="page"/> of the image, turned by <paramref name="rotation"/>,
        /// into <paramref name="receiptInfo"/>. False when the image file is missing. The stand-in
        /// recognises nothing and leaves the receipt as it is.
        /// </summary>
        public bool DoOCR(string imagePath, ref ReceiptInfo receiptInfo, Rotation rotation, int page)
        {
            return receiptInfo != null && File.Exists(imagePath);
        }

        /// <summary>Copies a read result onto the receipt shown in the list (its images stay).</summary>
        public static void SetOcredReceiptInfo(ReceiptInfo ocrResult, ref ReceiptInfo receiptInfo)
        {
            foreach (var property in typeof(ReceiptInfo).GetProperties().Where(p => p.CanWrite && p.Name != nameof(ReceiptInfo.Images)))
            {
                property.SetValue(receiptInfo, property.GetValue(ocrResult));
            }
        }

        /// <summary>Stores a read result over the stored receipt.</summary>
        public static bool UpdateOcredReceiptInfo(ReceiptInfo ocrResult, ReceiptDataBase dataBase)
        {
            return dataBase.UpdateReceiptInfo(ocrResult, null, false);
        }
    }
}
