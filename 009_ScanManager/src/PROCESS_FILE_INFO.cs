namespace ScanManager
{
    /// <summary>
    /// One image the ImageProcessProvider tool left: the processed file and, when the tool kept
    /// one, the original beside it ("_o"), with the model that scanned it.
    /// </summary>
    public struct PROCESS_FILE_INFO
    {
        public int ModelID;
        public string ProcessedImage;
        public string OriginalImage;
    }
}
