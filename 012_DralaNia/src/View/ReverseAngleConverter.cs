/*
 * Normalises a bound angle plus an optional offset parameter into the range from 0 up to, but not
 * including, 360.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace DralaNia.View
{
    /// <summary>
    /// 90度、180度、270度のときは、画像表示を変更する
    /// </summary>
    public class ReverseAngleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double angle = 0.0f;
            try
            {
                // 角度取得
                if (value != null && double.TryParse(value.ToString(), out angle))
                {
                    // Adding 360 first keeps moderately negative inputs positive before the loops
                    // run. For example, value -90 with parameter 180 gives 270, then 450, then 90.
                    angle += 360.0;
                }

                // 調整角度
                double add = 0.0;
                if (parameter != null && double.TryParse(parameter.ToString(), out add))
                {
                    // 加算
                    angle += add;
                }

                // 360以上は減る
                while (angle >= 360)
                {
                    angle -= 360.0;
                }

                // 0未満は増える
                while (angle < 0)
                {
                    angle += 360.0;
                }

                return angle;
            }
            catch
            { }

            // Only reached if something in the try throws. Unparseable input instead yields the
            // offset alone, because a failed TryParse leaves angle at 0.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
