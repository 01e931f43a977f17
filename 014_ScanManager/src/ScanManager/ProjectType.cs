using System;

namespace ScanManager
{
    /// <summary>
    /// Scan and/or runs action?
    /// </summary>
    public enum ProjectType
    {
        /// <summary>
        /// Scan Only
        /// </summary>
        ScanOnly   =1,

        /// <summary>
        /// Action Only
        /// </summary>
        ActionOnly =2,

        /// <summary>
        /// Scan and Action
        /// </summary>
        ScanAndAction = 3,
    }
}
