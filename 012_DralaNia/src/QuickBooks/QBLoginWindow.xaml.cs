/*
 * Dialog that opens the sign-in page in the default browser when it loads and lets the user paste
 * back the redirect text. OK hands that text to the attached ActionReceiver, and the window is its
 * own DataContext so bindings can read CanOpen as the text changes.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace DralaNia.QuickBooks
{
    public partial class QBLoginWindow : Window, IDisposable, INotifyPropertyChanged
    {
        public QBLoginWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        public void Dispose()
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A random 32-hex-digit value is sent as state; it is not kept or compared here.
            string state = Guid.NewGuid().ToString("N");
            string url = Setting.kOuth2EndPoint + "?client_id=" + Setting.kClientID + "&response_type=code&scope=com.intuit.quickbooks.accounting" + "&redirect_uri=" + Setting.kRedirectURI + "&state=" + state;
            try
            {
                // Process.Start with a URL asks the shell to open it with the default handler; any
                // exception is swallowed and the dialog stays open.
                Process.Start(url);
            }
            catch
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string code = string.Empty;
        public ActionReceiver Receiver { get; set; }
        public bool CanOpen => !string.IsNullOrEmpty(code);

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Receiver must be set before OK is clicked; QBUploadController.Login sets it before
            // calling ShowDialog.
            Receiver.AccessCodeEntered(code);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            code = AccessCodeTextBox.Text;
            // Raising the change for CanOpen makes bound controls re-read it after every edit.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanOpen"));
        }

    }
}
