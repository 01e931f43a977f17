/*
 * Builds destination file names in the receipt image folder for one imported item. Each name is
 * today's date as ddMMyyyy plus a five-digit sequence one past the highest already there, so calls
 * on the same day keep counting up.
 */
using ReceiptDB;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DralaNia
{
    /// <summary>
    /// Services/Tools for importing files to database
    /// </summary>
    public static class ImportImageFilesUtility
    {
        /// <summary>
        /// Gets the database folder.
        /// </summary>
        public static string OutputFolder
        {
            get
            {
                return SpecialPath.ReceiptDBImageFolder;
            }
        }

        /// <summary>
        /// Create new receipt file name and ocr image file name with valid sequence 
        /// </summary>
        /// <param name="isOcrFileExist"></param>
        /// <param name="isBackImageFileExist"></param>
        /// <returns></returns>
        public static ImportFileInfo CreateOutputFileInfo(bool isOcrFileExist, bool isBackImageFileExist)
        {
            var dir = new DirectoryInfo(OutputFolder);
            var baseFilename = DateTime.Now.ToString("ddMMyyyy");

            // Only names ending in an underscore, five digits and .rcp give a sequence, and an
            // empty folder gives 0; if the highest is 7, the next image is named with 00008.
            var maxFileSeq = dir.EnumerateFiles(baseFilename + "_?????.rcp")
                .Select(fi => Regex.Match(fi.Name, @"(?i)_(\d{5})\.rcp"))
                .Where(m => m.Success)
                .Select(m => int.Parse(m.Groups[1].Value))
                .DefaultIfEmpty(0).Max();

            var outputFileName = string.Format("{0}_{1:d5}.rcp", baseFilename, maxFileSeq + 1);
            var ocrImageFileName = string.Empty;
            if (isOcrFileExist)
            {
                // The OCR image shares the front image's number with a _g suffix, so the regex
                // above never counts it.
                ocrImageFileName = string.Format("{0}_{1:d5}_g.rcp", baseFilename, maxFileSeq + 1);
            }

            var backImageFileName = string.Empty;
            if (isBackImageFileExist)
            {
                // The back image takes the next number in plain form, so later scans count it:
                // front 00008, back 00009.
                backImageFileName = string.Format("{0}_{1:d5}.rcp", baseFilename, maxFileSeq + 2);
            }

            var info = new ImportFileInfo()
            {
                FolderPath = OutputFolder,
                ImageFileName = outputFileName,
                BackImageFileName = backImageFileName,
                OcrFileName = ocrImageFileName,
            };

            return info;
        }
    }
}
