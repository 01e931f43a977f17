/*
 * Maps a continuous zoom factor to an integer step index into a fixed table of 18 scale factors,
 * and maps a step index back to its factor. MinScaleLevel and MaxScaleLevel give the index range 0
 * to 17.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    public class ScaleValueConverter : IValueConverter
    {
        #region フィールド

        /// <summary>
        /// Each converter instance holds the LogUtil singleton, and both conversions log entry and
        /// exit through it.
        /// </summary>
        private LogUtil _logUtil = LogUtil.GetInstance();

        #endregion

        #region プロパティ(static)

        static double[] _scaleTable = new[]
        {
            0.25, 0.5, 0.75, 1, 1.5, 2, 2.5, 3, 3.5, 4, 4.5, 5, 5.5, 6, 6.5, 7, 7.5, 8
        };

        public static double MinScaleLevel
        {
            get { return 0; }
        }

        public static double MaxScaleLevel
        {
            get { return (_scaleTable.Length - 1); }
        }

        #endregion

        #region 処理

        /// <summary>
        /// 倍率スケールの値を取得します
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            _logUtil.I("S");
            // Unboxes to double, so a value of any other type throws. The result is the first
            // index whose table entry is at least the value, for example 1.2 gives index 4 (1.5).
            // Values of 0.25 or less give 0.
            var scaleValue = (double)value;
            for(var idx = 0; idx < _scaleTable.Length; idx++)
            {
                if (scaleValue <= _scaleTable[idx])
                {
                    _logUtil.I(string.Format(CultureInfo.InvariantCulture, " (scaleValue <= _scaleTable[idx] index = {0}) 【 return 】", idx));
                    return idx;
                }
            }

            //最大スケールを返す
            _logUtil.I("E");
            // Any value above 8 falls through the loop and is capped at index 17.
            return (_scaleTable.Length - 1);
        }

        /// <summary>
        /// 倍率スケールを取得します
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            _logUtil.I("S");
            // The index arrives as a double, is clamped to the range 0 to 17, and is then
            // truncated by the int cast. For example, 2.9 truncates to 2, which returns 0.75, and
            // 20 clamps to 17, which returns 8.
            var idx = (double)value;

            //値の補正
            if (idx < 0)
            {
                idx = 0;
            }

            if (idx >= _scaleTable.Length)
            {
                idx = (_scaleTable.Length - 1);
            }

            _logUtil.I("E");
            return _scaleTable[(int)idx];
        }

        #endregion

    }
}
