/*
 * Attached-property helpers that let XAML set a value-correction mode on text boxes and combo
 * boxes, and cap the length of text typed into an editable combo box. Both classes read and write
 * the CorrectionProperty they inherit from ValueCorrectionBehaviors; the combo box class also
 * registers its own MaxLength attached property.
 */
using System.Windows;
using System.Windows.Controls;

namespace DralaNia.View
{
    public class TextBoxValueCorrectionBehaviors : ValueCorrectionBehaviors
    {
        /// <summary>
        /// The attribute limits where designers offer this attached property to TextBox elements;
        /// the getter and setter are plain wrappers over CorrectionProperty.
        /// </summary>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static ValueCorrectionTypes GetCorrection(DependencyObject obj)
        {
            return (ValueCorrectionTypes)obj.GetValue(CorrectionProperty);
        }
        [System.Windows.AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static void SetCorrection(DependencyObject obj, ValueCorrectionTypes value)
        {
            obj.SetValue(CorrectionProperty, value);
        }
    }

    public class ComboBoxValueCorrectionBehaviors : ValueCorrectionBehaviors
    {
        /// <summary>
        /// Defaults to 1; the change callback runs only when a value differing from that default is
        /// set.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.RegisterAttached("MaxLength", typeof(int), typeof(ComboBoxValueCorrectionBehaviors), new UIPropertyMetadata(1, OnMaxLengthChanged));

        [System.Windows.AttachedPropertyBrowsableForType(typeof(ComboBox))]
        public static ValueCorrectionTypes GetCorrection(DependencyObject obj) 
        { 
            return (ValueCorrectionTypes)obj.GetValue(CorrectionProperty); 
        }
        [System.Windows.AttachedPropertyBrowsableForType(typeof(ComboBox))]
        public static void SetCorrection(DependencyObject obj, ValueCorrectionTypes value) 
        { 
            obj.SetValue(CorrectionProperty, value);
        }
        [System.Windows.AttachedPropertyBrowsableForType(typeof(ComboBox))]
        public static int GetMaxLength(DependencyObject obj)
        {
            return (int)obj.GetValue(MaxLengthProperty);
        }

        [System.Windows.AttachedPropertyBrowsableForType(typeof(ComboBox))]
        public static void SetMaxLength(DependencyObject obj, int value)
        {
            obj.SetValue(MaxLengthProperty, value);
        }

        public static void OnMaxLengthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ComboBox comboBox = obj as ComboBox;
            // Elements other than ComboBox are silently ignored.
            if (comboBox == null)
                return;

            // The length is applied on Loaded because the editable text box exists only after the
            // combo box template has been built.
            comboBox.Loaded += (s, e) =>
            {
                // PART_EditableTextBox is the standard name of the text part in an editable
                // ComboBox template; a template without it leaves the length unchanged.
                TextBox textBox = comboBox.Template.FindName("PART_EditableTextBox", comboBox) as TextBox;
                if (textBox == null)
                    return;

                textBox.MaxLength = (int)args.NewValue;
            };
        }
    }
}
