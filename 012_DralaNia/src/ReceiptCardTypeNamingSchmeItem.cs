/*
 * Supplies the naming-scheme segment for a receipt's card type. It is "_" plus the card type, or
 * an empty string when the object is not a ReceiptInfo or has no card type. The item holds no
 * state, so Clone returns a new instance.
 */
using ReceiptDB.Model;
using System;

namespace DralaNia
{
    public class ReceiptCardTypeNamingSchmeItem : ReceiptPropertySchmeItem
    {
        static readonly Guid typeId = new Guid("FF226626-68FF-40BA-BF29-2D9D1F0A1F85");

        public ReceiptCardTypeNamingSchmeItem()
        { }

        public override Guid TypeId => typeId;

        public override object Clone()
        {
            return new ReceiptCardTypeNamingSchmeItem();
        }

        public override string ToString(object obj)
        {
            if (obj is ReceiptInfo receiptInfo && !string.IsNullOrEmpty(receiptInfo.CardType))
            {
                return "_" + receiptInfo.CardType;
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
