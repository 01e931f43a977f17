namespace ScanManager
{
    /// <summary>
    /// OCRフォント種別
    /// </summary>
    public enum OcrFontType
    {
        /// <summary>OCR-A</summary>
        OCRA = 0,
        /// <summary>OCR-B</summary>
        OCRB = 1
    }
}
