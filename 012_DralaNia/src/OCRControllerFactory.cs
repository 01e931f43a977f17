using System.Collections.Generic;
using Mivolix.OCR.Accounting;

namespace DralaNia
{
    /// <summary>
    /// Makes the OCR engine session for a language and document type.
    /// </summary>
    public static class OCRControllerFactory
    {
        /// <param name="vendorExtensionInfo">Known vendors with the category of their latest receipt,
        /// which the engine uses to pick a receipt's category.</param>
        public static OCRController Create(AccountingOcrLanguage language, AccountingOcrType ocrType, Dictionary<string, string> vendorExtensionInfo)
        {
            return new OCRController(language, ocrType, vendorExtensionInfo);
        }
    }
}
