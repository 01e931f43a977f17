using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace EPPlus.UI
{
    /// <summary>
    /// IValueConverter for FontWeight to ToggleButton.IsChecked: bold is checked.
    /// </summary>
    [ValueConversion(typeof(FontWeight), typeof(bool))]
    public class FontWeightToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is FontWeight) && ((FontWeight)value) == FontWeights.Bold;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as bool? == true) ? FontWeights.Bold : FontWeights.Normal;
        }
    }

    /// <summary>
    /// IValueConverter for TextLayout to a LayoutTransform: vertical text turns the alignment
    /// icons a quarter turn.
    /// </summary>
    [ValueConversion(typeof(TextLayout), typeof(Transform))]
    public class TextLayoutToRotateTransformConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new RotateTransform(((TextLayout)value) == TextLayout.Vertical ? 90 : 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only used in one-way bindings.
            throw new NotSupportedException();
        }
    }
}
