using System;

namespace DralaNia.QuickBooks
{
    /// <summary>
    /// QuickBooks Online refused a request: Type is the fault type (such as ValidationFault),
    /// Code, Message and Detail those of its first error.
    /// </summary>
    public class QBOUploadException : Exception
    {
        public QBOUploadException(string type, string code, string message, string detail)
            : base(message)
        {
            Type = type;
            Code = code;
            Detail = detail;
        }

        public string Type { get; }

        public string Code { get; }

        public string Detail { get; }
    }

    /// <summary>
    /// Intuit refused the stored refresh token; the user has to sign in again.
    /// </summary>
    public class QBORefreshTokenException : Exception
    {
    }
}
