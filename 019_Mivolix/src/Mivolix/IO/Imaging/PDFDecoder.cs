using DocumentCapture;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.IO.Imaging.PdfDecodeUtil;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Mivolix.IO.Imaging
{
	/// <summary>
	/// Reads the page images of an image PDF: each page shows one image XObject compressed with
	/// DCTDecode (JPEG), CCITTFaxDecode or JPXDecode (JPEG 2000). Objects are found by scanning
	/// the file for "n g obj", so no cross-reference table is needed; objects inside compressed
	/// object streams are not read.
	/// </summary>
	public class PDFDecoder
	{
		private static readonly Regex ObjectHeader = new Regex(@"(\d+)\s+\d+\s+obj\b");

		private byte[] data;
		private string text;
		private Dictionary<int, PdfObject> objects = new Dictionary<int, PdfObject>();
		private List<Dictionary<string, object>> pages = new List<Dictionary<string, object>>();

		public void ReadFile(string fileName)
		{
			data = File.ReadAllBytes(fileName);
			// One character per byte, so string indexes are file offsets.
			char[] chars = new char[data.Length];
			for (int i = 0; i < data.Length; i++)
			{
				chars[i] = (char)data[i];
			}
			text = new string(chars);

			ReadObjects();
			pages = new List<Dictionary<string, object>>();

			Dictionary<string, object> catalog = null;
			foreach (PdfObject o in objects.Values)
			{
				var dictionary = o.Value as Dictionary<string, object>;
				if (dictionary != null && IsName(Get(dictionary, "Type"), "Catalog"))
				{
					catalog = dictionary;
				}
			}
			if (catalog != null)
			{
				AddPages(Get(catalog, "Pages") as Dictionary<string, object>, new Dictionary<string, object>());
			}
		}

		public int PageCount
		{
			get
			{
				return pages.Count;
			}
		}

		/// <summary>
		/// Returns the image of the page at pageIndex (0 is the first page).
		/// </summary>
		public IPdfPage GetImage(int pageIndex)
		{
			Dictionary<string, object> page = pages[pageIndex];
			PdfObject image = FindImage(page);
			if (image == null)
			{
				throw new InvalidDataException("No image on page " + pageIndex.ToString(CultureInfo.InvariantCulture));
			}

			var info = (Dictionary<string, object>)image.Value;
			byte[] content = GetStreamData(image);
			int width = ToInt(Get(info, "Width"));
			int height = ToInt(Get(info, "Height"));
			DcPixelFormats pixelFormat = GetColorSpaceFormat(info);
			float dpiX = 96;
			float dpiY = 96;
			ContentCompression compression;

			string filter = GetFilter(info);
			switch (filter)
			{
				case "DCTDecode":
					compression = ContentCompression.Jpeg;
					var reader = new JpegInfoReader();
					if (ReadJpegHeader(reader, content))
					{
						width = reader.Width;
						height = reader.Height;
						pixelFormat = reader.PixelFormat;
						dpiX = reader.HorizontalResolution;
						dpiY = reader.VerticalResolution;
					}
					break;
				case "CCITTFaxDecode":
					compression = ContentCompression.CCITTG4;
					pixelFormat = DcPixelFormats.BlackWhite;
					break;
				case "JPXDecode":
					compression = ContentCompression.Jpeg2000;
					break;
				default:
					throw new NotSupportedException(filter);
			}

			// The page size in points gives the resolution at which the image fills the page.
			var mediaBox = Get(page, "MediaBox") as PDFArray;
			if (mediaBox != null && mediaBox.Count == 4)
			{
				double pageWidth = Math.Abs(ToDouble(Get(mediaBox, 2)) - ToDouble(Get(mediaBox, 0)));
				double pageHeight = Math.Abs(ToDouble(Get(mediaBox, 3)) - ToDouble(Get(mediaBox, 1)));
				if (pageWidth > 0 && pageHeight > 0)
				{
					dpiX = (float)Math.Round(width * 72 / pageWidth);
					dpiY = (float)Math.Round(height * 72 / pageHeight);
				}
			}

			if (compression == ContentCompression.CCITTG4)
			{
				content = WrapCcittData(info, content, height, dpiX, dpiY);
			}
			return new PdfPage(content, compression, width, height, dpiX, dpiY, pixelFormat);
		}

		/// <summary>
		/// Walks the page tree in order; Resources and MediaBox are inherited from the parents.
		/// </summary>
		private void AddPages(Dictionary<string, object> node, Dictionary<string, object> inherited)
		{
			if (node == null)
			{
				return;
			}
			var attributes = new Dictionary<string, object>(inherited);
			foreach (string key in new[] { "Resources", "MediaBox" })
			{
				if (node.ContainsKey(key))
				{
					attributes[key] = node[key];
				}
			}

			var kids = Get(node, "Kids") as PDFArray;
			if (kids != null)
			{
				foreach (object kid in kids.Items)
				{
					AddPages(Resolve(kid) as Dictionary<string, object>, attributes);
				}
				return;
			}

			var page = new Dictionary<string, object>(node);
			foreach (KeyValuePair<string, object> attribute in attributes)
			{
				page[attribute.Key] = attribute.Value;
			}
			pages.Add(page);
		}

		private PdfObject FindImage(Dictionary<string, object> page)
		{
			var resources = Get(page, "Resources") as Dictionary<string, object>;
			var xObjects = resources == null ? null : Get(resources, "XObject") as Dictionary<string, object>;
			if (xObjects == null)
			{
				return null;
			}
			foreach (object value in xObjects.Values)
			{
				var reference = value as Reference;
				PdfObject o;
				if (reference != null && objects.TryGetValue(reference.ReferenceId, out o)
					&& o.Value is Dictionary<string, object>
					&& IsName(Get((Dictionary<string, object>)o.Value, "Subtype"), "Image"))
				{
					return o;
				}
			}
			return null;
		}

		private static bool ReadJpegHeader(JpegInfoReader reader, byte[] content)
		{
			// A JPEG without a JFIF header or with four components is read from the image
			// dictionary instead.
			try
			{
				return reader.ReadStream(new MemoryStream(content));
			}
			catch (InvalidDataException)
			{
				return false;
			}
		}

		/// <summary>
		/// Makes a TIFF file of the CCITT data so that an image decoder can read it.
		/// </summary>
		private byte[] WrapCcittData(Dictionary<string, object> info, byte[] content, int height, float dpiX, float dpiY)
		{
			Dictionary<string, object> parameters = GetDecodeParms(info);
			int k = parameters.ContainsKey("K") ? ToInt(Get(parameters, "K")) : 0;
			int columns = parameters.ContainsKey("Columns") ? ToInt(Get(parameters, "Columns")) : 1728;
			bool blackIs1 = Get(parameters, "BlackIs1") is bool && (bool)Get(parameters, "BlackIs1");
			var decode = Get(info, "Decode") as PDFArray;
			bool decodeInverted = decode != null && decode.Count == 2 && ToInt(Get(decode, 0)) == 1;

			var tiff = new TiffFileImpl
			{
				ImageWidth = columns,
				ImageHeight = height,
				BitsPerSample = 1,
				Compression = (int)(k < 0 ? TiffCompression.IFD_CompressionG4 : TiffCompression.IFD_CompressionG3),
				// By default the PDF shows the coded white runs white, as TIFF's min-is-white does;
				// BlackIs1 and an inverted Decode array each swap that.
				PhotometricInterpretation = (short)(blackIs1 != decodeInverted ? TiffFileImpl.PHOTOMETRIC_MINISBLACK : TiffFileImpl.PHOTOMETRIC_MINISWHITE),
				SamplesPerPixel = 1,
				XResolusion = (int)Math.Round(dpiX),
				YResolusion = (int)Math.Round(dpiY),
			};
			// The directory follows the strip and has to start on an even offset.
			if (content.Length % 2 == 1)
			{
				Array.Resize(ref content, content.Length + 1);
			}
			using (var stream = new MemoryStream())
			{
				tiff.WriteStream(stream, content);
				return stream.ToArray();
			}
		}

		private Dictionary<string, object> GetDecodeParms(Dictionary<string, object> info)
		{
			object parameters = Get(info, "DecodeParms");
			var array = parameters as PDFArray;
			if (array != null && array.Count > 0)
			{
				parameters = Get(array, 0);
			}
			return parameters as Dictionary<string, object> ?? new Dictionary<string, object>();
		}

		private string GetFilter(Dictionary<string, object> info)
		{
			object filter = Get(info, "Filter");
			var array = filter as PDFArray;
			if (array != null && array.Count == 1)
			{
				filter = Get(array, 0);
			}
			var name = filter as ElementName;
			return name == null ? string.Empty : name.Value;
		}

		private DcPixelFormats GetColorSpaceFormat(Dictionary<string, object> info)
		{
			if (info.ContainsKey("BitsPerComponent") && ToInt(Get(info, "BitsPerComponent")) == 1)
			{
				return DcPixelFormats.BlackWhite;
			}
			int components = 3;
			object colorSpace = Get(info, "ColorSpace");
			var array = colorSpace as PDFArray;
			if (array != null && array.Count == 2 && IsName(Get(array, 0), "ICCBased"))
			{
				PdfObject profile = GetObject(array.GetItem(1));
				if (profile != null && profile.Value is Dictionary<string, object>)
				{
					components = ToInt(Get((Dictionary<string, object>)profile.Value, "N"));
				}
			}
			else if (IsName(colorSpace, "DeviceGray"))
			{
				components = 1;
			}
			else if (IsName(colorSpace, "DeviceCMYK"))
			{
				components = 4;
			}
			return components == 1 ? DcPixelFormats.Gray8 : components == 4 ? DcPixelFormats.Cmyk32 : DcPixelFormats.Rgb24;
		}

		private byte[] GetStreamData(PdfObject o)
		{
			object length = Get((Dictionary<string, object>)o.Value, "Length");
			int count = length is int ? (int)length : FindStreamEnd(o.StreamStart) - o.StreamStart;
			var result = new byte[count];
			Array.Copy(data, o.StreamStart, result, 0, count);
			return result;
		}

		/// <summary>
		/// Without a usable Length the data ends before "endstream" and its end-of-line marker.
		/// </summary>
		private int FindStreamEnd(int start)
		{
			int end = text.IndexOf("endstream", start, StringComparison.Ordinal);
			if (end < 0)
			{
				end = text.Length;
			}
			if (end > start && text[end - 1] == '\n')
			{
				end--;
			}
			if (end > start && text[end - 1] == '\r')
			{
				end--;
			}
			return end;
		}

		private void ReadObjects()
		{
			// Filled as the file is read, so a Length that refers back to an earlier object
			// resolves already.
			objects = new Dictionary<int, PdfObject>();
			Match match = ObjectHeader.Match(text);
			while (match.Success)
			{
				int index = match.Index + match.Length;
				var o = new PdfObject { Value = ParseValue(ref index), StreamStart = -1 };
				// A later object of the same number (an incremental update) replaces the earlier.
				objects[int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)] = o;

				int next = TokenUtility.FindValue(text, index);
				var info = o.Value as Dictionary<string, object>;
				if (info != null && next >= 0 && string.CompareOrdinal(text, next, "stream", 0, 6) == 0)
				{
					next += 6;
					if (next < text.Length && text[next] == '\r')
					{
						next++;
					}
					if (next < text.Length && text[next] == '\n')
					{
						next++;
					}
					o.StreamStart = next;
					// The stream data is skipped so that bytes in it are not taken for objects.
					object length = Get(info, "Length");
					index = length is int ? next + (int)length : FindStreamEnd(next);
				}
				if (index < 0 || index >= text.Length)
				{
					break;
				}
				match = ObjectHeader.Match(text, index);
			}
		}

		/// <summary>
		/// Parses the value at index and moves index past it. Values are dictionaries
		/// (Dictionary keyed by name), PDFArray, ElementName, Reference, int, double, bool,
		/// strings (the raw text between the brackets) and null.
		/// </summary>
		private object ParseValue(ref int index)
		{
			index = TokenUtility.FindValue(text, index);
			if (index < 0)
			{
				index = text.Length;
				return null;
			}

			char c = text[index];
			if (c == '<' && index + 1 < text.Length && text[index + 1] == '<')
			{
				return ParseDictionary(ref index);
			}
			if (c == '[')
			{
				return ParseArray(ref index);
			}
			if (c == '/')
			{
				int start = ++index;
				index = FindTokenEnd(index);
				return new ElementName(text.Substring(start, index - start));
			}
			if (c == '(')
			{
				return ParseLiteralString(ref index);
			}
			if (c == '<')
			{
				int end = text.IndexOf('>', index);
				string hex = text.Substring(index + 1, end - index - 1);
				index = end + 1;
				return hex;
			}

			int tokenStart = index;
			index = FindTokenEnd(index + 1);
			string token = text.Substring(tokenStart, index - tokenStart);
			int number;
			if (int.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
			{
				// "n g R" is a reference to object n.
				Match reference = Regex.Match(text.Substring(index, Math.Min(24, text.Length - index)), @"^\s+\d+\s+R(?![^\s/<>\[\]()%])");
				if (reference.Success)
				{
					index += reference.Length;
					return new Reference(number);
				}
				return number;
			}
			double real;
			if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
			{
				return real;
			}
			if (token == "true" || token == "false")
			{
				return token == "true";
			}
			return null;
		}

		private Dictionary<string, object> ParseDictionary(ref int index)
		{
			var result = new Dictionary<string, object>();
			int end = TokenUtility.FindDictionaryEnd(text, index + 2);
			index += 2;
			while (true)
			{
				index = TokenUtility.FindValue(text, index);
				// The closing ">>" starts at end - 1.
				if (index < 0 || index >= end - 1)
				{
					break;
				}
				var key = ParseValue(ref index) as ElementName;
				object value = ParseValue(ref index);
				if (key != null)
				{
					result[key.Value] = value;
				}
			}
			index = Math.Min(end + 1, text.Length);
			return result;
		}

		private PDFArray ParseArray(ref int index)
		{
			var result = new PDFArray();
			int tail = TokenUtility.FindArrayTail(text, index + 1);
			if (tail < 0)
			{
				tail = text.Length;
			}
			index++;
			while (true)
			{
				index = TokenUtility.FindValue(text, index);
				// The closing "]" is at tail - 1.
				if (index < 0 || index >= tail - 1)
				{
					break;
				}
				result.Add(ParseValue(ref index));
			}
			index = tail;
			return result;
		}

		private string ParseLiteralString(ref int index)
		{
			int depth = 0;
			int start = index + 1;
			for (; index < text.Length; index++)
			{
				char c = text[index];
				if (c == '\\')
				{
					index++;
				}
				else if (c == '(')
				{
					depth++;
				}
				else if (c == ')' && --depth == 0)
				{
					break;
				}
			}
			string result = text.Substring(start, Math.Min(index, text.Length) - start);
			index = Math.Min(index + 1, text.Length);
			return result;
		}

		/// <summary>
		/// Returns the index of the first whitespace or delimiter at or after index.
		/// </summary>
		private int FindTokenEnd(int index)
		{
			while (index < text.Length && "\0\t\n\f\r ()<>[]{}/%".IndexOf(text[index]) < 0)
			{
				index++;
			}
			return index;
		}

		private PdfObject GetObject(object value)
		{
			var reference = value as Reference;
			PdfObject o;
			if (reference != null && objects.TryGetValue(reference.ReferenceId, out o))
			{
				return o;
			}
			return null;
		}

		/// <summary>
		/// Follows a reference to the value of its object; other values are returned as they are.
		/// </summary>
		private object Resolve(object value)
		{
			if (value is Reference)
			{
				PdfObject o = GetObject(value);
				return o == null ? null : o.Value;
			}
			return value;
		}

		private object Get(Dictionary<string, object> dictionary, string key)
		{
			object value;
			return dictionary.TryGetValue(key, out value) ? Resolve(value) : null;
		}

		private object Get(PDFArray array, int index)
		{
			return Resolve(array.GetItem(index));
		}

		private static bool IsName(object value, string name)
		{
			var elementName = value as ElementName;
			return elementName != null && elementName.Value == name;
		}

		private static int ToInt(object value)
		{
			return value is double ? (int)(double)value : value is int ? (int)value : 0;
		}

		private static double ToDouble(object value)
		{
			return value is double ? (double)value : value is int ? (int)value : 0;
		}

		private sealed class PdfObject
		{
			public object Value;
			public int StreamStart;
		}
	}
}
