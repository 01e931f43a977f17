using DralaNia.ViewModel;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DralaNia
{
    /// <summary>
    /// SmartScan process controller
    /// </summary>
    public class ImportController : IDisposable
    {
        #region Properties
        /// <summary>
        /// Gets the import contents by a strategy
        /// </summary>
        private IImportContents Contents { get; set; }
        #endregion

        #region IDispose method
        /// <summary>
        /// Release the resources the SmartScan instance used.
        /// </summary>
        public void Dispose()
        {
            Contents = null;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Intializes a new instance of the <see cref="ImportController"/> class.
        /// </summary>
        /// <param name="contents">The instance holds import melthod and file paths</param>
        public ImportController(IImportContents contents)
        {
            Contents = contents;
        }
        #endregion

        #region Public method

        /// <summary>
        /// Do the SmartScan process
        /// </summary>
        /// <param name="iProgress">The interface to report the import process </param>
        /// <param name="cancelToken">The cancel import job token</param>
        public async Task DoImport(IProgress<ProgressInfo> iProgress, CancellationTokenSource cancelToken)
        {
            if (Contents != null)
            {
                try
                {
                    Contents.OnBeginImport();
                    await Task.Run(async () =>
                    {
                        int total = 0;
                        // Count is read after OnBeginImport, because the folder strategy builds
                        // its file list there.
                        if (Contents.Count > 0)
                        {
                            // start progress
                            //
                            total = Contents.Count;
                            iProgress.Report(new ProgressInfo()
                            {
                                IsBusy = true,
                                ProgressText = string.Format("{0} / {1}", 0, total),
                                ProgressValue = 0,
                            });

                            // The index is carried along so progress can show 1-based positions,
                            // for example item index 2 of 8 reports "3 / 8" and 37.
                            foreach (var content in Contents.EmunContent().Select((item, index) => new { item, index }))
                            {
                                // Cancellation is checked before each item, and the item that is
                                // running is allowed to finish.
                                cancelToken.Token.ThrowIfCancellationRequested();

                                // import each file content
                                //
                                await Contents.ImportContent(content.item, cancelToken);

                                // send progress
                                //

                                if(Contents.Count != 0)
                                {
                                    iProgress.Report(new ProgressInfo()
                                    {
                                        ProgressText = string.Format("{0} / {1}", content.index + 1, total),
                                        ProgressValue = (int)(((double)content.index + 1) / (double)total * 100.0)
                                    });
                                }
                            };

                            // A final 100 is reported even when integer truncation left the last
                            // step below it.
                            iProgress.Report(new ProgressInfo()
                            {
                                ProgressText = string.Format("{0} / {1}", total, total),
                                ProgressValue = 100
                            });
                        }
                    }, cancelToken.Token);
                }
                catch (OperationCanceledException)
                {
                    // user canceled import job, so stop progress
                }
                finally
                {
                    // This runs after cancellation or failure too, so a move import can still
                    // remove an emptied source folder.
                    Contents.OnEndImport();
                    iProgress.Report(new ProgressInfo()
                    {
                        IsBusy = true,
                    });
                }
            }
        }
        #endregion
    }
}
