/*
 * Translates between the DcPixelFormats values and WPF PixelFormat, and supplies palettes for
 * indexed formats. FromWpf never throws and gives Undefined for a format it does not list. ToWpf
 * throws for any value it has no counterpart for. Some pairs do not round-trip: Rgb24 comes back
 * as Bgr24, and Indexed1BW comes back as Indexed1. DcBitmap combines ToWpf with GetPalette to
 * build its format conversions.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore.Advanced
{
    /// <summary>
    /// Maps DcPixelFormats to the WPF pixel formats and back.
    /// </summary>
    internal static class PixelFormatMap
    {
        /// <summary>
        /// Formats not listed here give Undefined instead of throwing.
        /// </summary>
        public static DcPixelFormats FromWpf(PixelFormat format)
        {
            if (format == PixelFormats.BlackWhite) return DcPixelFormats.BlackWhite;
            if (format == PixelFormats.Gray4) return DcPixelFormats.Gray4;
            if (format == PixelFormats.Gray8) return DcPixelFormats.Gray8;
            if (format == PixelFormats.Gray16) return DcPixelFormats.Gray16;
            // Both byte orders map to Bgr24, so ToWpf returns Bgr24 for an image that was Rgb24.
            if (format == PixelFormats.Bgr24 || format == PixelFormats.Rgb24) return DcPixelFormats.Bgr24;
            if (format == PixelFormats.Bgr32) return DcPixelFormats.Bgr32;
            if (format == PixelFormats.Bgra32) return DcPixelFormats.Bgra32;
            if (format == PixelFormats.Cmyk32) return DcPixelFormats.Cmyk32;
            // FromWpf never yields Indexed1BW, since both 1-bit indexed kinds share WPF's
            // Indexed1.
            if (format == PixelFormats.Indexed1) return DcPixelFormats.Indexed1;
            if (format == PixelFormats.Indexed8) return DcPixelFormats.Indexed8;
            return DcPixelFormats.Undefined;
        }

        /// <summary>
        /// Undefined and any other unlisted value throw NotSupportedException, with the value's
        /// name as the message.
        /// </summary>
        public static PixelFormat ToWpf(DcPixelFormats format)
        {
            switch (format)
            {
                case DcPixelFormats.BlackWhite: return PixelFormats.BlackWhite;
                case DcPixelFormats.Gray4: return PixelFormats.Gray4;
                case DcPixelFormats.Gray8: return PixelFormats.Gray8;
                case DcPixelFormats.Gray16: return PixelFormats.Gray16;
                case DcPixelFormats.Bgr24: return PixelFormats.Bgr24;
                case DcPixelFormats.Bgr32: return PixelFormats.Bgr32;
                case DcPixelFormats.Bgra32: return PixelFormats.Bgra32;
                case DcPixelFormats.Cmyk32: return PixelFormats.Cmyk32;
                case DcPixelFormats.Indexed1: return PixelFormats.Indexed1;
                // Same WPF format as Indexed1; GetPalette gives both the black-and-white palette.
                case DcPixelFormats.Indexed1BW: return PixelFormats.Indexed1;
                case DcPixelFormats.Indexed8: return PixelFormats.Indexed8;
                default: throw new NotSupportedException(format.ToString());
            }
        }

        /// <summary>
        /// Indexed formats need a palette to be created or converted to.
        /// </summary>
        public static BitmapPalette GetPalette(DcPixelFormats format)
        {
            switch (format)
            {
                case DcPixelFormats.Indexed1:
                case DcPixelFormats.Indexed1BW:
                    return BitmapPalettes.BlackAndWhite;
                case DcPixelFormats.Indexed8:
                    // Indexed8 is treated as 256 gray levels.
                    return BitmapPalettes.Gray256;
                default:
                    // Null is returned for formats that are not indexed, where
                    // FormatConvertedBitmap takes no palette.
                    return null;
            }
        }
    }
}
