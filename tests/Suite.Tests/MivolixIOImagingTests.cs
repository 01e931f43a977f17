/*
 * Tests the low-level imaging helpers on bytes built by hand. Jpeg makes a bare JPEG header, and
 * ImagePdf makes a two-page image PDF that PDFDecoder must split into pages, image streams, pixel
 * formats and resolutions. TiffFileImpl's single-strip TIFF is then checked entry by entry.
 * JpegInfoReader is tested on header parsing and on refusing other data. The TokenUtility scanning
 * helpers are tested on nested PDF dictionaries, arrays and values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentCapture;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.IO.Imaging;
using Mivolix.IO.Imaging.PdfDecodeUtil;
using Xunit;

namespace Suite.Tests
{
    public class MivolixIOImagingTests
    {
        // SOI, JFIF APP0 (units, x and y density), SOF0 (height, width, components), EOI.
        static byte[] Jpeg(int units, int density, int height, int width, int components)
        {
            // Densities, heights and widths go in as big-endian 16-bit values, high byte by
            // shifting and low byte by the cast; 300 becomes 0x01, 0x2C. Each component gets an
            // id, sampling 0x11 and table 0. There is no scan data, so only header readers can use
            // the result.
            var b = new List<byte> { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, (byte)units,
                (byte)(density >> 8), (byte)density, (byte)(density >> 8), (byte)density, 0, 0,
                0xFF, 0xC0, 0, (byte)(8 + 3 * components), 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, (byte)components };
            for (int i = 0; i < components; i++)
            {
                b.AddRange(new byte[] { (byte)(i + 1), 0x11, 0 });
            }
            b.AddRange(new byte[] { 0xFF, 0xD9 });
            return b.ToArray();
        }

        /// <summary>
        /// Each char becomes one byte, its code taken modulo 256, so only characters up to 0xFF
        /// keep their value.
        /// </summary>
        static byte[] Latin1(string s)
        {
            return s.Select(c => (byte)c).ToArray();
        }

        // An image PDF as a scanning encoder writes it: a JPEG page and a CCITT G4 page whose
        // Length is a reference to a later object, and whose data holds text that looks like an object.
        static byte[] ImagePdf(byte[] jpeg, byte[] g4)
        {
            var pdf = new List<byte>(Latin1("%PDF-1.4\n%\xE2\xE3\xCF\xD3\n"));
            pdf.AddRange(Latin1("1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n"));
            pdf.AddRange(Latin1("2 0 obj\n<< /Type /Pages /Kids [3 0 R 6 0 R] /Count 2 /MediaBox [0 0 612 792] >>\nendobj\n"));
            pdf.AddRange(Latin1("3 0 obj\n<< /Type /Page /Parent 2 0 R /Resources << /ProcSet [/PDF /ImageC] /XObject << /Im0 4 0 R >> >> /Contents 5 0 R >>\nendobj\n"));
            // This stream has a direct Length, CRLF after "stream" and CRLF before "endstream";
            // the decoder has to honour Length to get the JPEG bytes exactly.
            pdf.AddRange(Latin1("4 0 obj\n<</Type/XObject/Subtype/Image/Width 850/Height 1100/ColorSpace/DeviceRGB/BitsPerComponent 8/Filter/DCTDecode/Length " + jpeg.Length + ">>\nstream\r\n"));
            pdf.AddRange(jpeg);
            pdf.AddRange(Latin1("\r\nendstream\nendobj\n"));
            string content = "q 612 0 0 792 0 0 cm /Im0 Do Q";
            // Both pages point at this one content stream.
            pdf.AddRange(Latin1("5 0 obj\n<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream\nendobj\n"));
            // The second page has its own A4 MediaBox and indirect Resources; the first inherits
            // the 612 by 792 MediaBox from the Pages node.
            pdf.AddRange(Latin1("6 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] /Resources 7 0 R /Contents 5 0 R >>\nendobj\n"));
            pdf.AddRange(Latin1("7 0 obj\n<< /XObject << /Im1 8 0 R >> >>\nendobj\n"));
            // The Length here is an indirect reference to object 9, written only after the stream.
            pdf.AddRange(Latin1("8 0 obj\n<< /Type /XObject /Subtype /Image /Width 2480 /Height 3508 /BitsPerComponent 1 /ColorSpace /DeviceGray /Filter [/CCITTFaxDecode] /DecodeParms [<< /K -1 /Columns 2480 /Rows 3508 >>] /Length 9 0 R >>\nstream\n"));
            pdf.AddRange(g4);
            pdf.AddRange(Latin1("\nendstream\nendobj\n"));
            // No cross-reference table is written, so the decoder has to find the objects by
            // scanning the file.
            pdf.AddRange(Latin1("9 0 obj\n" + g4.Length + "\nendobj\ntrailer\n<< /Root 1 0 R /Size 10 >>\n%%EOF\n"));
            return pdf.ToArray();
        }

        [Fact]
        public void PDFDecoderFindsThePagesAndTheirImageStreams()
        {
            byte[] jpeg = Jpeg(1, 96, 1100, 850, 1);
            // The data holds text shaped like "3 0 obj" so that a decoder matching objects inside
            // stream data would go wrong.
            byte[] g4 = Latin1("\x26\xA0\n3 0 obj << /Type /Page >> endobj\n\x00\x10\x01");
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, ImagePdf(jpeg, g4));
                var decoder = new PDFDecoder();
                decoder.ReadFile(file);

                Assert.Equal(2, decoder.PageCount);

                IPdfPage page = decoder.GetImage(0);
                Assert.Equal(ContentCompression.Jpeg, page.Compression);
                Assert.Equal(jpeg, page.ContentData);
                // The format comes from the JPEG header (one component), the resolution from the
                // page size the image fills: 850 pixels over 8.5 inches.
                Assert.Equal(DcPixelFormats.Gray8, page.PixelFormat);
                Assert.Equal(850, page.PixelWidth);
                Assert.Equal(1100, page.PixelHeight);
                // The first page is 612 points, 8.5 inches, wide: 850 pixels / 8.5 = 100 dpi; 1100
                // pixels over 792 points (11 inches) also gives 100.
                Assert.Equal(100f, page.HorizontalResolution);
                Assert.Equal(100f, page.VerticalResolution);

                page = decoder.GetImage(1);
                Assert.Equal(ContentCompression.CCITTG4, page.Compression);
                Assert.Equal(DcPixelFormats.BlackWhite, page.PixelFormat);
                Assert.Equal(2480, page.PixelWidth);
                Assert.Equal(3508, page.PixelHeight);
                // The A4 box is 595.28 by 841.89 points, about 8.27 by 11.69 inches, so 2480 and
                // 3508 pixels both come to about 300 dpi.
                Assert.Equal(300f, page.HorizontalResolution);
                Assert.Equal(300f, page.VerticalResolution);
                // The CCITT data comes wrapped as a G4 TIFF, padded to an even length.
                byte[] tiff = page.ContentData;
                Assert.Equal(Latin1("II*\0"), tiff.Take(4).ToArray());
                // The strip starts right after the 8-byte header, and one zero byte pads the
                // odd-length data.
                Assert.Equal(g4.Concat(new byte[1]), tiff.Skip(8).Take(g4.Length + 1));
                // The directory offset at byte 4 points just past the padded data.
                Assert.Equal(8 + g4.Length + 1, BitConverter.ToInt32(tiff, 4));
                // This reads the value field of the fourth directory entry, found after the
                // two-byte count and three 12-byte entries; with tags ascending that is
                // Compression (0x103), and 4 means CCITT G4.
                Assert.Equal(4, BitConverter.ToInt16(tiff, 8 + g4.Length + 1 + 2 + 3 * 12 + 8));

                // Only pages 0 and 1 exist.
                Assert.Throws<ArgumentOutOfRangeException>(() => decoder.GetImage(2));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TiffWrapperWritesOneStripAndADirectoryThatPointsAtIt()
        {
            byte[] strip = { 1, 2, 3, 4, 5, 6 };
            var tiff = new TiffFileImpl
            {
                ImageWidth = 1728, ImageHeight = 2200, BitsPerSample = 1, Compression = (int)TiffCompression.IFD_CompressionG4,
                PhotometricInterpretation = TiffFileImpl.PHOTOMETRIC_MINISWHITE, SamplesPerPixel = 1, XResolusion = 200, YResolusion = 100,
            };
            var stream = new MemoryStream();
            tiff.WriteStream(stream, strip);
            byte[] b = stream.ToArray();

            // "II" marks little-endian order, followed by the TIFF magic 42.
            Assert.Equal(new byte[] { (byte)'I', (byte)'I', 42, 0 }, b.Take(4).ToArray());
            int ifd = BitConverter.ToInt32(b, 4);
            // The directory follows the strip directly; the six-byte strip is even, so no padding
            // sits between them.
            Assert.Equal(8 + strip.Length, ifd);
            Assert.Equal(strip, b.Skip(8).Take(strip.Length).ToArray());
            Assert.Equal(11, BitConverter.ToInt16(b, ifd));

            var tags = new Dictionary<int, int>();
            int previous = 0;
            // Each 12-byte entry holds tag (2 bytes), type (2), count (4) and value or offset (4,
            // at +8); TIFF requires ascending tags.
            for (int i = 0; i < 11; i++)
            {
                int entry = ifd + 2 + i * 12;
                int tag = BitConverter.ToUInt16(b, entry);
                Assert.True(tag > previous, "tags must be in ascending order");
                previous = tag;
                tags[tag] = BitConverter.ToInt32(b, entry + 8);
            }
            // Width and length are 0x100 and 0x101; 0x103 is compression 4 (G4).
            Assert.Equal(1728, tags[0x100]);
            Assert.Equal(2200, tags[0x101]);
            Assert.Equal(4, tags[0x103]);
            // StripOffsets 8 places the strip right after the header; RowsPerStrip equal to the
            // height means a single strip.
            Assert.Equal(8, tags[0x111]);
            Assert.Equal(2200, tags[0x116]);
            Assert.Equal(strip.Length, tags[0x117]);
            // A zero next-directory offset marks the only image in the file.
            Assert.Equal(0, BitConverter.ToInt32(b, ifd + 2 + 11 * 12));
            // The resolutions are rationals value/1 at the offsets their entries give.
            Assert.Equal(200, BitConverter.ToInt32(b, tags[0x11A]));
            Assert.Equal(1, BitConverter.ToInt32(b, tags[0x11A] + 4));
            Assert.Equal(100, BitConverter.ToInt32(b, tags[0x11B]));
            // The Y resolution rational is the last item written: its 8 bytes end the stream.
            Assert.Equal(b.Length, tags[0x11B] + 8);
        }

        [Fact]
        public void JpegHeaderReaderTakesSizeFormatAndResolutionFromSofAndJfif()
        {
            var reader = new JpegInfoReader();
            // Units 2 mean dots per centimetre: 118 × 2.54 = 299.72, reported as 300 dpi; three
            // components give Rgb24.
            Assert.True(reader.ReadStream(new MemoryStream(Jpeg(2, 118, 480, 640, 3))));
            Assert.Equal(640, reader.Width);
            Assert.Equal(480, reader.Height);
            Assert.Equal(DcPixelFormats.Rgb24, reader.PixelFormat);
            // Dots per centimetre are turned into dots per inch.
            Assert.Equal(300, reader.HorizontalResolution);
            Assert.Equal(300, reader.VerticalResolution);

            reader = new JpegInfoReader();
            // Units 0 carry no physical density, and the reader reports 96 dpi.
            Assert.True(reader.ReadStream(new MemoryStream(Jpeg(0, 1, 10, 20, 1))));
            Assert.Equal(DcPixelFormats.Gray8, reader.PixelFormat);
            Assert.Equal(96, reader.HorizontalResolution);
        }

        [Fact]
        public void JpegHeaderReaderRefusesOtherData()
        {
            byte[] cmyk = Jpeg(1, 300, 10, 10, 4);
            // Data that is not JPEG gives false without throwing, while a four-component JPEG
            // throws InvalidDataException.
            Assert.False(new JpegInfoReader().ReadStream(new MemoryStream(Latin1("\x89PNG\r\n\x1A\n"))));
            Assert.Throws<InvalidDataException>(() => new JpegInfoReader().ReadStream(new MemoryStream(cmyk)));

            // Read reports every failure as false, and takes only JPEG file names.
            string file = Path.GetTempFileName();
            string jpegFile = file + ".jpg";
            try
            {
                File.WriteAllBytes(file, Jpeg(1, 300, 10, 10, 3));
                File.WriteAllBytes(jpegFile, cmyk);
                // A valid JPEG under a name without a JPEG extension is refused, and the
                // four-component file gives false from Read instead of throwing.
                Assert.False(new JpegInfoReader().Read(file));
                Assert.False(new JpegInfoReader().Read(jpegFile));
                File.WriteAllBytes(jpegFile, Jpeg(1, 300, 10, 10, 3));
                Assert.True(new JpegInfoReader().Read(jpegFile));
            }
            finally
            {
                File.Delete(file);
                File.Delete(jpegFile);
            }
        }

        [Fact]
        public void TokenHelpersFindTheEndsOfNestedDictionariesAndArrays()
        {
            string dictionary = "<< /A << /B 1 >> /C <0A0B> >> rest";
            // Starting past the opening "<<", the result is the index of the last '>' of the
            // matching "&gt;&gt;"; the nested dictionary and the hex string <0A0B> are stepped
            // over. Unterminated input returns 7, the string's length.
            Assert.Equal(dictionary.IndexOf(" rest") - 1, TokenUtility.FindDictionaryEnd(dictionary, 2));
            Assert.Equal(7, TokenUtility.FindDictionaryEnd("<< /A 1", 2));

            string array = "[1 [2 3] [[4]] 5] 6";
            // Starting past the opening '[', the result is the index just after the matching ']';
            // an unterminated array gives -1.
            Assert.Equal(array.IndexOf(" 6"), TokenUtility.FindArrayTail(array, 1));
            Assert.Equal(-1, TokenUtility.FindArrayTail("[1 [2]", 1));

            // Spaces, ')', '>', CR and LF are skipped up to the '/' at index 5; when only a space,
            // ']' and a tab follow, the result is -1.
            Assert.Equal(5, TokenUtility.FindValue(" )>\r\n/Name", 0));
            Assert.Equal(-1, TokenUtility.FindValue(" ]\t", 0));
        }
    }
}
