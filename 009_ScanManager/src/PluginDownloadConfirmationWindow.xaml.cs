using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// Asks whether a missing add-on is downloaded and installed; the question is in message
    /// (the office add-on's at first) and the answer in Result.
    /// </summary>
    public partial class PluginDownloadConfirmationWindow : Window
    {
        public PluginDownloadConfirmationWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        public MessageBoxResult Result { get; private set; } = MessageBoxResult.No;

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            DialogResult = true;
        }
    }
}
