using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Asks whether usage statistics may be sent; DialogResult is true when the user agrees.
    /// </summary>
    public partial class UseSurveyConfirmationDialog : Window
    {
        public UseSurveyConfirmationDialog()
        {
            InitializeComponent();
            Title = Properties.Resources.IDS_APP_TITLE;
        }

        private void AgreeButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void DisagreeButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
