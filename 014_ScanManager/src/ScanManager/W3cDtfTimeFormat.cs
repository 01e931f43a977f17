namespace ScanManager
{
    /// <summary>
    /// W3CDTFの書式を定義
    /// </summary>
    public enum W3cDtfTimeFormat
    {
        /// <summary>
        /// 西暦年のみ(YYYY)
        /// </summary>
        YearOnly,

        /// <summary>
        /// 西暦年月まで(YYYY-MM)
        /// </summary>
        YYYYMM,

        /// <summary>
        /// 西暦年月日まで(YYYY-MM-DD)
        /// </summary>
        YYYYMMDD,

        /// <summary>
        /// 西暦年月日時分まで(YYYY-MM-DDThh:mmTZD)
        /// </summary>
        YYYYMMDDhhmm,

        /// <summary>
        /// 西暦年月日時分秒まで(YYYY-MM-DDThh:mm:ssTZD)
        /// </summary>
        YYYYMMDDhhmmss,

        /// <summary>
        /// 西暦年月日時分秒少数(YYYY-MM-DDThh:mm:ss.sTZD)
        /// </summary>
        YYYYMMDDhhmmss_s
    }
}
