/*
 * Shows a modal confirmation dialog for the usage survey. OK closes it with a true result and
 * Cancel with false, and a hyperlink in it opens its address through the shell.
 */
using ScanManager.Properties;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ScanManager
{
    /// <summary>
    /// UseSurveyConfirmationDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class UseSurveyConfirmationDialog : Window
    {
        public UseSurveyConfirmationDialog()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The address is passed to the shell to open with the default handler; setting Handled
            // stops the navigation request from going any further.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // This value is what ShowDialog returns to the caller, and setting it also closes a
            // dialog that was opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
