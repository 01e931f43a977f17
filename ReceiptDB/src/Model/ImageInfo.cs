using LiteDB;

namespace ReceiptDB.Model
{
    /// <summary>
    /// One page image of a receipt. The files lie in the database's image folder; only their names
    /// are kept here.
    /// </summary>
    public class ImageInfo
    {
        /// <summary>
        /// New images are made with id and receiptId 0; AddReceipt gives them their ids.
        /// </summary>
        [BsonCtor]
        public ImageInfo(long id, long receiptId, string imageFile, string ocrTargetFile = null)
        {
            Id = id;
            ReceiptId = receiptId;
            ImageFile = imageFile;
            OCRTargetFile = ocrTargetFile;
        }

        public long Id { get; set; }
        public long ReceiptId { get; set; }
        /// <summary>
        /// Order of the page within its receipt, from 0.
        /// </summary>
        public int Page { get; set; }
        public string ImageFile { get; set; }
        /// <summary>
        /// The image the OCR reads, when it is not ImageFile itself; empty or null otherwise.
        /// </summary>
        public string OCRTargetFile { get; set; }
        public RotateType RotateType { get; set; } = RotateType.Rotate0;
    }
}
