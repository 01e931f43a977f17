/*
 * A three-way chooser. Each button records its ClickState and sets DialogResult to true. Closing
 * the window any other way makes ShowDialog return false and leaves ClickStateValue at its
 * default, Import, so check the result first.
 */
using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Asks which address book operation to run; ClickStateValue holds it when DialogResult is
    /// true.
    /// </summary>
    public partial class ImportAndExportSendeeDialog : Window
    {
        public enum ClickState
        {
            Import,
            Export,
            Reset
        }

        public ClickState ClickStateValue { get; private set; }

        public ImportAndExportSendeeDialog()
        {
            InitializeComponent();
            Title = Properties.Resources.IDS_APP_TITLE;
        }

        /// <summary>
        /// The choice is stored before DialogResult is set, because setting DialogResult closes the
        /// window.
        /// </summary>
        private void Choose(ClickState state)
        {
            ClickStateValue = state;
            DialogResult = true;
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            Choose(ClickState.Import);
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            Choose(ClickState.Export);
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            Choose(ClickState.Reset);
        }
    }
}
