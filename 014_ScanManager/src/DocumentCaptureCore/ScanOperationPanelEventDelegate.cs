namespace DocumentCaptureCore
{
    /// <summary>
    /// スキャンオペレーションパネルのイベントのデリゲード型
    /// </summary>
    /// <param name="sender">このイベントを発生させたIScanOperationPanelの実装クラスのインスタンス</param>
    /// <param name="e">このイベントデータを格納しているScanOperationPanelEventArgsのインスタンス</param>
    public delegate void ScanOperationPanelEventDelegate(
        object sender,
        ScanOperationPanelEventArgs e);
}
