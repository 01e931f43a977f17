/*
 * Part of TemplateDataManager, a partial class that manages a template's working data. The code
 * restores backed-up resource files for undo and copies external files into the template data
 * directory. It sizes photo decoding from frame size and paper area, and switches the layout
 * between vertical and horizontal by rotating frames, photos, cliparts and messages in the shared
 * TemplateData. It converts the frame margin to and from millimetres and raises PropertyChanged
 * after each change. It also holds file-naming constants, exception types, z-order values and item
 * count limits.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;

using Newtonsoft.Json;
using System.Windows;
using EPPlus.Util;


namespace EPPlus.Data
{
    public partial class TemplateDataManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Read-only access to _data; the IsVertical and FrameMargin setters below change the
        /// template through this property.
        /// </summary>
        public TemplateData Data => _data;

        #region Undo
        /// <summary>
        /// If the resource file is still in the working directory, its backup is discarded;
        /// otherwise the backup is copied back to the working directory. If neither copy exists,
        /// FileNotFoundException is thrown before the reference count is touched, so the count
        /// rises only when the file is actually available.
        /// </summary>
        public void RestoreResourceFileForUndo(string fileName)
        {
            var workDirPath = TemplateDataDirPath;
            var filePath = Path.Combine(workDirPath, fileName);
            var undoManager = ProjectManager.GetInstance().UndoManager;
            if (File.Exists(filePath))
            {
                undoManager.RemoveBackupFile(fileName);
            }
            else if (File.Exists(Path.Combine(undoManager.BackupDirPath, fileName)))
            {
                undoManager.RestoreBackupFile(fileName, filePath);
            }
            else
            {
                throw new FileNotFoundException();
            }
            IncResourceFileReferenceCount(fileName);
        }
        #endregion
        #region working directory

        /// <summary>
        /// Naming constants for the data directory, info file and temporary files; the template and
        /// user encodings are both UTF-8.
        /// </summary>
        private static readonly string DATA_DIR_PREFIX = "Data_";
        public static readonly string INFO_JSON_FILENAME = "_info.json";
        public static readonly string TEMP_FILE_PREFIX = "enp.";
        public static readonly string TEMP_FILE_SUFFIX = ".tmp";
        public static readonly string TEMPLATES_SAVE_DIR_NAME = "Templates";
        public static readonly Encoding MivolixTemplateEncoding = Encoding.UTF8;
        public static readonly Encoding UserTemplateEncoding = Encoding.UTF8;

        /// <summary>
        /// Internal exception types for working-directory, template-file, info-JSON, stamp and save
        /// failures. Each one only carries an optional message.
        /// </summary>
        [Serializable]
        internal class WorkingDirectoryException : Exception
        {
            public WorkingDirectoryException() { }
            public WorkingDirectoryException(string message) : base(message) { }
        }
        [Serializable]
        internal class OpenTemplateFileException : Exception
        {
            public OpenTemplateFileException() { }
            public OpenTemplateFileException(string message) : base(message) { }
        }
        [Serializable]
        internal class TemplateFileStructureException : Exception
        {
            public TemplateFileStructureException() { }
            public TemplateFileStructureException(string message) : base(message) { }
        }
        [Serializable]
        internal class TemplatePaparSizeException : Exception
        {
            public TemplatePaparSizeException() { }
            public TemplatePaparSizeException(string message) : base(message) { }
        }
        [Serializable]
        internal class ReadInfoJsonException : Exception
        {
            public ReadInfoJsonException() { }
            public ReadInfoJsonException(string message) : base(message) { }
        }
        [Serializable]
        internal class UnknownJsonVersionException : Exception
        {
            public UnknownJsonVersionException() { }
            public UnknownJsonVersionException(string message) : base(message) { }
        }
        [Serializable]
        internal class StampFileNotFoundException : Exception
        {
            public StampFileNotFoundException() { }
            public StampFileNotFoundException(string message) : base(message) { }
        }

        [Serializable]
        internal class StampFileCopyException : Exception
        {
            public StampFileCopyException() { }
            public StampFileCopyException(string message) : base(message) { }
        }

        [Serializable]
        internal class TemplateNotLoadedException : Exception
        {
            public TemplateNotLoadedException() { }
            public TemplateNotLoadedException(string message) : base(message) { }
        }
        [Serializable]
        internal class SaveTemplateFileException : Exception
        {
            public SaveTemplateFileException() { }
            public SaveTemplateFileException(string message) : base(message) { }
        }
        #endregion

        #region Stickers
        /// <summary>
        /// テンプレートにファイルをコピーして、パスを返す。
        /// 失敗時は空文字を返す。
        /// </summary>
        /// <param name="srcFilePath">コピー元のパス</param>
        /// <param name="changeName">ファイル名を変更するかどうか</param>
        /// <returns></returns>
        public string FileCopyToLocal(string srcFilePath, bool changeName)
        {
            // Any failure (copy error, name clash, invalid path) is caught below and turned into
            // an empty string, so callers must check for string.Empty rather than catch
            // exceptions.
            var workDirPath = TemplateDataDirPath;
            string fileName;
            string destPath = string.Empty;

            try
            {
                if (changeName)
                {
                    // A GUID name keeps the source extension and is regenerated until no file with
                    // that name exists in the working directory.
                    do
                    {
                        fileName = Guid.NewGuid().ToString() + Path.GetExtension(srcFilePath);
                        destPath = Path.Combine(workDirPath, fileName);
                    } while (File.Exists(destPath));
                }
                else
                {
                    // Keeping the original name means File.Copy throws if a file of that name
                    // already exists, and the method then returns an empty string.
                    fileName = Path.GetFileName(srcFilePath);
                    destPath = Path.Combine(workDirPath, fileName);
                }

                File.Copy(srcFilePath, destPath);
                if (File.Exists(destPath))
                {
                    // The read-only flag is cleared on the copy so the template's own file can
                    // later be changed or deleted.
                    FileAttributes attr = File.GetAttributes(destPath);
                    File.SetAttributes(destPath, attr & ~FileAttributes.ReadOnly);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return destPath;
        }
        #endregion

        #region Photos

        internal Size GetMaxDecodeSizeForFramePhoto(TemplateImageFrame frame)
        {
            Size size = Size.Empty;
            if (frame != null)
            {
                // The threshold is a base rectangle area of 10,000,000. Below it the frame size is
                // doubled for decoding. For example, a 300x200 frame on a small paper becomes
                // 600x400, and FloorToQVGA leaves that unchanged.
                var threshold = 1000000 * 10;
                var baseRect = PrintManager.GetInstance().BaseRect;
                var factor = baseRect.Width * baseRect.Height < threshold ? 2.0 : 1.0;
                size = new Size(frame.Width * factor, frame.Height * factor);
            }
            return FloorToQVGA(size);
        }

        internal Size GetMaxDecodeSizeForFramePhotoForUI(TemplateImageFrame frame)
        {
            Size size = Size.Empty;
            if (frame != null)
            {
                // Same threshold as the print version, but with half the factors (1.0 or 0.5), so
                // the on-screen decode size is half the print decode size.
                var threshold = 1000000 * 10;
                var baseRect = PrintManager.GetInstance().BaseRect;
                var factor = baseRect.Width * baseRect.Height < threshold ? 1.0 : 0.5;
                size = new Size(frame.Width * factor, frame.Height * factor);
            }
            return FloorToQVGA(size);
        }

        /// <summary>
        /// Scales a size up, keeping its aspect ratio, until its short side reaches 240 (at 4:3 or
        /// wider) or its width reaches 320. For example, 200x100 becomes 480x240 and 100x200
        /// becomes 320x640. Sizes already large enough are returned unchanged.
        /// </summary>
        internal static Size FloorToQVGA(Size size)
        {
            var factor = double.NaN;
            if (size.Width / size.Height >= (4.0 / 3.0))
            {
                if (size.Height < 240.0)
                {
                    factor = 240.0 / size.Height;
                }
            }
            else
            {
                if (size.Width < 320.0)
                {
                    factor = 320.0 / size.Width;
                }
            }

            if (!double.IsNaN(factor))
            {
                return new Size(size.Width * factor, size.Height * factor);
            }
            return size;
        }

        /// <summary>
        /// Like GetMaxDecodeSizeForFramePhoto, but the area is taken from the first two entries of
        /// paperSize. Media "JK" or "DL" always uses factor 1.0 whatever the area.
        /// </summary>
        internal static Size GetMaxDecodeSize(TemplateImageFrame frame, string media, dynamic paperSize)
        {
            Size size = Size.Empty;
            if (frame != null)
            {
                var threshold = 1000000 * 10;
                var baseRect = PrintManager.GetInstance().BaseRect;
                dynamic full = paperSize[0] * paperSize[1];
                var factor = full < threshold ? 2.0 : 1.0;
                if(media == "JK" || media == "DL")
                {
                    factor = 1.0;
                }
                size = new Size(frame.Width * factor, frame.Height * factor);
            }
            return FloorToQVGA(size);
        }
        #endregion

        #region IsVertical
        public bool IsVertical
        {
            get
            {
                return Data.IsVerticalLayout;
            }
            set
            {
                // The flip runs only when the template allows rotation and the orientation
                // actually changes, so setting the same value does nothing and raises no event.
                if (IsRotatable() && IsVertical != value)
                {
                    // Turn Vertical/Horizontal
                    Data.size = new int[] { Data.size[1], Data.size[0] };
                    // Swapping both elements of the size and top-left arrays turns the paper's own
                    // extent and offset by 90 degrees.
                    Data.topleft = new int[] { Data.topleft[1], Data.topleft[0] };
                    Data.IsVerticalLayout = value;
                    var baseRect = PrintManager.GetInstance().BaseRect;
                    for (var i = 0; i < Data.imageFrames.Count(); i++)
                    {
                        if (value)
                        {
                            // Turning vertical maps (left, top) to (top, Height minus right edge).
                            // For example, a 200x80 frame at (100, 50) with a base height of 1000
                            // moves to (50, 700) and becomes 80x200.
                            Data.imageFrames[i].topleft = new float[] { Data.imageFrames[i].topleft[1], (float)baseRect.Height - (Data.imageFrames[i].topleft[0] + Data.imageFrames[i].size[0]) };
                        }
                        else
                        {
                            Data.imageFrames[i].topleft = new float[] { (float)baseRect.Height - (Data.imageFrames[i].topleft[1] + Data.imageFrames[i].size[1]), Data.imageFrames[i].topleft[0] };
                        }
                        Data.imageFrames[i].size = new int[] { Data.imageFrames[i].size[1], Data.imageFrames[i].size[0] };
                    }
                    var resetSorted = Data.imageFrames;
                    // Going back to horizontal renumbers frames in reading order, top first and
                    // then left. Going vertical keeps the list order. Indices start at 1.
                    if (value == false)
                    {
                        resetSorted = Data.imageFrames.OrderBy(frame => frame.Top).ThenBy(frame => frame.Left).ToList();
                    }
                    foreach (var frame in Data.imageFrames)
                    {
                        var resetIndex = resetSorted.IndexOf(frame) + 1;
                        frame.index = resetIndex;
                        // Each photo is looked up by the newly assigned frame index and refitted
                        // to its rotated frame.
                        TemplatePhoto photo = Data.GetFramePhoto(resetIndex);
                        if (photo != null)
                        {
                            InitializePhotoToFitImageFrame(photo, frame);
                        }
                    }
                    var additionalPhotos = Data.AdditionalPhotos;
                    if (additionalPhotos != null)
                    {
                        foreach (var photo in additionalPhotos)
                        {
                            // Additional photos are updated through their position in the main
                            // photos list, so the change lands on the entry stored in Data.photos.
                            var index = Data.photos.IndexOf(photo);
                            Data.photos[index].center = CalculateRotatedCenter(Data.photos[index].center, value, baseRect);
                        }
                    }
                    for (var i = 0; i < Data.cliparts.Count(); i++)
                    {
                        Data.cliparts[i].center = CalculateRotatedCenter(Data.cliparts[i].center, value, baseRect);
                    }
                    for (var i = 0; i < Data.messages.Count(); i++)
                    {
                        Data.messages[i].center = CalculateRotatedCenter(Data.messages[i].center, value, baseRect);
                    }
                    PropertyChanged?.Invoke(this, IsVerticalChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Centers are measured from the paper's middle. Vertical maps (x, y) to (y, -x), and
        /// horizontal maps it back to (-y, x). For example, (30, -40) turns vertical as (-40, -30).
        /// </summary>
        private float[] CalculateRotatedCenter(float[] center, bool isVertical, Rect paperRect)
        {
            var rotatedCenter = new float[2];
            if (isVertical)
            {
                rotatedCenter = new float[] { center[1], -center[0] };
            }
            else
            {
                rotatedCenter = new float[] { -center[1], center[0] };
            }
            return AdjustCenter(rotatedCenter, isVertical, paperRect);
        }

        /// <summary>
        /// The allowed range is plus or minus half of paperRect's Right and Bottom, swapped for
        /// horizontal. A center outside that range is moved to the middle (0, 0). For example, with
        /// Right 1000 and Bottom 700 in vertical mode, (0, 600) is reset because y is outside ±350.
        /// </summary>
        private float[] AdjustCenter(float[] center, bool isVertical, Rect paperRect)
        {
            var verticalLimit = isVertical ? paperRect.Right * 0.5 : paperRect.Bottom * 0.5;
            var horizontalLimit = isVertical ? paperRect.Bottom * 0.5 : paperRect.Right * 0.5;
            var minX = -verticalLimit;                                                                                                     // xが取れる最小値
            var maxX = verticalLimit;                                                                                                      // xが取れる最大値
            var minY = -horizontalLimit;                                                                                                   // yが取れる最小値
            var maxY = horizontalLimit;                                                                                                    // yが取れる最大値
            if (center[0] < minX || center[0] > maxX || center[1] < minY || center[1] > maxY)
            {
                center[0] = .0f;
                center[1] = .0f;
            }
            return center;
        }

        public double FrameMargin
        {
            get
            {
                // VergeWidth is stored in units of 1/360 inch and returned in millimetres, so 360
                // gives 25.4 mm. A disabled frame always reports zero.
                if (Data.IsFrameEnabled)
                {
                    return Data.VergeWidth / 360.0 * 25.4;
                }
                else
                {
                    return .0;
                }
            }
            set
            {
                // The comparison uses the getter, so setting 0 while the frame is disabled changes
                // nothing and raises no event.
                if (FrameMargin != value)
                {
                    if (Data.vergeData == null)
                    {
                        Data.vergeData = new TemplateVergeData();
                    }
                    // The value is rounded to whole units: 5 mm is stored as 71 (70.87 rounded),
                    // and the getter then returns about 5.009 mm, not exactly 5.
                    Data.VergeWidth = (int)Math.Round(value * 360.0 / 25.4);
                    PropertyChanged?.Invoke(this, FrameMarginChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Cached event arguments, so each notification reuses one instance instead of allocating a
        /// new one.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsVerticalChangedEventArgs = new PropertyChangedEventArgs("IsVertical");
        private static readonly PropertyChangedEventArgs FrameMarginChangedEventArgs = new PropertyChangedEventArgs("FrameMargin");
        #endregion
        /// <summary>
        /// Z-order values in ascending layers: photo frames, body, photo details, an item band from
        /// 1000 to 1999, date/time, then sendee just below sender.
        /// </summary>
        private static readonly int PhotoFrameZIndex = 100;
        private static readonly int BodyZIndex = 200;
        private static readonly int PhotoDetailsZIndex = 500;
        private static readonly int ItemZIndexBase = 1000;
        private static readonly int ItemZIndexMax = 1999;
        private static readonly int DateTimeZIndexBase = 2000;
        private static readonly int SenderZIndex = 3001;
        private static readonly int SendeeZIndex = 3000;

        private static readonly int MAX_ADDITIONAL_PHOTO_NUM = 10; // この数字を上回ってはいけない
        private static readonly int MAX_CLIPART_NUM = 20; // この数字を上回ってはいけない
        private static readonly int MAX_MESSAGE_NUM = 30; // この数字を上回ってはいけない
    }
}
