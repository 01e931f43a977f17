/*
 * A view model that feeds a PreviewControl with one PreviewImage per page of an ImageDatabase and
 * loads a bitmap for the selected page, scaled to the control's size. SetupImages fills the list
 * and selects the first item. BindingControl then binds the control's properties to this object
 * and follows its size changes. Changing SelectedImage unhooks the old item's size callback and
 * drops its bitmap, then hooks GetPreviewPixelSize into the new item and starts an asynchronous
 * load. Each PreviewImage holds its parent and, through it, the database only weakly, and raises
 * ImageSourceChanged when a load finishes.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScanManager
{
    public class PreviewControlViewModel : ViewModelBase
    {
        /// <summary>
        /// The longest-side pixel budget that the selected image's loader asks for. It stays 1024
        /// until the control first has a measurable nonzero size.
        /// </summary>
        private int _previewPixelSize = 1024;

        /// <summary>
        /// Raised by PreviewImage on the UI thread after a bitmap load. BindingControl subscribes
        /// the control's OnUpdateImageSource to it.
        /// </summary>
        public event PreviewControl.UpdateImageSourceEventHandler ImageSourceChanged;
        private List<PreviewImage> _images = new List<PreviewImage>();
        private PreviewImage _selectedImage;
        private bool _isShowPageFeed;
        private bool _isPhotomode;
        public bool IsBinding
        {
            get
            {
                return previewCtrl != null;
            }
        }
        /// <summary>
        /// Held weakly, so this view model does not keep the database alive. Once the database is
        /// collected, PreviewImage finds a null database and loads nothing.
        /// </summary>
        private WeakReference<ImageDatabase> Database { get; set; }
        /// <summary>
        /// The highlight areas; Rects exposes them only while CurrentIndex is 0.
        /// </summary>
        private List<System.Windows.Rect> _rects;
        private PreviewControl.FitType _fitType = PreviewControl.FitType.Window;

        private PreviewControl previewCtrl { get; set; }

        public PreviewControlViewModel()
        {
        }

        /// <summary>
        /// Recomputes the budget from the control's actual size times MaxZoomRatio. Returns false
        /// and keeps the old value when no control is bound or the control has no nonzero size yet.
        /// </summary>
        private bool UpdatePreviewPixelSize()
        {
            if (previewCtrl == null)
            {
                return false;
            }
            if (!double.IsNaN(previewCtrl.ActualWidth) && !double.IsNaN(previewCtrl.ActualHeight) && previewCtrl.ActualWidth != 0 && previewCtrl.ActualHeight != 0)
            {
                // Without a selection, the budget is the longer control side times MaxZoomRatio.
                _previewPixelSize = (int)(Math.Max(previewCtrl.ActualWidth, previewCtrl.ActualHeight) * previewCtrl.MaxZoomRatio);
                if (SelectedImage != null)
                {
                    int width = 0;
                    int height = 0;
                    width = SelectedImage.PixelWidth;
                    height = SelectedImage.PixelHeight;
                    // Compares aspect ratios by cross-multiplying. For an 800x600 control and a
                    // 1000x2000 image, 800*2000 >= 600*1000, so the budget is 800*2000/1000 = 1600
                    // times MaxZoomRatio, which is the image height when its width is scaled to
                    // the control width.
                    if (previewCtrl.ActualWidth * height >= previewCtrl.ActualHeight * width)
                    {
                        _previewPixelSize = (int)(previewCtrl.ActualWidth * height / width * previewCtrl.MaxZoomRatio);
                    }
                    else
                    {
                        _previewPixelSize = (int)(previewCtrl.ActualHeight * width / height * previewCtrl.MaxZoomRatio);
                    }
                }
                return true;
            }
            return false;
        }

        public int GetPreviewPixelSize()
        {
            return _previewPixelSize;
        }

        /// <summary>
        /// Reloads when no bitmap is loaded yet. It also reloads when the loaded bitmap is a
        /// reduced copy that is now smaller than the new budget on both sides. A full-size bitmap,
        /// or a reduced one still at least as large as the budget on one side, is kept.
        /// </summary>
        private void PreviewCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (UpdatePreviewPixelSize())
            {
                if (SelectedImage != null)
                {
                    if (SelectedImage.BitmapSource == null || ((SelectedImage.BitmapSource.PixelWidth != SelectedImage.PixelWidth || SelectedImage.BitmapSource.PixelHeight != SelectedImage.PixelHeight) && (SelectedImage.BitmapSource.PixelWidth < _previewPixelSize && SelectedImage.BitmapSource.PixelHeight < _previewPixelSize)))
                    {
                        SelectedImage.RefleshBitmapSource();
                    }
                }
            }
        }

        /// <summary>
        /// Only the selected page is reloaded; other items hold no bitmap.
        /// </summary>
        public void ReloadImages()
        {
            SelectedImage?.RefleshBitmapSource();
        }

        /// <summary>
        /// Database must be stored before the loop, because each PreviewImage constructor reads its
        /// size and rotation through it. ReleaseImages first drops the old selection and cancels
        /// its load. Images is raised before the first item is selected, so the list is updated
        /// ahead of the selection.
        /// </summary>
        public void SetupImages(ImageDatabase database, bool isPhotoMode = false)
        {
            this.Database = new WeakReference<ImageDatabase>(database);
            ReleaseImages();
            var list = new List<PreviewImage>();
            for (var i = 0; i < database.ItemCount; i++)
            {
                list.Add(new PreviewImage(this, i));
            }
            _images = list;
            RaisePropertyChanged(nameof(Images));
            SelectedImage = Images.FirstOrDefault();
            IsPhotoMode = isPhotoMode;
        }

        /// <summary>
        /// Builds items only for the given database indexes, in the given order. A position in
        /// Images can therefore differ from the database index stored in each item's Index.
        /// </summary>
        public void SetupImages(ImageDatabase database, List<int> indexs, bool isPhotoMode = false)
        {
            this.Database = new WeakReference<ImageDatabase>(database);
            ReleaseImages();
            var list = new List<PreviewImage>();
            foreach (var item in indexs)
            {
                list.Add(new PreviewImage(this, item));
            }
            _images = list;
            RaisePropertyChanged(nameof(Images));
            SelectedImage = Images.FirstOrDefault();
            IsPhotoMode = isPhotoMode;
        }

        /// <summary>
        /// Stores the control, listens to its size changes and binds its properties to this object.
        /// FitType and IsShowPageFeed are set before their bindings, so the control starts with
        /// Window fit and the requested page-feed visibility.
        /// </summary>
        public void BindingControl(PreviewControl previewCtrl, bool isShowPageFeed = true)
        {
            this.previewCtrl = previewCtrl;
            // コントロールのサイズが変更になった時にプレビュー画像のサイズを変更する
            previewCtrl.SizeChanged += PreviewCtrl_SizeChanged;
            // The list itself raises no change events, so every replacement or clear must raise
            // Images for the control to see it.
            var binding1 = new Binding()
            {
                Source = this,
                Path = new PropertyPath("Images"),
                Mode = BindingMode.Default,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            BindingOperations.SetBinding(previewCtrl, PreviewControl.ItemsSourceProperty, binding1);
            // Two-way, so a page chosen in the control runs the SelectedImage setter, which loads
            // that page.
            var binding2 = new Binding()
            {
                Source = this,
                Path = new PropertyPath("SelectedImage"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };

            BindingOperations.SetBinding(previewCtrl, PreviewControl.SelectedItemProperty, binding2);

            // Binds the control's highlight areas to Rects; a change made by the control is
            // written back into _rects.
            var binding3 = new Binding()
            {
                Source = this,
                Path = new PropertyPath("Rects"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            BindingOperations.SetBinding(previewCtrl, PreviewControl.HightlightAreasProperty, binding3);

            var binding4 = new Binding()
            {
                Source = this,
                Path = new PropertyPath("Rotation"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            BindingOperations.SetBinding(previewCtrl, PreviewControl.RotationProperty, binding4);

            // BackgroundColor has no setter and is re-raised by IsPhotoMode.
            var binding5 = new Binding()
            {
                Source = this,
                Path = new PropertyPath("BackgroundColor"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            BindingOperations.SetBinding(previewCtrl, PreviewControl.BackgroundColorProperty, binding5);



            this.FitType = PreviewControl.FitType.Window;
            var bindingfit = new Binding()
            {
                Source = this,
                Path = new PropertyPath("FitType"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            BindingOperations.SetBinding(previewCtrl, PreviewControl.FitTypeProperty, bindingfit);

            this.IsShowPageFeed = isShowPageFeed;
            var binding6 = new Binding()
            {
                Source = this,
                Path = new PropertyPath("IsShowPageFeed"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            BindingOperations.SetBinding(previewCtrl, PreviewControl.IsShowPageFeedProperty, binding6);

            // PreviewImage raises this event inside Dispatcher.Invoke, so the handler runs on the
            // UI thread.
            ImageSourceChanged += previewCtrl.OnUpdateImageSource;
        }

        /// <summary>
        /// Clearing SelectedImage through its setter cancels and drops the current load before the
        /// list is emptied.
        /// </summary>
        public void ReleaseImages()
        {
            if (SelectedImage != null)
            {
                this.SelectedImage = null;
            }
            _images.Clear();
            RaisePropertyChanged(nameof(Images));
        }

        /// <summary>
        /// Undoes BindingControl by detaching both handlers and clearing every binding on the
        /// control. It does nothing when no control is bound.
        /// </summary>
        public void ReleaseBindingControl()
        {
            if (previewCtrl != null)
            {
                previewCtrl.SelectedItem = null;
                previewCtrl.ItemsSource = null;
                previewCtrl.SizeChanged -= PreviewCtrl_SizeChanged;
                ImageSourceChanged -= previewCtrl.OnUpdateImageSource;
                BindingOperations.ClearAllBindings(previewCtrl);
                previewCtrl = null;
            }
        }

        /// <summary>
        /// Reads Rotate0 when nothing is selected. The setter writes to SelectedImage, so it needs
        /// a selection.
        /// </summary>
        public System.Windows.Media.Imaging.Rotation Rotation
        {
            get
            {
                return SelectedImage?.Rotation ?? System.Windows.Media.Imaging.Rotation.Rotate0;
            }
            set
            {
                SelectedImage.Rotation = value;
                RaisePropertyChanged(nameof(Rotation));
            }
        }

        /// <summary>
        /// One page of the database. Its size and rotation are read once at construction, and it
        /// holds the most recently loaded bitmap.
        /// </summary>
        public class PreviewImage : PreviewControl.IImagePreviewItem
        {
            public delegate int MaxImagePixelSizeDelegate();
            private WeakReference<PreviewControlViewModel> _parent;
            /// <summary>
            /// While the item is selected, this is the parent's GetPreviewPixelSize; otherwise it
            /// is null. A null delegate or a zero result makes loads fetch the full-size image.
            /// </summary>
            public MaxImagePixelSizeDelegate MaxImagePixelSize { get; set; }
            public int Index { get; set; }

            /// <summary>
            /// Token sources of loads still running. Each new load cancels all earlier ones. Access
            /// is guarded by LoadLock, and every load removes its own entry when it finishes.
            /// </summary>
            public List<CancellationTokenSource> CancelTokenList = new List<CancellationTokenSource>();
            private object LoadLock = new object();

            public Rotation Rotation { get; set; }

            public PreviewImage(PreviewControlViewModel parent, int index)
            {
                _parent = new WeakReference<PreviewControlViewModel>(parent);
                this.Index = index;
                // If no database is reachable, ImageSize stays DcSize.Empty, and loads for this
                // item never fetch anything.
                ImageDatabase database = null;
                if (parent != null)
                {
                    if (parent.Database?.TryGetTarget(out database) == true)
                    {
                        this.ImageSize = database.GetImageSize(index);
                        // A missing property falls back to Rotate0; a stored value must be a boxed
                        // Rotation for the cast.
                        this.Rotation = (Rotation)(database.GetImageProperty(index, ImageDatabase.KEY_ROTATION_ANGLE) ?? Rotation.Rotate0);
                    }
                }
            }

            private PreviewControlViewModel GetParentViewModel()
            {
                PreviewControlViewModel parent;
                if (_parent != null && _parent.TryGetTarget(out parent))
                {
                    return parent;
                }
                return null;
            }

            /// <summary>
            /// Returns null once either the parent view model or its database has been collected.
            /// </summary>
            private ImageDatabase GetImageDatabase()
            {
                PreviewControlViewModel parent;
                ImageDatabase database;
                if (_parent != null && _parent.TryGetTarget(out parent) && parent.Database != null && parent.Database.TryGetTarget(out database))
                {
                    return database;
                }
                return null;
            }

            public IBitmapImage BitmapImage { get; private set; }


            public DcSize ImageSize { get; private set; } = DcSize.Empty;

            public int PixelWidth
            {
                get
                {
                    return ImageSize.Width;
                }
            }

            public int PixelHeight
            {
                get
                {
                    return ImageSize.Height;
                }
            }

            /// <summary>
            /// Null until a load completes, and again after ClearBitmapSource.
            /// </summary>
            public BitmapSource BitmapSource
            {
                get
                {
                    return BitmapImage?.Bitmap;
                }
            }

            /// <summary>
            /// Cancels every pending load so it stops at its next cancellation check, then drops
            /// the bitmap. The tokens stay in the list, and each load's finally block removes its
            /// own.
            /// </summary>
            public void ClearBitmapSource()
            {
                lock (LoadLock)
                {
                    if (CancelTokenList.Count > 0)
                    {
                        foreach (var token in CancelTokenList)
                        {
                            try
                            {
                                token.Cancel();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                BitmapImage = null;
            }

            /// <summary>
            /// async void, so callers cannot await it, and every exception is swallowed below.
            /// Earlier loads are cancelled and the new token is registered under one lock. Inputs
            /// are then copied on the UI thread, the image is fetched on the thread pool, and the
            /// result is published on the UI thread.
            /// </summary>
            public async void RefleshBitmapSource()
            {
                // Cancel
                CancellationTokenSource cancelToken = new CancellationTokenSource();
                lock (LoadLock)
                {
                    if (CancelTokenList.Count > 0)
                    {
                        foreach (var token in CancelTokenList)
                        {
                            try
                            {
                                token.Cancel();
                            }
                            catch
                            {
                            }
                        }
                    }
                    CancelTokenList.Add(cancelToken);
                }
                try
                {
                    int maxPixelSize = 0;
                    DcSize imageSize = DcSize.Empty;
                    int index = 0;
                    ImageDatabase database = null;

                    // A synchronous snapshot taken on the UI thread, so the worker uses fixed
                    // values even if the selection, size or budget changes during the load.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        maxPixelSize = MaxImagePixelSize?.Invoke() ?? 0;
                        imageSize = ImageSize;
                        index = Index;
                        database = GetImageDatabase();
                    });

                    // If the token is already cancelled before the task starts, awaiting it throws
                    // OperationCanceledException, which is caught below.
                    await Task.Run(() =>
                    {
                        if (cancelToken.Token.IsCancellationRequested)
                        {
                            return;
                        }
                        IBitmapImage image = null;
                        if (imageSize != DcSize.Empty)
                        {
                            // For a 4000x3000 image with budget 1600, the call is GetImage(index,
                            // 1600, 1200); a 3000x4000 image gives (1200, 1600). An image within
                            // the budget, or a zero budget, is fetched at full size.
                            if (maxPixelSize != 0 && Math.Max(imageSize.Width, imageSize.Height) > maxPixelSize)
                            {
                                if (imageSize.Width > imageSize.Height)
                                {
                                    image = database?.GetImage(index, maxPixelSize, (int)(maxPixelSize * ((double)imageSize.Height / imageSize.Width)));
                                }
                                else
                                {
                                    image = database?.GetImage(index, (int)(maxPixelSize * ((double)imageSize.Width / imageSize.Height)), maxPixelSize);
                                }
                            }
                            else
                            {
                                image = database?.GetImage(index);
                            }
                        }

                        // Discards a result whose load was superseded or cleared while the image
                        // was being fetched.
                        if (cancelToken.Token.IsCancellationRequested)
                        {
                            return;
                        }

                        if (image != null)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                BitmapImage = image;
                                var viewModel = GetParentViewModel();
                                // If the parent view model has been collected, the bitmap is still
                                // stored but no event is raised.
                                viewModel?.ImageSourceChanged?.Invoke(new PreviewControl.UpdateImageSourceEventArgs() { Item = this });
                            });
                        }
                    }, cancelToken.Token);
                }
                catch (OperationCanceledException)
                {
                    // Do nothing.
                }
                catch
                {
                    // Do nothing.
                }
                finally
                {
                    // Runs whether the load completed, was cancelled or failed. The lock is needed
                    // because other calls iterate and add to the list.
                    lock (LoadLock)
                    {
                        try
                        {
                            CancelTokenList.Remove(cancelToken);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On a real change, the old item loses the budget callback and its bitmap. The budget is
        /// recomputed for the new item's aspect ratio before that item is hooked up and loaded.
        /// CurrentIndex, Rects and Rotation are re-raised even when the value is unchanged.
        /// </summary>
        public PreviewImage SelectedImage
        {
            get
            {
                return _selectedImage;
            }
            set
            {
                var oldValue = _selectedImage;
                if (SetProperty(ref _selectedImage, value, nameof(SelectedImage)))
                {
                    if (oldValue != null)
                    {
                        oldValue.MaxImagePixelSize -= GetPreviewPixelSize;
                        oldValue.ClearBitmapSource();
                    }

                    if (value != null)
                    {
                        UpdatePreviewPixelSize();
                        value.MaxImagePixelSize += GetPreviewPixelSize;
                        value.RefleshBitmapSource();
                    }
                }
                RaisePropertyChanged(nameof(CurrentIndex));
                RaisePropertyChanged(nameof(Rects));
                RaisePropertyChanged(nameof(Rotation));
            }
        }

        public List<PreviewImage> Images
        {
            get
            {
                return _images;
            }
        }

        public bool IsShowPageFeed
        {
            get
            {
                return _isShowPageFeed;
            }
            set
            {
                SetProperty(ref _isShowPageFeed, value, nameof(IsShowPageFeed));
            }
        }

        public bool IsPhotoMode
        {
            get
            {
                return _isPhotomode;
            }
            set
            {
                // Raises the change even when the value is the same, and also raises
                // BackgroundColor, which derives from it.
                _isPhotomode = value;
                RaisePropertyChanged(nameof(IsPhotoMode));
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }
        /// <summary>
        /// Builds a new brush on each read: dark grey in photo mode, light grey otherwise.
        /// </summary>
        public Brush BackgroundColor
        {
            get
            {
                if (IsPhotoMode)
                {
                    return new SolidColorBrush(Color.FromRgb(43, 43, 43));
                }
                else
                {
                    return new SolidColorBrush(Color.FromRgb(228, 228, 228));
                }
            }
        }

        public int CurrentIndex
        {
            get
            {
                if (SelectedImage == null)
                {
                    return 0;
                }
                // Maps each item to its position if it equals the selection, or -1 otherwise, and
                // takes the maximum. With the selection third of four items, the sequence is -1,
                // -1, 2, -1, giving 2; a selection not in the list gives -1.
                return Images?.Select((a, i) => object.Equals(a, SelectedImage) ? i : -1).Max() ?? -1;
            }
        }

        public List<Rect> Rects
        {
            get
            {
                // No selection also makes CurrentIndex 0, so the stored areas are returned then as
                // well. The setter stores values whatever the page.
                if (CurrentIndex == 0)
                {
                    return _rects;
                }
                return null;
            }
            set
            {
                SetProperty(ref _rects, value, nameof(Rects));
            }
        }

        public PreviewControl.FitType FitType
        {
            get
            {
                return _fitType;
            }
            set
            {
                SetProperty(ref _fitType, value, nameof(FitType));
            }
        }
    }
}
