/*
 * Returns true when a bound DocumentStatus equals the enum member named by the converter
 * parameter; a different status, an unparsable name or a value of another type returns false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ReceiptDB.Model;

namespace DralaNia.View
{
    class DocumentStatusToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                if (value is DocumentStatus key) {
                    DocumentStatus keyFromParam;
                    // A null parameter throws here and is caught, giving false.
                    if (!string.IsNullOrEmpty(parameter.ToString()) && Enum.TryParse(parameter.ToString(), out keyFromParam) && key == keyFromParam) {
                        return true;
                    }
                }
            } catch {
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
