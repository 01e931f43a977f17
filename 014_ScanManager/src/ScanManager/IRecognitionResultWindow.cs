using System;
using Mivolix.DocumentCaptureCore.ImagingCore.Advanced;
using DocumentCaptureCore;

namespace ScanManager
{
	/// <summary>
	/// Image correction window's interface.
	/// </summary>
    public interface IRecognitionResultWindow
    {
		#region Methods
        /// <summary>
        /// Shows the image correction window, suspends execution until the window is closed.
        /// </summary>
        /// <param name="setting">Processing configuration to apply to the image</param>
        /// <param name="database">Object which gets the scanned image</param>
        /// <param name="filterType">The type of the way to apply the configuration processing</param>
        /// <returns>Indicates the Confirmation result</returns>
        ProcessResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, DcImageFilterType filterType);
        #endregion
    }
}
