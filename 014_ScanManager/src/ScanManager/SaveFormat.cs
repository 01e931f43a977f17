namespace ScanManager
{
    /// <summary>
    /// Save file type
    /// </summary>
    public enum SaveFormat
    {
        /// <summary>JPEG</summary>
        JPEG = 0,
        /// <summary>PDF</summary>
        PDF = 2,
        
        /// <summary>BMP</summary>
        BMP = 1,
        /// <summary>TIFF</summary>
        TIFF = 3,
        /// <summary>Multi TIFF</summary>
        MultiTiff = 4,
        /// <summary>PNG</summary>
        PNG = 6,
        /// <summary>DOCX</summary>
        DOCX = 10,
        /// <summary>XLSX</summary>
        XLSX = 11,
        /// <summary>PPTX</summary>
        PPTX = 12,
        /// <summary>ESCPDF(SPDF)</summary>
        SPDF =13
    }
}
