namespace DocumentCaptureCore
{
    // EIP51連携によるPush Scan時、dca.exeとの間でやり取りを行う際の要求タイプ
    //
    // dca.exe      dcacore.exe
    //    |               |
    //    |<--------------+
    //    + Continue      | ← NewScan
    //    +-------------->| 
    //    + Continue or Complete or Cancel
    //    +-------------->|
    //    + Continue or Complete or Cancel
    //    +-------------->|
    //    :               :
    //    |<--------------+
    //    |               | ← EndScan
    //    |<--------------+ ← KeepAlive
    public enum PushScanRequestType
    {
        /// <summary>新規スキャン</summary>
        NewScan = 0,

        /// <summary>継続(同一ドキュメントにスキャンした内容を追加する)</summary>
        Continue = 1,

        /// <summary>終了(常に物理終了する)</summary>
        Complete = 2,

        /// <summary>キャンセル(継続、終了待ち状態の通知や物理終了を待つキャンセル(ESCパネルのキャンセル等)がある)</summary>
        Cancel = 3,

        /// <summary>生存通知</summary>
        KeepAlive = 4,

        /// <summary>終了通知</summary>
        EndScan = 5,
    }
}
