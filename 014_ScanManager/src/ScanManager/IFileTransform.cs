/*
 * Contract for an operation that processes a file and returns a path string.
 */
namespace ScanManager
{
    // ファイルを加工する処理を表す
    //
    // FileTransformFilterから呼び出される
    public interface IFileTransform
    {
        string DoCommand(string filePath, ImageEnhancedInfo info);
    }
}
