/*
 * Modal dialog for editing one text item that customTextView holds as a TemplateMessage. A
 * constructor can install a message first, and then InitializeTextView binds the toolbar controls
 * (text, color, font, size, layout, alignment, edge and arc text) two-way to customTextView's
 * properties, so every edit goes straight into that view. OK and Cancel set DialogResult and
 * close, and the caller reads the edited result back through TemplateMessage. The converters at
 * the end map layout and alignment enum values to radio-button check states, and also to tooltips
 * whose wording depends on the layout.
 */
using EPPlus.Data;
using EPPlus.Properties;
using EPPlus.UI;
using EPPlus.Util;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Interaction logic for TextEditDialog.xaml
    /// </summary>
    public partial class TextEditDialog : Window
    {
        /// <summary>
        /// Defaults to false. It is never set in the code shown here, so its value comes from
        /// outside, for example a caller or a XAML binding.
        /// </summary>
        public static readonly DependencyProperty CanArcProperty = DependencyProperty.Register("CanArc", typeof(bool), typeof(TextEditDialog), new FrameworkPropertyMetadata(false));
        public bool CanArc
        {
            get { return (bool)GetValue(CanArcProperty); }
            set { SetValue(CanArcProperty, value); }
        }

        /// <summary>
        /// Defaults to true. SetTemplateMessage overwrites it based on the message type, and
        /// CheckInputText reads it to decide whether empty text is allowed.
        /// </summary>
        public static readonly DependencyProperty IsWordArtProperty = DependencyProperty.Register("IsWordArt", typeof(bool), typeof(TextEditDialog), new FrameworkPropertyMetadata(true));
        public bool IsWordArt
        {
            get { return (bool)GetValue(IsWordArtProperty); }
            set { SetValue(IsWordArtProperty, value); }
        }

        /// <summary>
        /// Static font-size list from FontUtil, exposed so the font size combo box can bind to it.
        /// </summary>
        public static string[] AvailableFontSizes
        {
            get { return FontUtil.AvailableFontSizes; }
        }

        /// <summary>
        /// Rendered size of the text view. It is 0 by 0 until layout has run.
        /// </summary>
        public Size ViewSize
        {
            get { return new Size(customTextView.ActualWidth, customTextView.ActualHeight); }
        }

        /// <summary>
        /// Reads live from customTextView, so after OK it reflects every edit made through the
        /// bindings.
        /// </summary>
        public TemplateMessage TemplateMessage
        {
            get { return customTextView.TemplateMessage; }
        }

        public TextEditDialog(double editViewScaleX, double editViewScaleY)
        {
            InitializeComponent();
            // Makes this dialog the data context of the check box, so bindings on it that name no
            // source resolve to the dialog's own properties.
            TextTypeCheckBox.DataContext = this;

            InitializeTextView(editViewScaleX, editViewScaleY);
        }

        public TextEditDialog(double editViewScaleX, double editViewScaleY, TemplateMessage templateMessage)
        {
            InitializeComponent();
            TextTypeCheckBox.DataContext = this;

            // Must run before InitializeTextView. That method reads TemplateMessage.scale from the
            // view and calls CheckInputText, which depends on IsWordArt being set here.
            SetTemplateMessage(templateMessage);
            InitializeTextView(editViewScaleX, editViewScaleY);
        }

        /// <summary>
        /// The window handle exists only from this point, so the native icon and system-menu
        /// changes have to be made here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.RemoveIcon();
            this.HideMinimizeAndMaximizeButtons();
            this.DeleteSystemMenu(0xF120);  // Restore
            this.DeleteSystemMenu(0xF030);  // Maximize
            this.DeleteSystemMenu(0xF020);  // Minimize
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // No copy is needed, because the bindings have already written every edit into
            // customTextView.
            GetTemplateMessage();

            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void SetTemplateMessage(TemplateMessage templateMessage)
        {
            customTextView.TemplateMessage = templateMessage;
            // Only the wordart type turns IsWordArt on. Every other type turns it off, which also
            // lets OK stay enabled when the text is empty.
            IsWordArt = (templateMessage.type == TemplateMessage.Type.wordart) ? true : false;
        }

        private TemplateMessage GetTemplateMessage() 
        {
            var templateMessage = customTextView.TemplateMessage;
            return templateMessage;
        }

        private void InitializeTextView(double editViewScaleX, double editViewScaleY)
        {
            // UpdateSourceTrigger.PropertyChanged pushes each keystroke into the view, so the
            // preview and CheckInputText follow the text as it is typed instead of waiting for
            // focus to leave.
            InputTextBox.SetBinding(TextBox.TextProperty, new Binding()
            {
                Source = customTextView, 
                Mode = BindingMode.TwoWay, 
                Path = new PropertyPath("Text"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            // The limit applies only to typing in the box and does not trim text that the template
            // message already holds.
            InputTextBox.MaxLength = 400;

            ColorPicker.SetBinding(ColorPicker.SelectedColorProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("SelectedColor")
            });

            FontFamilyComboBox.SetBinding(FontFamilyComboBox.SelectedFontFamilyNameProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("FontFamily")
            });

            // The converter turns the view's FontWeight into the toggle's checked state and back
            // again.
            BoldToggleButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("FontWeight"),
                Converter = new FontWeightToBooleanConverter()
            });

            FontSizeComboBox.SetBinding(ComboBox.TextProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("FontSize")
            });
            // Clearing the text first makes the next assignment count as a change even when the
            // value is the same. As a result, leaving the box always replaces whatever was typed
            // with the font size the view actually kept.
            FontSizeComboBox.LostFocus += (sender, e) => 
            { 
                FontSizeComboBox.Text = ""; 
                FontSizeComboBox.Text = customTextView.FontSize; 
            };

            // The two layout buttons share the Layout property and differ only in
            // ConverterParameter. A button is checked when Layout equals its parameter, and
            // because unchecking writes nothing back, only the newly checked button changes
            // Layout.
            AlignHorizontalRadioButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("Layout"),
                Converter = new TextLayoutToBooleanConverter(),
                ConverterParameter = TextLayout.Horizontal
            });

            AlignVerticalRadioButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("Layout"),
                Converter = new TextLayoutToBooleanConverter(),
                ConverterParameter = TextLayout.Vertical
            });

            // The three alignment icons rotate with the layout, so in vertical layout they show
            // top, center and bottom.
            Align1RadioButtonIconPath.SetBinding(System.Windows.Shapes.Path.LayoutTransformProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("Layout"),
                Converter = new TextLayoutToRotateTransformConverter(),
            });

            Align2RadioButtonIconPath.SetBinding(System.Windows.Shapes.Path.LayoutTransformProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("Layout"),
                Converter = new TextLayoutToRotateTransformConverter(),
            });

            Align3RadioButtonIconPath.SetBinding(System.Windows.Shapes.Path.LayoutTransformProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("Layout"),
                Converter = new TextLayoutToRotateTransformConverter(),
            });

            // Uses the same scheme as the layout buttons: each of Left, Center and Right is
            // checked only while Alignment equals its parameter.
            Align1RadioButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("Alignment"),
                Converter = new AlignToBooleanConverter(),
                ConverterParameter = TextViewAlignment.Left
            });

            Align2RadioButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("Alignment"),
                Converter = new AlignToBooleanConverter(),
                ConverterParameter = TextViewAlignment.Center
            });

            Align3RadioButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("Alignment"),
                Converter = new AlignToBooleanConverter(),
                ConverterParameter = TextViewAlignment.Right
            });

            // In vertical layout, Left and Right are shown with top and bottom tooltips (see
            // TextLayoutToAlignToolTipConverter).
            Align1RadioButton.SetBinding(ToolTipProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("Layout"),
                Converter = new TextLayoutToAlignToolTipConverter(),
                ConverterParameter = TextViewAlignment.Left
            });

            Align2RadioButton.SetBinding(ToolTipProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("Layout"),
                Converter = new TextLayoutToAlignToolTipConverter(),
                ConverterParameter = TextViewAlignment.Center
            });

            Align3RadioButton.SetBinding(ToolTipProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("Layout"),
                Converter = new TextLayoutToAlignToolTipConverter(),
                ConverterParameter = TextViewAlignment.Right
            });

            EdgeToggleButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("IsEdge")
            });
            EdgeColorPicker.SetBinding(ColorPicker.SelectedColorProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("Stroke"),
            });

            // Arc text is bound to IsArcText in the view, while CanArc and IsWordArt are available
            // to this check box through its data context.
            TextTypeCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding()
            {
                Source = customTextView,
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("IsArcText"),
            });

            // Reevaluates the OK button on each edit. The direct call right after sets the
            // starting state to match the text already loaded.
            InputTextBox.TextChanged += (sender, e) => { CheckInputText(); };
            CheckInputText();

            InputTextBox.Focus();

            // The preview scale is the caller's edit-view scale multiplied by the message's own
            // scale. For example, 0.5 × 2 gives 1.
            customTextView.ScaleX = editViewScaleX * customTextView.TemplateMessage.scale;
            customTextView.ScaleY = editViewScaleY * customTextView.TemplateMessage.scale;
        }

        /// <summary>
        /// Enables OK based on the trimmed text, so in word art mode text such as "   " has length
        /// 0 and OK is disabled. Other message types always allow OK.
        /// </summary>
        private void CheckInputText()
        {
            var text = InputTextBox.Text.Trim();

            if (IsWordArt)
            {
                OKButton.IsEnabled = text.Length > 0;
            }
            else
            {
                OKButton.IsEnabled = true;
            }
        }

        private void EdgeToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the edge color picker only when the edge is turned on. Turning it off just
            // unchecks the toggle.
            if (EdgeToggleButton.IsChecked == true)
            {
                EdgeColorPicker.IsDropDownOpen = true;
            }
        }
    }

    /// <summary>
    /// IValueConverter for TextLayout to ToggleButton.IsChecked
    /// </summary>
    [ValueConversion(typeof(bool), typeof(TextLayout))]
    class TextLayoutToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Returns true when the bound layout equals this button's parameter.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return ((TextLayout)value) == ((TextLayout)parameter);
        }

        /// <summary>
        /// Unchecking returns Binding.DoNothing so the source keeps its value. Only checking writes
        /// the button's own layout back.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if ((bool)value == false)
            {
                return Binding.DoNothing;
            }
            else
            {
                return (TextLayout)parameter;
            }
        }
    }

    /// <summary>
    /// IValueConverter for TextViewAlignment to ToggleButton.IsChecked
    /// </summary>
    [ValueConversion(typeof(bool), typeof(TextViewAlignment))]
    class AlignToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Returns true when the bound alignment equals this button's parameter.
            return ((TextViewAlignment)value) == ((TextViewAlignment)parameter);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Unchecking writes nothing back, so the alignment changes only through the button
            // that becomes checked.
            if ((bool)value == false)
            {
                return Binding.DoNothing;
            }
            else
            {
                return (TextViewAlignment)parameter;
            }
        }
    }

    /// <summary>
    /// IValueConverter for TextAlignmentLayout
    /// </summary>
    [ValueConversion(typeof(TextLayout), typeof(string))]
    class TextLayoutToAlignToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Chooses a tooltip from the layout and the button's alignment. In horizontal layout Left,
        /// Center and Right give left, center and right. In vertical layout, Left gives top, Center
        /// gives center and Right gives bottom. Any other combination returns an empty string.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            var layout = (TextLayout)value;
            var align = (TextViewAlignment)parameter;
            string toolTipText = "";
            if (layout == TextLayout.Horizontal)
            {
                if (align == TextViewAlignment.Left)
                {
                    toolTipText = Resources.IDS_TEXT_EDITOR_ALIGNLEFT_TT;
                }
                else if (align == TextViewAlignment.Center)
                {
                    toolTipText = Resources.IDS_TEXT_EDITOR_ALIGNCENTER_TT;
                }
                else if(align == TextViewAlignment.Right)
                {
                    toolTipText = Resources.IDS_TEXT_EDITOR_ALIGNRIGHT_TT;
                }
            }
            else if(layout == TextLayout.Vertical)
            {
                if (align == TextViewAlignment.Left)
                {
                    toolTipText = Resources.IDS_TEXT_EDITOR_ALIGNTOP_TT;
                }
                else if (align == TextViewAlignment.Center)
                {
                    toolTipText = Resources.IDS_TEXT_EDITOR_ALIGNCENTER_TT;
                }
                else if (align == TextViewAlignment.Right)
                {
                    toolTipText = Resources.IDS_TEXT_EDITOR_ALIGNBOTTOM_TT;
                }

            }
            return toolTipText;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // These tooltip bindings are one-way, so this method is never called by them.
            throw new NotSupportedException();
        }
    }
}
