/*
 * Writes single-strip, little-endian TIFF images from raw strip bytes and the image fields set on
 * the object. Open reads a TIFF header and its first directory, but only prints each entry to
 * debug output and keeps nothing.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Mivolix.IO.Imaging
{
	internal class TiffFileImpl
	{
		private const short IFD_ImageWidth = 0x100;
		private const short IFD_ImageLength = 0x101;
		private const short IFD_BitsPerSample = 0x102;
		private const short IFD_Compression = 0x103;
		private const short IFD_PhotometricInterpretation = 0x106;
		private const short IFD_StripOffsets = 0x111;
		private const short IFD_RowsPerStrip = 0x116;
		private const short IFD_StripByteCounts = 0x117;
		private const short IFD_XResolusion = 0x11A;
		private const short IFD_YResolusion = 0x11B;
		private const short IFD_PlanarConfiguration = 0x11C;
		private const short IFD_ResolutionUnit = 0x128;
		private const short IFD_SamplesPerPixel = 0x115;

		private const int PlanarPixel = 1;
		private const int PlanarPlane = 2;

		//TAG_PHOTOMETRIC PHOTOMETRIC_MINISWHITE = 0
		//TAG_PHOTOMETRIC PHOTOMETRIC_MINISBLACK = 1
		public const int PHOTOMETRIC_MINISWHITE = 0;
		public const int PHOTOMETRIC_MINISBLACK = 1;

		public void Open(string fileName)
		{
			// BitConverter reads in the machine's byte order, so these values come out right only
			// when that order matches the file's.
			byte[] buf = new byte[1024];
			using (FileStream fs = new FileStream(fileName, System.IO.FileMode.Open))
			{
				//byteOrder
				fs.Read(buf, 0, 2);//2byte

				//version
				fs.Read(buf, 0, 2);//2byte

				//dir
				fs.Read(buf, 0, 4);//4byte
				int dir = BitConverter.ToInt32(buf, 0);
				fs.Seek(dir, SeekOrigin.Begin);

				//dir

				fs.Read(buf, 0, 2);//2byte
				int entryNum = BitConverter.ToInt16(buf, 0);

				// Each directory entry is 12 bytes: tag, type, count, and a value or offset.
				for (int i = 0; i < entryNum; i++)
				{
					fs.Read(buf, 0, 2);//2byte
					int tag = BitConverter.ToInt16(buf, 0);

					fs.Read(buf, 0, 2);//2byte
					int type = BitConverter.ToInt16(buf, 0);

					fs.Read(buf, 0, 4);//4byte
					int count = BitConverter.ToInt32(buf, 0);

					fs.Read(buf, 0, 4);//4byte
					int offsetOrValue = BitConverter.ToInt32(buf, 0);
					Debug.WriteLine(tag.ToString(CultureInfo.CurrentCulture) + ", " + type.ToString(CultureInfo.CurrentCulture) + ", " + count.ToString(CultureInfo.CurrentCulture) + ", :" + offsetOrValue.ToString(CultureInfo.CurrentCulture));
				}

				fs.Read(buf, 0, 4);//4byte
				int offsetDir = BitConverter.ToInt32(buf, 0);

				long pos = fs.Position;
			}
		}

		byte[] intelByteOrder = new byte[] { (byte)'I', (byte)'I' };
		byte[] motorolaByteOrder = new byte[] { (byte)'M', (byte)'M' };

		public void WriteStream(Stream outStream, byte[] rawStripData)
		{
			var writer = new BinaryWriter(outStream);
			// File layout: 8-byte header, strip data at offset 8, then the directory, then the two
			// resolution rationals. The header's directory offset is therefore 8 plus the strip
			// length.
			outStream.Write(intelByteOrder, 0, 2);
			writer.Write((short)42);
			writer.Write(8 + rawStripData.Length);
			outStream.Write(rawStripData, 0, rawStripData.Length);
			// This count must match the eleven entries written below, which are in ascending tag
			// order.
			writer.Write((short)11);

			writer.Write(IFD_ImageWidth);
			writer.Write(IFD_TypeShort);
			writer.Write(1);
			// BinaryWriter is always little-endian, so a SHORT value written as a 4-byte int fills
			// the first two bytes of the value field, as the "II" order expects.
			writer.Write(ImageWidth);

			writer.Write(IFD_ImageLength);
			writer.Write(IFD_TypeShort);
			writer.Write(1);
			writer.Write(ImageHeight);

			writer.Write(IFD_BitsPerSample);
			writer.Write(IFD_TypeShort);
			writer.Write(1);
			writer.Write(BitsPerSample);

			writer.Write(IFD_Compression);
			writer.Write(IFD_TypeShort);
			writer.Write(1);
			writer.Write(Compression);

			writer.Write(IFD_PhotometricInterpretation);
			writer.Write(IFD_TypeShort);
			writer.Write(1);
			writer.Write((int)PhotometricInterpretation);

			writer.Write(IFD_StripOffsets);
			writer.Write(IFD_TypeLong);
			writer.Write(1);
			// The strip begins right after the 8-byte header.
			writer.Write(8);//offset

			writer.Write(IFD_SamplesPerPixel);
			writer.Write(IFD_TypeShort);
			writer.Write(1);
			writer.Write(SamplesPerPixel);

			// Rows per strip equals the image height, so the whole image is one strip.
			writer.Write(IFD_RowsPerStrip);
			writer.Write(IFD_TypeShort);
			writer.Write(1);
			writer.Write(ImageHeight);

			writer.Write(IFD_StripByteCounts);
			writer.Write(IFD_TypeLong);
			writer.Write(1);
			writer.Write(rawStripData.Length);

			writer.Write(IFD_XResolusion);
			writer.Write(IFD_TypeRational);
			writer.Write(1);
			// After this entry's tag, type and count, the rest of the field (4 bytes), the
			// YResolution entry (12) and the next-directory offset (4) add 20. With a 100-byte
			// strip, the entry starts at 218 and the rational lands at 246.
			int offsetX = (int)outStream.Position + 12 + 8;
			writer.Write((int)outStream.Position + 12 + 8);

			writer.Write(IFD_YResolusion);
			writer.Write(IFD_TypeRational);
			writer.Write(1);
			// Skips the rest of the field (4), the next-directory offset (4) and the XResolution
			// rational (8).
			writer.Write((int)outStream.Position + 16);

			writer.Write(0);//offset to Next IFD

			// Each resolution is written as a rational with a denominator of 1.
			writer.Write(XResolusion);
			writer.Write(1);
			writer.Write(YResolusion);
			writer.Write(1);
		}

		public void WriteFile(string fileName, byte[] stripData)
		{
			// FileMode.Create overwrites any existing file.
			using (var fs = new FileStream(fileName, FileMode.Create))
			{
				WriteStream(fs, stripData);
			}
		}

		public int ImageWidth { get; set; }
		public int ImageHeight { get; set; }
		public int BitsPerSample { get; set; }
		public int Compression { get; set; }
		public short PhotometricInterpretation { get; set; }
		public int SamplesPerPixel { get; set; }
		public int XResolusion { get; set; }
		public int YResolusion { get; set; }

		public short IFD_TypeShort = 3;
		public short IFD_TypeLong = 4;
		public short IFD_TypeRational = 5;
	}

	internal enum TiffCompression
	{
		IFD_CompressionNone = 0,
		IFD_CompressionG3 = 3,
		IFD_CompressionG4 = 4,
		IFD_CompressionLZW = 5
	}
}
