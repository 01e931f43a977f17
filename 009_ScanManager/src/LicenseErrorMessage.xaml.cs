using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// A licence error: true when the user goes on to authenticate the licence again, false when
    /// not (cancel, or going on read-only where that is offered).
    /// </summary>
    public partial class LicenseErrorMessage : Window
    {
        public LicenseErrorMessage()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        public string Message
        {
            get { return messageText.Text; }
            set { messageText.Text = value; }
        }

        /// <summary>Offers going on read-only; set before the dialog is shown.</summary>
        public bool CanUseReadOnly
        {
            get { return readOnlyButton.Visibility == Visibility.Visible; }
            set { readOnlyButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void ReAuthenticateButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
