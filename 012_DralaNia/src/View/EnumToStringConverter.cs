using System;
using System.Globalization;
using System.Windows.Data;

namespace DralaNia.View
{
    /// <summary>
    /// Turns an enum value into the resource text named by the prefix in the parameter and the
    /// value's name, e.g. "Text_Format_" and SaveFormat.PDF read Text_Format_PDF. Without such a
    /// resource the value's name is returned.
    /// </summary>
    class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            var name = (parameter as string) + value.ToString();
            return Properties.Resources.ResourceManager.GetString(name, culture) ?? value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
