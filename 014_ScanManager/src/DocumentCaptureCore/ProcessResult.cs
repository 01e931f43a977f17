namespace DocumentCaptureCore
{
    /// <summary>
    /// Result of a confirmation.
    /// </summary>
    public enum ProcessResult
    {
        /// <summary>OK</summary>
        OK = 0,
        /// <summary>Cancel</summary>
        Cancel = 1,
        /// <summary>Abort</summary>
        Abort = 2,
        /// <summary>Yes</summary>
        Yes = 3,
        /// <summary>No</summary>
        No = 4,
    }
}
