/*
 * Tests an integer exported-state bit set: with a parameter naming an ExportedService member it
 * reports whether that member's bits are set, and without one whether any export is recorded at
 * all.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ReceiptDB.Model;

namespace DralaNia.View
{
    class ExportedStateToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                if (value is int exportedValue) {
                    if (!string.IsNullOrEmpty(parameter?.ToString())) {
                        ExportedService exportValue;
                        // If the named member's value were 4, a state of 5 (0b101) gives true; a
                        // name TryParse cannot match gives false.
                        if (Enum.TryParse(parameter.ToString(), out exportValue) && (exportedValue & (int)exportValue) != 0) {
                            return true;
                        }
                    } else {
                        // Any positive value counts as exported; zero or a negative value gives
                        // false.
                        return exportedValue > 0;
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
