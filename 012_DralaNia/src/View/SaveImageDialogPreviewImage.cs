/*
 * A preview page for the save dialog that loads its bitmap only on demand. It records an image
 * database index and the page's position within its receipt, and reads the full pixel size up
 * front. RefleshBitmapSource cancels loads still in flight and reads its inputs on the UI
 * dispatcher. It then fetches a possibly downscaled bitmap on a worker thread, purges the database
 * cache, and publishes the result on the dispatcher through ImageSourceChanged. ClearCash cancels
 * pending loads and drops the bitmap. The token list, guarded by LoadLock, is the state the two
 * share.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.IO;
using ScanManager;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DralaNia.View
{
    public class SaveImageDialogPreviewImage : PreviewControl.IImagePreviewItem
    {
        /// <summary>
        /// Supplies the current maximum edge length. A null delegate or a result of 0 means the
        /// image is loaded at full size.
        /// </summary>
        public delegate int MaxImagePixelSizeDelegate();

        public ScanManager.ImageDatabase ImageDatabase { get; private set; }
        public int DBIndex { get; private set; }
        public int ReceiptPageIndex { get; private set; }
        /// <summary>
        /// Looked up on every access; null when there is no database.
        /// </summary>
        public IImageFile ImageFile => ImageDatabase?.GetImageFile(DBIndex) ?? null;
        public IBitmapImage BitmapImage { get; private set; } = null;
        public DcSize ImageSize { get; private set; } = DcSize.Empty;
        /// <summary>
        /// Tokens of loads that have started and not yet finished. Each load removes its own token
        /// when it ends.
        /// </summary>
        public List<CancellationTokenSource> CancelTokenList = new List<CancellationTokenSource>();
        public int PixelWidth => ImageSize.Width;
        public int PixelHeight => ImageSize.Height;
        public BitmapSource BitmapSource => BitmapImage?.Bitmap ?? null;
        public MaxImagePixelSizeDelegate MaxImagePixelSize { get; set; } = null;

        #region Event
        public event PreviewControl.UpdateImageSourceEventHandler ImageSourceChanged;
        #endregion

        /// <summary>
        /// Guards CancelTokenList, which is touched from the caller's thread and from finishing
        /// loads.
        /// </summary>
        private object LoadLock = new object();

        #region Method
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SaveImageDialogPreviewImage(ImageDatabase imageDatabase, int dbIndex, int receiptPageIndex)
        {
            ImageDatabase = imageDatabase;
            DBIndex = dbIndex;
            ReceiptPageIndex = receiptPageIndex;

            // Queried once. Empty when there is no database, which later makes the loader skip
            // fetching entirely.
            ImageSize = ImageDatabase?.GetImageSize(DBIndex) ?? DcSize.Empty;
        }

        /// <summary>
        /// キャッシュを削除する。
        ///  読み込みを行っている場合は読み込みのキャンセルトークンを送る
        /// </summary>
        public void ClearCash()
        {
            //読み込み中の処理があればキャンセルする
            //ClearCashは読み込みと同じスレッド・タスクで行われないので、ロックをかけておく
            lock (LoadLock)
            {
                // Cancelling only sets the flag. A running load checks it after fetching and then
                // discards its image instead of publishing it.
                if (CancelTokenList.Count > 0)
                {
                    foreach (var token in CancelTokenList)
                    {
                        try
                        {
                            token.Cancel();
                        }
                        catch { }
                    }
                }
            }
            // Cleared after the lock, so a bitmap published just before cancellation is also
            // dropped.
            BitmapImage = null;
        }

        /// <summary>
        /// 非同期で画像を書き直す
        /// </summary>
        /// <returns></returns>
        public async void RefleshBitmapSource()
        {
            // async void, so callers cannot await it. Completion is signalled only through
            // ImageSourceChanged.
            var cancelToken = new CancellationTokenSource();
            // A new request cancels every earlier one still registered, so only the latest can
            // publish. Its own token is added afterwards under the same lock.
            lock (LoadLock)
            {
                //保持している非同期呼び出しがあればキャンセルする
                if (CancelTokenList.Count > 0)
                {
                    foreach (var token in CancelTokenList)
                    {
                        try
                        {
                            token.Cancel();
                        }
                        catch { }
                    }
                }
                //コントロールの呼び出し動作
                CancelTokenList.Add(cancelToken);
            }

            try
            {
                //Dispatcherで大きさを計算してから、別スレッドの処理に入る。
                int maxPixelSize = 0;
                DcSize imageSize = DcSize.Empty;
                int index = 0;
                ScanManager.ImageDatabase database = null;

                // Dispatcher.Invoke runs synchronously on the UI thread, so these snapshots exist
                // before Task.Run starts. The worker uses only the copies. MaxImagePixelSize is
                // wired to the view model's GetPreviewPixelSize.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    maxPixelSize = MaxImagePixelSize?.Invoke() ?? 0;
                    imageSize = ImageSize;
                    index = DBIndex;
                    database = ImageDatabase;
                });

                // If the token is cancelled before the task starts, awaiting throws
                // OperationCanceledException, which the first catch absorbs.
                await Task.Run(() =>
                {
                    //キャンセル処理されたらなにもしないで戻る
                    if (cancelToken.IsCancellationRequested)
                    {
                        return;
                    }

                    IBitmapImage image = null;
                    //他スレッドからキャッシュを消しているので、ローカルに取得しておく。
                    if (imageSize != DcSize.Empty)
                    {
                        //最大ズームに合わせて画像を取得
                        //maxPixelSizeは動的に変わることがあるので
                        if (maxPixelSize != 0 && Math.Max(imageSize.Width, imageSize.Height) > maxPixelSize)
                        {
                            // The longer side is clamped to the limit and the other side is scaled
                            // to keep the aspect ratio, truncated toward zero. For example,
                            // 4000×3000 with a limit of 2048 requests 2048×1536, and 3000×4000
                            // requests 1536×2048.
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

                    //キャッシュを削除
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Runs after every fetch, including one that is about to be discarded as
                        // cancelled.
                        database?.PurgeCache();
                    });

                    // Checked again because cancellation may have arrived while the fetch was
                    // running.
                    if (cancelToken.IsCancellationRequested)
                    {
                        //キャンセルされていたら戻る。
                        return;
                    }

                    //Previewは処理が重いのでいちいち変更しない。
                    if (image != null)
                    {
                        // The property and the event both change on the UI thread, and the event
                        // carries this item as Item.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            BitmapImage = image;
                            ImageSourceChanged?.Invoke(new PreviewControl.UpdateImageSourceEventArgs() { Item = this });
                        });
                    }
                }, cancelToken.Token);
            }
            catch (OperationCanceledException)
            {
                //キャンセル
                //何もしない
            }
            catch
            {
                //原因不明のエラー
                //何もしない
            }
            //ロックする前にキャンセルされている可能性がある。
            lock (LoadLock)
            {
                try
                {
                    // Each load removes only its own token, whether it completed, was cancelled or
                    // threw. This keeps the list limited to loads still in progress.
                    CancelTokenList.Remove(cancelToken);
                }
                catch { }
            }
        }
        #endregion
    }
}
