/*
 * Turns a bound numeric value into a scale factor by dividing the integer converter parameter by
 * it. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace DralaNia.View
{
    /// <summary>
    /// サイズ変更時に要素のサイズを変更する
    /// </summary>
    public class LengthScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                int param;
                if (value != null && !String.IsNullOrEmpty(parameter.ToString()) &&
                    Int32.TryParse(parameter.ToString(), out param))
                {
                    double val;
                    if (double.TryParse(value.ToString(), out val))
                    {
                        // A zero or non-numeric value falls through to return the parameter itself
                        // as an int. For example, value 2 with parameter "10" gives 5.0.
                        if (val != 0.0)
                        {
                            return (double)param / val;
                        }
                    }
                    return param;
                }
            }
            catch
            { }

            // Reached when the parameter is empty or not an integer, and also when a null
            // parameter throws inside the try.
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
