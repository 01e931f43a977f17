/*
 * Maps a bound ImageBrowserViewModeEnum to a boolean that is true when it equals the mode given as
 * converter parameter, and maps a true boolean back to that mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using EPPlus.UI;

namespace EPPlus.Views
{
    [ValueConversion(typeof(bool), typeof(TextViewAlignment))]
    class ImageBrowserViewModeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            // Without a parameter, the bound mode is compared against List.
            ImageBrowserViewModeEnum paramValue = (ImageBrowserViewModeEnum)(parameter != null ? parameter : ImageBrowserViewModeEnum.List);

            return (ImageBrowserViewModeEnum)value == paramValue;

        }

        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            bool bValue = (bool)value;
            if (!bValue)
            {
                // A false value leaves the source mode unchanged; only the control turning true
                // sets a new mode.
                return Binding.DoNothing;
            }
            else
            {
                return (ImageBrowserViewModeEnum)parameter;
            }
        }
    }
}
