namespace ScanManager
{
	/// <summary>
	/// Date format
	/// </summary>
	public enum DateFormat
	{
        /// <summary>
        /// do not use
        /// </summary>
        None,

		/// <summary>
		/// date in YYYYMMDD
		/// </summary>
		YYYYMMDD,

		/// <summary>
		/// date in MMDDYYYY
		/// </summary>
		MMDDYYYY,

		/// <summary>
		/// date in DDMMYYYY
		/// </summary>
		DDMMYYYY,

		/// <summary>
		/// date in YYYY-MM-DD
		/// </summary>
		YYYY_MM_DD,

		/// <summary>
		/// date in MM-DD-YYYY
		/// </summary>
		MM_DD_YYYY,

		/// <summary>
		/// date in DD-MM-YYYY
		/// </summary>
		DD_MM_YYYY,
	}
}
