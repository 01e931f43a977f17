/*
 * Reports whether a bound value has non-empty text: null, or a value whose ToString is empty,
 * gives false; anything else gives true, even 0 or false, because they print as "0" and "False".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DralaNia.View
{
    /// <summary>
    /// Convert to boolean if it is not empty.
    /// </summary>
    public sealed class NotNullOrEmptyToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                return !string.IsNullOrEmpty((value != null ? value.ToString() : null));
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
