namespace ReceiptDB.Model
{
    /// <summary>
    /// Where the OCR read a field: the page (1-based, as the preview numbers its pages) and the
    /// area in pixels of that page image. A receipt field without one holds null.
    /// </summary>
    public class DBRect
    {
        public int Page { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
