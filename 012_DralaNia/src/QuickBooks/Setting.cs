using System.Configuration;
using System.Threading.Tasks;

namespace DralaNia.QuickBooks
{
    /// <summary>
    /// The QuickBooks Online app registration and the addresses of Intuit's sign-in service and
    /// API. Each value can be set in the program's appSettings under "QuickBooks." and its name
    /// (e.g. QuickBooks.kClientID). The real client id and secret are not part of the source, so
    /// their defaults are placeholders.
    /// </summary>
    public class Setting
    {
        public static string kClientID = Read(nameof(kClientID), "QUICKBOOKS_CLIENT_ID");
        public static string kClientSecret = Read(nameof(kClientSecret), "QUICKBOOKS_CLIENT_SECRET");
        /// <summary>
        /// The authorize page the sign-in opens in the browser.
        /// </summary>
        public static string kOuth2EndPoint = Read(nameof(kOuth2EndPoint), "https://appcenter.intuit.com/connect/oauth2");
        /// <summary>
        /// Where authorization codes and refresh tokens are traded for access tokens.
        /// </summary>
        public static string kTokenEndPoint = Read(nameof(kTokenEndPoint), "https://oauth.platform.intuit.com/oauth2/v1/tokens/bearer");
        public static string kRedirectURI = Read(nameof(kRedirectURI), "http://localhost:24055/authorize");
        /// <summary>
        /// The accounting API lies at v3/company/{realmId} under it.
        /// </summary>
        public static string kApiEndPoint = Read(nameof(kApiEndPoint), "https://quickbooks.api.intuit.com");

        /// <summary>
        /// The values are read from appSettings when the class is first used, so there is nothing
        /// left to wait for here.
        /// </summary>
        public Task InitAsync()
        {
            return Task.FromResult(0);
        }

        static string Read(string name, string defaultValue)
        {
            return ConfigurationManager.AppSettings["QuickBooks." + name] ?? defaultValue;
        }
    }
}
