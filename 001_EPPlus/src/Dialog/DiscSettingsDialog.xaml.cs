/*
 * Hosts the disc settings control in a modal window, hiding the control's own close button in
 * favour of OK and Cancel. The four values are read at construction, so Cancel can put them back.
 */
using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// The disc settings as a dialog. OK keeps the values entered; Cancel puts back the values the
    /// dialog opened with.
    /// </summary>
    public partial class DiscSettingsDialog : Window
    {
        /// <summary>
        /// The control is edited live, so these values are the only record of the state the dialog
        /// opened with.
        /// </summary>
        private readonly int _outsideDiameter;
        private readonly int _insideDiameter;
        private readonly double _verticalOffset;
        private readonly double _horizontalOffset;

        public DiscSettingsDialog()
        {
            InitializeComponent();
            discSettingsControl.CloseButton.Visibility = Visibility.Collapsed;

            _outsideDiameter = discSettingsControl.OutsideDiameter;
            _insideDiameter = discSettingsControl.InsideDiameter;
            _verticalOffset = discSettingsControl.VerticalOffset;
            _horizontalOffset = discSettingsControl.HorizontalOffset;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Writing the saved values back undoes every edit made while the dialog was open,
            // before the window closes with false.
            discSettingsControl.OutsideDiameter = _outsideDiameter;
            discSettingsControl.InsideDiameter = _insideDiameter;
            discSettingsControl.VerticalOffset = _verticalOffset;
            discSettingsControl.HorizontalOffset = _horizontalOffset;
            DialogResult = false;
            Close();
        }
    }
}
