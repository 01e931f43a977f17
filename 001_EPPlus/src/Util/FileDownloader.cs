/*
 * Wraps a WebClientWithTimeout to download one file to disk and report the outcome through the
 * DownloadCompleted delegate. DownloadFile starts the asynchronous transfer and then blocks the
 * calling thread by polling IsBusy every 100 ms, so it returns only after the transfer ends. The
 * completion handler passes the saved path, the cancel flag and any error to the subscriber.
 * Cancel can be called from another thread to end that wait early.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace EPPlus.Util
{
    public class FileDownloader
    {
        internal class DownloadProgressChangedEventArgs : EventArgs
        {
            /// <summary>
            /// 保存先のパス
            /// </summary>
            public string DstPath { get; private set; }

            public int CurrentProgressValue { get; private set; }

            public int LastProgressValue { get; private set; }

            public DownloadProgressChangedEventArgs() { }

            public DownloadProgressChangedEventArgs(string dstPath, int currentProgressValue, int lastProgressValue)
            {
                this.DstPath = dstPath;
                this.CurrentProgressValue = currentProgressValue;
                this.LastProgressValue = lastProgressValue;
            }
        }
        
        internal class DownloadCompletedEventArgs : EventArgs
        {
            /// <summary>
            /// 保存先のパス
            /// </summary>
            public string DstPath { get; private set; }

            /// <summary>
            /// キャンセルされたか
            /// </summary>
            public bool Cancelled { get; private set; }

            /// <summary>
            /// エラー
            /// </summary>
            public Exception Error { get; private set; }

            public DownloadCompletedEventArgs() { }

            public DownloadCompletedEventArgs(string dstPath, bool cancelled, Exception error)
            {
                this.DstPath = dstPath;
                this.Cancelled = cancelled;
                this.Error = error;
            }
        }

        /// <summary>
        /// These are plain delegate fields, not events. DownloadCompleted is invoked from the web
        /// client's completion callback.
        /// </summary>
        internal EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        internal EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

        private WebClientWithTimeout _webClient;
        private string _dstPath;

        public WebClientWithTimeout WebClient { get { return _webClient; } }

        /// <summary>
        /// インスタンスを生成する。
        /// </summary>
        public FileDownloader()
        {
            // Uses the default timeout defined by WebClientWithTimeout.
            this.Initialize(WebClientWithTimeout.DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// インスタンスを生成する。
        /// </summary>
        /// <param name="timeout">タイムアウト(ミリ秒)</param>
        public FileDownloader(int timeout)
        {
            this.Initialize(timeout);
        }

        private void Initialize(int timeout)
        {
            this._webClient = new WebClientWithTimeout(timeout);
        }


        /// <summary>
        /// ファイルのダウンロードを行う。
        /// </summary>
        /// <param name="uri">ファイルのURI。ex)http://example.com/test.html</param>
        /// <param name="dstPath">ファイルの保存先のパス。</param>
        public void DownloadFile(Uri uri, string dstPath)
        {
            // Stored so that the completion handler can report which file finished; each call
            // replaces it.
            this._dstPath = dstPath;
            // Exceptions thrown while starting the download are swallowed, so this method never
            // reports an error itself; failures during the transfer reach DownloadCompleted
            // subscribers only through Error.
            try
            {
                // The handler is subscribed before the transfer starts, so its completion cannot
                // be missed.
                this._webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(WebClient_DownloadFileCompleted);
                this._webClient.DownloadFileAsync(uri, dstPath);

                // Sleeping in 100 ms steps until IsBusy turns false makes the asynchronous call
                // synchronous for the caller.
                while (this._webClient.IsBusy)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch
            {
            }
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // If nothing is subscribed, the outcome of the download, including any error, is not
            // reported.
            if (this.DownloadCompleted != null)
            {
                this.DownloadCompleted(
                    this,
                    new DownloadCompletedEventArgs(this._dstPath, e.Cancelled, e.Error)
                );
            }
        }

        /// <summary>
        /// ダウンロード中止
        /// </summary>
        public void Cancel()
        {
            // Cancelling ends the transfer, which lets the polling loop in DownloadFile exit;
            // WebClient then reports Cancelled as true.
            if(this._webClient != null) 
                this._webClient.CancelAsync();
        }
        
        /// <summary>
        /// dispose
        /// </summary>
        public void Dispose()
        {
            // Disposes the client created in the constructor, so this instance cannot download
            // again afterwards.
            this._webClient.Dispose();
        }
    }
}
