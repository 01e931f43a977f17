namespace DocumentCaptureCore
{
    // 終了した操作の結果
    //
    // ScanBase.ScanResultEventを参照
    public enum ScanResult
    {
        /// <summary>正常終了</summary>
        Success = 0,
        /// <summary>ユーザが操作をキャンセルした</summary>
        Cancelled = 1,
        /// <summary>スキャンジョブの結果が失敗</summary>
        Failure = -1,
        /// <summary>スキャン可能な状態でない(別ドキュメントをスキャン中)</summary>
        Busy = -2,
        /// <summary>Communication with the scanner failed.</summary>
        Communication = -3,
        /// <summary>The scan ended with an unexpected error.</summary>
        Exception = -4,
        /// <summary> Device is not online.</summary>
        DeviceNotOnline = -5,
    }
}
