namespace ScanManager
{
	/// <summary>
	/// Event type
	/// </summary>
	public enum ScannerEventType
	{
        /// <summary>Hardware Fixed Button</summary>
		HW_FixedButton = 0,

        /// <summary>Job Registration</summary>
		Job_Registration = 1,

        /// <summary>MFP Fixed Event</summary>
		MFP_FixedEvent = 2,

        /// <summary>Folder Monitor</summary>
		FolderMonitor = 3
	}
}
