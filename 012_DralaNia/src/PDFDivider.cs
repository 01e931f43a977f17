using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DocumentCaptureCore;
using Mivolix.Action;

namespace DralaNia
{
    /// <summary>
    /// Splits a PDF into one JPEG per page with PDFConverter.exe, which lies beside the program.
    /// </summary>
    public class PDFDivider
    {
        /// <summary>
        /// The page images in page order, written into dstFolder; null when the PDF cannot be
        /// converted.
        /// </summary>
        public async Task<List<IFileInfo>> DivideByPage(ImportFileInfo inputInfo, string dstFolder)
        {
            var startInfo = new ProcessStartInfo(SpecialPath.PdfConverterExePath,
                $"\"/file:{inputInfo.ImageFilePath}\" \"/outdir:{dstFolder}\" /fmt:jpg")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            var exitCode = await Task.Run(() =>
            {
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            });
            if (exitCode != 0)
            {
                return null;
            }

            // PDFConverter names the pages <name>_0.jpg, <name>_1.jpg, ... from the first page.
            var name = Path.GetFileNameWithoutExtension(inputInfo.ImageFileName);
            var pagePattern = new Regex("^" + Regex.Escape(name) + @"_(\d+)\.jpg$", RegexOptions.IgnoreCase);
            return Directory.EnumerateFiles(dstFolder)
                .Select(file => new { file, match = pagePattern.Match(Path.GetFileName(file)) })
                .Where(x => x.match.Success)
                .OrderBy(x => int.Parse(x.match.Groups[1].Value))
                .Select(x => (IFileInfo)new TargetFileInfo(x.file))
                .ToList();
        }
    }
}
