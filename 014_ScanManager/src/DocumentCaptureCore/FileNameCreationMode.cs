namespace DocumentCaptureCore
{
    /// <summary>
    /// Determines how to creates a file.
    /// </summary>
    public enum FileNameCreationMode
    {
        /// <summary>
        /// do not save file.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// creates the file name using a counter.
        /// </summary>
        Counter = 1,

        /// <summary>
        /// creates the file which has the same name as basic file name.
        /// </summary>
        Overwrite = 2,
        
        /// <summary>
        /// does not create the file, skip next process.
        /// </summary>
        DontSave = 3,

        /// <summary>
        /// asks through FileNameRequired when the file exists.
        /// </summary>
        Confirm = 4,

        /// <summary>
        /// same as Counter.
        /// </summary>
        Numbering = Counter,

        /// <summary>
        /// same as Counter.
        /// </summary>
        Rename = Counter,

        /// <summary>
        /// same as DontSave.
        /// </summary>
        Cancel = DontSave,
    }
}

namespace ScanManager
{
    /// <summary>
    /// Method of file naming
    /// </summary>
    /// <returns>File naming</returns>
    public delegate DocumentCaptureCore.FileNameCreationMode FileNameRequiredDelegate();
}
