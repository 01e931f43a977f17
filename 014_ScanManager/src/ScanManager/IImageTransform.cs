/*
 * Contract for one image processing step applied to a bitmap.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace ScanManager
{
    // 画像を加工する処理を表す
    // 
    // ImageTransformFilterから呼び出される
    public interface IImageTransform
    {
        IBitmapImage DoCommand(IBitmapImage img); // 戻り値は、新しい画像か入力をそのまま返し、nullは返さない
    }
}
