using Mivolix.DocumentCaptureCore.ImagingCore;
using System.IO;

namespace Mivolix.IO.Imaging
{
	/// <summary>
	/// The image of one PDF page. ContentData is a complete image file (JPEG, JPEG 2000, or a
	/// TIFF wrapping the CCITT data), and the bitmap is decoded from it on first use.
	/// </summary>
	internal sealed class PdfPage : IPdfPage
	{
		private IBitmapImage bitmap;

		public PdfPage(byte[] contentData, ContentCompression compression, int pixelWidth, int pixelHeight,
			float horizontalResolution, float verticalResolution, DcPixelFormats pixelFormat)
		{
			ContentData = contentData;
			Compression = compression;
			PixelWidth = pixelWidth;
			PixelHeight = pixelHeight;
			HorizontalResolution = horizontalResolution;
			VerticalResolution = verticalResolution;
			PixelFormat = pixelFormat;
		}

		public IBitmapImage Bitmap
		{
			get
			{
				if (bitmap == null)
				{
					bitmap = DcBitmapFactory.CreateBitmap(new MemoryStream(ContentData));
				}
				return bitmap;
			}
		}

		public byte[] ContentData { get; private set; }
		public ContentCompression Compression { get; private set; }
		public int PixelWidth { get; private set; }
		public int PixelHeight { get; private set; }
		public float HorizontalResolution { get; private set; }
		public float VerticalResolution { get; private set; }
		public DcPixelFormats PixelFormat { get; private set; }

		public void Dispose()
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}
		}
	}
}
