/*
 * Crops a stored image and turns settings enum values into display text and icon paths.
 * CropCommand keeps one image, the database, the edit mode and the crop geometry given at
 * construction. DoCommand crops the raw copy first, if the image has one, and then the edited
 * copy, writing each new path back into the database only after that step succeeds.
 * PropertyFormatter keeps no state: it maps a target folder choice to a short folder name and a
 * save format to a label or a relative icon path, falling back to the Pictures folder or PDF for
 * values it does not list.
 */
using System;
using System.IO;
using DocumentCaptureCore;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Threading;
namespace ScanManager
{
    class CropCommand : IImageCommand
    {
        /// <summary>
        /// The image to crop; its Index is the key for every database read and write in DoCommand.
        /// </summary>
        IImageDbItem Image;
        protected ImageDatabase imageDatabase;
        protected EditMode EditMode;
        /// <summary>
        /// Crop rectangle, output size and angle are passed unchanged to both ProcessCrop calls, so
        /// the raw and edited copies get the same geometry.
        /// </summary>
        Rect CropArea;
        int CroppedWidth;
        int CroppedHeight;
        double CropAngle;

        /// <summary>
        /// Maps the edit mode to the processor's image type; Custom and any mode not listed give
        /// TYPE_NOT_SUPPORT.
        /// </summary>
        ImageProcessor.IMAGE_TYPE GetImageType(EditMode mode)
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



        public CropCommand(ImageDatabase database, IImageDbItem images, EditMode Mode,  Rect cropArea, int croppedWidth, int croppedHeight, double angle)
        {
            this.imageDatabase = database;
            this.Image = images;
            this.EditMode = Mode;
            this.CropAngle = angle;
            this.CropArea = cropArea;
            this.CroppedWidth = croppedWidth;
            this.CroppedHeight = croppedHeight;
        }

        /// <summary>
        /// Failure is reported only by throwing, either OutOfMemoryException or ArgumentException;
        /// the image must carry an ImageEnhancedInfo under KEY_ENHANCE_INFO, whose ModelId selects
        /// the processor.
        /// </summary>
        public void DoCommand()
        {
            //	--------------------- Start Crop Code ------------

            // 以下、画像の編集をする前にRAWデータも編集する。
            var string_RawImagePath = imageDatabase.GetImageProperty(Image.Index, ImageDatabase.KEY_RAW_IMAGE) as string;
            
            // 編集済みのデータを取得。
            var myFile = imageDatabase.GetImageFile(Image.Index);
            var string_ImagePath = myFile.FileName;
            


            // 初期化して…
            ImageProcessor imageprocessor 
                = new ImageProcessor((imageDatabase.GetImageProperty(Image.Index, ImageDatabase.KEY_ENHANCE_INFO) as ImageEnhancedInfo).ModelId);
            
            // RAWのリファレンスが存在していたら処理して添付。
            if (!string.IsNullOrEmpty(string_RawImagePath))
            {
                // Runs only when a raw path is stored; because the raw crop comes first, a raw
                // failure throws before the edited image is touched.
                var destPath_Raw = string.Empty;

                int result_Raw = imageprocessor.ProcessCrop(string_RawImagePath, CropArea, CroppedWidth, CroppedHeight, CropAngle, GetImageType(this.EditMode), out destPath_Raw);

                // Success needs both a result below 3 and an existing output file; otherwise 10
                // raises OutOfMemoryException and every other case raises ArgumentException, so a
                // result of 2 with no file on disk also ends in ArgumentException.
                if (result_Raw < 3 && File.Exists(destPath_Raw))
                {
                    imageDatabase.SetImageProperty(Image.Index, ImageDatabase.KEY_RAW_IMAGE, destPath_Raw);
                }
                else
                    if (result_Raw == 10)
                        throw new System.OutOfMemoryException();
                    else
                        throw new System.ArgumentException();
            }



            // ...各種初期処理が終わるので、トリミング処理を実行。
            var destPath_Edit = string.Empty;
            // Uses the same success check as the raw step, and on success UpdateImage points the
            // entry at the new file; if this step throws after the raw step succeeded, the raw
            // property already holds the cropped raw path.
            int result_Edit = imageprocessor.ProcessCrop(string_ImagePath, CropArea, CroppedWidth, CroppedHeight, CropAngle, GetImageType(this.EditMode), out destPath_Edit);

            if (result_Edit < 3 && File.Exists(destPath_Edit))
            {
                imageDatabase.UpdateImage(Image.Index, destPath_Edit);
            }
            else
            {
                if (result_Edit == 10)
                    throw new System.OutOfMemoryException();
                else
                    throw new System.ArgumentException();
            }

        }
    }

    internal static class PropertyFormatter
    {
        /// <summary>
        /// Returns a short folder name. For Custom, the last path segment is used, so
        /// "D:\\Scans\\Out" gives "Out"; a path ending in a separator has an empty Name, so the
        /// whole location is returned; an ArgumentException from FileInfo, such as for an empty or
        /// null path, falls through to the Pictures name.
        /// </summary>
        public static string GetString(TargetFolderIndex ti, string customLocation) 
        {
            switch(ti)
            {
                case TargetFolderIndex.Custom:
                    try
                    {
                        var fileInfo  = new System.IO.FileInfo(customLocation);
                        if(string.IsNullOrEmpty(fileInfo.Name))
                            return customLocation;
                        return fileInfo.Name;
                    }
                    catch(System.ArgumentException)
                    { }
                    break;
                case TargetFolderIndex.Documents:
                    // Documents maps to the Personal special folder, and only its last segment is
                    // shown.
                    return Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                default:
                    return Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            }
            // Reached only from the Custom case after a caught ArgumentException.
            return Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
        }
        
        /// <summary>
        /// SPDF is the only label read from localized resources; PDF and any unlisted value give
        /// "PDF".
        /// </summary>
        internal static string GetString(SaveFormat saveFormat)
        {
            switch (saveFormat)
            {
                case SaveFormat.BMP:
                    return "BMP";
                    
                case SaveFormat.MultiTiff:
                    return "Multi-TIFF";

                case SaveFormat.JPEG:
                    return "JPEG";
                    
                case SaveFormat.TIFF:
                    return "TIFF";
                    
                case SaveFormat.PNG:
                    return "PNG";

                case SaveFormat.DOCX:
                    return "DOCX";

                case SaveFormat.XLSX:
                    return "XLSX";

                case SaveFormat.PPTX:
                    return "PPTX";

                case SaveFormat.SPDF:
                    return ScanManager.Properties.Resources.Text_Format_SearchablePDF;

                case SaveFormat.PDF:
                default:
                    return "PDF";
            }
        }


        /// <summary>
        /// Paths are relative and start one folder up; any unlisted format shares the PDF icon.
        /// </summary>
        internal static string GetIconPath(SaveFormat saveFormat)
        {
            switch (saveFormat)
            {
                case SaveFormat.BMP:
                    return "..\\Resources\\icn_transfer_bmp.png";

                case SaveFormat.MultiTiff:
                    return "..\\Resources\\icn_transfer_mtiff.png";

                case SaveFormat.JPEG:
                    return "..\\Resources\\icn_transfer_jpeg.png";

                case SaveFormat.TIFF:
                    return "..\\Resources\\icn_transfer_tiff.png";

                case SaveFormat.PNG:
                    return "..\\Resources\\icn_transfer_png.png";
                        
                case SaveFormat.DOCX:
                    return "..\\Resources\\docx.png";

                case SaveFormat.XLSX:
                    return "..\\Resources\\xlsx.png";

                case SaveFormat.PPTX:
                    return "..\\Resources\\pptx.png";

                case SaveFormat.SPDF:
                    return "..\\Resources\\icn_transfer_spdf.png";

                case SaveFormat.PDF:
                default:
                    return "..\\Resources\\icn_transfer_pdf.png";
            }
        }
    }

}
