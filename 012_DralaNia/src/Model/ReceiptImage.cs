/*
 * Wraps one receipt's image record for preview: it resolves the image and OCR file paths under the
 * receipt database image folder, caches pixel dimensions, and loads a frozen, possibly downscaled
 * bitmap in the background. The constructor reads the size from the file header, and PixelWidth
 * and PixelHeight fall back to a full decode only while their cached value is 0.
 * RefleshBitmapSource cancels earlier pending loads, decodes on a worker thread, then swaps the
 * bitmap and raises ImageSourceChanged on the UI dispatcher. ClearCash cancels pending loads and
 * releases the held bitmap, and both methods share CancelTokenList under LoadLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ReceiptDB.Model;
using DralaNia.Helper.Imaging;
using static DralaNia.View.PreviewControl;
using Rotation = System.Windows.Media.Imaging.Rotation;

namespace DralaNia.Model
{
    public class ReceiptImage:IImagePreviewItem
    {
        /// <summary>
        /// Supplies the longest-side pixel limit used when loading; a null delegate or a result of
        /// 0 loads the image at full size.
        /// </summary>
        public ReceiptImage.MaxImagePixelSizeDelegate MaxImagePixelSize { get; set; }
        /// <summary>
        /// Compared with the page of the database rectangle in HighlightAreas; defaults to 1.
        /// </summary>
        public int Page { get; set; }=1;
        /// <summary>
        /// Raised on the UI dispatcher after RefleshBitmapSource installs a new bitmap.
        /// </summary>
        public event UpdateImageSourceEventHandler ImageSourceChanged = null;
        #region BitmapImage

        DisposeableBitmapImage _bitmapImage;
        /// <summary>
        /// The setter stores the new image before disposing the old one, so the field never refers
        /// to a disposed image; assigning the same instance does nothing, so the current image is
        /// not disposed.
        /// </summary>
        DisposeableBitmapImage BitmapImage
        {
            get=>_bitmapImage;
            set
            {
                if (_bitmapImage != value)
                {
                    var tmp = _bitmapImage;
                    _bitmapImage = value;
                    tmp?.Dispose();
                    tmp = null;
                }
            }
        }
        #endregion BitmapImage

        public ReceiptInfo ReceiptInfo { get; private set; }
        public ImageInfo ImageInfo { get; private set; }
        /// <summary>
        /// Maps the database rotate type to a WPF rotation and reports Rotate0 when there is no
        /// ImageInfo; the setter writes back only on a change and dereferences ImageInfo, so it
        /// needs one unless the value is Rotate0.
        /// </summary>
        public Rotation Rotation { 
            get
            {
                if (ImageInfo != null)
                    return ReceiptUtility.ConvertRotationDBtoUI(ImageInfo.RotateType);
                return Rotation.Rotate0;
            }
            set 
            { 
                if(value != this.Rotation)
                {
                    ImageInfo.RotateType =  ReceiptUtility.ConvertRotationUItoDB(value);
                }
            } 
        }
        /// <summary>
        /// Returns a single rectangle for the named area only when its database rectangle exists
        /// and lies on this page, otherwise null; the rectangle grows by 10 on every side, so (100,
        /// 50, 200, 80) becomes (90, 40, 220, 100).
        /// </summary>
        public List<Rect> HighlightAreas(ReceiptInfo receiptInfo, string areaName)
        {
            var dbRect = ReceiptUtility.GetDBRect(receiptInfo, areaName);
            if(dbRect!=null && dbRect.Page == this.Page)
            {
                var rect = new Rect(dbRect.X,dbRect.Y,dbRect.Width,dbRect.Height);
                rect.Inflate(10,10);
                return new List<Rect>()
                {
                    rect,
                };
            }
            return null;
        }
        /// <summary>
        /// ピクセルの幅を返します。(0以下の時はピクセル幅が取得できなかった時)
        /// </summary>
        public int PixelWidth
        {
            get
            {
                // A result of 0 is not remembered as a failure, so each read repeats the full
                // decode until the image yields a size; both dimensions are refreshed together.
                if (_pixelWidth == 0)
                {
                    using(var bitmapImage = new DisposeableBitmapImage(LoadImage(ImageFilePath)))
                    {
                        _pixelWidth = bitmapImage?.PixelWidth ?? 0;
                        _pixelHeight = bitmapImage?.PixelHeight ?? 0;

                    }
                }
                return _pixelWidth;
            }
        }
        private int _pixelWidth=0;
        /// <summary>
        /// ピクセルの高さを返します。(0以下の時はピクセル高さが取得できなかった時)
        /// </summary>
        public int PixelHeight
        {
            get
            {
                // Same fallback as PixelWidth, filling both cached dimensions from one decode.
                if (_pixelHeight == 0)
                {
                    using (var bitmapImage = new DisposeableBitmapImage(LoadImage(ImageFilePath)))
                    {
                        _pixelWidth = bitmapImage?.PixelWidth ?? 0;
                        _pixelHeight = bitmapImage?.PixelHeight ?? 0;

                    }

                }
                return _pixelHeight;
            }
        }
        private int _pixelHeight=0;
        /// <summary>
        /// 画像の実態
        /// </summary>
        public BitmapSource BitmapSource
        {
            get
            {
                // Null until RefleshBitmapSource completes a load, and null again after ClearCash.
                return BitmapImage?.BitmapImage;
            }
        }
        /// <summary>
        /// 画像ファイルのパス
        /// </summary>
        public string ImageFilePath
        {
            get
            {
                // Gives an empty string when there is no ImageInfo, which LoadImage treats as a
                // missing file and returns null.
                if (ImageInfo != null)
                    return Path.Combine(SpecialPath.ReceiptDBImageFolder, ImageInfo.ImageFile);
                return string.Empty;
            }
        }
        /// <summary>
        /// OCRで使用する画像ファイルのパス
        /// </summary>
        public string OCRImageFilePath
        {
            get
            {
                // Unlike OCRImageTargetFilePath, this stays empty when no separate OCR file is
                // recorded.
                if (ImageInfo != null && !string.IsNullOrEmpty(ImageInfo.OCRTargetFile))
                    return Path.Combine(SpecialPath.ReceiptDBImageFolder, ImageInfo.OCRTargetFile);

                return string.Empty;
            }
        }
        /// <summary>
        /// OCR処理結果を書き込む先のファイルのパス
        /// </summary>
        public string OCRImageTargetFilePath
        {
            get
            {
                // Falls back to the original image file when no OCR target file is recorded, so
                // the result is written to the image's own path.
                if (ImageInfo != null)
                    return Path.Combine(SpecialPath.ReceiptDBImageFolder, string.IsNullOrEmpty(ImageInfo.OCRTargetFile)?ImageInfo.ImageFile:ImageInfo.OCRTargetFile);
                return string.Empty;
            }
        }
       
        /// <summary>
        /// Holds the token of each RefleshBitmapSource call still running; it is read and changed
        /// only inside LoadLock.
        /// </summary>
        public List<CancellationTokenSource> CancelTokenList = new List<CancellationTokenSource>();
        private object LoadLock = new object();

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="receiptInfo"></param>
        /// <param name="imageInfo"></param>
        public ReceiptImage(ReceiptInfo receiptInfo, ImageInfo imageInfo)
        {
            this.ReceiptInfo = receiptInfo;
            this.ImageInfo = imageInfo;

            
            // Reads the size from the file header so the pixel properties need no decode; on
            // failure the fields stay 0 and the getters decode on demand.
            if(GetImageSize(out int width, out int height))
            {
                this._pixelWidth = width;
                this._pixelHeight = height;

            }
        }
        #endregion コンストラクタ

        /// <summary>
        /// ロードを行っているスレッドがいる場合はすべて強制終了させます
        /// </summary>
        public void ClearCash()
        {
            // Signals every pending load; the list is not emptied here because each load removes
            // its own token when it finishes.
            lock (LoadLock)
            {
                if (this.CancelTokenList.Count > 0)
                {
                    foreach (var cancel in this.CancelTokenList)
                    {
                        try
                        {
                            cancel.Cancel();
                        }catch {; }
                    }
                }
            }
            // The bitmap is disposed and dropped directly rather than through the BitmapImage
            // setter, leaving BitmapSource null.
            if (this._bitmapImage != null)
            {
                this._bitmapImage.Dispose();
                this._bitmapImage = null;
            }
            return;
        }
        /// <summary>
        /// BitmapImageをロードし直します。
        /// ロードを行っているスレッドがいる場合はすべて強制終了させます
        /// </summary>
        public async void RefleshBitmapSource()
        {
            // Each call owns one token, and it is registered under the lock after the others are
            // cancelled, so older loads stop at their next cancellation check.
            var cancelToken = new System.Threading.CancellationTokenSource();
            lock (this.LoadLock)
            {
                //前に実行予約ていたものをすべてキャンセル
                if (this.CancelTokenList.Count > 0)
                {
                    foreach (var cancel in this.CancelTokenList)
                    {
                        try
                        {
                            cancel.Cancel();
                        }catch { }
                    }
                }
                //予約リストに登録
                this.CancelTokenList.Add(cancelToken);
            }
            try
            {
                // Passing the token to Task.Run only keeps the work from starting; once it is
                // running, cancellation is seen through the IsCancellationRequested checks.
                await Task.Run(() => {
                    if (cancelToken.IsCancellationRequested)
                        return;
                    DisposeableBitmapImage image = null;
                    int width = 0;
                    int height = 0;
                    // Runs on the UI thread because the pixel getters may decode the file; the
                    // target size keeps the aspect ratio and caps the longer side, so 4000x3000
                    // with a limit of 1000 gives 1000x750, and 3000x4000 gives 750x1000.
                    Application.Current.Dispatcher.Invoke(() => {
                        if (this.PixelWidth != 0 && this.PixelHeight != 0)
                        {
                            var limit = this.MaxImagePixelSize?.Invoke() ?? 0;
                            width = this.PixelWidth;
                            height = this.PixelHeight;
                            if (limit != 0 && Math.Max(PixelWidth, PixelHeight) > limit)
                            {
                                if (this.PixelWidth > this.PixelHeight)
                                {
                                    width = limit;
                                    height = (int)(limit * ((double)this.PixelHeight / (double)this.PixelWidth));

                                }
                                else
                                {
                                    height = limit;
                                    width = (int)(limit * ((double)this.PixelWidth / (double)this.PixelHeight));
                                }
                            }
                        }
                    });

                    // A size of 0 means the dimensions could not be read, so nothing is loaded and
                    // no event is raised.
                    if (width != 0 && height != 0)
                    {
                        image = new DisposeableBitmapImage(LoadImage(this.ImageFilePath, width, height));
                    }
                    // A newer call or ClearCash may have cancelled this load during the decode; in
                    // that case the unused image is disposed instead of replacing the current one.
                    if (cancelToken.IsCancellationRequested)
                    {
                        image?.Dispose();
                        return;
                    }
                    // The swap goes through the BitmapImage setter on the UI thread, which
                    // disposes the previous image.
                    Application.Current.Dispatcher.Invoke(() => {
                        if (image != null)
                        {
                            this.BitmapImage = image;
                            this.ImageSourceChanged?.Invoke(new UpdateImageSourceEventArgs(){Item = this});
                        }
                    });
                } , cancelToken.Token);
            }
            //中断された Taskをつぶす
            catch (OperationCanceledException){ }
            catch (Exception) { }
            //完了したので予約リストからこのロードタスクを外す
            lock (this.LoadLock)
            {
                // Runs whether the load finished, was cancelled or threw, so finished loads always
                // leave the list.
                try
                {
                    this.CancelTokenList.Remove(cancelToken);
                }catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns null for a missing file or any failure while reading or decoding. OnLoad caching
        /// reads the whole stream during EndInit so the stream can be closed, and Freeze lets the
        /// image be used from other threads. RefleshBitmapSource passes both decode sizes, while
        /// the pixel getters pass none and decode at full size.
        /// </summary>
        private BitmapImage LoadImage(string strPath, int? decodePixelWidth=null,int? decodePixelHeight=null)
        {
            try
            {
                if (!System.IO.File.Exists(strPath))
                    return null;
                using (var stream = System.IO.File.OpenRead(strPath))
                {

                    BitmapImage image = new BitmapImage()
                    {
                    };
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    if(decodePixelWidth.HasValue)
                        image.DecodePixelWidth = decodePixelWidth.Value;
                    if(decodePixelHeight.HasValue)
                        image.DecodePixelHeight = decodePixelHeight.Value;
                    image.EndInit();
                    image.Freeze();
                    //ストリームが使用中の場合はオブジェクト解放しても分が解放できないことがあるため強制的に解放する。 
                    stream.Close();
                    return image;
                }
            }
            catch { }
            return null;
        }

        private bool GetImageSize(out int width,out int height)
        {
            // Both outputs are 0 when Read returns false, matching the unset state the pixel
            // getters check for.
            var reader = new StillImageInfoReader();
            if (reader.Read(this.ImageFilePath))
            {
                width = reader.Width;
                height = reader.Height;
                return true;
            }
            width = 0;
            height = 0;
            return false;

        }
        #region サムネイル生成

        /// <summary>
        /// Signature of the MaxImagePixelSize callback, which returns the longest-side pixel limit.
        /// </summary>
        public delegate int MaxImagePixelSizeDelegate();
        #endregion サムネイル生成
    }
}
