namespace ScanManager
{
    /// <summary>
    /// モードの番号
    /// </summary>
	public enum OcrMode
	{
        /// <summary>OCR-AorOCR-B    0</summary>
		OcrAb,
        /// <summary>多言語       1</summary>
		MultiLang
	}
}
