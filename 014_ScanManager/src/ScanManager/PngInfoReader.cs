/*
 * Reads a PNG file's width, height, pixel format and resolution by walking its chunks, without
 * decoding image data. Read checks the eight-byte signature and requires the header chunk to come
 * first. It then skips chunks until Is_pHYsChunk matches, and succeeds only if ReadpHYsChunk
 * accepts that chunk. A file with no such chunk returns false, even though size and format were
 * already set. GetImage packages the properties; resolutions default to 96. Multi-byte values are
 * read big-endian, and any exception makes Read return false.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Security.Permissions;

namespace ScanManager
{
    class PngInfoReader
    {
        public PngInfoReader()
        {
            HorizontalResolution = VerticalResolution = 96;
        }

        public IDbImage GetImage()
        {
            return new InfoReaderUtil.ImageInfo(new DcSize(Width, Height), HorizontalResolution, VerticalResolution, PixelFormat);
        }

        public bool Read(string fileName)
        {
            try
            {
                byte[] chunk_name = new byte[4];
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (!ValidateHeader(fs))
                    {
                        return false;
                    }

                    if (!ReadIHDRChunk(fs))
                    {
                        return false;
                    }

                    do
                    {
                        // Each chunk starts with a four-byte length. A zero length ends the walk
                        // with failure.
                        long chunk_size = (long)ReadULong(fs);
                        if (chunk_size <= 0)
                        {
                            return false;
                        }

                        fs.Read(chunk_name, 0, 4);
                        if (Is_pHYsChunk(chunk_name))
                        {
                            return ReadpHYsChunk(fs, chunk_size);
                        }

                        // The chunk name has already been read. This skips the data and the
                        // four-byte CRC, leaving the stream at the next chunk's length.
                        fs.Seek(chunk_size + 4, SeekOrigin.Current);
                    } while (fs.Position < (fs.Length - 1));

                    return false;
                }
            }
            catch
            {
            }

            return false;
        }

        private static bool IsPngFile(string fileName)
        {
            return (String.Compare(Path.GetExtension(fileName), ".PNG", StringComparison.OrdinalIgnoreCase) == 0);
        }

        private bool ReadpHYsChunk(FileStream fs, long chunkSize)
        {
            // The data must be exactly nine bytes: two four-byte values and a one-byte unit. Any
            // other size fails.
            if (chunkSize != 9)
            {
                return false;
            }

            // The values are per metre. Dividing by 100 gives per centimetre, and multiplying by
            // 2.54 gives per inch: 11811 becomes 118.11, then 299.9994, which rounds to 300.
            HorizontalResolution = (int)Math.Round(ReadULong(fs) / 100.0 * 2.54);
            VerticalResolution = (int)Math.Round(ReadULong(fs) / 100.0 * 2.54);
            // A unit byte of 0 makes Read return false.
            if (fs.ReadByte() == 0)
            {
                return false;
            }

            return true;
        }

        private bool ReadIHDRChunk(FileStream fs)
        {
            long chunk_size;
            long start_pos = 0;
            start_pos = fs.Position;
            chunk_size = (long)ReadULong(fs);
            // The four bytes after the length must equal this chunk type constant; otherwise the
            // file is rejected.
            if (ReadULong(fs) != 0x49484452)
            {
                return false;
            }

            Width = (int)ReadULong(fs);
            Height = (int)ReadULong(fs);

            int bit_depth = fs.ReadByte();
            int color_type = fs.ReadByte();
            if (!ReadPixelFormat(bit_depth, color_type))
            {
                return false;
            }

            // Rewinds to the chunk start, then skips the 8 bytes of length and type, the data, and
            // the 4-byte CRC. A 13-byte header chunk ends 25 bytes past its start.
            fs.Seek(start_pos, SeekOrigin.Begin);
            fs.Seek(8 + chunk_size + 4, SeekOrigin.Current);
            return true;
        }

        static bool Is_pHYsChunk(byte[] chunkName)
        {
            return chunkName[0] == 0x70 && chunkName[1] == 0x48 && chunkName[2] == 0x59 && chunkName[3] == 0x73;
        }

        private bool ReadPixelFormat(int bitDepth, int colorType)
        {
            // Only the pairs listed here are accepted. For example, color type 2 at depth 8 maps
            // to BPP_24 and type 6 at depth 8 to BPP_32ARGB. Anything else, such as a 16-bit depth
            // or color type 4, returns false and fails Read.
            if (colorType == 0)
            {
                if (bitDepth == 8)
                {
                    PixelFormat = DcPixelFormats.BPP_8;
                    return true;
                }
                else if (bitDepth == 1)
                {
                    PixelFormat = DcPixelFormats.BPP_1;
                    return true;
                }
            }
            else if (colorType == 2)
            {
                if (bitDepth == 1)
                {
                    PixelFormat = DcPixelFormats.BPP_1;
                    return true;
                }
                else if (bitDepth == 8)
                {
                    PixelFormat = DcPixelFormats.BPP_24;
                    return true;
                }
            }
            else if (colorType == 3)
            {
                if (bitDepth == 1)
                {
                    PixelFormat = DcPixelFormats.BPP_1;
                    return true;
                }
                else if (bitDepth == 8)
                {
                    PixelFormat = DcPixelFormats.BPP_8;
                    return true;
                }
            }
            else if (colorType == 6)
            {
                if (bitDepth == 8)
                {
                    PixelFormat = DcPixelFormats.BPP_32ARGB;
                    return true;
                }
            }

            return false;
        }

        private static bool ValidateHeader(FileStream fs)
        {
            byte[] buf = new byte[8];
            // The first eight bytes must equal the fixed signature. A file shorter than that
            // leaves zeros in buf, so the check fails.
            fs.Read(buf, 0, 8);
            if (buf[0] == 0X89 && buf[1] == 0x50 && buf[2] == 0x4E && buf[3] == 0x47 &&
                buf[4] == 0x0D && buf[5] == 0x0A && buf[6] == 0x1A && buf[7] == 0x0A)
            {
                return true;
            }

            return false;
        }

        public DcPixelFormats PixelFormat { get; set; }
        public int VerticalResolution { get; set; }
        public int HorizontalResolution { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        private ushort ReadUShort(FileStream fs)
        {
            return (ushort)((fs.ReadByte() << 8) | fs.ReadByte());
        }

        private ulong ReadULong(FileStream fs)
        {
            // Combines four bytes with the first byte as the most significant.
            return (ulong)((fs.ReadByte() << 24) | (fs.ReadByte() << 16) | (fs.ReadByte() << 8) | fs.ReadByte());
        }
    }
}
