/*
 * Merges two image database entries into one stitched image through ImageProcessor.ProcessStich.
 * It acts only on exactly two items, mapping their stitch rotations to degrees and the edit mode
 * to the processor's image type. If either item has a raw image, the raw pair is stitched first
 * and stored as the raw image of the lower-indexed entry. The processed files are then stitched
 * into that same entry, whose enhancement and ADF flags combine both inputs. The higher-indexed
 * entry is removed last, and failed stitches end in exceptions.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    internal class StichCommand : IImageCommand
    {
        protected ImageDatabase imageDatabase;
        private ObservableCollection<IImageDbItem> Images;
        protected EditMode EditMode;
        private bool IsVertical;
        /// <summary>
        /// Custom and any unlisted mode map to TYPE_NOT_SUPPORT, which is still passed to the
        /// processor.
        /// </summary>
        private ImageProcessor.IMAGE_TYPE GetImageType(EditMode mode)
        {
            switch (mode)
            {
                case EditMode.Initital:
                    return ImageProcessor.IMAGE_TYPE.TYPE_AUTO;
                case EditMode.Auto_Document:
                    return ImageProcessor.IMAGE_TYPE.TYPE_DOCUMENT;
                case EditMode.Auto_Photo:
                    return ImageProcessor.IMAGE_TYPE.TYPE_PHOTO;
                case EditMode.Custom:
                default:

                    return ImageProcessor.IMAGE_TYPE.TYPE_NOT_SUPPORT;
            }

        }
        /// <summary>
        /// Any unlisted rotation falls back to 0 degrees, the same as Rotate0.
        /// </summary>
        private int GetOrientation(Rotation rot)
        {
            switch (rot)
            {
                case Rotation.Rotate0:
                    return 0;
                case Rotation.Rotate90:
                    return 90;
                case Rotation.Rotate180:
                    return 180;
                case Rotation.Rotate270:
                    return 270;
                default:
                    return 0;
            }
        }
        public StichCommand(ImageDatabase database, ObservableCollection<IImageDbItem> images, bool isVertical, EditMode Mode)
        {
            imageDatabase = database;
            Images = images;
            this.EditMode = Mode;
            IsVertical = isVertical;
        }
        public void DoCommand()
        {
            // Any selection other than exactly two items is ignored without changing anything.
            if (Images.Count != 2)
            {
                return;
            }
            string rawImagePath0, rawImagePath1;
            rawImagePath0 = imageDatabase.GetImageProperty(Images[0].Index, ImageDatabase.KEY_RAW_IMAGE) as string;
            rawImagePath1 = imageDatabase.GetImageProperty(Images[1].Index, ImageDatabase.KEY_RAW_IMAGE) as string;

            int orientation0 = GetOrientation(Images[0].StitchRotationAngle);
            int orientation1 = GetOrientation(Images[1].StitchRotationAngle);
            string image0 = imageDatabase.GetImageFile(Images[0].Index).FileName;
            string image1 = imageDatabase.GetImageFile(Images[1].Index).FileName;
            ImageEnhancedInfo info0 = imageDatabase.GetImageProperty(Images[0].Index, ImageDatabase.KEY_ENHANCE_INFO) as ImageEnhancedInfo;
            ImageEnhancedInfo info1 = imageDatabase.GetImageProperty(Images[1].Index, ImageDatabase.KEY_ENHANCE_INFO) as ImageEnhancedInfo;

            // If the as-cast above yielded null, info0 is null and this dereference throws
            // NullReferenceException.
            ImageProcessor proc = new ImageProcessor(info0.ModelId);
            string secondPage;
            string firstPage;
            // The raw stitch runs only when at least one item has a raw path; a missing raw path
            // is replaced by that item's processed file.
            if (!string.IsNullOrEmpty(rawImagePath0) || !string.IsNullOrEmpty(rawImagePath1))
            {
                if (string.IsNullOrEmpty(rawImagePath0))
                {
                    rawImagePath0 = image0;
                }
                if (string.IsNullOrEmpty(rawImagePath1))
                {
                    rawImagePath1 = image1;
                }
                int code = proc.ProcessStich(rawImagePath0, rawImagePath1, orientation0, orientation1, IsVertical, GetImageType(EditMode), out secondPage);
                // Success needs a code below EXEC_SUCCESS_WITH_ADJUST and an output file on disk;
                // with indices 5 and 3, the result is stored on item 3.
                if (code < (int)ImageProcessor.RESULT.EXEC_SUCCESS_WITH_ADJUST && System.IO.File.Exists(secondPage))
                {
                    imageDatabase.SetImageProperty(Math.Min(Images[0].Index, Images[1].Index), ImageDatabase.KEY_RAW_IMAGE, secondPage);
                }
                else if (code == (int)ImageProcessor.RESULT.OUT_OF_MEMORY)
                {
                    // A failed raw stitch throws before the processed stitch runs, so no database
                    // change has been made yet.
                    throw new OutOfMemoryException();
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            // The processed files are stitched whether or not the raw step ran.
            int ret = proc.ProcessStich(image0, image1, orientation0, orientation1, IsVertical, GetImageType(EditMode), out firstPage);
            if (ret < (int)ImageProcessor.RESULT.EXEC_SUCCESS_WITH_ADJUST && System.IO.File.Exists(firstPage))
            {
                imageDatabase.SetImageProperty(Math.Min(Images[0].Index, Images[1].Index), ImageDatabase.KEY_ROTATION_ANGLE, Rotation.Rotate0);
                imageDatabase.UpdateImage(Math.Min(Images[0].Index, Images[1].Index), firstPage);
                // Each enhancement flag is set on the merged item if either input had it.
                info0.IsColoreEnhance |= info1.IsColoreEnhance;
                info0.IsColorRestoration |= info1.IsColorRestoration;
                info0.IsRedEyeCorrection |= info1.IsRedEyeCorrection;
                imageDatabase.SetImageProperty(Math.Min(Images[0].Index, Images[1].Index), ImageDatabase.KEY_ENHANCE_INFO, info0);
                imageDatabase.SetImageProperty(Math.Min(Images[0].Index, Images[1].Index), "IsBackside", false);
                // Both ADF flags are read before the higher entry is removed; the unboxing casts
                // throw if either property is missing or not a bool.
                if ((bool)imageDatabase.GetImageProperty(Images[0].Index, ImageDatabase.KEY_UNITTYPE_ADF)
                    || (bool)imageDatabase.GetImageProperty(Images[1].Index, ImageDatabase.KEY_UNITTYPE_ADF))
                {
                    imageDatabase.SetImageProperty(Math.Min(Images[0].Index, Images[1].Index), ImageDatabase.KEY_UNITTYPE_ADF, true);
                }

                // The higher-indexed entry is removed only after every merged property is set on
                // the lower-indexed one.
                imageDatabase.RemoveImage(Math.Max(Images[0].Index, Images[1].Index));
            }
            else if (ret == (int)ImageProcessor.RESULT.OUT_OF_MEMORY)
            {
                // Only OUT_OF_MEMORY gets its own exception; any other failure, including a
                // missing output file, becomes ArgumentException.
                throw new OutOfMemoryException();
            }
            else
            {
                throw new ArgumentException();
            }
        }
    }
}
