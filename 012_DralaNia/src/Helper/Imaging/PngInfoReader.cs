/*
 * Reads a PNG file's size from its IHDR chunk and its resolution from a pHYs chunk. Read checks
 * the 8-byte signature, and ReadIHDRChunk then takes width and height and leaves the stream at the
 * next chunk. Read then walks chunks by length, name, data and CRC until it finds pHYs, whose
 * result becomes Read's result. A file without a usable pHYs chunk makes Read return false even
 * though Width and Height are already set; any exception also yields false.
 */
using Mivolix.OCR.Accounting;
using System;
using System.IO;
namespace DralaNia.Helper.Imaging
{
    /// Png ファイルの情報を読み込むクラスです。
    /// http://rosettacode.org/wiki/Read_a_PNG_file/C
    class PngInfoReader : IImageInfoReader, IImageInfo
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int XResolution { get; private set; }
        public int YResolution { get; private set; }

        public PngInfoReader()
        {
            // 96 remains the reported resolution until a pHYs chunk is read.
            XResolution = YResolution = 96;
        }
        /// ビッグエンディアンで2バイト分読み込みます。
        /// ビッグエンディアンの整数型値
        private ushort ReadUShort(FileStream fs)
        {
            return (ushort)((fs.ReadByte() << 8) | fs.ReadByte());
        }
        /// ビッグエンディアンで4バイト分読み込みます。
        /// ビッグエンディアンの整数型値
        private ulong ReadULong(FileStream fs)
        {
            // Big-endian: the first byte read is the most significant, combined in int arithmetic
            // before the cast to ulong.
            return (ulong)((fs.ReadByte() << 24) | (fs.ReadByte() << 16) | (fs.ReadByte() << 8) | fs.ReadByte());
        }
        /// PNG ファイルを読み込みます。
        /// 読み込んだ画像ファイルの情報に関するオブジェクト
        public bool Read(string fileName)
        {
            try
            {
                var chunkName = new byte[4];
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
                    // https://www.w3.org/TR/2003/REC-PNG-20031110/
                    do
                    {
                        // get chunk size
                        long sz = (long)ReadULong(fs);
                        // A zero length stops the scan with false, so reaching a chunk with no
                        // data, such as the final one, ends the search.
                        if (sz <= 0)
                        {
                            return false;
                        }

                        // そのチャンクが pHYs　かどうか
                        fs.Read(chunkName, 0, 4);
                        if (Is_pHYsChunk(chunkName))
                        {
                            // The result of ReadpHYsChunk is returned directly, so the scan stops
                            // at the first pHYs chunk whether or not it was valid.
                            return ReadpHYsChunk(fs, sz);
                        }
                        // skip chunk data (chunkSize) and CRC (4 bytes)
                        fs.Seek(sz + 4, SeekOrigin.Current);
                    } while (fs.Position < fs.Length - 1);
                    return false;
                }
            }
            catch
            {
                // do nothing
            }
            return false;
        }

        /// 現在のストリームから pHYsチャンクデータを読み込みます。
        /// 読み込み中のストリームを指すストリームオブジェクト
        /// pHYs チャンクデータのサイズ（バイト数）
        /// pHYs チャンクを設定できた場合は true、そうでなければ false
        private bool ReadpHYsChunk(FileStream fs, long chunkSize)
        {
            // 読み込んだチャンクサイズが 9 (bytes) ないと正しくない形式
            if (chunkSize != 9)
            {
                // The 9 bytes hold two 4-byte densities and one unit byte; any other length is
                // rejected before anything is read.
                return false;
            }
            // X and Y dot pep 
            XResolution = (int)Math.Round((ReadULong(fs) / 100.0) * 2.54);
            // Pixels per meter divided by 100 gives per centimeter, and times 2.54 gives per inch:
            // 3780 becomes 37.8 * 2.54 = 96.012, rounded to 96.
            YResolution = (int)Math.Round((ReadULong(fs) / 100.0) * 2.54);
            // A flag byte. if 0, unit is unknow.
            if (fs.ReadByte() == 0)
            {
                // The resolutions are already overwritten when the unit byte turns out to be 0, so
                // they keep the converted values although false is returned.
                return false;
            }
            return true;
        }

        /// 現在のストリームから IHDR チャンクデータを読み込みます。
        /// 対象のストリームオブジェクト
        /// ストリームのメンバを取得できた場合は true、そうでなければ false
        private bool ReadIHDRChunk(FileStream fs)
        {
            long chunkSize;
            long pos = 0;
            // remember position
            pos = fs.Position;
            // Expects the stream right after the signature, at the IHDR length. Afterwards it
            // seeks back and skips the length and name (8 bytes), the data and the 4-byte CRC:
            // with the usual length 13 it moves 25 bytes to file offset 33, the start of the next
            // chunk.
            chunkSize = (long)ReadULong(fs);

            // IHDR チャンク名の検査
            if (ReadULong(fs) != 0x49484452)
            {
                return false;
            }

            // データの幅と高さを取得
            Width = (int)ReadULong(fs);
            // Width and Height are set here and stay set even if Read later returns false.
            Height = (int)ReadULong(fs);
            // ビット深度とカラータイプは無視
            fs.ReadByte();
            fs.ReadByte();
            // アドレスを元に戻す
            fs.Seek(pos, SeekOrigin.Begin);
            // IHDR チャンク分ポジションを進める
            fs.Seek(8 + chunkSize + 4, SeekOrigin.Current);
            return true;
        }
        /// 指定する バイト配列 が pHYs のチャンク名になっているかどうか検査します。
        /// PNG ファイルのバイト配列
        /// 指定する配列が pHYs ならば true、それ以外は false
        private static bool Is_pHYsChunk(byte[] chunkName)
        {
            return (chunkName[0] == 'p' && chunkName[1] == 'H' && chunkName[2] == 'Y' && chunkName[3] == 's');
        }
        /// PNG ファイルのシグネチャが正しいかどうか検査します。
        /// 対象の PNG ファイル
        /// シグネチャが正しければ true、正しくなければ false
        private static bool ValidateHeader(FileStream fs)
        {
            // A file shorter than 8 bytes leaves the rest of the array zero, so it fails the
            // comparison.
            byte[] header = new byte[8];
            fs.Read(header, 0, 8);
            if (header[0] == 0x89 && header[1] == 0x50 && header[2] == 0x4E && header[3] == 0x47 && header[4] == 0x0D && header[5] == 0x0A && header[6] == 0x1A && header[7] == 0x0A)
            {
                return true;
            }
            return false;
        }

    }

}
