namespace ScanManager
{
    /// <summary>
    /// File number
    /// </summary>
    public enum FileNameNumber
    {
        /// <summary>No number(overwrite)</summary>
        None = 0,

        /// <summary>3 digits</summary>
        ThreeNumber = 1,

        /// <summary>4 digits</summary>
        FourNumber = 2
    }
}
