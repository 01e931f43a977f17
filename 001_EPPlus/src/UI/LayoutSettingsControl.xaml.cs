/*
 * Code-behind for a layout settings control that exposes orientation, frame, frame margin and
 * cutoff-line options as dependency properties for binding. The frame margin is edited as text:
 * when the text box loses focus, or Return is released, the entry is parsed with the invariant
 * culture, clamped to the 1 to 30 range and stored in FrameMargin. The box is then rewritten from
 * FrameMargin through DoubleToFrameMarginStringConverter. That converter snaps a value to the
 * nearest half step above the minimum, so the shown text is on the 0.5 grid even when FrameMargin
 * holds an unsnapped value such as 2.3, shown as 2.5.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace EPPlus.UI
{
	public partial class LayoutSettingsControl : UserControl
	{
		/// <summary>
		/// Bounds applied to typed frame margins; MIN_FRAME_MARGIN is also the base of the
		/// STEP_VALUE grid used by ConvertStepValue.
		/// </summary>
		public const double MIN_FRAME_MARGIN = 1;
		public const double MAX_FRAME_MARGIN = 30;
		public const double STEP_VALUE = 0.5;

		/// <summary>
		/// The as-cast to bool? means any stored value other than a boxed true reads as false.
		/// </summary>
		public bool IsVertical { get { return GetValue(IsVerticalProperty) as bool? == true; } set { SetValue(IsVerticalProperty, value); } }
		public static readonly DependencyProperty IsVerticalProperty = DependencyProperty.Register("IsVertical", typeof(bool), typeof(LayoutSettingsControl), new UIPropertyMetadata(true, OnPropertyChanged));
		public Visibility OrientationVisibility { get { return (Visibility)GetValue(OrientationVisibilityProperty); } set { SetValue(OrientationVisibilityProperty, value); } }
		public static readonly DependencyProperty OrientationVisibilityProperty = DependencyProperty.Register("OrientationVisibility", typeof(Visibility), typeof(LayoutSettingsControl), new PropertyMetadata(Visibility.Visible));
		public bool IsFrameEnabled { get { return (bool)GetValue(IsFrameEnabledProperty); } set { SetValue(IsFrameEnabledProperty, value); } }
		public static readonly DependencyProperty IsFrameEnabledProperty = DependencyProperty.Register("IsFrameEnabled", typeof(bool), typeof(LayoutSettingsControl), new PropertyMetadata(default(bool)));
		public double FrameMargin { get { return (double)GetValue(FrameMarginProperty); } set { SetValue(FrameMarginProperty, value); } }
		/// <summary>
		/// The default 3.0 is within range and on the grid, being four half steps above the
		/// minimum.
		/// </summary>
		public static readonly DependencyProperty FrameMarginProperty = DependencyProperty.Register("FrameMargin", typeof(double), typeof(LayoutSettingsControl), new PropertyMetadata(3.0));
		public Visibility FrameVisibility { get { return (Visibility)GetValue(FrameVisibilityProperty); } set { SetValue(FrameVisibilityProperty, value); } }
		public static readonly DependencyProperty FrameVisibilityProperty = DependencyProperty.Register("FrameVisibility", typeof(Visibility), typeof(LayoutSettingsControl), new PropertyMetadata(Visibility.Visible));
		public bool IsCutoffLineChecked { get { return (bool)GetValue(IsCutoffLineCheckedProperty); } set { SetValue(IsCutoffLineCheckedProperty, value); } }
		public static readonly DependencyProperty IsCutoffLineCheckedProperty = DependencyProperty.Register("IsCutoffLineChecked", typeof(bool), typeof(LayoutSettingsControl), new PropertyMetadata(false));
		public Visibility CutoffLineCheckboxVisibility { get { return (Visibility)GetValue(CutoffLineCheckboxVisibilityProperty); } set { SetValue(CutoffLineCheckboxVisibilityProperty, value); } }
		public static readonly DependencyProperty CutoffLineCheckboxVisibilityProperty = DependencyProperty.Register("CutoffLineCheckboxVisibility", typeof(Visibility), typeof(LayoutSettingsControl), new PropertyMetadata(Visibility.Visible));
		static void OnPropertyChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
		}

		public LayoutSettingsControl()
		{
			InitializeComponent();
		}
		
		private void FrameMarginTextBox_KeyUp(object sender, KeyEventArgs e)
		{
			// Releasing Return commits the typed margin the same way losing focus does.
			if (e.Key == Key.Return) {
				FrameMarginTextBox_LostFocus(sender, e);
			}
		}

		private void FrameMarginTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var converter = new DoubleToFrameMarginStringConverter();
			double newValue;
			// Unparsable text leaves FrameMargin unchanged; the text box is still rewritten below,
			// so the entry is replaced by the current value.
			if (double.TryParse(frameMarginTextBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out newValue)) {
				// E.g. 0.2 becomes 1 and 45 becomes 30.
				if (newValue < MIN_FRAME_MARGIN) newValue = MIN_FRAME_MARGIN;
				else if (MAX_FRAME_MARGIN < newValue) newValue = MAX_FRAME_MARGIN;
				
				FrameMargin = newValue;
			}
			frameMarginTextBox.Text = converter.Convert(FrameMargin, null, null, CultureInfo.InvariantCulture) as string;
		}
	}
	
	
	/// <summary>
	/// Formats a margin as invariant-culture text snapped to the step grid, and parses text back to
	/// a double.
	/// </summary>
	[ValueConversion(typeof(double), typeof(string))]
	class DoubleToFrameMarginStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return ConvertStepValue((double)value).ToString(CultureInfo.InvariantCulture);
		}
		
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double retv;
			// Text that doesn't parse converts back to 0, which is neither clamped nor snapped
			// here.
			if (double.TryParse((string)value, NumberStyles.Number, CultureInfo.InvariantCulture, out retv)) {
				return retv;
			}
			return 0;
		}
		
		/// <summary>
		/// Rounds to the nearest multiple of STEP_VALUE counted from MIN_FRAME_MARGIN: 2.3 gives
		/// (2.3-1)/0.5=2.6, rounded to 3, so 1+0.5*3=2.5. Math.Round rounds midpoints to even, so
		/// 2.25 gives 2.5, rounded to 2, and returns 2.
		/// </summary>
		public static double ConvertStepValue(double value)
		{
			var temp = Math.Round((value - LayoutSettingsControl.MIN_FRAME_MARGIN) / LayoutSettingsControl.STEP_VALUE);
			return  LayoutSettingsControl.MIN_FRAME_MARGIN + LayoutSettingsControl.STEP_VALUE * temp;
			
		}
	}
}
