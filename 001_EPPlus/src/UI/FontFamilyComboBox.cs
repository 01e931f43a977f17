using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// Lists the installed font families (those named in the current language first) and exposes
    /// the chosen family's name. A name of no installed family is kept, with nothing selected.
    /// </summary>
    public class FontFamilyComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectedFontFamilyNameProperty =
            DependencyProperty.Register("SelectedFontFamilyName", typeof(string), typeof(FontFamilyComboBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedFontFamilyNameChanged));

        public string SelectedFontFamilyName
        {
            get { return (string)GetValue(SelectedFontFamilyNameProperty); }
            set { SetValue(SelectedFontFamilyNameProperty, value); }
        }

        public FontFamilyComboBox()
        {
            ItemsSource = FontUtil.FontFamilyList;
            DisplayMemberPath = "Source";
        }

        private static void OnSelectedFontFamilyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (FontFamilyComboBox)d;
            comboBox.SelectedItem = comboBox.Items.Cast<FontFamily>().FirstOrDefault(family => family.Source == (string)e.NewValue);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var family = SelectedItem as FontFamily;
            if (family != null)
            {
                SelectedFontFamilyName = family.Source;
            }
        }
    }
}
