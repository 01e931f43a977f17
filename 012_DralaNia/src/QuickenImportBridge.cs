/*
 * Reads the categories and accounts a QIF file lists and adds each one to the receipt database.
 * CanImport only checks that the file exists. Import first reports an indeterminate busy state,
 * then reads the file and writes to the database on a worker task. Any exception makes it return
 * false, and the busy state is cleared in every case.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DralaNia.ViewModel;
using QifUtility;
using ReceiptDB;

namespace DralaNia
{
    /// <summary>
    /// Import bridge that takes the categories and accounts a Quicken (QIF) file names into the
    /// local receipt database.
    /// </summary>
    class QuickenImportBridge : IImportBridge
    {
        public QuickenImportBridge(string qifFilePath)
        {
            QifFilePath = qifFilePath;
        }

        public string QifFilePath { get; }

        public bool CanImport
        {
            get { return System.IO.File.Exists(QifFilePath); }
        }

        /// <summary>
        /// "Category:Sub" becomes a sub-category under its category; every account becomes a
        /// payment account. False when the file cannot be read.
        /// </summary>
        public async Task<bool> Import(IProgress<ProgressInfo> progress)
        {
            progress?.Report(new ProgressInfo
            {
                ProgressTitle = Properties.Resources.Progress_Importing,
                IsIndeterminateProgress = true,
                IsBusy = true,
            });
            try
            {
                // Task.Run keeps the file reading and the database writes off the calling thread.
                return await Task.Run(() =>
                {
                    List<string> categories;
                    List<Tuple<string, string>> accounts;
                    new QifReader().Read(QifFilePath, out categories, out accounts);
                    using (var dataBase = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                    {
                        foreach (var category in categories)
                        {
                            // Splitting at the first colon only turns "Travel:Meals:Tips" into
                            // category "Travel" and sub-category "Meals:Tips". A name with no
                            // colon gives one part, so its sub-category is null.
                            var parts = category.Split(new[] { ':' }, 2);
                            dataBase.CategoryValuesId(parts[0], parts.Length > 1 ? parts[1] : null, true);
                        }
                        foreach (var account in accounts)
                        {
                            dataBase.PaymentAccountValuesId(account.Item1, true);
                        }
                    }
                    return true;
                });
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // The report sets only IsBusy, so it clears the busy state on success or failure
                // and leaves the title as it was.
                progress?.Report(new ProgressInfo { IsBusy = false });
            }
        }
    }
}
