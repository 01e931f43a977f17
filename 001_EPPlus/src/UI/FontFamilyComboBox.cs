using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// Lists the installed font families (those named in the current language first) and exposes
    /// the chosen family's name.
    /// </summary>
    public class FontFamilyComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectedFontFamilyNameProperty =
            DependencyProperty.Register("SelectedFontFamilyName", typeof(string), typeof(FontFamilyComboBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string SelectedFontFamilyName
        {
            get { return (string)GetValue(SelectedFontFamilyNameProperty); }
            set { SetValue(SelectedFontFamilyNameProperty, value); }
        }

        public FontFamilyComboBox()
        {
            ItemsSource = FontUtil.FontFamilyList;
            DisplayMemberPath = "Source";
            SelectedValuePath = "Source";
            SetBinding(SelectedValueProperty, new Binding("SelectedFontFamilyName") { Source = this, Mode = BindingMode.TwoWay });
        }
    }
}
