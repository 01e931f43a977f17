/*
 * Scans a JPEG file's marker segments for its width, height, pixel format and resolution without
 * decoding any image data. ReadStream walks the segments from the start-of-image marker until it
 * has seen both a frame header and an APP0 segment. ReadSOF and ReadApp0 each parse their segment
 * and then seek back to where they began, so the main loop can skip the whole segment by its
 * length field. Results are left in the public properties.
 */
using DocumentCapture.InfoReaderUtil;
using System;
using System.IO;

namespace DocumentCapture
{
	internal class JpegInfoReader
	{
		public JpegInfoReader()
		{
			HorizontalResolution = VerticalResolution = 96;
		}

		public bool Read(string fileName)
		{
			try
			{
				if (!IsJpegFile(fileName))
				{
					return false;
				}

				using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					return ReadStream(fs);
				}
			}
			catch
			{
			}
			return false;
		}

		public bool ReadStream(Stream fs)
		{
			long app0Position = 0;
			ushort segLength = 0;
			ushort signature = ReadUShort(fs);
			bool is_valid_SOF = false;
			bool is_valid_APP0 = is_valid_SOF;

			if (signature != SOI)
			{
				return false;
			}

			while (true)
			{
				signature = ReadUShort(fs);

				if (IsSOFMarker(signature))
				{
					ReadSOF(fs);
					is_valid_SOF = true;
				}

				if (signature == APP0)
				{
					app0Position = ReadApp0(fs);
					is_valid_APP0 = true;
				}

				// This is the only exit that returns true. A scan that stops early can still leave
				// values from whichever segment it did parse.
				if (is_valid_SOF && is_valid_APP0)
				{
					break;
				}

				if (signature == EOI)
				{
					return false;
				}

				segLength = ReadUShort(fs);

				// The length field counts its own two bytes, so a value of 2 or less would never
				// move the stream forward.
				if (segLength <= 2)
				{
					return false;
				}

				// For a length of 0x0010, this skips the 14 payload bytes and lands on the next
				// marker.
				fs.Seek(segLength - 2, SeekOrigin.Current);

				if (fs.Position >= fs.Length - 1)
				{
					return false;
				}
			}
			return true;
		}

		const ushort APP0 = 0xFFE0;
		const ushort SOI = 0xFFD8;
		const ushort EOI = 0xFFD9;

		private static bool IsSOFMarker(ushort marker)
		{
			bool isSOF = false;

			isSOF = (marker >= 0xFFC0) && (marker <= 0xFFCF);
			// Keeps 0xFFC0–0xFFCF except 0xFFC4, 0xFFC8 and 0xFFCC, which share that range but are
			// not frame headers.
			isSOF = isSOF && (marker != 0xFFC4) && (marker != 0xFFC8) && (marker != 0xFFCC);

			return isSOF;
		}

		private static bool IsJpegFile(string fileName)
		{
			var isJpegFile = false;
			var ext = Path.GetExtension(fileName);

			isJpegFile |= String.Compare(ext, ".JPG", StringComparison.OrdinalIgnoreCase) == 0;
			isJpegFile |= String.Compare(ext, ".JPEG", StringComparison.OrdinalIgnoreCase) == 0;
			isJpegFile |= String.Compare(ext, ".JFIF", StringComparison.OrdinalIgnoreCase) == 0;
			isJpegFile |= String.Compare(ext, ".JPE", StringComparison.OrdinalIgnoreCase) == 0;

			return isJpegFile;
		}

		private long ReadApp0(Stream fs)
		{
			byte[] signatureBuf = new byte[16];
			long position = fs.Position;

			ReadUShort(fs);
			// Reads five bytes after the length field and checks them against a fixed signature,
			// then skips two more bytes before the units byte.
			fs.Read(signatureBuf, 0, 5);
			if (!IsJFIF(signatureBuf))
			{
				throw new InvalidDataException();
			}
			ReadUShort(fs);
			ReadResolution(fs);

			fs.Seek(position, System.IO.SeekOrigin.Begin);

			return position;
		}

		private void ReadResolution(Stream fs)
		{
			int units = fs.ReadByte();
			if (units == 1)
			{
				HorizontalResolution = ReadUShort(fs);
				VerticalResolution = ReadUShort(fs);
			}
			else if (units == 2)
			{
				// Unit 2 means dots per centimetre. For example, 118 × 2.54 = 299.72, which rounds
				// to 300 DPI.
				HorizontalResolution = (int)Math.Round(ReadUShort(fs) * 2.54);
				VerticalResolution = (int)Math.Round(ReadUShort(fs) * 2.54);
			}
			//else ignore of 0 - aspect raito
		}

		private static bool IsJFIF(byte[] buf)
		{
			bool is_jpg = false;
			if (buf[0] == 0x4A && buf[1] == 0x46 && buf[2] == 0x49 &&
				buf[3] == 0x46 && buf[4] == 0x00)
			{
				is_jpg = true;
			}
			return is_jpg;
		}


		private long ReadSOF(Stream fs)
		{
			long position = fs.Position;

			// Skips the two-byte length and one more byte to reach the height, which comes before
			// the width.
			fs.Seek(3, System.IO.SeekOrigin.Current);
			Height = ReadUShort(fs);
			Width = ReadUShort(fs);

			// The byte read is the component count. A count of 1 gives Gray8, 3 gives Rgb24, and
			// any other count throws.
			switch (fs.ReadByte())
			{
				case 1:
					PixelFormat = Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats.Gray8;
					break;
				case 3:
					PixelFormat = Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats.Rgb24;
					break;
				default:
					throw new InvalidDataException();
			}
			fs.Seek(position, System.IO.SeekOrigin.Begin);

			return position;
		}

		public Mivolix.DocumentCaptureCore.ImagingCore.DcPixelFormats PixelFormat { get; set; }
		public int VerticalResolution { get; set; }
		public int HorizontalResolution { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		private ushort ReadUShort(Stream fs)
		{
			// Reads big-endian, so the bytes 0xFF then 0xD8 give 0xFFD8.
			return (ushort)((fs.ReadByte() << 8) | fs.ReadByte());
		}
	}
}
