/*
 * Parses the query string of browser navigations and captures an OAuth authorization code when the
 * browser reaches the redirect host. HttpUtil turns a query string into a NameValueCollection.
 * ActionReceiver's navigation handler uses it to read "code", stores the value and raises
 * GotAuthorizationCode. It then clears all subscribers, so a listener is notified at most once.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Windows.Navigation;

namespace DralaNia.Xero
{
    public static class HttpUtil
    {
        /// <summary>
        /// A leading '?' is trimmed, and the rest is split on '&amp;' and then on '='. A segment
        /// without '=' is stored under a null key. Each value is unescaped, has '+' turned into a
        /// space and is split on commas, with each piece added under the same key. Example:
        /// "a=1,2&amp;b" gives key "a" with "1" and "2", and the null key with "b". A segment such
        /// as "a=b=c" keeps only "b".
        /// </summary>
        public static NameValueCollection ParseQueryString(string query)
        {
            query = query.TrimStart('?');
            var nvc = new NameValueCollection();
            foreach (var vp in query.Split('&'))
            {
                string[] singlePair = vp.Split('=');
                string key = singlePair.Length == 1 ? null : Uri.UnescapeDataString(singlePair[0]).Replace('+', ' ');
                foreach (string value in Uri.UnescapeDataString(singlePair.Length == 1 ? singlePair[0] : singlePair[1]).Replace('+', ' ').Split(','))
                {
                    // Repeated Adds under one key accumulate, so Get("a") on the example above
                    // returns the comma-joined "1,2".
                    nvc.Add(key, value);
                }
            }
            return nvc;
        }

        /// <summary>
        /// Convert to Base64
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Base64Encode(String plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
    }

    /// <summary>
    /// Implementation of action receiver
    /// </summary>
    public class ActionReceiver
    {
        public string AuthorizationCode { get; set; }
        public string Realm { get; set; }

        /// <summary>
        /// Got authorization code
        /// </summary>
        public event EventHandler GotAuthorizationCode;

        public void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            Uri currentUri = new Uri(e.Uri.ToString());

            // host part of the uri matches the host part of the RedirectUri
            if (currentUri.Host == new Uri(Setting.kRedirectURI).Host)
            {
                var query = HttpUtil.ParseQueryString(currentUri.Query.TrimStart('?'));

                string code = query.Get("code");

                // A missing or empty code leaves AuthorizationCode unchanged and raises nothing.
                if (!String.IsNullOrEmpty(code))
                {
                    AuthorizationCode = code;
                    GotAuthorizationCode?.Invoke(this, EventArgs.Empty);
                    // Later matching navigations still overwrite AuthorizationCode, but no handler
                    // runs until someone subscribes again.
                    GotAuthorizationCode = null;
                }
            }
        }
    }
}
