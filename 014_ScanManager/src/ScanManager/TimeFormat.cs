namespace ScanManager
{
	/// <summary>
	/// Time format
	/// </summary>
	public enum TimeFormat
	{
        /// <summary>
        /// undefined
        /// </summary>
        None,

		/// <summary>
		/// time in HHMMSS
		/// </summary>
		HHMMSS,

		/// <summary>
		/// time in HH.MM.SS
		/// </summary>
		HHdotMMdotSS,

		/// <summary>
		/// Time in HH-MM-SS
		/// </summary>
		HH_MM_SS
	}
}
