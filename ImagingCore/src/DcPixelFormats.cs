namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// Pixel formats of a bitmap. The parts use several names for one format; those are aliases.
    /// </summary>
    public enum DcPixelFormats
    {
        Undefined = 0,
        BlackWhite = 1,
        Gray4 = 2,
        Gray8 = 3,
        Bgr24 = 4,
        Bgr32 = 5,
        Cmyk32 = 6,
        Indexed1 = 7,
        Indexed1BW = 8,
        Indexed8 = 9,
        Gray16 = 10,
        Bgra32 = 11,

        // 1 bit per pixel, black and white.
        Bpp1 = BlackWhite,
        BPP_1 = BlackWhite,
        BPP1_BW = BlackWhite,
        BW_1BPP = Indexed1BW,

        // 8 bits per pixel, gray.
        BPP_8 = Gray8,
        Bpp8Indexed = Gray8,

        // 24 bits per pixel, colour.
        Rgb24 = Bgr24,
        BPP_24 = Bgr24,
        Bpp24Rgb = Bgr24,
        BPP24_R8_G8_B8 = Bgr24,
        Normal24bpp = Bgr24,
        BGR_24BPP = Bgr24,

        // 32 bits per pixel with alpha.
        BPP_32ARGB = Bgra32,
    }

    /// <summary>
    /// How a bitmap is resampled when resized.
    /// </summary>
    public enum DcBitmapScalingMode
    {
        Linear,
    }

    /// <summary>
    /// File formats a bitmap can be saved in.
    /// </summary>
    public enum ImageFileType
    {
        PNG,
        JPEG,
        TIFF,
    }
}
