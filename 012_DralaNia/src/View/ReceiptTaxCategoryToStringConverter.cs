/*
 * Turns a numeric tax category ID into display text, using enum labels for the low IDs and a
 * schedule and category pair looked up from a category information file for all higher IDs.
 */
using System;
using System.IO;
using System.Globalization;
using System.Windows.Data;
using ReceiptDB.Model;
using TfxUtility;

namespace DralaNia.View
{
    internal class ReceiptTaxCategoryToStringConverter : IValueConverter
    {
        /// <summary>
        /// Shared by all instances and loaded by the first constructor that finds the file; while
        /// the file is missing it stays null and each later constructor tries again.
        /// </summary>
        private static TaxCategoryUtility _util;

        public ReceiptTaxCategoryToStringConverter()
        {
            if (_util == null) {
                string path = SpecialPath.CategoryInformationFilePath;
                if (File.Exists(path)) {
                    _util = new TaxCategoryUtility(path);
                }
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                int cid;
                // Without the lookup loaded, every value gives an empty string, even the low IDs;
                // the value may be an int or numeric text, since it is parsed from ToString.
                if (_util != null && value != null && int.TryParse(value.ToString(), out cid)) {
                    if (cid <= 2) {
                        var c = new EnumToStringConverter();
                        TaxType taxType = (TaxType)cid;
                        // IDs up to 2 are cast to TaxType and rendered through
                        // EnumToStringConverter, with a label prefix passed as its parameter.
                        return c.Convert(taxType, taxType.GetType(), "ItemLabel_TaxType_", culture).ToString();
                    } else {
                        string schedule = _util.GetScheduleFromID(cid);
                        string category = _util.GetCategoryFromID(cid);
                        return $"{schedule} - {category}";
                    }
                }
            } catch {
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
