/*
 * Maps two bound values in a multi-binding to the visibility of an alert button.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EPPlus.Views
{
    /// <summary>
    /// アラートボタンの表示非表示コンバーターです。
    /// </summary>
    public class AlertButtonVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values[0] to be a bool error flag and values[1] an int count. (true, 0) gives
        /// Visible, while (true, 3) and (false, 0) both give Collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other number of values hides the button instead of failing.
            if(values.Length != 2)
            {
                return Visibility.Collapsed;
            }

            var networkErrorExists = (bool)values[0];
            var updatableTemplateNum = (int)values[1];

            // エラーがある時のみ表示する。
            if(networkErrorExists && updatableTemplateNum <= 0)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only; ConvertBack always throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
