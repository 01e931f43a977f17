/*
 * Reads a JPEG file's size, component count and resolution by walking its marker segments, without
 * decoding any pixels. Call Read first: it fills the properties, and GetImage only packages them.
 * Before Read succeeds, both resolutions are 96 and the size is zero. The walk succeeds only once
 * a marker accepted by IsSOFMarker and an APP0 marker have both been seen. It fails at EOI, on a
 * segment length of 2 or less, at the end of the stream, or on any exception. ReadSOF and ReadApp0
 * seek back to where they started, so the main loop can still read that segment's length and skip
 * it.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Security.Permissions;

namespace ScanManager
{
    internal class JpegInfoReader
    {
        public DcPixelFormats PixelFormat { get; set; }

        const ushort APP0 = 0xFFE0;
        const ushort SOI = 0xFFD8;
        const ushort EOI = 0xFFD9;

        public int VerticalResolution { get; set; }
        public int HorizontalResolution { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }

        public JpegInfoReader()
        {
            HorizontalResolution = VerticalResolution = 96;
        }

        public bool Read(string fileName)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    ushort chunk_size = 0;
                    ushort marker = ReadUShort(fs);
                    bool sof_found = false;
                    bool app0_found = false;
                    if (marker != SOI)
                    {
                        return false;
                    }

                    do
                    {
                        // Each pass reads a two-byte big-endian marker. The stream is then
                        // positioned at that segment's length field.
                        marker = ReadUShort(fs);
                        if (IsSOFMarker(marker))
                        {
                            ReadSOF(fs);
                            sof_found = true;
                        }

                        if (marker == APP0)
                        {
                            ReadApp0(fs);
                            app0_found = true;
                        }

                        // Both flags may be set in different passes and in either order. A file
                        // that lacks an APP0 segment never reaches true.
                        if (sof_found & app0_found)
                        {
                            return true;
                        }
                        else if (marker == EOI)
                        {
                            return false;
                        }

                        // The length counts its own two bytes, so the skip is length - 2. A length
                        // of 2 or less would skip nothing or move backwards, so it ends the walk
                        // instead.
                        chunk_size = ReadUShort(fs);
                        if (chunk_size <= 2)
                        {
                            return false;
                        }

                        fs.Seek(chunk_size - 2, SeekOrigin.Current);
                    } while (fs.Position < (fs.Length - 1));

                    return false;
                }
            }
            catch
            {
            }

            // Exceptions are swallowed here and reported as false. This includes the
            // InvalidDataException thrown for a bad APP0 identifier or an unsupported component
            // count.
            return false;
        }

        static bool IsSOFMarker(ushort marker)
        {
            // Markers 0xFFC0 through 0xFFCF are accepted, except the three values excluded here.
            return (marker >= 0xFFC0 && marker <= 0xFFCF && marker != 0xFFC4 && marker != 0xFFC8 && marker != 0xFFCC);
        }

        private static bool IsJpegFile(string fileName)
        {
            bool isJPEG = false;
            // Path.GetExtension includes the dot. The comparisons ignore case, so ".JPG", ".jpeg",
            // ".Jfif" and ".jpe" all match.
            string extention = Path.GetExtension(fileName);
            isJPEG |= (String.Compare(extention, ".JPG", StringComparison.OrdinalIgnoreCase) == 0);
            isJPEG |= (String.Compare(extention, ".JPEG", StringComparison.OrdinalIgnoreCase) == 0);
            isJPEG |= (String.Compare(extention, ".JFIF", StringComparison.OrdinalIgnoreCase) == 0);
            isJPEG |= (String.Compare(extention, ".JPE", StringComparison.OrdinalIgnoreCase) == 0);
            return isJPEG;
        }

        public IDbImage GetImage()
        {
            return new InfoReaderUtil.ImageInfo(new DcSize(Width, Height), HorizontalResolution, VerticalResolution, PixelFormat);
        }

        private long ReadApp0(FileStream fs)
        {
            byte[] buf = new byte[16];
            long start_pos = fs.Position;
            ushort chunk_size = ReadUShort(fs);
            // Reads the five identifier bytes that follow the length and compares them with
            // IsJFIF. The version word after them is read only to advance the stream.
            fs.Read(buf, 0, 5);
            if (!IsJFIF(buf))
            {
                throw new InvalidDataException();
            }

            ushort version = ReadUShort(fs);
            ReadResolution(fs);
            fs.Seek(start_pos, SeekOrigin.Begin);
            return start_pos;
        }

        private void ReadResolution(FileStream fs)
        {
            int density_unit = fs.ReadByte();
            // Unit 1 stores the values as read. Unit 2 multiplies them by 2.54, so 118 becomes
            // 299.72 and rounds to 300. Any other unit leaves the previous values, 96 by default.
            if (density_unit == 0x01)
            {
                HorizontalResolution = ReadUShort(fs);
                VerticalResolution = ReadUShort(fs);
                return;
            }
            else if (density_unit == 0x02)
            {
                HorizontalResolution = (int)Math.Round((ReadUShort(fs) * 2.54));
                VerticalResolution = (int)Math.Round((ReadUShort(fs) * 2.54));
                return;
            }
        }

        static bool IsJFIF(byte[] buf)
        {
            bool isJFIF = false;
            if (buf[0] == 0x4a && buf[1] == 0x46 && buf[2] == 0x49 && buf[3] == 0x46 && buf[4] == 0x00)
            {
                isJFIF = true;
            }

            return isJFIF;
        }

        private long ReadSOF(FileStream fs)
        {
            long start_pos = fs.Position;
            // Skips the two-byte length and the single byte after it. Height then width follow,
            // each big-endian.
            fs.Seek(3, SeekOrigin.Current);
            Height = ReadUShort(fs);
            Width = ReadUShort(fs);

            int component = fs.ReadByte();
            // One component maps to BPP_8 and three to BPP_24. Any other count throws, which makes
            // Read return false.
            switch (component)
            {
                case 1:
                    PixelFormat = DcPixelFormats.BPP_8;
                    break;
                case 3:
                    PixelFormat = DcPixelFormats.BPP_24;
                    break;
                default:
                    throw new InvalidDataException();
            }

            fs.Seek(start_pos, SeekOrigin.Begin);
            return start_pos;
        }

        private ushort ReadUShort(FileStream fs)
        {
            // Combines two bytes with the first byte as the high byte.
            return (ushort)((fs.ReadByte() << 8) | fs.ReadByte());
        }
    }
}
