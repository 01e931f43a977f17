/*
 * Puts one photo on the template canvas as an editable item. The photo can come from a file picked
 * in a dialog, from a loaded template item, or from a copy kept in the copy-paste cache.
 * CreateImagePath decodes the image at reduced size, fits the stored crop rectangle to the decoded
 * pixels, and fills a Path shaped by the crop type with that region. The path's size is bound to
 * the view's size. Edits work on a working copy, _templatePhoto; each user change pushes an undo
 * entry built from the current TemplateItem first and only then copies the working copy into
 * TemplateItem. That order lets the undo entry hold the state before the change. ItemSize, the
 * decoded size of the cropped region, is the base that scale multiplies, and ItemDefaultScale is
 * the fit-to-canvas scale that the 0.2 to 8 limits are relative to.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Properties;
using EPPlus.Util;
using Path = System.Windows.Shapes.Path;

namespace EPPlus.UI
{
    /// <summary>
    /// PhotoEditView.xaml class
    /// </summary>
    internal partial class PhotoEditView : EditViewItemBase
    {
        /// <summary>
        /// Working copy that geometry, crop and scale updates write to before they are copied into
        /// TemplateItem.
        /// </summary>
        private TemplatePhoto _templatePhoto;

        public TemplatePhoto TemplatePhoto
        {
            get => _templatePhoto;
            set => _templatePhoto = value;
        }

        /// <summary>
        /// Size of the decoded, cropped image region; view width and height are this times the
        /// photo's scale.
        /// </summary>
        public Size _itemSize;
        /// <summary>
        /// Scale that fits the decoded image into half the output canvas; scale limits and scale
        /// flags are measured against it.
        /// </summary>
        public float _itemDefaultScale;

        /// <summary>
        /// photo scale
        /// </summary>
        public float PHOTO_SCALE_MIN => 0.2f;
        /// <summary>
        /// photo scale
        /// </summary>
        public float PHOTO_SCALE_MAX => 8.0f;
        /// <summary>
        /// image size
        /// </summary>
        public Size ItemSize {
            get => _itemSize;
            set => _itemSize = value;
        }
        /// <summary>
        /// default scale
        /// </summary>
        public float ItemDefaultScale {
            get => _itemDefaultScale;
            set => _itemDefaultScale = value;
        }

        /// <summary>
        /// factory function for editviewitem
        /// </summary>
        /// <param name="templateDataManager"></param>
        /// <param name="parentCanvas"></param>
        /// <returns></returns>
        public static PhotoEditView CreateEditView(TemplateDataManager templateDataManager, Canvas parentCanvas)
        {
            // display the openfiledialog
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = Properties.Resources.IDS_IMAGE_SELECTION,
                Filter = Properties.Resources.IDS_IMAGE_FILE + AppConfig.AdditionalPhotoFileExtFilter,
                InitialDirectory = AppConfig.GetDefaultPhotoDialogDir()
            };

            if (dlg.ShowDialog() == true)
            {
                // The folder of the chosen file becomes the dialog's starting folder next time.
                AppConfig.SetDefaultPhotoDialogDir(System.IO.Path.GetDirectoryName(dlg.FileName));

                PhotoEditView photoEditView = new PhotoEditView(templateDataManager, parentCanvas, dlg.FileName);

                // Alerts are only shown here. A view that ran out of memory is still returned if
                // it is not empty; cancelling the dialog or an empty view gives null.
                if (photoEditView.IsOutOfMemory)
                {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A09);
                }
                else if (photoEditView.IsEmpty)
                {
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                }

                if (!photoEditView.IsEmpty)
                {
                    return photoEditView;
                }
            }

            return null;
        }

        /// <summary>
        /// factory function for editviewitem
        /// </summary>
        /// <param name="templateDataManager"></param>
        /// <param name="templateItem"></param>
        /// <param name="parentCanvas"></param>
        /// <returns></returns>
        public static PhotoEditView CreateEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas, TemplateType templateType)
        {
            switch (templateType)
            {
                // load from template file
                case TemplateType.Load:
                    // A loaded view that ran out of memory is returned as is, with no alert, even
                    // if empty. Otherwise an empty view yields null, also with no alert.
                    PhotoEditView photoEditViewLoad = new PhotoEditView(templateDataManager, templateItem, parentCanvas, templateType);
                    if (photoEditViewLoad.IsOutOfMemory)
                    {
                        return photoEditViewLoad;
                    }
                    return photoEditViewLoad.IsEmpty ? null : photoEditViewLoad;
                case TemplateType.Copy:
                    // copy photo to the photoEditView
                    var photo = templateItem as TemplatePhoto;
                    // The file is brought from the copy-paste cache into the template's resources.
                    // The passed item's CachePath is then set to the new file name before
                    // construction, because the constructor opens the image through that cache
                    // path.
                    var src = System.IO.Path.Combine(EditViewItemBase.CopyPasteCachePath, photo.CachePath);
                    var copiedFile = templateDataManager.AddResourceFile(src,true);
                    photo.CachePath = System.IO.Path.GetFileName(copiedFile);

                    PhotoEditView photoEditViewCopy = new PhotoEditView(templateDataManager, photo, parentCanvas, templateType);
                    if (photoEditViewCopy.IsOutOfMemory)
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A09);
                    }
                    else if (photoEditViewCopy.IsEmpty)
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                    }
                    return photoEditViewCopy.IsEmpty ? null : photoEditViewCopy;
                default:
                    return null;
            }
        }

        /// <summary>
        /// constructor with a photo file
        /// </summary>
        public PhotoEditView(TemplateDataManager templateDataManager, Canvas parentCanvas, string file) : base(templateDataManager, parentCanvas)
        {
            InitializeComponent();
            _templatePhoto = new TemplatePhoto();
            InitializeEditView(CreateImagePath(file));

            TemplateItem = new TemplatePhoto(_templatePhoto);
            RegisterUndoAdd();
        }

        /// <summary>
        /// constructor with a template item
        /// </summary>
        public PhotoEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas, TemplateType templateType) : base(templateDataManager, templateItem, parentCanvas)
        {
            InitializeComponent();
            _templatePhoto = new TemplatePhoto((templateItem as TemplatePhoto));
            InitializeEditView(CreateImagePath(_templatePhoto));
            if (templateType == TemplateType.Copy && !IsEmpty)
            {
                RegisterUndoAdd();
            }
        }

        /// <summary>
        /// double click event
        /// </summary>
        public override void DoubleClickEditView(Window ownerWindow)
        {
            base.DoubleClickEditView(ownerWindow);
            EditPhoto();
        }

        /// <summary>
        /// EditPhoto  with undo
        /// </summary>
        /// <returns>true: cropping, false: not cropping</returns>
        public bool EditPhoto()
            => EditPhoto(false);

        /// <summary>
        /// EditPhoto with or without undo
        /// </summary>
        /// <param name="withoutUndo">true: without undo, false: with undo</param>
        /// <returns>true: cropping, false: not cropping</returns>
        public bool EditPhoto(bool withoutUndo)
        {
            // The editor opens on the cached copy together with the current crop.
            PhotoEditorDialog dlg = new PhotoEditorDialog(System.IO.Path.Combine(TemplateDataManager.TemplateDataDirPath, _templatePhoto.CachePath),TemplatePhoto.crop)
            {
                Owner = GetOwnerWindow()
            };
            dlg.ShowDialog();

            if (dlg.DialogResult == true)
            {
                TemplatePhotoCrop crop=dlg.Result;

                // An existing crop object is updated in place; otherwise the dialog's result
                // object itself is assigned.
                if (_templatePhoto.crop == null)
                {
                    _templatePhoto.crop = crop;
                }
                else
                {
                    crop.CopyTo(_templatePhoto.crop);
                }

                // for undo and redo
                if (!withoutUndo)
                {
                    // TemplateItem still holds the state before this edit, so the undo entry must
                    // be taken before the CopyTo below.
                    RegisterUndoChange(TemplateItem as TemplatePhoto);
                }

                _templatePhoto.CopyTo(TemplateItem as TemplatePhoto);

                // Rebuilding with the new crop also resets ItemSize to the cropped decoded size.
                // The view size below therefore follows the crop while the scale stays the same.
                Path image = CreateImagePath(_templatePhoto);

                if (image != null)
                {
                    ImageDockPanel.Children.Clear();

                    double width = ItemSize.Width * (double)_templatePhoto.scale;
                    double height = ItemSize.Height * (double)_templatePhoto.scale;

                    this.Width = width;
                    this.Height = height;

                    // Keeps the photo's stored center fixed while its width and height change.
                    SetPositionByCenter(this, _templatePhoto.CenterX, _templatePhoto.CenterY, width, height);

                    MinItemSize = new Size(
                        (ItemSize.Width * ItemDefaultScale) * PHOTO_SCALE_MIN,
                        (ItemSize.Height * ItemDefaultScale) * PHOTO_SCALE_MIN);
                    MaxItemSize = new Size(
                        (ItemSize.Width * ItemDefaultScale) * PHOTO_SCALE_MAX,
                        (ItemSize.Height * ItemDefaultScale) * PHOTO_SCALE_MAX);

                    ImageDockPanel.Children.Add(image);
                }

                // True whenever the dialog was confirmed, even if the image could not be rebuilt
                // and the old image stays in the panel.
                return true;
            }

            return false;
        }

        /// <summary>
        /// initialize view elements
        /// </summary>
        private void InitializeEditView(FrameworkElement image)
        {
            // A null image means decoding failed or the file did not match. The view then keeps no
            // image, size or scale limits.
            if (image == null)
            {
                return;
            }

            //target size for drawing, and used for calculation
            double width = ItemSize.Width * _templatePhoto.scale;
            double height = ItemSize.Height * _templatePhoto.scale;

            this.Width = width;
            this.Height = height;

            SetPositionByCenter(this, _templatePhoto.CenterX, _templatePhoto.CenterY, width, height);

            // Limits are relative to the default scale. Example: ItemSize width 1000 with default
            // 0.4 allows widths from 80 (0.2 x 400) to 3200 (8 x 400).
            MinItemSize = new Size((ItemSize.Width * ItemDefaultScale) * PHOTO_SCALE_MIN, (ItemSize.Height * ItemDefaultScale) * PHOTO_SCALE_MIN);
            MaxItemSize = new Size((ItemSize.Width * ItemDefaultScale) * PHOTO_SCALE_MAX, (ItemSize.Height * ItemDefaultScale) * PHOTO_SCALE_MAX);
            this.ScaleMin = PHOTO_SCALE_MIN;
            this.ScaleMax = PHOTO_SCALE_MAX;

            this.RotateAngle = (float)_templatePhoto.angle;
            this.ZOrderIndex = _templatePhoto.zindex;

            this.ItemId = _templatePhoto.itemId;

            SetDependencyProperty();

            ImageDockPanel.Children.Add(image);
        }

        /// <summary>
        /// set dependency property with initialize view
        /// </summary>
        public void SetDependencyProperty()
        {
            // The scale relative to the default is rounded to one decimal, away from zero.
            // Example: scale 0.05 with default 0.25 gives 0.2, which equals PHOTO_SCALE_MIN, so
            // scaling down is disabled. The same check against PHOTO_SCALE_MAX controls scaling
            // up.
            bool canScaleDown = (float)Math.Round(_templatePhoto.scale / ItemDefaultScale, 1, MidpointRounding.AwayFromZero) != PHOTO_SCALE_MIN;
            bool canScaleUp = (float)Math.Round(_templatePhoto.scale / ItemDefaultScale, 1, MidpointRounding.AwayFromZero) != PHOTO_SCALE_MAX;

            this.IsSelectable = true;
            this.IsRemovable = true;
            // The item starts unmovable but may be switched to movable.
            this.CanMove = false;
            this.CanChangeMovableState = true;
            this.CanScaleUp = canScaleUp;
            this.CanScaleDown = canScaleDown;
            this.CanRotate = true;
            // The z-order buttons are enabled only when the data manager reports room to move this
            // item up or down.
            this.CanZIndexUp = TemplateDataManager.CanMoveToUpper(TemplateItem);
            this.CanZIndexDown = TemplateDataManager.CanMoveToLower(TemplateItem);
            this.CanCropping = true;
        }

        /// <summary>
        /// draw an image of template photo with template file info
        /// </summary>
        /// <param name="templatePhoto"></param>
        /// <returns></returns>
        private Path CreateImagePath(TemplatePhoto templatePhoto)
        {
            // The path is built from the working photo's cache file name in the template data
            // directory, and the working photo's crop is applied.
            string filePath = System.IO.Path.Combine(TemplateDataManager.TemplateDataDirPath, TemplatePhoto.CachePath);

            return CreateImagePath(filePath, TemplatePhoto.crop);
        }

        /// <summary>
        /// draw an image of the photo file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private Path CreateImagePath(string filePath)
        {
            // The picked file is first copied locally and decoded uncropped. The inner call must
            // run first because it sets ItemDefaultScale, which the working photo's scale is taken
            // from below.
            var dst = ProjectManager.GetInstance().TemplateDataManager.FileCopyToLocal(filePath, true);
            Path image = CreateImagePath(dst, null);

            if (image == null)
            {
                return null;
            }

            //convert template photo info
            if (_templatePhoto == null)
            {
                _templatePhoto = new TemplatePhoto();
            }

            // Resets the working photo for a new file. imagepath keeps the picked file with its
            // slashes converted, CachePath names the local copy, and the center is half the canvas
            // width and a quarter of its height across. Angle, frame index and scale start at 0, 0
            // and the default scale.
            _templatePhoto.imagepath = StringUtil.ConvertSlashPathString(filePath);
            _templatePhoto.CachePath = System.IO.Path.GetFileName(dst);
            _templatePhoto.CenterX = (float)ConvertToCenterCordinateX(OutputCanvasSize.Width / 2d);
            _templatePhoto.CenterY = (float)ConvertToCenterCordinateY(OutputCanvasSize.Height / 4d);
            _templatePhoto.angle = 0;
            _templatePhoto.scale = (float)ItemDefaultScale;
            _templatePhoto.frameIndex = 0;

            image.Width = (double)(image.Width * _templatePhoto.scale);
            image.Height = (double)(image.Height * _templatePhoto.scale);

            return image;
        }

        /// <summary>
        /// draw an image of the photo file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="templatePhotoCrop"></param>
        /// <returns></returns>
        private Path CreateImagePath(string filePath, TemplatePhotoCrop templatePhotoCrop)
        {
            // Any exception in this block, including the two thrown below for an unsupported or
            // undecodable file, is caught and ends with null.
            try
            {
                ushort orientation = ImageUtil.GetImageOrientation(filePath);
                Size orgSize = ImageUtil.GetImageOrgSize(filePath, orientation);

                // unsupport photo file
                if (orgSize == Size.Empty)
                {
                    throw new Exception();
                }

                // When the template already records original dimensions, a file whose size differs
                // is treated as a different photo and yields null. Otherwise the dimensions read
                // now are stored.
                if (_templatePhoto.OriginalWidth > 0 &&
                    _templatePhoto.OriginalHeight > 0)
                {
                    // photo file is changed to a differenct file
                    if (_templatePhoto.OriginalWidth != orgSize.Width
                     || _templatePhoto.OriginalHeight != orgSize.Height)
                    {
                        return null;
                    }
                }
                else
                {
                    _templatePhoto.OriginalWidth = (int)orgSize.Width;
                    _templatePhoto.OriginalHeight = (int)orgSize.Height;
                }

                // Decoding targets half the output canvas.
                Size TargetSize = new Size(OutputCanvas.Width * 0.5d, OutputCanvas.Height * 0.5d);

                double scale = ImageUtil.CalculateReducedDecodeScale(new Size(orgSize.Width, orgSize.Height), TargetSize, true);
                // Example: an original 4000 pixels wide with scale 0.25 decodes at 1000 pixels;
                // any nonzero scale gives at least 1. A scale of 0 passes 0 to GetBitmapImage.
                int decodePixelWidth = (scale != 0) ? Math.Max(1, (int)Math.Floor((double)orgSize.Width * scale)) : 0;

                BitmapImage bmpImgae = ImageUtil.GetBitmapImage(filePath, orientation, decodePixelWidth);

                if (bmpImgae == null)
                {
                    throw new Exception();
                }

                LogUtil.GetInstance().I($"OrgSize={orgSize}, DPW={decodePixelWidth}, DecodeSize={bmpImgae.PixelWidth},{bmpImgae.PixelHeight}, file=[{filePath}]");

                int orgWidthFull = (int)orgSize.Width;
                int orgHeightFull = (int)orgSize.Height;
                int decWidthFull = bmpImgae.PixelWidth;
                int decHeightFull = bmpImgae.PixelHeight;

                // DecodeScale is kept so crop rectangles in original pixels can be mapped to
                // decoded pixels.
                _templatePhoto.DecodeScale = scale;

                // Taken from the decoded size, so ItemDefaultScale and ItemSize share the same
                // pixel units.
                ItemDefaultScale = GetDefaultScale(new Size(decWidthFull, decHeightFull));

                TemplatePhotoCrop crop;

                // Without a crop, the whole original image is used as a rectangle.
                if (templatePhotoCrop == null)
                {
                    crop = new TemplatePhotoCrop
                    {
                        type = (int)TemplatePhotoCrop.CropType.Rectangle,
                        Rect = new Int32Rect(0, 0, orgWidthFull, orgHeightFull)
                    };
                }
                else
                {
                    crop = new TemplatePhotoCrop(templatePhotoCrop);

                    // unsupport crop type
                    if (!crop.IsValid)
                    {
                        crop.type = (int)TemplatePhotoCrop.CropType.Rectangle;
                        crop.Rect = new Int32Rect(0, 0, orgWidthFull, orgHeightFull);
                    }

                    // Each field is checked on its own against the original size. An out-of-range
                    // X or Y becomes 0, and an out-of-range width or height becomes the full
                    // dimension.
                    Int32Rect rect = crop.Rect;

                    if (crop.Rect.X < 0 || crop.Rect.X > orgWidthFull)
                    {
                        rect.X = 0;
                    }

                    if (crop.Rect.Y < 0 || crop.Rect.Y > orgHeightFull)
                    {
                        rect.Y = 0;
                    }

                    if (crop.Rect.Width < 0 || crop.Rect.Width > orgWidthFull)
                    {
                        rect.Width = orgWidthFull;
                    }

                    if (crop.Rect.Height < 0 || crop.Rect.Height > orgHeightFull)
                    {
                        rect.Height = orgHeightFull;
                    }

                    crop.Rect = rect;
                }

                Int32Rect rectDec = crop.Rect;

                // An empty rectangle skips scaling, and CreateImageBrush then uses the whole
                // bitmap.
                if (!rectDec.IsEmpty)
                {
                    // The crop goes from original to decoded pixels, and the same per-field
                    // clamping is repeated there.
                    rectDec = ImageUtil.GetScaledInt32Rect(rectDec, _templatePhoto.DecodeScale);

                    if (rectDec.X < 0 || rectDec.X > decWidthFull)
                    {
                        rectDec.X = 0;
                    }

                    if (rectDec.Y < 0 || rectDec.Y > decHeightFull)
                    {
                        rectDec.Y = 0;
                    }

                    if (rectDec.Width < 0 || rectDec.Width > decWidthFull)
                    {
                        rectDec.Width = decWidthFull;
                    }

                    if (rectDec.Height < 0 || rectDec.Height > decHeightFull)
                    {
                        rectDec.Height = decHeightFull;
                    }

                    // These last two checks keep the region inside the bitmap. Example: decoded
                    // width 1000 with X 800 and Width 400 trims Width to 200.
                    if (rectDec.X + rectDec.Width > decWidthFull)
                    {
                        rectDec.Width = decWidthFull - rectDec.X;
                    }

                    if (rectDec.Y + rectDec.Height > decHeightFull)
                    {
                        rectDec.Height = decHeightFull - rectDec.Y;
                    }
                }

                ImageBrush imageBrush = CreateImageBrush(bmpImgae, rectDec);

                if (imageBrush == null)
                {
                    return null;
                }

                // The crop type chooses the outline geometry; the cropped pixels are stretched to
                // fill it.
                Path path = new Path
                {
                    Data = TemplatePhotoCrop.GetCropTypePathData(crop.type),
                    Fill = imageBrush,
                    Stretch = Stretch.Fill,
                    SnapsToDevicePixels = true
                };

                // Two-way bindings tie the path's width and height to the view's, so resizing the
                // view resizes the image.
                path.SetBinding(WidthProperty, new Binding()
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath(WidthProperty)
                });
                path.SetBinding(HeightProperty, new Binding()
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath(HeightProperty)
                });

                path.Width = (double)rectDec.Width;
                path.Height = (double)rectDec.Height;

                // ItemSize becomes the decoded size of the cropped region, the base for every
                // later scale computation.
                this.ItemSize = new Size(path.Width, path.Height);

                return path;
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// create an image brush from the target area of the image
        /// </summary>
        /// <param name="bmpImage"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        private ImageBrush CreateImageBrush(BitmapImage bmpImage, Int32Rect rect)
        {
            // Cleared on every call and set only by the catch below, so it reflects the most
            // recent attempt.
            IsOutOfMemory = false;

            if (bmpImage == null)
            {
                return null;
            }

            try
            {
                Int32Rect rectTarget = rect;

                if (rectTarget == Int32Rect.Empty)
                {

                    rectTarget = new Int32Rect(0, 0, (int)bmpImage.PixelWidth, (int)bmpImage.PixelHeight);
                }

                // Bytes per row, rounded up to whole bytes. Example: 1000 pixels at 32 bits gives
                // (32000 + 7) / 8 = 4000, and 3 pixels at 24 bits gives (72 + 7) / 8 = 9.
                int stride = (rectTarget.Width * bmpImage.Format.BitsPerPixel + 7) / 8;
                byte[] bits = new byte[stride * rectTarget.Height];
                bmpImage.CopyPixels(rectTarget, bits, stride, 0);

                // The region is copied into a new bitmap with the source's DPI, format and
                // palette, so the brush holds only the cropped pixels.
                WriteableBitmap writableBitmap = new WriteableBitmap(rectTarget.Width, rectTarget.Height, bmpImage.DpiX, bmpImage.DpiY, bmpImage.Format, bmpImage.Palette);

                writableBitmap.Lock();
                writableBitmap.WritePixels(new Int32Rect(0, 0, rectTarget.Width, rectTarget.Height), bits, stride, 0);
                writableBitmap.Unlock();

                ImageBrush imageBrush = new ImageBrush(writableBitmap);

                return imageBrush;
            }
            catch
            {
                // Any failure while copying pixels is reported as out of memory.
                IsOutOfMemory = true;
                return null;
            }
        }

        /// <summary>
        /// delete template for current photos in the template file
        /// </summary>
        public override void DeleteTemplate()
        {
            // TemplateItem is preferred, with the working copy as fallback. Nothing happens
            // without a cache file name.
            var photo = (TemplateItem as TemplatePhoto) ??  _templatePhoto;

            if (photo != null&&photo.CachePath!=null)
            {
                // The undo entry must be registered before deleting, because it keeps the resource
                // file for a later undo.
                RegisterUndoRemove(photo);
                TemplateDataManager.DeletePhoto(photo);
            }
        }

        /// <summary>
        /// update template for current photos in the template file
        /// </summary>
        protected override void UpdateTemplate()
        {
            // The center is refreshed first so the working copy has the current position when it
            // is copied after the undo entry is taken.
            UpdateTemplateDataCenter();
            RegisterUndoChange(TemplateItem as TemplatePhoto);
            _templatePhoto.CopyTo(TemplateItem as TemplatePhoto);
        }

        protected override void UpdateTemplateDataCenter()
        {
            Point point = GetCenterPointInCenterCordinate();

            _templatePhoto.CenterX = (float)point.X;
            _templatePhoto.CenterY = (float)point.Y;
        }

        protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
            FrameworkElement image = ImageDockPanel.Children[0] as FrameworkElement;

            // The scale comes from the image's actual width in the panel, which is assumed to be
            // the first child. Example: image width 500 over ItemSize width 1000 gives 0.5, and
            // with default 0.25 the relative scale is 2.
            _templatePhoto.scale = (float)(image.Width / ItemSize.Width);

            RegisterUndoChange(TemplateItem as TemplatePhoto);
            _templatePhoto.CopyTo(TemplateItem as TemplatePhoto);

            float photoScale = (float)(_templatePhoto.scale / _itemDefaultScale);

            SetCanScale(ScaleCheckTypes.UpDown, photoScale, PHOTO_SCALE_MIN, PHOTO_SCALE_MAX);
        }

        protected override void UpdateTemplateDataAngle()
        {
            // The view's angle is cut to an integer before it is stored.
            _templatePhoto.angle = (int)RotateAngle;

            RegisterUndoChange(TemplateItem as TemplatePhoto);
            _templatePhoto.CopyTo(TemplateItem as TemplatePhoto);
        }

        public override TemplateItemBase GetCopyTemplateItem()
        {
            TemplatePhoto photo = new TemplatePhoto(_templatePhoto);

            // The cached file is copied into the copy-paste cache under the same name. Because
            // overwrite is false, File.Copy throws if that name already exists there.
            string src = System.IO.Path.Combine(TemplateDataManager.TemplateDataDirPath, photo.CachePath);
   
            string dir = EditViewItemBase.CopyPasteCachePath;
            Directory.CreateDirectory(dir);

            string dst = System.IO.Path.Combine(dir, photo.CachePath);

            File.Copy(src, dst, false);

            // The copy is placed at the same default spot a new photo gets: half the canvas width
            // and a quarter of its height.
            photo.CenterX = (float)ConvertToCenterCordinateX(OutputCanvasSize.Width / 2d);
            photo.CenterY = (float)ConvertToCenterCordinateY(OutputCanvasSize.Height / 4d);

            return photo;
        }

        /// <summary>
        /// set templateItemBase property without undo
        /// </summary>
        /// <param name="templateItem"></param>
        public override void SetVisualPropetryWithoutUndo(TemplateItemBase templateItem)
        {
            if (templateItem == null)
            {
                return;
            }

            // Applies undo or redo values without pushing undo entries. The crop object is taken
            // by reference from the given item.
            var photo = templateItem as TemplatePhoto;
            var @this = _templatePhoto;

            @this.CenterX = photo.CenterX;
            @this.CenterY = photo.CenterY;
            @this.scale = photo.scale;
            @this.angle = photo.angle;
            @this.zindex = photo.zindex;
            @this.crop = photo.crop;

            // The image is rebuilt because the crop may differ, which also updates ItemSize before
            // the size is computed below.
            Path image = CreateImagePath(@this);

            if (image != null)
            {
                ImageDockPanel.Children.Clear();
                ImageDockPanel.Children.Add(image);
            }

            this.Width = ItemSize.Width * @this.scale;
            this.Height = ItemSize.Height * @this.scale;

            SetPositionByCenter(this, @this.CenterX, @this.CenterY, this.Width, this.Height);

            this.RotateAngle = @this.angle;

            //if z-index is different
            if (ZOrderIndex != @this.zindex)
            {
                // MoveZOrder can shift this item's z-index, so the stored value is read back from
                // TemplateItem afterwards.
                TemplateDataManager.MoveZOrder(TemplateItem, (int)@this.zindex);
                //template.zindex is changed by MoveZOrder()
                @this.zindex = TemplateItem.zindex;
            }

            //calculate real viewsize change
            @this.scale = (float)(this.Width / ItemSize.Width);

            SetCanScale(EditViewItemBase.ScaleCheckTypes.UpDown, (float)(@this.scale / _itemDefaultScale), PHOTO_SCALE_MIN, PHOTO_SCALE_MAX);

            // The working copy is written into TemplateItem last, after z-order and scale have
            // been settled.
            @this.CopyTo(TemplateItem as TemplatePhoto);

            InvalidateVisual();
        }

        /// <summary>
        /// update template z-order only
        /// </summary>
        protected override void UpdateWorkTemplateZIndex()
        {
            // Keeps the working copy's z-index in step after the data manager reorders items.
            _templatePhoto.zindex = TemplateItem.zindex;
        }

        /// <summary>
        /// MoveToLower
        /// </summary>
        public override void MoveToLower()
        {
            if (!CanZIndexDown)
            {
                return;
            }

            // The state before the move is captured; an undo entry is pushed only if the data
            // manager actually changed the z-index.
            var photo = new TemplatePhoto(TemplateItem as TemplatePhoto);
            if (photo == null)
            {
                return;
            }

            TemplateDataManager.MoveToLower(TemplateItem);

            if (photo.zindex != TemplateItem.zindex)
            {
                RegisterUndoChange(photo);
            }
        }

        /// <summary>
        /// MoveToUpper
        /// </summary>
        public override void MoveToUpper()
        {
            if (!CanZIndexUp)
            {
                return;
            }

            // Same as MoveToLower: the state before the move is captured, and undo is pushed only
            // on a real z-index change.
            var photo = new TemplatePhoto(TemplateItem as TemplatePhoto);
            if (photo == null)
            {
                return;         
            }

            TemplateDataManager.MoveToUpper(TemplateItem);

            if (photo.zindex != TemplateItem.zindex)
            {
                RegisterUndoChange(photo);
            }
        }

        /// <summary>
        /// EditViewItemBase.ScaleMin with the next decrease steps
        /// </summary>
        public override void ScaleDownEditViewItem()
        {
            // GetDownScale receives the width at the default scale and returns a factor of the
            // default scale. The view is resized around the stored center, then
            // UpdateTemplateDataScale stores the scale and pushes undo.
            float cureentWitdh = (float)(_itemSize.Width * _itemDefaultScale);
            float nextScale = GetDownScale(cureentWitdh);

            this.Width = ItemSize.Width * (_itemDefaultScale * nextScale);
            this.Height = ItemSize.Height * (_itemDefaultScale * nextScale);

            SetPositionByCenter(this, _templatePhoto.CenterX, _templatePhoto.CenterY, this.Width, this.Height);

            UpdateTemplateDataScale(ScaleCheckTypes.Down);
        }

        /// <summary>
        /// EditViewItemBase.ScaleMax with the next increase steps
        /// </summary>
        public override void ScaleUpEditViewItem()
        {
            // Mirrors ScaleDownEditViewItem, using GetUpScale for the next step.
            float cureentWitdh = (float)(_itemSize.Width * _itemDefaultScale);
            float nextScale = GetUpScale(cureentWitdh);

            this.Width = ItemSize.Width * (_itemDefaultScale * nextScale);
            this.Height = ItemSize.Height * (_itemDefaultScale * nextScale);

            SetPositionByCenter(this, _templatePhoto.CenterX, _templatePhoto.CenterY, this.Width, this.Height);

            UpdateTemplateDataScale(ScaleCheckTypes.Up);
        }

        /// <summary>
        /// get default scale for TemplatePhoto
        /// </summary>
        /// <returns></returns>
        protected float GetDefaultScale(Size size)
        {
            // Example: a 2000 x 1000 canvas and a 1600 x 1200 image give 0.625 and about 0.417, so
            // 0.417 is used. When both ratios are at least 1, 1 is returned, so a small image is
            // never enlarged.
            float outputWitdhRation = (float)(OutputCanvasSize.Width / size.Width) * 0.5f;
            float outputHeightRation = (float)(OutputCanvasSize.Height / size.Height) * 0.5f;

            if (outputWitdhRation >= 1f && outputHeightRation >= 1f)
            {
                return 1;
            }

            return Math.Min(outputWitdhRation, outputHeightRation);
        }

        private void RegisterUndoAdd()
        {
            // The "add" entry carries only the item id, with no photo state.
            ProjectManager.GetInstance().UndoManager.Push(
                new EPPlus.Util.UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoAddDelegateCommand,
                    new EditViewControl.UndoCommonDelegateCommandArgs(ItemId, null))
                );
        }

        private void RegisterUndoChange(TemplatePhoto before)
        {
            // A new TemplatePhoto is built from the given state, and another from that for the
            // command, so later edits to TemplateItem do not reach the stored state.
            TemplatePhoto templatePhoto = new TemplatePhoto(before);

            ProjectManager.GetInstance().UndoManager.Push(
                new EPPlus.Util.UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoChangeDelegateCommand,
                    new EditViewControl.UndoCommonDelegateCommandArgs(ItemId,
                        new TemplatePhoto(templatePhoto))
                    ));
        }

        private void RegisterUndoRemove(TemplatePhoto current)
        {
            TemplatePhoto tmp = new TemplatePhoto(current);

            // The resource file is handed over to undo before removal, and its cache name is
            // passed along with the command.
            TemplateDataManager.RemoveResourceFileForUndo(tmp.CachePath);

            ProjectManager.GetInstance().UndoManager.Push(
                new EPPlus.Util.UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoRemoveDelegateCommand,
                    new EditViewControl.UndoCommonDelegateCommandArgs(ItemId,
                        new TemplatePhoto(tmp)),
                        new string[1] { tmp.CachePath }
                    ));
        }

        /// <summary>
        /// Load is for items read from a template file; Copy is for pasted items whose file comes
        /// from the copy-paste cache.
        /// </summary>
        public enum TemplateType
        {
            Load = 1,
            Copy = 2
        };
    }
}
