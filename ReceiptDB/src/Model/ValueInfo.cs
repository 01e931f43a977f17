namespace ReceiptDB.Model
{
    /// <summary>
    /// An entry of a master list (vendors, categories, payment methods and accounts, sales
    /// taxes). Hidden entries stay in the list but are not offered; preset entries come with the
    /// database and cannot be hidden.
    /// </summary>
    public abstract class ValueInfo
    {
        public long Id { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// The text lists show.
        /// </summary>
        [LiteDB.BsonIgnore]
        public string Name => Value;
        public bool IsVisible { get; set; } = true;
        public bool IsPreset { get; set; }

        /// <summary>
        /// The text the searchable combo boxes of the edit view match what is typed against.
        /// </summary>
        public override string ToString() => Value;
    }

    public class VendorInfo : ValueInfo
    {
    }

    /// <summary>
    /// A category has ParentId 0; a sub-category has its category's Id.
    /// </summary>
    public class CategoryInfo : ValueInfo
    {
        public long ParentId { get; set; }
    }

    public class PaymentMethodInfo : ValueInfo
    {
    }

    public class PaymentAccountInfo : ValueInfo
    {
    }

    /// <summary>
    /// Rate is in percent.
    /// </summary>
    public class SalesTaxInfo : ValueInfo
    {
        public double Rate { get; set; }
    }

    public class CurrencyInfo : ValueInfo
    {
    }

    public class CardTypeInfo : ValueInfo
    {
    }

    public class CardNumberInfo : ValueInfo
    {
    }
}
