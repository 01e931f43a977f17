/*
 * Converts between an enum value and a bool that is true when the value equals the member named by
 * the string parameter; for example, value Mode.A with parameter "A" gives true. Convert returns
 * UnsetValue for an empty parameter or an undefined value, and ConvertBack turns only true into
 * the named member.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace DralaNia.View
{
    class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumValue = parameter as string;

            if (string.IsNullOrEmpty(enumValue) ||
                !Enum.IsDefined(value.GetType(), value))
            {
                return DependencyProperty.UnsetValue;
            }

            return Enum.Parse(value.GetType(), enumValue).Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumValue = parameter as string;

            if (string.IsNullOrEmpty(enumValue))
            {
                return DependencyProperty.UnsetValue;
            }

            if (true.Equals(value))
            {
                return Enum.Parse(targetType, enumValue);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
