namespace DocumentCaptureCore
{
    // テキストリーダー認識モード
    public enum RecognitionMode
    {
        /// <summary>OCR</summary>
        OCR = 0,

        /// <summary>Barcode</summary>
        Barcode = 1,
    }
}
