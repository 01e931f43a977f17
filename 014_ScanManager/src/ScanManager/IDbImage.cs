/*
 * Read-only view of an image's frames, size, resolutions, pixel format and bitmap, released
 * through Dispose.
 */
using System;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace ScanManager
{
    interface IDbImage : IDisposable
    {
        int FrameCount { get; }
        int SelectActiveFrame(int index);

        DcSize  Size                { get; }
        float   HorizontalResolution{ get; }
        float   VerticalResolution  { get; }
        DcPixelFormats PixelFormat  { get; }
        IBitmapImage   Image        { get; }
    }
}
