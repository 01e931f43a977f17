/*
 * A yes/no prompt whose title and button captions come from resources. The caller sets Message1,
 * calls ShowDialog and reads the result.
 */
using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Asks whether to fetch the new version of the program; DialogResult is true for yes.
    /// </summary>
    public partial class ApplicationDLConfirmationDialog : Window
    {
        public ApplicationDLConfirmationDialog()
        {
            InitializeComponent();
            Title = Properties.Resources.IDS_APP_TITLE;
            YesButton.Content = Properties.Resources.IDS_YES;
            NoButton.Content = Properties.Resources.IDS_NO;
        }

        /// <summary>
        /// Reads and writes the text block directly, so it can be set before the window is shown.
        /// </summary>
        public string Message1
        {
            get { return Message1TextBlock.Text; }
            set { Message1TextBlock.Text = value; }
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it, so no Close
            // call follows.
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
