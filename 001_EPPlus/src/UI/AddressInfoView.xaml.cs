using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// AddressInfoView.xaml に対するインタラクション ロジック
    /// </summary>
    public partial class AddressInfoView : Viewbox
    {
        /// <summary>
        /// All layout lives in the XAML. Each field has a vertical and a horizontal text element.
        /// </summary>
        public AddressInfoView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// IValueConverter for a box's layout ("vertical" or "horizontal") to the Visibility of the
    /// text element of the direction the parameter names: only the element of the box's layout
    /// shows, the horizontal one when the box has no layout.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Visibility))]
    class AddressLayoutToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((value as string) == "vertical") == ((parameter as string) == "vertical") ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only used in one-way bindings.
            throw new NotSupportedException();
        }
    }
}
