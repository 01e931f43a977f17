/*
 * Holds text editing settings as dependency properties that XAML can bind to, with defaults for
 * the font family and size taken from FontUtil. When the edge toggle is switched on, it opens the
 * edge color picker's dropdown.
 */
using EPPlus.Util;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace EPPlus.UI
{
	public partial class TextEditSettingsControl : UserControl
	{
		/// <summary>
		/// The metadata default applies to every instance until a binding or setter supplies a
		/// value.
		/// </summary>
		public static readonly DependencyProperty SelectedFontFamilyNameProperty = DependencyProperty.Register("SelectedFontFamilyName", typeof(string), typeof(TextEditSettingsControl), new PropertyMetadata(FontUtil.DefaultFontFamilyName));

		public static readonly DependencyProperty SelectedFontSizeProperty = DependencyProperty.Register("SelectedFontSize", typeof(string), typeof(TextEditSettingsControl), new PropertyMetadata(FontUtil.DefaultFontSize));

		/// <summary>
		/// Arcing is allowed by default.
		/// </summary>
		public static readonly DependencyProperty CanArcProperty = DependencyProperty.Register("CanArc", typeof(bool), typeof(TextEditSettingsControl), new PropertyMetadata(true));

		public string SelectedFontFamilyName
		{
			get
			{
				return (string)GetValue(TextEditSettingsControl.SelectedFontFamilyNameProperty);
			}
			set
			{
				SetValue(TextEditSettingsControl.SelectedFontFamilyNameProperty, value);
			}
		}

		public string SelectedFontSize
		{
			get
			{
				return (string)GetValue(TextEditSettingsControl.SelectedFontSizeProperty);
			}
			set
			{
				SetValue(TextEditSettingsControl.SelectedFontSizeProperty, value);
			}
		}

		public bool CanArc
		{
			get
			{
				return (bool)GetValue(TextEditSettingsControl.CanArcProperty);
			}
			set
			{
				SetValue(TextEditSettingsControl.CanArcProperty, value);
			}
		}

		public TextEditSettingsControl()
		{
			// Loads the XAML, which creates the named EdgeToggleButton and EdgeColorPicker that
			// the click handler uses.
			InitializeComponent();
		}

		private void EdgeToggleButton_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is a nullable bool, so both false and null skip this branch, and
			// unchecking leaves the dropdown as it is.
			if ((EdgeToggleButton.IsChecked == true))
			{
				EdgeColorPicker.IsDropDownOpen = true;
			}
		}
	}
}
