namespace ScanManager
{
    /// <summary>
    /// 白紙検出レベル
    /// </summary>
	public enum BlankPageDetectionLevel
	{
		/// <summary>対応しない</summary>
		Off,

		/// <summary>低</summary>
		Low,

		/// <summary>中</summary>
		Middle,

		/// <summary>高</summary>
		High
	}
}
