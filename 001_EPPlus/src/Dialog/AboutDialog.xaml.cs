/*
 * Fills the about window from the app title resource and the version resource of the running
 * assembly's file. OK closes the window.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Shows the program's name, file version and copyright.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();

            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Title = Properties.Resources.IDS_APP_TITLE;
            TitleTextBlock.Text = Properties.Resources.IDS_APP_TITLE;
            VersionTextBlock.Text = "Version " + versionInfo.FileVersion;
            CopyrightTextBlock.Text = versionInfo.LegalCopyright;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
