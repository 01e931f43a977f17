using Mivolix.DocumentCaptureCore.ImagingCore;
using System;

namespace Mivolix.IO.Imaging
{
	/// <summary>
	/// ページの画像情報を取得するインタフェースです。
	/// </summary>
	public interface IPdfPage : IDisposable
	{
		/// <summary>
		/// Bitmapを取得します。
		/// </summary>
		IBitmapImage Bitmap { get; }

		/// <summary>
		/// Bitmapのバイナリデータを取得します。
		/// </summary>
		byte[] ContentData { get; }

		/// <summary>
		/// ContentDataの圧縮形式
		/// </summary>
		ContentCompression Compression { get; }

		/// <summary>
		/// ピクセル単位の画像の幅を取得します。
		/// </summary>
		int PixelWidth { get; }

		/// <summary>
		/// ピクセル単位の画像の高さを取得します。
		/// </summary>
		int PixelHeight { get; }

		/// <summary>
		/// 画像の水平方向の解像度を取得します。
		/// </summary>
		float HorizontalResolution { get; }

		/// <summary>
		/// 画像の垂直方向の解像度を取得します。
		/// </summary>
		float VerticalResolution { get; }

		/// <summary>
		/// ビットマップのピクセルフォーマットを取得します。
		/// </summary>
		DcPixelFormats PixelFormat { get; }
	}

	/// <summary>
	/// PDFデータに含まれる画像の圧縮形式を表します。
	/// </summary>
	public enum ContentCompression
	{
		/// <summary>
		/// JPEGによって圧縮されています。
		/// </summary>
		Jpeg,
		/// <summary>
		/// CCITT Group 4によって圧縮されています。
		/// </summary>
		CCITTG4,
		/// <summary>
		/// JPEG2000によって圧縮されています。
		/// </summary>
		Jpeg2000,
	}
}
