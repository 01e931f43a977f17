/*
 * Flattens text into one line by turning each full Environment.NewLine sequence into a space; a
 * lone line feed that is not the whole sequence stays as it is, and values that are not strings
 * give an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DralaNia.View
{
    sealed class MultiToSingleLineTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                if (value is string s) {
                    return s.Replace(Environment.NewLine, " ");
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
