/*
 * Builds the naming-scheme segment for a receipt's tax category. The category goes through
 * ReceiptTaxCategoryToStringConverter with the current culture, and "_" is put in front. Anything
 * that is not a ReceiptInfo, or a category that converts to an empty string, gives an empty
 * segment.
 */
using ReceiptDB.Model;
using DralaNia.View;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace DralaNia
{
    public class ReceiptTaxCategoryNamingSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("AE698209-0326-4587-B508-7FF86C4723E7");

        public ReceiptTaxCategoryNamingSchmeItem()
        { }

        public override Guid TypeId => typeId;

        public override object Clone()
        {
            return new ReceiptTaxCategoryNamingSchmeItem();
        }

        public override string ToString(object obj)
        {
            if (obj is ReceiptInfo receiptInfo)
            {
                ReceiptTaxCategoryToStringConverter converter = new ReceiptTaxCategoryToStringConverter();
                string taxCategory = converter.Convert(receiptInfo.TaxCategory, receiptInfo.TaxCategory.GetType(),
                        null, CultureInfo.CurrentCulture).ToString();

                if (!string.IsNullOrEmpty(taxCategory))
                {
                    // Every character the platform forbids in file names becomes '_' so the
                    // segment can sit inside a file name. For example, a converted text "A/B"
                    // returns "_A_B".
                    char[] invalidChars = Path.GetInvalidFileNameChars();
                    StringBuilder sb = new StringBuilder(taxCategory);
                    foreach (char c in invalidChars)
                    {
                        sb.Replace(c, '_');
                    }
                    taxCategory = sb.ToString();
                    return "_" + taxCategory;
                }
            }
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
