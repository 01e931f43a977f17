/*
 * Encodes the active frame of an image as PNG, JPEG or TIFF. The path overload creates or
 * overwrites the file and passes its stream to the stream overload. That overload asks
 * CreateEncoder for an encoder matching the file type and options, adds one frame made from
 * image.Bitmap, and writes it to the stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// Saves the active frame of a bitmap as PNG, JPEG or TIFF. Options: "Quality" (JPEG, 1 to
    /// 100) and "Compression" (TIFF, such as "CompressionCCITT4", "CompressionLZW").
    /// </summary>
    public static class DcBitmapEncoder
    {
        private const string CompressionPrefix = "Compression";

        public static void Save(IBitmapImage image, string fileName, ImageFileType fileType, Dictionary<string, string> options)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Save(image, stream, fileType, options);
            }
        }

        public static void Save(IBitmapImage image, Stream stream, ImageFileType fileType, Dictionary<string, string> options)
        {
            // A null options dictionary counts as empty, so the encoder keeps its own defaults.
            BitmapEncoder encoder = CreateEncoder(fileType, options ?? new Dictionary<string, string>());
            encoder.Frames.Add(BitmapFrame.Create(image.Bitmap));
            encoder.Save(stream);
        }

        private static BitmapEncoder CreateEncoder(ImageFileType fileType, Dictionary<string, string> options)
        {
            string value;
            switch (fileType)
            {
                case ImageFileType.JPEG:
                    var jpeg = new JpegBitmapEncoder();
                    if (options.TryGetValue("Quality", out value))
                    {
                        // Parsed with the invariant culture, so "85" reads the same on every
                        // locale; text that is not an integer throws FormatException.
                        jpeg.QualityLevel = int.Parse(value, CultureInfo.InvariantCulture);
                    }
                    return jpeg;
                case ImageFileType.TIFF:
                    var tiff = new TiffBitmapEncoder();
                    if (options.TryGetValue("Compression", out value))
                    {
                        // The prefix is optional and its case is ignored. "CompressionCCITT4"
                        // becomes "CCITT4", while "lzw" stays "lzw". Enum.Parse also ignores case,
                        // so both resolve to TiffCompressOption members. An unknown name throws
                        // ArgumentException.
                        if (value.StartsWith(CompressionPrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            value = value.Substring(CompressionPrefix.Length);
                        }
                        tiff.Compression = (TiffCompressOption)Enum.Parse(typeof(TiffCompressOption), value, true);
                    }
                    return tiff;
                // PNG, and any value other than JPEG or TIFF, gets a PNG encoder with no options
                // read.
                default:
                    return new PngBitmapEncoder();
            }
        }
    }
}
