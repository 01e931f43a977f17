namespace DocumentCaptureCore
{
    /// <summary>
    /// スキャンジョブが終了した類型の定数
    /// </summary>
    public enum ScanOperationPanelEventType
    {
        /// <summary>スキャン操作パネルが操作を待っている状態のイベント</summary>
        WaitOperationEvent = 0,
        /// <summary>スキャン操作パネルがスキャン中であるイベント</summary>
        ScanningEvent = 1,
    }
}
