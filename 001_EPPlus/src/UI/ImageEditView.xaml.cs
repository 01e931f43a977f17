/*
 * Places one photo inside a template image frame, decodes it for display, and keeps a
 * TemplatePhoto model in step with the control's size, position and rotation. CreateEditView or a
 * constructor picks Add mode, which shows an empty frame with an icon, or Edit mode, which
 * rebuilds the photo from its cached file through CreateImage and GetBitmapImage. UpdateEditView
 * loads a new file into the frame, and EditApf re-decodes the photo with color correction
 * settings. Move, scale, rotate, color correction, replace and delete edits change the working
 * copy _templatePhoto. Scale, rotate, move and color correction first push an undo command built
 * from TemplateItem, which still holds the earlier state, and then copy the working copy into
 * TemplateItem. SetClipRect limits the visible photo to the frame rectangle after moves, resizes
 * and rotations.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Xps;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Properties;
using EPPlus.Util;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using UserControl = System.Windows.Controls.UserControl;

namespace EPPlus.UI
{
	/// <summary>
	/// ImageEditView.xaml の相互作用ロジック
	/// </summary>
	internal partial class ImageEditView : EditViewItemBase
	{
		/// <summary>
		/// Zoom bounds relative to ItemDefaultScale. SetCanScale checks Scale / ItemDefaultScale
		/// against them, and MinItemSize and MaxItemSize are the bitmap size times the bound times
		/// the default scale. For example, a 1000-wide bitmap with a default scale of 0.5 gets a
		/// minimum width of 100 and a maximum of 4000.
		/// </summary>
		public float IMAGE_SCALE_MIN { get { return (float)0.2; } }
		public float IMAGE_SCALE_MAX { get { return (float)8.0; } }

		/// <summary>
		/// The frame the photo sits in. Its rectangle gives the initial position, the fallback
		/// angle and the clip area used by SetClipRect.
		/// </summary>
		private TemplateImageFrame _templateImage;

		public TemplateImageFrame TemplateImage
		{
			get { return _templateImage; }
			set { this._templateImage = value; }
		}

		/// <summary>
		/// Working photo model. Edits land here first and are written into TemplateItem with
		/// CopyTo. It is null while the frame is empty and after DeleteTemplate.
		/// </summary>
		private TemplatePhoto _templatePhoto;

		public TemplatePhoto TemplatePhoto
		{
			get { return _templatePhoto; }
			set { this._templatePhoto = value; }
		}

		/// <summary>
		/// Display size returned by TemplateDataManager.GetImageSizeInfoFrame for the current
		/// bitmap and frame. UpdateEditView uses it as the control's starting size, and CreateImage
		/// measures and arranges the Image inside it.
		/// </summary>
		private Size _imageSize;

		public Size ImageSize
		{
			get { return _imageSize; }
		}

		/// <summary>
		/// Decoded bitmap size set by SetImageSize. Scale is always computed as the control width
		/// divided by this width.
		/// </summary>
		public Size _itemSize;

		public Size ItemSize
		{
			get { return _itemSize; }
			set { _itemSize = value; }
		}

		/// <summary>
		/// Ratio of the Image's laid-out size to the bitmap size, computed by GetDefaultScale. Zoom
		/// limits and the fit calculations are relative to it.
		/// </summary>
		public float _itemDefaultScale;

		public float ItemDefaultScale
		{
			get { return _itemDefaultScale; }
			set { _itemDefaultScale = value; }
		}

		/// <summary>
		/// Add builds an empty placeholder for the frame. Edit rebuilds the view from an existing
		/// TemplatePhoto.
		/// </summary>
		public enum InitType
		{
			Add = 1,
			Edit
		}

		/// <summary>
		/// ImageAdded is raised after UpdateEditView or SetPhotoWithoutUndo places a photo.
		/// ImageRemoved is raised by RemoveItem and DeleteTemplate.
		/// </summary>
		internal System.EventHandler<RoutedEventArgs> ImageAdded;
		internal System.EventHandler<RoutedEventArgs> ImageRemoved;

		/// <summary>
		/// When true, GetBitmapImage uses the UI decode limits and the UI color-correction path
		/// instead of the print ones.
		/// </summary>
		private bool _isUIPreview = false;
		public DateTimeEditView _dateTimeEditView;

		public DateTimeEditView DateTimeEditView
		{
			get { return _dateTimeEditView; }
			set { _dateTimeEditView = value; }
		}

		/// <summary>
		/// Frame rectangle captured at initialization. RemoveItem puts the control back to it.
		/// </summary>
		private Rect _originalTemplateImageRect;

		/// <summary>
		/// Key for the DataObject created when a drag starts in EditViewItemBase_MouseMove; the
		/// dragged element itself is the payload.
		/// </summary>
		private const string DRAG_DATA_FMT = "ImageDragAndDropData";

		/// <summary>
		/// ドラッグ中フラグ.
		/// 基底EdotViewControlから参照される場合はドラッグされているという解釈になる
		/// </summary>
		/// <remarks>
		/// 復元系メソッド(フィールドを上書きする)はドラッグ中フラグは無視してよい
		/// </remarks>
		private static bool _isDragRegister
		{
			// Static, so its value is shared by every instance. When it is true, UpdateEditView
			// and DeleteTemplate push the Drag variants of the add, replace and remove undo
			// commands.
			get; set;
		}

		/// <summary>
		/// Factory for an empty frame. It returns a view in Add mode with no photo.
		/// </summary>
		public static ImageEditView CreateEditView(
				TemplateDataManager templateDataManager,
				Canvas parentCanvas,
				TemplateImageFrame templateImage,
				bool isUIPreview)
		{
			return new ImageEditView(
				templateDataManager,
				parentCanvas,
				templateImage,
				isUIPreview
			);
		}

		/// <summary>
		/// Factory for a frame that already has an item. It returns null if the view still reports
		/// IsEmpty after Edit initialization, for example when CreateImage fails on the cached
		/// file.
		/// </summary>
		public static ImageEditView CreateEditView(
				TemplateDataManager templateDataManager,
				TemplateItemBase templateItem,
				Canvas parentCanvas,
				TemplateImageFrame templateImage,
				bool isUIPreview)
		{
			var imageEditView = new ImageEditView(templateDataManager, templateItem, parentCanvas, templateImage, isUIPreview);

			// 要素は存在しているが、画像が空の場合はnullを返す。
			if (templateItem != null && imageEditView.IsEmpty)
			{
				return null;
			}
			else
			{
				return imageEditView;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <remarks>
		/// テンプレート写真フレームに要素がない場合使用される
		/// </remarks>
		public ImageEditView(
				TemplateDataManager templateDataManager,
				Canvas parentCanvas,
				TemplateImageFrame templateImage,
				bool isUIPreview)
			: base(templateDataManager, parentCanvas)
		{
			// InitializeComponent must run before InitializeEditView, because that method uses
			// ImageDockPanel, IconDockPanel and the XAML resources.
			InitializeComponent();
			this._templateImage = templateImage;
			this._isUIPreview = isUIPreview;
			InitializeEditView(InitType.Add);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ImageEditView(
				TemplateDataManager templateDataManager,
				TemplateItemBase templateItem,
				Canvas parentCanvas,
				TemplateImageFrame templateImage,
				bool isUIPreview)
			: base(templateDataManager, templateItem, parentCanvas)
		{
			InitializeComponent();
			this._templateImage = templateImage;
			// A working instance is built from the stored item, and later edits are written back
			// with CopyTo.
			this._templatePhoto = new TemplatePhoto(templateItem as TemplatePhoto);
			this._isUIPreview = isUIPreview;
			InitializeEditView(InitType.Edit);
		}

		/// <summary>
		/// 人物検出用
		/// </summary>
		/// <param name="templateItem"></param>
		public void SetPhotoWithoutUndo(TemplatePhoto templateItem)
		{
			// Replaces the item and rebuilds the view in Edit mode without any undo entry, then
			// notifies listeners through ImageAdded.
			this.TemplateItem = templateItem;
			this._templatePhoto = new TemplatePhoto(templateItem);
			InitializeEditView(InitType.Edit);
			// 写真が登録されたので MergePointにイベントる
			if (ImageAdded != null) { ImageAdded(this, new RoutedEventArgs()); }
		}

		public override void RemoveItem()
		{
			// Restores the frame's rectangle and angle before the base removal, so the empty
			// placeholder lines up with the frame again. The clip is then dropped so the whole
			// placeholder shows.
			SetRect(this, this._originalTemplateImageRect.Left, this._originalTemplateImageRect.Top, this._originalTemplateImageRect.Width, this._originalTemplateImageRect.Height);
			this.RotateAngle = this._templateImage.angle;
			base.RemoveItem();
			this.Clip = null;
			this.ToolTip = EPPlus.Properties.Resources.IDS_SELECT_PHOTO;
			SetDependencyProperty();
			// 写真を外したので MergePointにイベントる
			if (ImageRemoved != null) { ImageRemoved(this, new RoutedEventArgs()); }
		}

		public override void SingleClickEditView(Window ownerWindow)
		{
			base.SingleClickEditView(ownerWindow);
			// Moving is allowed only while a photo is present; an empty frame stays fixed.
			this.CanMove = !IsEmpty;
			this.DragThumbVisibility = Visibility.Visible;
		}

		private void InitializeEditView(InitType initType)
		{
			// Clears any earlier Image so repeated initialization does not stack photos.
			this.ImageDockPanel.Children.Clear();
			this.MovableRect = new Rect(this._templateImage.Left, this._templateImage.Top,
				this._templateImage.Width, this._templateImage.Height);
			this._originalTemplateImageRect = new Rect(this._templateImage.Left,
				this._templateImage.Top, this._templateImage.Width, this._templateImage.Height);
			SetRect(this, this._templateImage.Left,
				this._templateImage.Top, this._templateImage.Width, this._templateImage.Height);

			// The placeholder icon is created only once; later initializations reuse it.
			if (this.IconDockPanel.Children.Count <= 0)
			{
				System.Windows.Shapes.Path pathIcon = new System.Windows.Shapes.Path();
				Style styleIcon = this.Resources["ImageEditView_IconStyle"] as Style;
				pathIcon.Style = styleIcon;
				this.IconDockPanel.Children.Add(pathIcon);
			}

			if (initType == InitType.Add)
			{
				this.RotateAngle = this._templateImage.angle;
				IconDockPanel.Visibility = Visibility.Visible;
				this.ToolTip = EPPlus.Properties.Resources.IDS_SELECT_PHOTO;
			}
			else
			{	// 編集領域を差し戻し初期化
				// If the image cannot be built, this returns before ZOrderIndex, ItemId and the
				// dependency properties are set.
				Size imageSize;
				var editedImage = CreateImage(this.TemplatePhoto, out imageSize);
				if (editedImage == null) { return; }
				// Note that both scales are rounded to whole numbers before they are compared. A
				// stored 1.4 and a default 0.6 both round to 1, so they count as equal and the fit
				// branch runs.
				if (this._templateImage.fitting == TemplateImageFrame.Fitting.fill
					|| Math.Round(this._templatePhoto.Scale) != Math.Round(this.ItemDefaultScale))
				{
					// 装飾枠の大きさを変えたなどは元の大きさにする.
					// fit→fill
					this.Width = Math.Round(this._itemSize.Width * this._templatePhoto.Scale);
					this.Height = Math.Round(this._itemSize.Height * this._templatePhoto.Scale);
				}
				else
				{
					// Fit branch: the default-size dimensions are scaled to the frame, with the
					// axes swapped at 90 and 270 degrees, and the smaller factor is used so the
					// photo fits inside. With a default size of 800x600 and a 400x400 frame at 0
					// degrees, the factors are 0.5 and 0.667, and the result is 400x300.
					float itemWidth = (float)this._itemSize.Width * this._itemDefaultScale;
					float itemHeight = (float)this._itemSize.Height * this._itemDefaultScale;
					float changeScaleW = 0, changeScaleH = 0;
					//設定されているアングルが
					if (_templatePhoto.angle == 0.0f || _templatePhoto.angle == 180.0f)
					{
						changeScaleW = this._templateImage.Width / itemWidth;
						changeScaleH = this._templateImage.Height / itemHeight;
					}
					else if (_templatePhoto.angle == 90.0f || _templatePhoto.angle == 270.0f)
					{
						changeScaleW = this._templateImage.Width / itemHeight;
						changeScaleH = this._templateImage.Height / itemWidth;
					}
					else
					{
						//questionable code.
						changeScaleW = 1.0f;
						changeScaleH = 1.0f;
					}
					float min = Math.Min(changeScaleW, changeScaleH);

					// 装飾枠の大きさを変えない.
					this.Width = Math.Round(itemWidth * min);
					this.Height = Math.Round(itemHeight * min);

					// Scale is recomputed from the rounded width and written into TemplateItem. No
					// undo entry is pushed here.
					this._templatePhoto.Scale = (float)(this.Width / this._itemSize.Width);
					this._templatePhoto.CopyTo(this.TemplateItem as TemplatePhoto);

					SetCanScale((ScaleCheckTypes)ScaleCheckTypes.UpDown, (float)(this._templatePhoto.Scale / this._itemDefaultScale), this.IMAGE_SCALE_MIN, this.IMAGE_SCALE_MAX);
				}

				// The control is centered on the stored photo center, in center coordinates, at
				// its new size.
				SetPositionByCenter(this, this.TemplatePhoto.CenterX, this.TemplatePhoto.CenterY,
					this.Width, this.Height);

				this.ImageDockPanel.Children.Add(editedImage);
				// Size limits come from the bitmap size, the zoom bounds and the default scale,
				// truncated to whole pixels after rounding.
				this.MinItemSize = new Size(
					(int)Math.Round(imageSize.Width * IMAGE_SCALE_MIN * this.ItemDefaultScale),
					(int)Math.Round(imageSize.Height * IMAGE_SCALE_MIN * this.ItemDefaultScale));
				this.MaxItemSize = new Size(
					(int)Math.Round(imageSize.Width * IMAGE_SCALE_MAX * this.ItemDefaultScale),
					(int)Math.Round(imageSize.Height * IMAGE_SCALE_MAX * this.ItemDefaultScale));
				this.ScaleMin = this.IMAGE_SCALE_MIN;
				this.ScaleMax = this.IMAGE_SCALE_MAX;
				this.RotateAngle = this.TemplatePhoto.angle;
				IconDockPanel.Visibility = Visibility.Hidden;
				// The clip is set after RotateAngle, because SetClipRect rotates the clip by the
				// current angle.
				SetClipRect();
				this.ToolTip = null;
			}

			// Stacking order and id come from the frame in both modes.
			this.ZOrderIndex = this._templateImage.zindex;
			this.ItemId = this._templateImage.itemId;

			// Runs last, because the capability flags depend on whether a photo was loaded.
			SetDependencyProperty();
		}

		/// <summary>
		/// Loads a new file into the frame. If the frame had no item, a new item is created and an
		/// add undo is pushed; otherwise the existing item is overwritten and a replace undo is
		/// pushed that holds both states.
		/// </summary>
		public void UpdateEditView(Window ownerWindow, string imagePath, TemplateApfInfo apf)
		{
			TemplatePhoto oldTemplateItem = null;
			// The photo dialog's default folder becomes the folder of the chosen file.
			AppConfig.SetDefaultPhotoDialogDir(Path.GetDirectoryName(imagePath));

            if (TemplatePhoto != null && TemplatePhoto.CachePath != null)
            {
                // An earlier state exists only when a cached photo was loaded. It is kept for the
                // replace undo.
                oldTemplateItem = new TemplatePhoto(this.TemplateItem as TemplatePhoto);	// 登録時の再UNDO用. AutoCloseWindow
            }

            string file = imagePath;
			// A null path and a failed decode both show the same alert and leave the view
			// unchanged.
			if (file == null) { MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A14); return; }
			Size imageSize;
			var displayInfoImage = CreateImage(file, apf, out imageSize);
			if (displayInfoImage == null) { MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A14); return; }

			// サイズはTemplatePhotoCreate(CreateImage)で元の大きさを保存しているのでそれに合わせる
			this.Width = this._imageSize.Width;
			this.Height = this._imageSize.Height;

			// The old Image is removed before the new one is added, so the dock panel holds only
			// one photo.
			RemoveChildlenItem(this.ImageDockPanel);
			SetPositionByCenter(this, this._templatePhoto.CenterX, this._templatePhoto.CenterY, this.Width, this.Height);
			this.ImageDockPanel.Children.Add(displayInfoImage);
			this.MinItemSize = new Size(
				(int)Math.Round(imageSize.Width * IMAGE_SCALE_MIN * this.ItemDefaultScale),
				(int)Math.Round(imageSize.Height * IMAGE_SCALE_MIN * this.ItemDefaultScale));
			this.MaxItemSize = new Size(
				(int)Math.Round(imageSize.Width * IMAGE_SCALE_MAX * this.ItemDefaultScale),
				(int)Math.Round(imageSize.Height * IMAGE_SCALE_MAX * this.ItemDefaultScale));
			this.ScaleMin = this.IMAGE_SCALE_MIN;
			this.ScaleMax = this.IMAGE_SCALE_MAX;
			this.RotateAngle = this.TemplatePhoto.angle;
			SetClipRect();
			IconDockPanel.Visibility = Visibility.Hidden;

			if (this.TemplateItem == null)
			{
				this.TemplateItem = new TemplatePhoto(this._templatePhoto);
				// The new item is registered with the data manager under this frame before the
				// undo entry is pushed.
				TemplateDataManager.AddPhoto(this.TemplateItem as TemplatePhoto, this.TemplateImage);
				if (_isDragRegister)
				{
					RegisterUndoDragAdd();
				}
				else
				{
					RegisterUndoAdd();
				}
			}
			else
			{
				// The existing item is overwritten in place. oldTemplateItem carries the earlier
				// state for the replace undo.
				this._templatePhoto.CopyTo(this.TemplateItem as TemplatePhoto);
				if (_isDragRegister)
				{
					RegisterUndoDragReplaceImage(oldTemplateItem, this._templatePhoto);
				}
				else
				{
					RegisterUndoReplaceImage(oldTemplateItem, this._templatePhoto);
				}
			}
			this.ToolTip = null;
			SetDependencyProperty();
			// 写真が登録されたので MergePointにイベントる
			if (ImageAdded != null) { ImageAdded(this, new RoutedEventArgs()); }
		}

		/// <summary>
		/// Reads the date from the cached copy under TemplateDataDirPath.
		/// </summary>
		internal DateTime GetPhotoDateTime()
		{
			string dir = TemplateDataManager.TemplateDataDirPath;
			string file = this._templatePhoto.CachePath;

			return ImageUtil.GetDateTime(Path.Combine(dir, file));
		}

		/// <summary>
		/// Sets the edit capabilities from the current content. With no photo, scale flags are left
		/// on while rotate, remove and color correction are off.
		/// </summary>
		private void SetDependencyProperty()
		{
			bool isEditEnabled = !IsEmpty;

			if (_templatePhoto == null)
			{
				this.CanScaleDown = true;
				this.CanScaleUp = true;
			}
			else
			{
				SetCanScale((ScaleCheckTypes)ScaleCheckTypes.UpDown, (float)(this._templatePhoto.Scale / this.ItemDefaultScale), this.IMAGE_SCALE_MIN, this.IMAGE_SCALE_MAX);
				// The SetCanScale result is kept only while a photo is present.
				this.CanScaleDown = isEditEnabled && this.CanScaleDown ? true : false;
				this.CanScaleUp = isEditEnabled && this.CanScaleUp ? true : false;
			}

			this.IsSelectable = true;
			this.CanMove = false;
			this.CanChangeMovableState = true;
			this.CanRotate = isEditEnabled;
			this.CanUniqueRemove = isEditEnabled;
			// Color correction is offered only when a photo exists and ApfManager accepts its
			// cached file under WorkingBaseDirPath.
			this.CanColorCorrection = !IsEmpty && ApfManager.IsApfApplicable(Path.Combine(TemplateDataManager.WorkingBaseDirPath, this._templatePhoto.CachePath));
			this.AllowDrop = true;

			this.IsPhoto = true;

			// TemplatePhotoDetailsが存在している場合(スタンプカードの場合).
			if (TemplateDataManager.Data.photoDetails != null)
			{
				this.InvalidateEditImage();
			}
		}

		/// <summary>
		/// Locks the item: no selection, movement, scaling, rotation, removal or color correction,
		/// and no hit testing at all.
		/// </summary>
		private void InvalidateEditImage()
		{
			this.IsSelectable = false;
			this.CanMove = false;
			this.CanChangeMovableState = false;
			this.CanScaleUp = false;
			this.CanScaleDown = false;
			this.CanRotate = false;
			this.CanUniqueRemove = false;
			this.CanColorCorrection = false;
            this.IsHitTestVisible = false;
		}

		/// <summary>
		/// Builds the Image for a newly chosen file. It copies the file to the working folder,
		/// decodes it, and fills _templatePhoto with paths, frame center, scale and original size.
		/// Any exception yields null with a zero dpiSize.
		/// </summary>
		private Image CreateImage(string file, TemplateApfInfo apf, out Size dpiSize)
		{
			dpiSize = new Size();
			try
            {
                var templateDataManager = this.TemplateDataManager;
                var outputCanvasSize = EditViewControl.GetOutputCanvasSize(templateDataManager);

                // ソースフォルダから作業フォルダにコピー
                var localFile = templateDataManager.FileCopyToLocal(file, true);
                // Without color-correction settings, a default TemplateApfInfo is decoded and
                // stored.
                var apfinfo = apf ?? new TemplateApfInfo();
                Size orgSize;
				double decodeScale;
                var bitmapImage = GetBitmapImage(
                    localFile,
                    apfinfo,
                    outputCanvasSize,
					out orgSize,
					out decodeScale
                );
				if (bitmapImage == null) return null;

                dpiSize.Width = bitmapImage.Width;
                dpiSize.Height = bitmapImage.Height;

				Image pImage = new Image();
				pImage.Source = bitmapImage;
				pImage.Stretch = Stretch.Uniform;
				pImage.HorizontalAlignment = HorizontalAlignment.Center;
				pImage.VerticalAlignment = VerticalAlignment.Center;
				// SetImageSize must run before Measure, because Measure and Arrange use the
				// _imageSize it sets.
				SetImageSize(bitmapImage.Width, bitmapImage.Height);

				// Forcing layout here fills ActualWidth and ActualHeight, which GetDefaultScale
				// needs. Stretch.Uniform fits the bitmap inside _imageSize.
				pImage.Measure(new System.Windows.Size(_imageSize.Width, _imageSize.Height));
				pImage.Arrange(new Rect(new System.Windows.Size(_imageSize.Width, _imageSize.Height)));

				ItemDefaultScale = GetDefaultScale(pImage);

				if (this._templatePhoto == null)
				{
					// A frame photo is created only when none exists; otherwise the existing model
					// is reused and overwritten.
					this._templatePhoto = TemplateDataManager.CreateFramePhoto(this.TemplateImage.index);
				}

				this._templatePhoto.imagepath = StringUtil.ConvertSlashPathString(file);
				this._templatePhoto.CachePath = Path.GetFileName(localFile);
				// A new photo starts at the frame center with no rotation.
				this._templatePhoto.CenterX = (float)(ConvertToCenterCordinateX(this._templateImage.Left + this._templateImage.Width / 2));
				this._templatePhoto.CenterY = (float)(ConvertToCenterCordinateY(this._templateImage.Top + this._templateImage.Height / 2));
				this._templatePhoto.angle = 0.0f;
				this._templatePhoto.DecodeScale = decodeScale;
				// Initial scale is the display width over the bitmap width.
				this._templatePhoto.Scale = (float)(this.ImageSize.Width / this.ItemSize.Width);
				this._templatePhoto.frameIndex = this._templateImage.index;
				this._templatePhoto.OriginalWidth = (int)orgSize.Width;
				this._templatePhoto.OriginalHeight = (int)orgSize.Height;
				// An existing crop is kept; one is created only when missing.
				if (this._templatePhoto.crop == null)
				{
					this._templatePhoto.crop = new TemplatePhotoCrop();
				}
				this._templatePhoto.apfInfo = apfinfo;

                return pImage;
            }
			catch  
            {
                return null;
			}
		}

		/// <summary>
		/// Rebuilds the Image for a stored photo from its cached file under TemplateDataDirPath,
		/// and refreshes DecodeScale.
		/// </summary>
		private Image CreateImage(TemplatePhoto templatePhoto, out Size dpiSize)
		{
			dpiSize = new Size();
            try
            {
                var templateDataManager = this.TemplateDataManager;
                var file = Path.Combine(templateDataManager.TemplateDataDirPath, templatePhoto.CachePath);
                var outputCanvasSize = EditViewControl.GetOutputCanvasSize(templateDataManager);
				Size orgSize;
				double decodeScale;
                var bitmapImage = this.GetBitmapImage(file, templatePhoto.apfInfo, outputCanvasSize, out orgSize, out decodeScale);
				if (bitmapImage == null) return null;
				templatePhoto.DecodeScale = decodeScale;

                dpiSize.Width = bitmapImage.Width;
                dpiSize.Height = bitmapImage.Height;

				// テンプレートのサイズとオリジナルの画像サイズが変わってたら表示しない.
				if (templatePhoto.OriginalWidth > 0 && templatePhoto.OriginalHeight > 0)
				{
					if (templatePhoto.OriginalWidth != orgSize.Width || templatePhoto.OriginalHeight != orgSize.Height)
					{
						bitmapImage = null;
						return null;
					}
				}

				Image pImage = new Image();

				pImage.Source = bitmapImage;
				pImage.Stretch = Stretch.Uniform;
				pImage.HorizontalAlignment = HorizontalAlignment.Center;
				pImage.VerticalAlignment = VerticalAlignment.Center;
				SetImageSize(bitmapImage.Width, bitmapImage.Height);

				pImage.Measure(new System.Windows.Size(_imageSize.Width, _imageSize.Height));
				pImage.Arrange(new Rect(new System.Windows.Size(_imageSize.Width, _imageSize.Height)));

				ItemDefaultScale = GetDefaultScale(pImage);

				return pImage;
			}
			catch
			{
                return null;
			}
		}

		/// <summary>
		/// Decodes a file for display. It reads EXIF orientation and original size, derives a
		/// reduced decode width from the frame's maximum decode size, and optionally renders color
		/// correction into a temporary file first. On failure it returns null with orgSize empty
		/// and decodeSize 1.
		/// </summary>
		private BitmapImage GetBitmapImage(string filePath, TemplateApfInfo apfInfo, Size outputCanvasSize, out Size orgSize, out double decodeSize)
		{
			var templateDataManager = this.TemplateDataManager;
			string tempApfImagePath = null;
			BitmapImage bitmapImage = null;
			decodeSize = 0;

            try
			{
				// EXIFに記載されている回転の必要があるかどうか.
				var transformMode = ImageUtil.GetImageOrientation(filePath);

                // オリジナル画像サイズを取得
                var drawSize = ImageUtil.GetImageOrgSize(filePath, transformMode);
				// A missing size is treated as failure through the catch block.
				if (drawSize == Size.Empty) throw new Exception();

				// 元画像サイズスタック　DPW相違の場合に原寸でUpdate使用
				orgSize = new Size();
				orgSize.Width = drawSize.Width;
				orgSize.Height = drawSize.Height;

                // オリジナル画像への倍率を取得(推奨サイズの倍率)
                var maxDecodeSize = this._isUIPreview ? templateDataManager.GetMaxDecodeSizeForFramePhotoForUI(templateDataManager.Data?.GetPhotoFrame(this._templateImage.index)) : templateDataManager.GetMaxDecodeSizeForFramePhoto(templateDataManager.Data?.GetPhotoFrame(this._templateImage.index));
				var reduceScale = ImageUtil.CalculateReducedDecodeScale(new Size(orgSize.Width, orgSize.Height), maxDecodeSize, true);
				decodeSize = reduceScale;

				// この値より小さい推奨サイズを受け取らないように
				var decodeRecommendedWidth = reduceScale != 0 ? Math.Max(1, (int)Math.Floor(drawSize.Width * reduceScale)) : 0;

                // APFあり
                if (apfInfo!=null)
				{
					var useDecodeRecommendedWidth = decodeRecommendedWidth;
					var apfManager = new ApfManager(filePath, apfInfo);
					if (apfManager.IsValid)
					{
						// A unique name under the cache folder. The finally block deletes this
						// file whatever the outcome.
						tempApfImagePath = Path.Combine(CacheManager.GetInstance().CacheDirPath, "APF_TMP_" + Guid.NewGuid());
						if (this._isUIPreview)
						{
							// HDR preview of images larger than 240 on both sides: a landscape
							// result under 240 high is widened so its height becomes about 250.
							// For example, 6000x1000 at width 1200 would be 200 high, so the width
							// becomes 250/1000*6000 = 1500. Any width still under 240 becomes 250.
							if (apfInfo.mode == TemplateApfInfo.ModeEnum.hdr && drawSize.Width > 240 && drawSize.Height > 240)
							{
								if (drawSize.Width > drawSize.Height)
								{
									if (useDecodeRecommendedWidth * drawSize.Height / drawSize.Width < 240)
									{
										useDecodeRecommendedWidth = (int)(250 / drawSize.Height * drawSize.Width);
									}
								}
								if (useDecodeRecommendedWidth < 240)
								{
									useDecodeRecommendedWidth = 250;
								}
							}
							if (apfManager.CreateApfImageFileForUI(tempApfImagePath, useDecodeRecommendedWidth))
							{
								filePath = tempApfImagePath;
							}
						}
						else
						{
							if (apfManager.CreateApfImageFileForPrint(tempApfImagePath, useDecodeRecommendedWidth))
							{
								filePath = tempApfImagePath;
							}
						}
						// filePath points at the temporary file only if the create call succeeded.
						if (filePath == tempApfImagePath)		// エラーでなければ
						{
							if (apfManager.IsApplyReducedImageFile)
							{ // 重み付き平均画像作成とリサイズされていれば、DecodePixcelの縮小をしない
								// The decode reduction is dropped only if the width was not
								// widened above.
								if (useDecodeRecommendedWidth == decodeRecommendedWidth)
								{
									decodeRecommendedWidth = 0;
								}
								// transformMode is also cleared for this generated file.
								transformMode = 0;
							}
						}
					}
					apfManager.Dispose();
				}

				// 生成
				bitmapImage = ImageUtil.GetBitmapImage(filePath, transformMode, decodeRecommendedWidth);
				if (bitmapImage == null) throw new Exception();
				LogUtil.GetInstance().I($"OrgSize={drawSize}, DPW={decodeRecommendedWidth}, DecodeSize={bitmapImage.PixelWidth},{bitmapImage.PixelHeight}, file=[{filePath}]");

				return bitmapImage;
			}
			catch 
            {
				orgSize = Size.Empty;
				// Failure reports decodeSize 1 and an empty orgSize.
				decodeSize = 1;
				return null;
			}
			finally 
            {
				// Runs after decoding, success or failure, so the temporary file does not outlive
				// this call.
				if ((tempApfImagePath != null) && File.Exists(tempApfImagePath))
				{
					File.Delete(tempApfImagePath);
				}
			}
		}

		public void EditApf()
		{
			// Does nothing for an empty frame or a cached file that no longer exists.
			if (IsEmpty) return;

			string filePath = Path.Combine(TemplateDataManager.WorkingBaseDirPath, this._templatePhoto.CachePath);
			if (!File.Exists(filePath)) return;

			var dlg = new ColorCorrectionDialog(filePath, _templatePhoto.apfInfo);
			dlg.Owner = GetOwnerWindow();
			bool? result = dlg.ShowDialog();
			if (result == true)
			{
				var apf = dlg.Result;
				// The old and new settings are compared through their JSON text. If they are
				// identical, the method returns before applying anything or pushing an undo entry.
				if (this._templatePhoto.apfInfo != null && apf != null)
				{
					var itemStr = JsonConvert.SerializeObject(this._templatePhoto.apfInfo);
					var resultStr = JsonConvert.SerializeObject(apf);
					// 値変更無しの場合はUNDOに登録しない
					if (itemStr == resultStr) return;
				}
				if (this._templatePhoto.apfInfo == null)
				{
					this._templatePhoto.apfInfo = new TemplateApfInfo();
				}
				apf.CopyTo(this._templatePhoto.apfInfo);
				// The photo is re-decoded before the undo is pushed. TemplateItem still holds the
				// earlier settings when RegisterUndoApf copies it, and only then receives the new
				// ones.
				ApplyApf();

				RegisterUndoApf(this.TemplateItem as TemplatePhoto);
				this._templatePhoto.CopyTo(this.TemplateItem as TemplatePhoto);
			}
		}
		/// <summary>
		/// Takes the item's state into a new working photo, writes it back to TemplateItem and
		/// re-decodes, with no undo entry.
		/// </summary>
		public void SetApfWithoutUndo(TemplatePhoto templateItem)
		{
			this._templatePhoto = new TemplatePhoto(templateItem);
			this._templatePhoto.CopyTo(this.TemplateItem as TemplatePhoto);
			ApplyApf();
		}

		private void ApplyApf()
		{
			// Runs only when an Image is present. The wait cursor covers the decode.
			Image imagePhoto = VisualUtil.FindVisualChild<Image>(this.ImageDockPanel);
			if (imagePhoto != null)
			{
				var templateDataManager = this.TemplateDataManager;
				Mouse.OverrideCursor = Cursors.Wait;
				var outputCanvasSize = EditViewControl.GetOutputCanvasSize(templateDataManager);
				string cachedImagePath = Path.Combine(templateDataManager.TemplateDataDirPath, this._templatePhoto.CachePath);
				Size orgSize;
				double decodeScale;
				var bitmapImage = GetBitmapImage(cachedImagePath, this._templatePhoto.apfInfo, outputCanvasSize, out orgSize, out decodeScale);
				// The new bitmap replaces the Source directly; a failed decode leaves the Source
				// null.
				imagePhoto.Source = bitmapImage;
				this._templatePhoto.DecodeScale = decodeScale;
				Mouse.OverrideCursor = null;
			}
		}

		public override void DeleteTemplate()
		{
			// Falls back to the working photo when TemplateItem is not a TemplatePhoto.
			TemplatePhoto currentTemplatePhoto = this.TemplateItem as TemplatePhoto;
			if (currentTemplatePhoto == null)
			{
				currentTemplatePhoto = this._templatePhoto;
			}
			// Only a photo with a cache path gets an undo entry and is deleted from the data
			// manager. Both references are cleared and ImageRemoved fires in every case.
			if (currentTemplatePhoto != null && currentTemplatePhoto.CachePath != null)
			{
				if( _isDragRegister )
				{
					RegisterUndoDragRemove(currentTemplatePhoto);
				}
				else
				{
					RegisterUndoRemove(currentTemplatePhoto);
				}

				TemplateDataManager.DeletePhoto(currentTemplatePhoto);
			}
			this.TemplateItem = null;
			this._templatePhoto = null;
			// 写真を外したので MergePointにイベントる
			if (ImageRemoved != null)
			{
				ImageRemoved(this, new RoutedEventArgs());
			}
		}
		/// <summary>
		/// 画像の削除+元に戻すスタックメソッド
		/// </summary>
		public void DeleteTemplateWithoutUndo()
		{
			this.TemplateItem = null;
			this._templatePhoto = null;
		}

		#region Evenet Handlers

		protected override void OnDrop(object sender, DragEventArgs e)
		{
			// The drag flag is reset before the base drop handling runs.
			_isDragRegister = false;

			base.OnDrop(sender, e);
		}

		protected override void EditViewItemBase_MouseMove(object sender, MouseEventArgs e)
		{
			this.IsTemplatePhotoEditing = true;
			// DoDragDrop blocks until the drop finishes. Half opacity and IsDragOver mark the item
			// only for that span and are restored afterwards.
			if (e.LeftButton == MouseButtonState.Pressed && _isEnableDrag)
			{
				this.Opacity = 0.5;
				((ImageEditView)sender).IsDragOver = true;
				ImageEditView imageEditView = sender as ImageEditView;
				UIElement senderElement = sender as UIElement;
				DataObject data = new DataObject(DRAG_DATA_FMT, senderElement);
				DragDrop.DoDragDrop(senderElement, data, DragDropEffects.Move);
				this.Opacity = 1.0;
				imageEditView.IsDragOver = false;
			}

			base.EditViewItemBase_MouseMove(sender, e);

			// An empty frame skips the clip update.
			if (IsEmpty)
			{
				IsTemplatePhotoEditing = false;
				return;
			}

			SetClipRect();
			this.IsTemplatePhotoEditing = false;
		}

		protected override void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			this.IsTemplatePhotoEditing = true;
			// The base resize runs first, and the clip is then recomputed for the new size.
			base.ResizeThumb_DragDelta(sender, e);
			if (IsEmpty)
			{
				IsTemplatePhotoEditing = false;
				return;
			}

			SetClipRect();
			this.IsTemplatePhotoEditing = false;
		}

		#endregion

		protected override void UpdateTemplate()
		{
			// The center is updated first. The undo is taken from TemplateItem before CopyTo, so
			// it records the earlier state.
			UpdateTemplateDataCenter();

			RegisterUndoChange(this.TemplateItem as TemplatePhoto);
			this._templatePhoto.CopyTo(this.TemplateItem as TemplatePhoto);
		}

		protected override void UpdateTemplateDataCenter()
		{
			Point centerPoint = GetCenterPointInCenterCordinate();
			this._templatePhoto.CenterX = (float)centerPoint.X;
			this._templatePhoto.CenterY = (float)centerPoint.Y;
		}

		protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
		{
			UIElement imagePhoto = this.ImageDockPanel.Children[0];

			// Scale is derived from the current control width, whatever caused the resize.
			_templatePhoto.Scale = (float)(Width / _itemSize.Width);

			RegisterUndoChange(this.TemplateItem as TemplatePhoto);
			this._templatePhoto.CopyTo(this.TemplateItem as TemplatePhoto);

			float scale = (float)(this._templatePhoto.Scale / this._itemDefaultScale);
			// Scale buttons are re-enabled or disabled for the new relative zoom.
			SetCanScale((ScaleCheckTypes)ScaleCheckTypes.UpDown, scale, this.IMAGE_SCALE_MIN, this.IMAGE_SCALE_MAX);
		}

		protected override void UpdateTemplateDataAngle()
		{
			// The angle is truncated to a whole number; 45.7 is stored as 45.
			this._templatePhoto.angle = (int)this.RotateAngle;

			RegisterUndoChange(this.TemplateItem as TemplatePhoto);
			this._templatePhoto.CopyTo(this.TemplateItem as TemplatePhoto);
		}

		/// <summary>
		/// Builds the clip in the control's own coordinates: the frame's offset from the control's
		/// Canvas position, at the frame's size. For example, a control at (100,50) and a frame at
		/// (120,80) of 200x150 give a clip of (20,30,200,150). The clip is rotated by the negative
		/// angle around the render origin, so it stays aligned with the frame while the control
		/// rotates. Nothing happens when the frame has zero width or height.
		/// </summary>
		public void SetClipRect()
		{
			Rect editRect = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), this.Width, this.Height);
			if (TemplateImage.Width > 0 && TemplateImage.Height > 0)
			{
				Rect tImageRect = new Rect(TemplateImage.Left, TemplateImage.Top, TemplateImage.Width, TemplateImage.Height);
				Rect clipRect = new Rect
				(
					tImageRect.Left - editRect.Left,
					tImageRect.Top - editRect.Top,
					tImageRect.Width,
					tImageRect.Height
				);
				RectangleGeometry geometory = new RectangleGeometry(clipRect);
				var renderTransformOrigin = this.RenderTransformOrigin;
				var clipRotateCenterPoint = new Point(editRect.Width * renderTransformOrigin.X, editRect.Height * renderTransformOrigin.Y);
				var rotateAngle = -this.RotateAngle;
				geometory.Transform = new RotateTransform(rotateAngle, clipRotateCenterPoint.X, clipRotateCenterPoint.Y);
				this.Clip = geometory;
				this.InvalidateVisual();
			}
		}

		protected override void OnRotateAngleChanged()
		{
			// An empty frame has no clip to update on rotation.
			if (!IsEmpty)
			{
				SetClipRect();
			}
		}

		/// <summary>
		/// Applies center, scale field and angle from the given item to the working photo without
		/// an undo entry. It then resizes, re-centers, rotates and re-clips the control, and writes
		/// the result into TemplateItem.
		/// </summary>
		public override void SetVisualPropetryWithoutUndo(TemplateItemBase templateItem)
		{
			if (templateItem == null)
				return;

			var imagePhoto = templateItem as TemplatePhoto;

			TemplatePhoto bkPhoto = this._templatePhoto;
			bkPhoto.CenterX = imagePhoto.CenterX;
			bkPhoto.CenterY = imagePhoto.CenterY;
			bkPhoto.scale = imagePhoto.scale;
			bkPhoto.angle = imagePhoto.angle;

			this.Width = this.ItemSize.Width * bkPhoto.Scale;
			this.Height = this.ItemSize.Height * bkPhoto.Scale;

			// Scale is recomputed from the width actually assigned.
			bkPhoto.Scale = (float)(Width / _itemSize.Width);

			float scale = (float)(bkPhoto.Scale / this._itemDefaultScale);
			SetCanScale((ScaleCheckTypes)ScaleCheckTypes.UpDown, scale, this.IMAGE_SCALE_MIN, this.IMAGE_SCALE_MAX);

			bkPhoto.CopyTo(this.TemplateItem as TemplatePhoto);

			SetPositionByCenter(this, bkPhoto.CenterX, bkPhoto.CenterY, this.Width, this.Height);

			this.RotateAngle = bkPhoto.angle;

			SetClipRect();


			this.InvalidateVisual();
		}

		/// <summary>
		/// Shrinks by the step GetDownScale returns for the default-size width. The new size keeps
		/// the stored center, and the change is recorded as an undoable scale change.
		/// </summary>
		public override void ScaleDownEditViewItem()
		{
			//今の画像倍率を取る
			float defaultScale = (float)this._itemSize.Width * this._itemDefaultScale;
			//最小に下げるスケールは
			float downScale = GetDownScale(defaultScale);

			this.Width = this.ItemSize.Width * this._itemDefaultScale * downScale;
			this.Height = this.ItemSize.Height * this._itemDefaultScale * downScale;
			SetPositionByCenter(this, this._templatePhoto.CenterX, this._templatePhoto.CenterY, this.Width, this.Height);

			UpdateTemplateDataScale(ScaleCheckTypes.Down);
			SetClipRect();
		}

		/// <summary>
		/// Same as scaling down, but uses GetUpScale.
		/// </summary>
		public override void ScaleUpEditViewItem()
		{
			//今の画像倍率を取る
			float defaultScale = (float)this._itemSize.Width * this._itemDefaultScale;
			//最大に上げるスケールは
			float upScale = GetUpScale(defaultScale);

			this.Width = this.ItemSize.Width * this._itemDefaultScale * upScale;
			this.Height = this.ItemSize.Height * this._itemDefaultScale * upScale;
			SetPositionByCenter(this, this._templatePhoto.CenterX, this._templatePhoto.CenterY, this.Width, this.Height);

			UpdateTemplateDataScale(ScaleCheckTypes.Up);
			SetClipRect();
		}

		/// <summary>
		/// Fills the frame: it uses the larger factor, so the photo covers the frame, and
		/// re-centers on it. With a default size of 800x600 and a 400x400 frame at 0 degrees, the
		/// factors are 0.5 and 0.667, and the result is about 533x400.
		/// </summary>
		public override void AutoFit()
		{
			float itemWidth = (float)this._itemSize.Width * this._itemDefaultScale;
			float itemHeigth = (float)this._itemSize.Height * this._itemDefaultScale;
			float changeScaleW = 0, changeScaleH = 0;
			if (RotateAngle == 0.0f || RotateAngle == 180.0f)
			{
				changeScaleW = this._templateImage.Width / itemWidth;
				changeScaleH = this._templateImage.Height / itemHeigth;
			}
			else if(RotateAngle == 90.0f||RotateAngle== 270.0f)
			{
				changeScaleW = this._templateImage.Width / itemHeigth;
				changeScaleH = this._templateImage.Height / itemWidth;
			}
			else
			{
				//questionable code.
				changeScaleW = 1.0f;
				changeScaleH = 1.0f;
			}
			float max = Math.Max(changeScaleW, changeScaleH);
			//　装飾枠中心
			_templatePhoto.CenterX = (float)(ConvertToCenterCordinateX(this._templateImage.Left + this._templateImage.Width / 2));
			_templatePhoto.CenterY = (float)(ConvertToCenterCordinateY(this._templateImage.Top + this._templateImage.Height / 2));

			this.Width = (double)itemWidth * max;
			this.Height = (double)itemHeigth * max;
			SetPositionByCenter(this, _templatePhoto.CenterX, _templatePhoto.CenterY, this.Width, this.Height);

			// Records the new size as an undoable scale change, then re-clips.
			UpdateTemplateDataScale(ScaleCheckTypes.Up);
			SetClipRect();
		}

		/// <summary>
		/// Stores the bitmap size, and the display size the data manager gives for this frame.
		/// </summary>
		private void SetImageSize(double bitmapWidth, double bitmapHeight)
		{
			_itemSize = new Size(bitmapWidth, bitmapHeight);
			Size newImageSize = TemplateDataManager.GetImageSizeInfoFrame(this._templateImage, bitmapWidth, bitmapHeight);
			_imageSize.Width = newImageSize.Width;
			_imageSize.Height = newImageSize.Height;
		}

		/// <summary>
		/// Returns the smaller axis ratio. A 2000x1000 bitmap laid out at 500x250 gives 0.25.
		/// </summary>
		protected float GetDefaultScale(Image image)
		{
			float defaultScaleW = (float)(image.ActualWidth / this._itemSize.Width);
			float defaultScaleH = (float)(image.ActualHeight / this._itemSize.Height);
			return Math.Min(defaultScaleW, defaultScaleH);
		}

		public override void SetPosition(double left, double top)
		{
			// Positions are ignored while the frame is empty.
			if (IsEmpty)
				return;

			this.IsTemplatePhotoEditing = true;
			base.SetPosition(left, top);
			SetClipRect();
			this.IsTemplatePhotoEditing = false;
		}

		#region Undo/Redo

		/// <summary>
		/// An add entry carries no photo data, only the item id.
		/// </summary>
		private void RegisterUndoAdd()
		{
			ProjectManager.GetInstance().UndoManager.Push
			(
				new UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>
				(
					ParentEditViewControl.UndoAddDelegateCommand,
					new EditViewControl.UndoCommonDelegateCommandArgs
					(
						this.ItemId,
						null
					)
				)
			);
		}

		/// <summary>
		/// Records a general change from a snapshot of the earlier state.
		/// </summary>
		private void RegisterUndoChange(TemplatePhoto before)
		{
			TemplatePhoto currentData = new TemplatePhoto(before);

			ProjectManager.GetInstance().UndoManager.Push
			(
				new UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>
				(
					ParentEditViewControl.UndoChangeDelegateCommand,
					new EditViewControl.UndoCommonDelegateCommandArgs
					(
						this.ItemId,
						new TemplatePhoto(currentData)
					)
				)
			);
		}

		/// <summary>
		/// Passes the cache path to RemoveResourceFileForUndo and also attaches it to the command
		/// as its file list.
		/// </summary>
		private void RegisterUndoRemove(TemplatePhoto current)
		{
			TemplatePhoto currentData = new TemplatePhoto(current);
			TemplateDataManager.RemoveResourceFileForUndo(currentData.CachePath);

			ProjectManager.GetInstance().UndoManager.Push
			(
				new UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>
				(
					ParentEditViewControl.UndoRemoveDelegateCommand,
					new EditViewControl.UndoCommonDelegateCommandArgs
					(
                        this.ItemId,
						new TemplatePhoto(currentData)
					),
                    new string[] { currentData.CachePath }
                )
            );
		}

		/// <summary>
		/// Stores both the earlier and the new photo state, and attaches the earlier cache path as
		/// the command's file list.
		/// </summary>
		private void RegisterUndoReplaceImage(TemplatePhoto before, TemplatePhoto after)
		{
			TemplatePhoto beforeData = new TemplatePhoto(before);
			TemplateDataManager.RemoveResourceFileForUndo(beforeData.CachePath);

			ProjectManager.GetInstance().UndoManager.Push
			(
				new UndoManager.UndoCommand<EditViewControl.UndoReplaceImageDelegateCommandArgs>
				(
					ParentEditViewControl.UndoReplaceImageDelegateCommand,
					new EditViewControl.UndoReplaceImageDelegateCommandArgs
					(
                        this.ItemId,
						new TemplatePhoto(beforeData),
						new TemplatePhoto(after)
					),
                    new string[] { beforeData.CachePath }
                )
            );
		}

		/// <summary>
		/// Records the photo state taken before color correction.
		/// </summary>
		private void RegisterUndoApf(TemplatePhoto before)
		{
			var beforeData = new TemplatePhoto(before);

			ProjectManager.GetInstance().UndoManager.Push
			(
				new UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>
				(
					ParentEditViewControl.UndoApfDelegateCommand,
					new EditViewControl.UndoCommonDelegateCommandArgs
					(
                        this.ItemId,
						new TemplatePhoto(beforeData)
					)
				)
			);
		}

		/// <summary>
		/// Drag variant of the add entry. It carries no photo data.
		/// </summary>
		private void RegisterUndoDragAdd()
		{
			ProjectManager.GetInstance().UndoManager.Push
			(
				new UndoManager.UndoCommand<EditViewControl.UndoDragDelegateCommandArgs>
				(
					ParentEditViewControl.UndoDragAddDelegateCommand,
					new EditViewControl.UndoDragDelegateCommandArgs
						(
							this.ItemId,
							null
						)
				)
			);
		}

		/// <summary>
		/// Drag variant of the remove entry, with the same cache-path handling as
		/// RegisterUndoRemove.
		/// </summary>
		private void RegisterUndoDragRemove(TemplatePhoto current)
		{
			TemplatePhoto currentData = new TemplatePhoto(current);
			TemplateDataManager.RemoveResourceFileForUndo(currentData.CachePath);

			ProjectManager.GetInstance().UndoManager.Push
			(
				new UndoManager.UndoCommand<EditViewControl.UndoDragDelegateCommandArgs>
				(
					ParentEditViewControl.UndoDragRemoveDelegateCommand,
					new EditViewControl.UndoDragDelegateCommandArgs
					(
						this.ItemId,
						new TemplatePhoto(currentData)
					),
					new string[] { currentData.CachePath }
				)
			);
		}

		/// <summary>
		/// Drag variant of the replace entry, keeping both states and the earlier cache path.
		/// </summary>
		private void RegisterUndoDragReplaceImage(TemplatePhoto before, TemplatePhoto after)
		{
			TemplatePhoto beforeData = new TemplatePhoto(before);
			TemplateDataManager.RemoveResourceFileForUndo(beforeData.CachePath);

			ProjectManager.GetInstance().UndoManager.Push
			(
				new UndoManager.UndoCommand<EditViewControl.UndoDragReplaceImageDelegateCommandArgs>
				(
					ParentEditViewControl.UndoDragReplaceImageDelegateCommand,
					new EditViewControl.UndoDragReplaceImageDelegateCommandArgs
					(
						this.ItemId,
						new TemplatePhoto(beforeData),
						new TemplatePhoto(after)
					),
					new string[] { beforeData.CachePath }
				)
			);
		}

		#endregion
	}
}
