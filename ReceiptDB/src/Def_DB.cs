namespace ReceiptDB
{
    /// <summary>
    /// Names shared between the database and the code that hands receipts on.
    /// </summary>
    public static class Def_DB
    {
        /// <summary>
        /// Keys of the properties set on each page of an image database (014's ImageDatabase)
        /// made from receipts.
        /// </summary>
        public static class ImageData_Item
        {
            /// <summary>
            /// The ReceiptInfo a page belongs to (ReceiptSaveController sets it as "Receipt").
            /// </summary>
            public const string Receipt = "Receipt";
        }
    }
}
