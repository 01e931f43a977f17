/*
 * Halves a bound value by parsing its text as a double, so 120 becomes 60.0.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace DralaNia.View
{
    class HalfValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double c;
            // Parsing uses the current culture; text that is not a number throws
            // InvalidCastException rather than returning a fallback.
            if (double.TryParse(value.ToString(), out c)) {
                return c / 2.0d;
            } else {
                throw new InvalidCastException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
