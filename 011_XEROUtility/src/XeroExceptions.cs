using System;

namespace DralaNia.Xero
{
    /// <summary>
    /// Xero refused a bill or credit note as invalid: Type is Xero's error type, Detail the
    /// reasons it gave for the document.
    /// </summary>
    public class XeroUploadException : Exception
    {
        public XeroUploadException(string type, string message, string detail)
            : base(message)
        {
            Type = type;
            Detail = detail;
        }

        public string Type { get; }

        public string Detail { get; }
    }

    /// <summary>
    /// The receipt's category is no account of the Xero organisation.
    /// </summary>
    public class XeroInvalidClassificationException : Exception
    {
    }

    /// <summary>
    /// Xero refused the stored refresh token; the user has to sign in again.
    /// </summary>
    public class XeroRefreshTokenException : Exception
    {
    }
}
