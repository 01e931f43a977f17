/*
 * Turns a bound value into true when it is a non-empty string, and into false for null, empty or
 * non-string values; binding back throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ScanManager
{
    internal sealed class IsStringNonemptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
