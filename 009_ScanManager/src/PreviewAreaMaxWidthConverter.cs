/*
 * Subtracts the second bound value from the first for a WPF multi-binding; converting back is not
 * supported.
 */
using System;
using System.Windows.Data;

namespace ScanManager
{
    public class PreviewAreaMaxWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Both values must be boxed doubles or the unboxing casts throw; for example 800 and
            // 250 give 550.
            return (double)values[0] - (double)values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
