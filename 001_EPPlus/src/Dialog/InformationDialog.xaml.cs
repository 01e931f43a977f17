using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Shows the news page for this version of the program: INFORMSTION_URL followed by the
    /// "major.minor" file version.
    /// </summary>
    public partial class InformationDialog : Window
    {
        public static readonly string INFORMSTION_URL = "http://support.printvendor.example/appinfo/photoplus/information/";

        public InformationDialog()
        {
            InitializeComponent();
            Title = Properties.Resources.IDS_APP_TITLE;

            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            InformationBrowser.Navigate(new Uri(INFORMSTION_URL + $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}"));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
