using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    /// <summary>
    /// The scanned pages of one session and the progress shown while they come in and are saved.
    /// As the image view of a scan it adds each page the driver delivers to its image database;
    /// the edit mode says how the pages are enhanced (automatically as documents or photos, or not
    /// at all in the custom mode).
    /// </summary>
    public class ImagesRepresentation : ProgressInfoViewModel, IImageView
    {
        private readonly ScanController scanController;
        private EditMode editMode = EditMode.Initital;

        /// <param name="database">The pages to show; null starts an empty database.</param>
        public ImagesRepresentation(ImageDatabase database, ScanController scanController)
        {
            Database = database ?? new ImageDatabase();
            this.scanController = scanController;
        }

        public ImageDatabase Database { get; }

        #region IImageView

        public void AddImage(string file, string grayfilepath = null, string rawFilePath = null, ImageEnhancedInfo info = null, bool IsScanning = true, bool IsADF = false)
        {
            lock (Database)
            {
                if (!Database.AddImage(file, true))
                {
                    return;
                }
                int index = Database.ItemCount - 1;
                if (!string.IsNullOrEmpty(grayfilepath))
                {
                    Database.SetImageProperty(index, ImageDatabase.KEY_GRAY_IMAGE, grayfilepath);
                }
                if (!string.IsNullOrEmpty(rawFilePath))
                {
                    Database.SetImageProperty(index, ImageDatabase.KEY_RAW_IMAGE, rawFilePath);
                }
                Database.SetImageProperty(index, ImageDatabase.KEY_ENHANCE_INFO, info ?? new ImageEnhancedInfo { ModelId = ModelId });
                Database.SetImageProperty(index, ImageDatabase.KEY_UNITTYPE_ADF, IsADF);
                Database.SetImageProperty(index, ImageDatabase.KEY_ROTATION_ANGLE, Rotation.Rotate0);
                // Each page added here is a sheet of its own.
                Database.SetImageProperty(index, "PaperIndex", index);
            }
            if (IsScanning)
            {
                ProgressText = string.Format("{0} {1}", Properties.Resources.String_PageNumber, Database.ItemCount);
            }
        }

        public void AddOriginalImage(string file, int modelId)
        {
            AddImage(file, null, null, new ImageEnhancedInfo { ModelId = modelId }, false);
        }

        /// <summary>
        /// Sets the edit mode. In the automatic modes the pages already scanned are enhanced again
        /// from their raw images as documents or photos; false when a page could not be enhanced.
        /// </summary>
        public Task<bool> SetEditMode(EditMode eMode)
        {
            editMode = eMode;
            if (eMode != EditMode.Auto_Document && eMode != EditMode.Auto_Photo)
            {
                return Task.FromResult(true);
            }
            var type = eMode == EditMode.Auto_Photo ? ImageProcessor.IMAGE_TYPE.TYPE_PHOTO : ImageProcessor.IMAGE_TYPE.TYPE_DOCUMENT;
            return Task.Run(() =>
            {
                bool allDone = true;
                for (int i = 0; i < Database.ItemCount; i++)
                {
                    var source = Database.GetImageProperty(i, ImageDatabase.KEY_RAW_IMAGE) as string ?? Database.GetImageFile(i).FileName;
                    var info = Database.GetImageProperty(i, ImageDatabase.KEY_ENHANCE_INFO) as ImageEnhancedInfo ?? new ImageEnhancedInfo { ModelId = ModelId };
                    var result = new ImageProcessor(info.ModelId).ProcessImage(source, type, false, eMode == EditMode.Auto_Photo,
                        info.IsColorRestoration, info.IsRedEyeCorrection, out var processed);
                    if (result > ImageProcessor.IMAGE_PROCESS_RESULT_DOCUMENT || processed.Count == 0)
                    {
                        allDone = false;
                        continue;
                    }
                    Database.SetImageProperty(i, ImageDatabase.KEY_RAW_IMAGE, source);
                    Database.UpdateImage(i, processed[0].ProcessedImage);
                }
                return allDone;
            });
        }

        public EditMode GetEditMode()
        {
            return editMode;
        }

        #endregion

        private int ModelId => scanController?.ProjectManager?.Device?.ModelId ?? 0;

        public ProgressChangedEventHandler PrefilterProgressChangedEvent => OnProgressChanged;

        public ProgressChangedEventHandler SaveProgressChangedEvent => OnProgressChanged;

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            IsIndeterminateProgress = false;
            Progress = e.ProgressPercentage;
        }

        public static Rotation GetClockwiseAngle(Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotate0:
                    return Rotation.Rotate90;
                case Rotation.Rotate90:
                    return Rotation.Rotate180;
                case Rotation.Rotate180:
                    return Rotation.Rotate270;
                default:
                    return Rotation.Rotate0;
            }
        }

        public static Rotation GetCounterClockwiseAngle(Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotate0:
                    return Rotation.Rotate270;
                case Rotation.Rotate270:
                    return Rotation.Rotate180;
                case Rotation.Rotate180:
                    return Rotation.Rotate90;
                default:
                    return Rotation.Rotate0;
            }
        }
    }
}
