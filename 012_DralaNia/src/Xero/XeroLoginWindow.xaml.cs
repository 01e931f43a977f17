/*
 * Shows the Xero sign-in page in an embedded browser. On load, it builds the authorize URL from
 * the client id and redirect URI, sends the browser's Navigated events to Receiver, and navigates.
 * Receiver must be assigned before the window loads, or the event hookup fails. A message hook
 * turns a WM_CLOSE that reaches the browser window into a close of this window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using static DralaNia.Properties.Resources;

namespace DralaNia.Xero
{
    /// <summary>
    /// XeroLoginWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class XeroLoginWindow : Window, IDisposable
    {
        public ActionReceiver Receiver { get; set; }

        public void Dispose()
        {
        }

        public XeroLoginWindow()
        {
            InitializeComponent();
            webBrowser.MessageHook += new HwndSourceHook(webBrowser_MessageHook);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Creation of the URL for xero authentication.
            var url = "https://login.xero.com/identity/connect/authorize?response_type=code&client_id=" + Setting.kClientID + "&scope=openid profile email offline_access accounting.transactions accounting.contacts accounting.settings accounting.attachments&redirect_uri=" + Setting.kRedirectURI;

            // Set event to open login window.
            webBrowser.Navigated += new System.Windows.Navigation.NavigatedEventHandler(Receiver.WebBrowser_Navigated);

            // Navigation
            webBrowser.Navigate(url);
        }

        private IntPtr webBrowser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_CLOSE = 0x0010;
            if (msg == WM_CLOSE)
            {
                // handled = true stops the browser's default processing of the message, and
                // Close() closes the WPF window instead.
                handled = true;
                Close();
            }

            return IntPtr.Zero;
        }
    }
}
