/*
 * A WPF value converter that divides its integer converter parameter by the bound numeric value.
 * For example, parameter 100 with value 4 gives 25. A zero or non-numeric value gives the
 * parameter unchanged, and any other failure gives 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ScanManager
{
    public class LengthScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                int par;
                // A null parameter throws here; the empty catch swallows the exception, and the
                // result falls through to 1.
                if (value != null && !String.IsNullOrEmpty(parameter.ToString()) && int.TryParse(parameter.ToString(), out par))
                {
                    double val;
                    if (double.TryParse(value.ToString(), out val) && val != 0)
                    {
                        return par / val;
                    }
                    else
                    {
                        return par;
                    }
                }
            }
            catch
            {
            }
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
