using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;

namespace ScanManager 
{
	/// <summary>
	/// 画像処理フィルタの種類
	/// </summary>
    public enum DcImageFilterType 
    {
    	/// <summary>ファイル名</summary>
        FileName,
        /// <summary>画像を保存するフォルダの階層の深さが0</summary>
        FolderDepth0,
        /// <summary>画像を保存するフォルダの階層の深さが1</summary>
        FolderDepth1
    }
}
