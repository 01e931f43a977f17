/*
 * Turns the text a user pastes after signing in into an authorization code and realm id, and
 * raises an event when both are present. HttpUtil splits a query string into a NameValueCollection
 * and base64-encodes UTF-8 text; ActionReceiver runs that parser on the pasted text, stores both
 * values and notifies subscribers, or shows a warning box when either is missing.
 */
using System;
using System.Collections.Specialized;
using static System.Convert;
using static System.String;
using static System.Text.Encoding;

namespace DralaNia.QuickBooks
{
    public static class HttpUtil
    {
        public static NameValueCollection ParseQueryString(string query)
        {
            // Leading question marks are stripped so the first key is not read as "?code".
            query = query.TrimStart('?');
            
            var nvc = new NameValueCollection();

            var vals = query.Split('&');
            foreach (var val in vals)
            {
                var pair = val.Split('=');
                // A part with no "=" gets a null key, so its value is stored under null; an empty
                // query therefore adds one empty value under null.
                var key = (pair.Length == 1) ? null : Uri.UnescapeDataString(pair[0]).Replace('+', ' ');

                // Comma-separated values become separate entries under one key, so "x=1,2" adds
                // "1" and "2", and the indexer joins them back as "1,2".
                var _vals = Uri.UnescapeDataString(pair.Length == 1 ? pair[0] : pair[1]).Replace('+', ' ').Split(',');
                foreach (var _val in _vals)
                {
                    nvc.Add(key, _val);
                }
            }

            return nvc;
        }

        public static string Base64Encode(string plainText)
        {
            return ToBase64String(UTF8.GetBytes(plainText));
        }

    }

    public class ActionReceiver
    {
        public string AuthorizationCode { get; set; }
        public string Realm { get; set; }

        public void AccessCodeEntered(string AccessCode)
        {
            // The indexer returns null for an absent key, which the check below treats as a failed
            // login.
            string authorizationCode = HttpUtil.ParseQueryString(AccessCode.TrimStart(new [] { '?' }))["code"];
            string realm = HttpUtil.ParseQueryString(AccessCode.TrimStart(new[] { '?' }))["realmId"];

            if (!IsNullOrEmpty(authorizationCode) && !IsNullOrEmpty(realm))
            {
                AuthorizationCode = authorizationCode;
                Realm = realm;
                // Subscribers read AuthorizationCode and Realm from this object, so both are set
                // before raising.
                GotAuthorizationCode?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                System.Windows.MessageBox.Show(Properties.Resources.Quickbooks_Online_LoginFailed, Properties.Resources.Quickbooks_Online_LoginWindowTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

        }

        public event EventHandler GotAuthorizationCode;

    }

}
