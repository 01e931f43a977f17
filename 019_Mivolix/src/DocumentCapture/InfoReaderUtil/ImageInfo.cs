/*
 * Holds the size, resolutions and pixel format of a single-frame image, all fixed at construction.
 * Frame selection simply echoes the index back, and Image supplies a placeholder bitmap when none
 * is held.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;

namespace DocumentCapture.InfoReaderUtil
{
	internal sealed class ImageInfo
	{
		private IBitmapImage bmp = null;

		public ImageInfo(DcSize size, float horizontalResoltion, float verticalResolution, DcPixelFormats pixelFormat)
		{
			Size = size;
			HorizontalResolution = horizontalResoltion;
			VerticalResolution = verticalResolution;
			PixelFormat = pixelFormat;
		}

		public int FrameCount
		{
			get
			{
				return 1;
			}
		}

		public int SelectActiveFrame(int index)
		{
			return index;
		}

		public DcSize Size { get; private set; }
		public float HorizontalResolution { get; private set; }
		public float VerticalResolution { get; private set; }
		public DcPixelFormats PixelFormat { get; private set; }

		public IBitmapImage Image
		{
			get
			{
				// While bmp is null, each read builds a new 1x1, 96 DPI Rgb24 bitmap that is not
				// stored, so Dispose never releases it.
				if (bmp == null)
				{
					return DcBitmapFactory.CreateBitmap(1, 1, 96, 96, DcPixelFormats.Rgb24);
				}
				return bmp;
			}
		}

		public void Dispose()
		{
			if (bmp != null)
			{
				try
				{
					((IDisposable)bmp).Dispose();
				}
				catch
				{
				}
			}
		}
	}
}
