/*
 * Runs the MYOB OAuth sign-in in an embedded WPF browser. On load it navigates to an authorization
 * URL built from Setting and hooks the ActionReceiver into every navigation. When a navigation
 * reaches the redirect URI's host, the receiver reads the code from the query and raises
 * GotAuthorizationCode once. A message hook turns the browser's WM_CLOSE into closing this window.
 * HttpUtil does the query parsing.
 */
using System;
using System.Windows;

using System.Windows.Interop;
using System.Collections.Specialized;


namespace DralaNia.MYOB
{
    /// <summary>
    /// MyobLoginWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MyobLoginWindow : Window, IDisposable
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded subscribes its handler.
        /// </summary>
        public ActionReceiver Receiver { get; set; }

        public void Dispose()
        {
        }

        public MyobLoginWindow()
        {
            InitializeComponent();

            webBrowser.MessageHook += new HwndSourceHook(webBrowser_MessageHook);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var stateString = Guid.NewGuid().ToString("N");
            // Built by plain concatenation with no escaping, requesting an authorization code for
            // the CompanyFile scope.
            var url = Setting.kOuth2EndPoint + Setting.kClientID + "&redirect_uri=" + Setting.kRedirectURI + "&response_type=code&scope=CompanyFile";

            webBrowser.Navigated += Receiver.WebBrowser_Navigated;
            webBrowser.Navigate(url);
        }

        private IntPtr webBrowser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // When the hosted page asks to close, the message is marked handled and the WPF window
            // closes instead.
            if (msg == 0x0010 /* WM_CLOSE */ )
            {
                handled = true;
                this.Close();
            }

            return IntPtr.Zero;
        }
        
    }
    
    public class ActionReceiver
    {
        public string AuthorizationCode { get; set; }
        public string Realm { get; set; }

        public event EventHandler GotAuthorizationCode;

        public void WebBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            Uri uri = new Uri(e.Uri.ToString());

            // Only the host is compared, so any path or scheme on that host counts as the
            // redirect.
            if (uri.Host == (new Uri(Setting.kRedirectURI).Host))
            {
                var authorization_code = HttpUtil.ParseQueryString(uri.Query.TrimStart(new char[] { '?' }))["code"];
                var realm = HttpUtil.ParseQueryString(uri.Query.TrimStart(new char[] { '?' }))["realmId"];
                
                // Navigations to the redirect host that carry no code are ignored.
                if (!string.IsNullOrEmpty(authorization_code))
                {
                    AuthorizationCode = authorization_code;

                    GotAuthorizationCode?.Invoke(this, EventArgs.Empty);
                    // The subscriber list is cleared after one raise, so later redirects stay
                    // silent until someone subscribes again.
                    GotAuthorizationCode = null;
                }
            }
        }
    }

    public static class HttpUtil
    {
        /// <summary>
        /// For "?code=a%20b&amp;scope=x,y" it gives code "a b", and scope gets two values, "x" and
        /// "y". A piece without '=', such as "flag", is added under a null key. In "a=b=c" only "b"
        /// is kept.
        /// </summary>
        public static NameValueCollection ParseQueryString(string query)
        {
            query = query.TrimStart(new char[] { '?' });
            NameValueCollection parameters = new NameValueCollection();

            string[] qsPieces = query.Split(new char[] { '&' });
            foreach (string piece in qsPieces)
            {
                string[] kv = piece.Split(new char[] { '=' });
                // Pluses become spaces after unescaping, so an encoded %2B also ends up as a
                // space.
                string key = kv.Length == 1 ? null : Uri.UnescapeDataString(kv[0]).Replace('+', ' ');

                // Comma-separated values are split and each is added under the same key; the
                // NameValueCollection indexer joins them back with commas.
                string[] values = Uri.UnescapeDataString(kv.Length == 1 ? kv[0] : kv[1]).Replace('+',' ').Split(new char[] { ',' });

                foreach (var v in values)
                {
                    parameters.Add(key, v);
                }
            }
            return parameters;
        }
    }
}
