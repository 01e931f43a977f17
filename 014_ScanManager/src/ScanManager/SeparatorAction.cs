namespace ScanManager
{
    #region SeparatorAction Type

    /// <summary>
    /// Separator action
    /// </summary>
    public enum SeparatorAction
    {
        /// <summary>default operation</summary>
        Default = 0,

        /// <summary>Create folder</summary>
        CreateFolder = 1,

        /// <summary> not specified </summary>
        NotSpecified = -1
    }
#endregion
}
