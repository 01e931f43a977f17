using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ScanManagerReceipt.MYOB
{
    /// <summary>
    /// MYOB refused a request. Made from the response body: MYOB's first error gives Code (its
    /// ErrorCode, such as "4224"), Type (its Name), the message and Detail (its
    /// AdditionalDetails); a body that is not such an error is the message itself.
    /// </summary>
    public class MyObUploadException : Exception
    {
        readonly string message;

        public MyObUploadException()
        {
        }

        public MyObUploadException(string response)
        {
            message = response;
            try
            {
                var error = (JObject.Parse(response)["Errors"] as JArray)?.FirstOrDefault();
                if (error != null)
                {
                    Code = error["ErrorCode"]?.ToString();
                    Type = error["Name"]?.ToString();
                    Detail = error["AdditionalDetails"]?.ToString();
                    message = error["Message"]?.ToString();
                }
            }
            catch (Exception)
            {
            }
        }

        public string Code { get; }

        public string Type { get; }

        public string Detail { get; }

        public override string Message => string.IsNullOrEmpty(message) ? base.Message : message;
    }

    /// <summary>
    /// The stored refresh token was refused; the user has to sign in again.
    /// </summary>
    public class MyObRefreshTokenException : Exception
    {
    }

    /// <summary>
    /// A bill needs a supplier, and the receipt has no vendor.
    /// </summary>
    public class SupplierEmptyException : Exception
    {
    }

    /// <summary>
    /// A spend-money transaction needs a category and a payment account, and the receipt lacks one.
    /// </summary>
    public class AccountEmptyException : Exception
    {
    }

    /// <summary>
    /// The receipt's category is no account of the company file.
    /// </summary>
    public class AccountNotFoundException : Exception
    {
    }

    /// <summary>
    /// The receipt's payment account is no bank or credit card account of the company file.
    /// </summary>
    public class BankAccountNotFoundException : Exception
    {
    }

    /// <summary>
    /// Neither the category nor the payment account is found.
    /// </summary>
    public class BankAndAccountNotFoundException : Exception
    {
    }
}
