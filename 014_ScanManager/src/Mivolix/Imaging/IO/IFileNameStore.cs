using Mivolix.Imaging;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// 保存したファイル名を管理するストアのインターフェースです。
    /// </summary>
    public interface IFileNameStore
    {
        /// <summary>
        /// ファイルエンコーダの画像ファイルの登録
        /// </summary>
        void AddFileName(string fileName);
    }
}
