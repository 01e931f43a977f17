/*
 * Supplies the naming-scheme segment for a receipt's payment account. It is "_" plus the account,
 * or an empty string when the object is not a ReceiptInfo or the account is empty, so segments can
 * be appended one after another.
 */
using ReceiptDB.Model;
using System;

namespace DralaNia
{
    public class PaymentAccountSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("367D9005-36DC-49BB-B16B-13FD81888676");

        public PaymentAccountSchmeItem()
        { }

        public override Guid TypeId => typeId;

        public override object Clone()
        {
            return new PaymentAccountSchmeItem();
        }

        /// <summary>
        /// The parameterless ToString below returns an empty string too.
        /// </summary>
        public override string ToString(object obj)
        {
            if (obj is ReceiptInfo receiptInfo && !string.IsNullOrEmpty(receiptInfo.PaymentAccount))
            {
                return "_" + receiptInfo.PaymentAccount;
            }
            else
            {
                return string.Empty;
            }

        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
