using System.Configuration;

namespace DralaNia.Xero
{
    /// <summary>
    /// The Xero app registration and the addresses of Xero's sign-in service and API. Each value
    /// can be set in the program's appSettings under "Xero." and its name (e.g. Xero.kClientID).
    /// The real client id and secret are not part of the source, so their defaults are
    /// placeholders.
    /// </summary>
    public static class Setting
    {
        public static string kClientID = Read(nameof(kClientID), "XERO_CLIENT_ID");
        public static string kClientSecret = Read(nameof(kClientSecret), "XERO_CLIENT_SECRET");
        public static string kRedirectURI = Read(nameof(kRedirectURI), "http://localhost:24055/authorize");
        public static string kAuthorizeEndPoint = Read(nameof(kAuthorizeEndPoint), "https://login.xero.com/identity/connect/authorize");
        /// <summary>
        /// Token and revocation requests go to connect/token and connect/revocation under it.
        /// </summary>
        public static string kIdentityEndPoint = Read(nameof(kIdentityEndPoint), "https://identity.xero.com");
        /// <summary>
        /// The tenants are listed at connections, the accounting API lies at api.xro/2.0 under it.
        /// </summary>
        public static string kApiEndPoint = Read(nameof(kApiEndPoint), "https://api.xero.com");

        static string Read(string name, string defaultValue)
        {
            return ConfigurationManager.AppSettings["Xero." + name] ?? defaultValue;
        }
    }
}
