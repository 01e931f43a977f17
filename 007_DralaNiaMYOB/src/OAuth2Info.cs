/*
 * Plain mutable holder for an OAuth 2 access token and refresh token.
 */
using System;

namespace DralaNia.MYOB
{
    public class OAuth2Info
    {
        public String AccessToken { get; set; }
        public String RefreshToken { get; set; }
    }
}
