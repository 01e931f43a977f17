/*
 * Merges several image files into one PDF by asking FileEncodeManager for the encoder that matches
 * the save setting and casting it to IPDFEncoder. The cast throws InvalidCastException if the
 * setting yields any other encoder. The progress handler is attached before Merge runs, so it
 * receives the merge's progress events.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mivolix.Imaging.IO;

namespace ScanManager
{
    internal static class PDFEncodeManager
    {

        /// <summary>
        /// 複数の画像ファイルを１つの PDF に出力します。
        /// </summary>
        /// <param name="saveSetting">SaveSetting。</param>
        /// <param name="files">出力するファイルのパスのリスト。</param>
        /// <param name="file">出力先 PDFのファイルパス。</param>
        /// <param name="progressChangedEventHandler">進捗通知ハンドラ</param>
        /// <remarks>
        /// 進捗報告は <paramref name="progressChangedEventHandler" /> で行います。
        /// </remarks>
        internal static void Merge(SaveSetting saveSetting, IEnumerable<string> files, string file, ProgressChangedEventHandler progressChangedEventHandler)
        {
            FileEncodeManager manager = new FileEncodeManager();
            IFileEncoder encoder = manager.CreateEncoder(saveSetting);

            IPDFEncoder pdf = (IPDFEncoder)encoder;
            encoder.ProgressChanged += progressChangedEventHandler;
            pdf.Merge(files.ToArray(), file);
        }

    }
}
