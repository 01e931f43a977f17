/*
 * Delegate that builds a recognition result window for a given image filter setting.
 */
using System;

namespace ScanManager
{
	#region CreateFilterRecognitionResultWindowDelegate Delegate

    public delegate IRecognitionResultWindow CreateFilterRecognitionResultWindowDelegate(IImageFilterSetting setting);

    #endregion
}
