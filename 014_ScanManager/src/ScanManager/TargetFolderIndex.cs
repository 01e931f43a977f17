namespace ScanManager
{
    /// <summary>
    /// Index of save destination folder
    /// </summary>
    public enum TargetFolderIndex
    {
        /// <summary>Documents folder</summary>
        Documents = 0,

        /// <summary>Pictures folder</summary>
        Pictures = 1,

        /// <summary>Custom folder</summary>
        Custom = 2,

        /// <summary>Desktop folder</summary>
        Desktop = 3
    }
}
