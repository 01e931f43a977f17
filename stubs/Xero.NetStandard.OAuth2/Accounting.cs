// Stand-in for the Xero SDK's accounting records (Xero.NetStandard.OAuth2.Model.Accounting): the
// fields of Xero's Accounts, Contacts and Payments that the receipt manager and the Xero client
// (011) read. Property names are the API's JSON names.
namespace Xero.NetStandard.OAuth2.Model.Accounting
{
    public class Account
    {
        public enum BankAccountTypeEnum
        {
            BANK,
            CREDITCARD,
            PAYPAL,
        }

        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null for an account that is no bank account.
        /// </summary>
        public BankAccountTypeEnum? BankAccountType { get; set; }
    }

    public class Contact
    {
        public string Name { get; set; }
    }

    public class Payment
    {
    }
}
