/*
 * Picks a format-specific reader for an image file and exposes its size and resolution. Read first
 * tries the reader suggested by the file extension (JPEG or PNG). It then falls back through the
 * PNG, JPEG and bitmap readers in that order, skipping one that already failed. The first reader
 * whose Read succeeds is kept in _impl, and every property forwards to it, returning 0 while none
 * is kept. Each attempt opens the file again from the start.
 */
using Mivolix.OCR.Accounting;
using System;
using System.Collections.Generic;
using System.IO;
namespace DralaNia.Helper.Imaging
{
    /// ファイルから wen/wia で得られるイメージ情報を取得します。
    public class StillImageInfoReader : IImageInfoReader, IImageInfo
    {
        /// イメージ情報を持つクラスのインスタンス
        private IImageInfo _impl = null;

        #region プロパティ


        /// 画像データの幅（ピクセル）
        public int Width { get { return _impl?.Width ?? 0; } }
        /// 画像データの高さ（ピクセル）
        public int Height { get { return Math.Abs(_impl?.Height ?? 0); } }
        /// 画像データの水平解像度（ピクセル/インチ）
        public int XResolution { get { return _impl?.XResolution ?? 0; } }
        /// 画像データの垂直解像度（ピクセル/インチ）
        public int YResolution { get { return _impl?.YResolution ?? 0; } }
        #endregion


        /// イメージファイルを読み込む
        public bool Read(string fileName)
        {
            // Fallback order; an entry is removed once its reader has failed in the extension
            // check, so no reader runs twice. Example: 'scan.jpg' holding PNG data fails the JPEG
            // reader, leaving PNG then BMP, and the PNG reader succeeds.
            List<string> extorders = new List<string>() { "PNG", "JPG", "BMP" };
            // If the file extension is JPG, try the JPEG reader first
            if (IsJpegFile(fileName))
            {
                JpegInfoReader jpgReader;
                jpgReader = new JpegInfoReader();
                if (jpgReader.Read(fileName))
                {
                    _impl = jpgReader;
                    return true;
                }
                else
                    extorders.Remove("JPG");
            }
            // If the file extension is PNG, try the PNG reader first
            if (IsPngFile(fileName))
            {
                PngInfoReader pngReader = new PngInfoReader();
                if (pngReader.Read(fileName))
                {
                    _impl = pngReader;
                    return true;
                }
                else
                    extorders.Remove("PNG");
            }
            foreach (string ext in extorders)
            {
                switch (ext)
                {
                    case "JPG":
                        JpegInfoReader jpgReader;
                        jpgReader = new JpegInfoReader();
                        if (jpgReader.Read(fileName))
                        {
                            _impl = jpgReader;
                            return true;
                        }
                        break;
                    case "PNG":
                        PngInfoReader pngReader = new PngInfoReader();
                        if (pngReader.Read(fileName))
                        {
                            _impl = pngReader;
                            return true;
                        }
                        break;
                    // Only "BMP" reaches the default branch, as the list holds no other names.
                    default:
                        /* BMP */
                        BitmapInfoReader bmpReader = new BitmapInfoReader();
                        if (bmpReader.Read(fileName))
                        {
                            _impl = bmpReader;
                            return true;
                        }
                        break;
                }
            }
            // No reader succeeded. _impl is not cleared, so a reader kept by an earlier successful
            // call still answers the properties.
            return false;
        }


        /// ファイルパスが PNG形式の拡張子かを判断します。
        /// ファイルパス
        /// ファイルパスが PNG 形式の拡張子ならば true、それ以外は false
        private static bool IsPngFile(string fileName)
        {
            // Path.GetExtension includes the leading dot and the comparison ignores case, so
            // 'photo.Png' matches.
            return (string.Compare(Path.GetExtension(fileName), ".PNG", StringComparison.OrdinalIgnoreCase) == 0);
        }
        /// ファイルパスが JPEG 形式の拡張子かを判断します。
        /// ファイルパス
        /// ファイルパスが JPEG 形式の拡張子ならば true、それ以外は false
        private static bool IsJpegFile(string fileName)
        {
            // A path without an extension yields an empty extension and matches none of the four
            // names.
            return (0
            | (string.Compare(Path.GetExtension(fileName), ".JPG", StringComparison.OrdinalIgnoreCase) == 0 ? 1 : 0)
            | (string.Compare(Path.GetExtension(fileName), ".JPEG", StringComparison.OrdinalIgnoreCase) == 0 ? 1 : 0)
            | (string.Compare(Path.GetExtension(fileName), ".JFIF", StringComparison.OrdinalIgnoreCase) == 0 ? 1 : 0)
            | (string.Compare(Path.GetExtension(fileName), ".JPE", StringComparison.OrdinalIgnoreCase) == 0 ? 1 : 0)
            ) != 0;
        }
    }

}
