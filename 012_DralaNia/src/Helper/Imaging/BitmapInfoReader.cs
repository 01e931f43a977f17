/*
 * Reads the fixed headers at the start of a BMP file to report its pixel size and resolution
 * through IImageInfo. Read opens the file and decodes the 14-byte file header field by field. It
 * rejects the file unless the type field equals the bitmap signature, and otherwise decodes the
 * info header that follows and keeps it in infoHeader. Width, Height and the resolution properties
 * all read that stored header. Until a Read succeeds, Width and Height are 0 and both resolutions
 * report 96.
 */
using Mivolix.OCR.Accounting;
using System;
using System.IO;
using System.Runtime.InteropServices;
namespace DralaNia.Helper.Imaging
{
    class BitmapInfoReader : IImageInfoReader, IImageInfo
    {
        /// <summary>
        /// Pack = 1 keeps the fields back to back, giving the 14-byte on-disk layout (2+4+2+2+4)
        /// instead of a padded one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BITMAPFILEHEADER
        {
            public ushort bfType;
            public uint bfSize;
            public ushort bfReserved1;
            public ushort bfReserved2;
            public uint bfOffBits;
        }

        public struct BITMAPINFOHEADER
        {
            /// <summary>
            /// Sets biSize to the marshalled size of this struct, 40 bytes for these eleven fields;
            /// ReadInfoHeader fills biSize from the file instead.
            /// </summary>
            public void Init()
            {
                biSize = (uint)Marshal.SizeOf(this);
            }
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }
        /// <summary>
        /// Holds the last info header read successfully. It is left unchanged when the signature
        /// check fails or an exception stops Read before the assignment.
        /// </summary>
        private BITMAPINFOHEADER infoHeader;

        public int Width => infoHeader.biWidth;
        /// <summary>
        /// biHeight keeps its sign from the file; a negative value marks a top-down bitmap, and
        /// StillImageInfoReader reports its absolute value.
        /// </summary>
        public int Height => infoHeader.biHeight;
        public int XResolution
        {
            get
            {
                // A zero pixels-per-meter field is treated as unspecified and reported as 96.
                if (infoHeader.biXPelsPerMeter == 0)
                {
                    return 96; // default resolution
                }
                // Converts pixels per meter to dots per inch (1 inch = 0.0254 m) and rounds half
                // up: 3780 gives 3780 * 254 / 10000 = 96.012, plus 0.5, truncated to 96.
                return (int)(infoHeader.biXPelsPerMeter * 254d / 10000d + 0.5);
            }
        }
        public int YResolution
        {
            get
            {
                if (infoHeader.biYPelsPerMeter == 0)
                {
                    return 96; // default resolution
                }
                return (int)(infoHeader.biYPelsPerMeter * 254d / 10000d + 0.5);
            }
        }

        /// <summary>
        /// Returns true only when the signature matches and both headers were read. Any exception,
        /// such as a missing file or an access error, is swallowed and reported as false.
        /// </summary>
        public bool Read(string fileName)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // read file header
                    var fileHeader = ReadFileHeader(fs);
                    // The signature is checked before the info header is parsed, so a non-bitmap
                    // file leaves infoHeader untouched.
                    if (fileHeader.bfType != 0x4D42)
                    {
                        return false;
                    }
                    // read info header
                    infoHeader = ReadInfoHeader(fs);
                    return true;
                }
            }
            catch (Exception)
            {
                // do nothing.
            }
            return false;
        }
        /// <summary>
        /// Reads the eleven fields in declaration order straight after the 14-byte file header,
        /// each through one shared 4-byte buffer decoded by BitConverter in the host's byte order.
        /// </summary>
        private static BITMAPINFOHEADER ReadInfoHeader(FileStream fs)
        {
            var buf = new byte[4];
            BITMAPINFOHEADER ret = default(BITMAPINFOHEADER);

            fs.Read(buf, 0, 4);
            ret.biSize = BitConverter.ToUInt32(buf, 0);
            fs.Read(buf, 0, 4);
            ret.biWidth = BitConverter.ToInt32(buf, 0);
            fs.Read(buf, 0, 4);
            ret.biHeight = BitConverter.ToInt32(buf, 0);
            // Two-byte fields reuse the same buffer; ToUInt16 reads only its first two bytes, so
            // the stale upper bytes from the previous read are ignored.
            fs.Read(buf, 0, 2);
            ret.biPlanes = BitConverter.ToUInt16(buf, 0);
            fs.Read(buf, 0, 2);
            ret.biBitCount = BitConverter.ToUInt16(buf, 0);
            fs.Read(buf, 0, 4);
            ret.biCompression = BitConverter.ToUInt32(buf, 0);
            fs.Read(buf, 0, 4);
            ret.biSizeImage = BitConverter.ToUInt32(buf, 0);
            fs.Read(buf, 0, 4);
            ret.biXPelsPerMeter = BitConverter.ToInt32(buf, 0);
            fs.Read(buf, 0, 4);
            ret.biYPelsPerMeter = BitConverter.ToInt32(buf, 0);
            fs.Read(buf, 0, 4);
            ret.biClrUsed = BitConverter.ToUInt32(buf, 0);
            fs.Read(buf, 0, 4);
            ret.biClrImportant = BitConverter.ToUInt32(buf, 0);
            return ret;
        }
        /// <summary>
        /// Consumes exactly 14 bytes, leaving the stream at the start of the info header where
        /// ReadInfoHeader begins.
        /// </summary>
        private static BITMAPFILEHEADER ReadFileHeader(FileStream fs)
        {
            var buf = new byte[4];
            var ret = new BITMAPFILEHEADER();
            // 2 bytes
            fs.Read(buf, 0, 2);
            ret.bfType = BitConverter.ToUInt16(buf, 0);
            // 4 bytes
            fs.Read(buf, 0, 4);
            ret.bfSize = BitConverter.ToUInt32(buf, 0);
            // 2 bytes
            fs.Read(buf, 0, 2);
            ret.bfReserved1 = BitConverter.ToUInt16(buf, 0);
            // 2 bytes
            fs.Read(buf, 0, 2);
            ret.bfReserved2 = BitConverter.ToUInt16(buf, 0);
            // 4 bytes
            fs.Read(buf, 0, 4);
            ret.bfOffBits = BitConverter.ToUInt32(buf, 0);
            return ret;
        }
    }
}
