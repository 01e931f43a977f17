namespace ScanManager
{
    // 個体認識閾値
    public enum FormRecognitionThreashold
    {
        /// <summary>低</summary>
        Low = 0,
        /// <summary>中</summary>
        Middle = 1,
        /// <summary>高</summary>
        High = 2,
	}
}
