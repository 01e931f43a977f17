/*
 * Scans a JPEG file's marker segments to find the frame size and the JFIF density. Read checks the
 * start-of-image marker, then walks the file segment by segment. When a start-of-frame or APP0
 * marker appears, ReadSOF or ReadApp0 parses it and rewinds to just after the marker, so the
 * shared code can still read the segment length and skip the body. Read succeeds only once both
 * segments have been seen. Reaching end-of-image, a bad length, the end of the file or any
 * exception yields false.
 */
using Mivolix.OCR.Accounting;
using System;
using System.IO;
namespace DralaNia.Helper.Imaging
{
    /// Jpeg ファイルの情報を読み込むクラスです。
    class JpegInfoReader : IImageInfoReader, IImageInfo
    {
        #region Constants
        private const ushort APP0 = 0xFFE0;
        private const ushort SOI = 0xFFD8;
        private const ushort EOI = 0xFFD9;
        #endregion

        #region Private functions
        /// ビッグエンディアンで2バイト分読み込みます。
        /// ビッグエンディアンの整数型値
        private ushort ReadUShort(FileStream fs)
        {
            // Big-endian: the first byte read is the high one. At end of stream ReadByte returns
            // -1, and the combined value becomes 0xFFFF.
            return (ushort)((fs.ReadByte() << 8) | fs.ReadByte());
        }
        #endregion

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int XResolution { get; private set; }
        public int YResolution { get; private set; }

        public JpegInfoReader()
        {
            // 96 is what the resolutions report unless an APP0 segment gives a density in dots per
            // inch or per centimeter.
            XResolution = YResolution = 96;
        }
        /// jpeg ファイルを読み込みます。
        /// 読み込んだ画像ファイルの情報に関するオブジェクト
        public bool Read(string fileName)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    ushort chunckSize = 0;
                    bool isEncounterdSOFMarker = false;         // start of frame marker.
                    bool isEncounterdApp0 = false;
                    // The file must begin with the start-of-image marker; anything else is
                    // rejected without scanning.
                    ushort tag = ReadUShort(fs);
                    if (tag != SOI)
                    {
                        return false;
                    }
                    do
                    {
                        tag = ReadUShort(fs);
                        // start of frame
                        if (IsSOFMarker(tag))
                        {
                            ReadSOF(fs);
                            isEncounterdSOFMarker = true;
                        }
                        // application default segment
                        if (tag == APP0)
                        {
                            ReadApp0(fs);
                            isEncounterdApp0 = true;
                        }
                        // Both segments are required, so a file with a frame header but no APP0
                        // returns false even though Width and Height were already set.
                        if (isEncounterdSOFMarker & isEncounterdApp0)
                        {
                            return true;
                        }
                        if (tag == EOI)
                        {
                            return false;
                        }
                        // get segment size
                        chunckSize = ReadUShort(fs);
                        // The length field counts its own two bytes, so a value of 2 or less
                        // leaves no body to skip and is treated as invalid.
                        if (chunckSize <= 2)
                        {
                            return false;
                        }
                        // skip the rest of the segment.
                        fs.Seek(chunckSize - 2, SeekOrigin.Current);
                    } while (fs.Position < fs.Length - 1);
                    return false;
                }
            }
            catch { }
            return false;
        }
        /// マーカーがスタートフレームマーカーかどうかを検査します。
        /// 検査対象のマーカー
        /// 指定するマーカーが SOF であれば true、それ以外は false
        private static bool IsSOFMarker(ushort marker)
        {
            return (marker >= 0xFFC0 && marker <= 0xFFCF && marker != 0xFFC4 && marker != 0xFFC8 && marker != 0xFFCC);
        }
        /// アプリケーションデフォルトセグメント（APP0）を読み、解像度など情報を取得します。
        /// 現在読み込み中のファイルストリーム
        private long ReadApp0(FileStream fs)
        {
            // Starts with the stream just after the APP0 marker and reads the length, the 5-byte
            // identifier, the 2-byte version and the density fields. It then seeks back so Read's
            // common step can read the length and skip the segment; the start position is also
            // returned.
            byte[] tmpBuf = new byte[16];
            // remember position
            long pos = fs.Position;
            // get segment size
            ReadUShort(fs);
            fs.Read(tmpBuf, 0, 5);     // ASCIZ data
            if (!IsJFIF(tmpBuf))
            {
                // A non-JFIF APP0 ends the whole Read, because the exception is caught there and
                // Read returns false.
                throw new InvalidDataException();
            }

            // major version information and minor version information.
            ReadUShort(fs);

            // After the version, the stream stands at the units byte that ReadResolution reads
            // first.
            ReadResolution(fs);

            // adujst position.
            fs.Seek(pos, SeekOrigin.Begin);
            return pos;
        }

        private void ReadResolution(FileStream fs)
        {
            // Units byte: 1 means the densities are dots per inch and 2 means dots per centimeter.
            // Any other value, including 0, leaves both resolutions unchanged and the density
            // bytes unread.
            int res;
            // get x- and y- resolution
            res = (fs.ReadByte());
            // dpi
            if (res == 1)
            {
                XResolution = ReadUShort(fs);
                YResolution = ReadUShort(fs);
                return;
            }
            // dot/cm
            if (res == 2)
            {
                // Dots per centimeter times 2.54 gives dots per inch, rounded: 118 becomes 299.72,
                // then 300.
                XResolution = (int)Math.Round(ReadUShort(fs) * 2.54);
                YResolution = (int)Math.Round(ReadUShort(fs) * 2.54);
                return;
            }
        }
        /// ヘッダにJPEG File Interchange Format（JFIF） 識別文字列があるかチェックします。
        /// ヘッダのバイト配列
        /// JFIF 文字列が格納されていれば true、それ以外は false
        private static bool IsJFIF(byte[] buf)
        {
            bool ret = false;
            if (buf[0] == 'J' && buf[1] == 'F' && buf[2] == 'I' && buf[3] == 'F' && buf[4] == '\0')
            {
                ret = true;
            }
            return ret;
        }
        /// スタートフレームマーカー（SOF）を読み、オブジェクトに情報を取得します。
        /// 対象のイメージファイル
        /// 読み取る前に開始したファイルポジションのストリーム位置
        private long ReadSOF(FileStream fs)
        {
            // Like ReadApp0, it rewinds to just after the marker when done. The frame header
            // stores height before width, each as a big-endian 16-bit value.
            long pos = fs.Position;
            // skip segment length (2 bytes) and sample precision (1 byte)
            fs.Seek(3, SeekOrigin.Current);
            Height = ReadUShort(fs);
            Width = ReadUShort(fs);
            fs.ReadByte();
            // rewind position
            fs.Seek(pos, SeekOrigin.Begin);
            return pos;
        }
    }
}
