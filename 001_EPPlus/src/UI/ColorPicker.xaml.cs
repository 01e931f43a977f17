/*
 * Wraps a ColorPickerComboBox in a user control and exposes the chosen brush and color as
 * dependency properties, raising SelectChanged when a swatch is picked. Selection flows from the
 * combo box into SelectedBrush and SelectedColor through the SelectionChanged handler. The other
 * way, the SelectedColor setter and the Loaded handler move the combo box to the matching swatch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    /// <summary>
    /// ColorPicker.xaml の相互作用ロジック
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// Brush and color both default to white, so they agree before any selection.
        /// </summary>
        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register("SelectedBrush", typeof(Brush), typeof(ColorPicker), new FrameworkPropertyMetadata(Brushes.White));
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker), new FrameworkPropertyMetadata(Colors.White));
        public static readonly DependencyProperty DefaultColorProperty =
            DependencyProperty.Register("DefaultColor", typeof(Color), typeof(ColorPicker), new FrameworkPropertyMetadata(Colors.White));
        public static readonly DependencyProperty ToggleButtonToolTipProperty =
            DependencyProperty.Register("ToggleButtonToolTip", typeof(string), typeof(ColorPicker), new FrameworkPropertyMetadata(null));


        public Brush SelectedBrush
        {
            get { return (Brush)GetValue(SelectedBrushProperty); }
            set { SetValue(SelectedBrushProperty, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set
            {
                SetValue(SelectedColorProperty, value);
                // Only the CLR setter moves the combo box; values set by binding or style go
                // straight to the dependency property, so the Loaded handler syncs again from the
                // stored value.
                colorPickerComboBox.SelectColorItem(value);
            }
        }

        public Color DefaultColor
        {
            get { return (Color)GetValue(DefaultColorProperty); }
            set { SetValue(DefaultColorProperty, value); }
        }
        public string ToggleButtonToolTip
        {
            get { return (string)GetValue(ToggleButtonToolTipProperty); }
            set { SetValue(ToggleButtonToolTipProperty, value); }
        }

        /// <summary>
        /// Carries the picked brush and color; the parameterless form leaves SelectedColor at
        /// default(Color).
        /// </summary>
        public class SelectChangedEventArgs : EventArgs
        {
            public Brush SelectedBrush { get; private set; }
            public Color SelectedColor { get; private set; }
            public SelectChangedEventArgs()
            {
                SelectedBrush = null;
            }
            public SelectChangedEventArgs(Brush brush, Color color)
            {
                SelectedBrush = brush;
                SelectedColor = color;
            }
        }

        /// <summary>
        /// A delegate field rather than an event: += adds a handler, while = replaces all of them.
        /// </summary>
        internal EventHandler<SelectChangedEventArgs> SelectChanged;

        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.Register("Style", typeof(Style), typeof(ColorPicker));
        public Style Style
        {
            set
            {
                // Stores into this class's own Style property, registered separately from
                // FrameworkElement.StyleProperty; there is no getter.
                SetValue(StyleProperty, value);
            }
        }

        public bool IsDropDownOpen
        {
            get { return colorPickerComboBox.IsDropDownOpen; }
            set { colorPickerComboBox.IsDropDownOpen = value; }
        }
        public ColorPicker()
        {
            InitializeComponent();
        }

        private void colorPickerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ColorPickerComboBox comboBox = (ColorPickerComboBox)sender;
            if (comboBox == null)
                return;

            // Both values are copied from the selected swatch before listeners are notified.
            SelectedBrush = comboBox.SelectedBrush;
            SelectedColor = comboBox.SelectedColor;

            if (SelectChanged != null)
                SelectChanged(this, new SelectChangedEventArgs(SelectedBrush, SelectedColor));
        }

        private void colorPickerComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Once the combo box is loaded, it moves to SelectedColor; a picker still at its white
            // default selects the (255,255,255) entry, index 6.
            colorPickerComboBox.SelectColorItem(SelectedColor);
        }
    }
}
