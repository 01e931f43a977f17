using System.Configuration;

namespace DralaNia.MYOB
{
    /// <summary>
    /// The MYOB app registration and the addresses of MYOB's sign-in service. Each value can be set
    /// in the program's appSettings under "MYOB." and its name (e.g. MYOB.kClientID). The real
    /// client id and secret are not part of the source, so their defaults are placeholders.
    /// </summary>
    public static class Setting
    {
        public static string kClientID = Read(nameof(kClientID), "MYOB_CLIENT_ID");
        public static string kClientSecret = Read(nameof(kClientSecret), "MYOB_CLIENT_SECRET");
        /// <summary>
        /// The authorize address, up to the client id it ends with.
        /// </summary>
        public static string kOuth2EndPoint = Read(nameof(kOuth2EndPoint), "https://secure.myob.com/oauth2/account/authorize?client_id=");
        /// <summary>
        /// Where authorization codes and refresh tokens are traded for access tokens.
        /// </summary>
        public static string kBearerEndPoint = Read(nameof(kBearerEndPoint), "https://secure.myob.com/oauth2/v1/authorize");
        public static string kRedirectURI = Read(nameof(kRedirectURI), "http://localhost:24055/authorize");

        static string Read(string name, string defaultValue)
        {
            return ConfigurationManager.AppSettings["MYOB." + name] ?? defaultValue;
        }
    }
}
