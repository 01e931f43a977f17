/*
 * Holds one import's folder and up to three file names (a front image, an optional back image and
 * an optional OCR file) and joins each name onto the folder when a path is read. A name left empty
 * makes its path property return null rather than the bare folder.
 */
using System.IO;

namespace DralaNia
{
    public class ImportFileInfo
    {
        public string FolderPath { get; set; } = string.Empty;

        public string ImageFileName { get; set; } = string.Empty;
        public string BackImageFileName { get; set; } = string.Empty;
        public string OcrFileName { get; set; } = string.Empty;

        /// <summary>
        /// These flags test only that a name is set, not that the file exists on disk.
        /// </summary>
        public bool IsBackImageFileExist { get { return !string.IsNullOrEmpty(BackImageFileName); } }
        public bool IsOcrFileExist { get { return !string.IsNullOrEmpty(OcrFileName); } }

        public string ImageFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(ImageFileName))
                {
                    return null;
                }
                // Path.Combine joins the parts, so FolderPath "scans" with ImageFileName "a.jpg"
                // gives "scans\a.jpg" on Windows.
                return Path.Combine(FolderPath, ImageFileName);
            }
        }

        public string BackImageFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(BackImageFileName))
                {
                    return null;
                }
                return Path.Combine(FolderPath, BackImageFileName);
            }
        }

        public string OcrFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(OcrFileName))
                {
                    return null;
                }
                return Path.Combine(FolderPath, OcrFileName);
            }
        }
    }
}
