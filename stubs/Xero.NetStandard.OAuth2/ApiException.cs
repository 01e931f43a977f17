// Stand-in for the Xero SDK's ApiException (Xero.NetStandard.OAuth2.Client): an error answer of
// the Xero API, with its HTTP status code and body.
using System;

namespace Xero.NetStandard.OAuth2.Client
{
    public class ApiException : Exception
    {
        public ApiException(int errorCode, string message, object errorContent = null)
            : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }

        public int ErrorCode { get; }

        public object ErrorContent { get; }
    }
}
