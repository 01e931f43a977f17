/*
 * Builds one page annotation per captured image, recording whether the page is a job separator and
 * whether it is dropped, which output file it went to, that file's creation time and size, the
 * recognised barcode, OCR and form texts, and the current user and machine. CreateAnnotationList
 * walks the images and the list of output file names together by the same index, counting pages
 * per output file as it goes. A second pass uses those counts to give each page its number within
 * its file and that file's total page count. IsSeparator feeds IsDeleted, so a page is marked
 * deleted only after it has been judged a separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mivolix.Imaging.IO;
using System.IO;

namespace ScanManager
{
    internal static class AnnotationGenerator
    {
        /// <summary>
        /// PageAnnotationListの作成をする。
        /// </summary>
        /// <param name="setting">設定情報</param>
        /// <param name="images">IO上で作成されたファイル一覧</param>
        /// <param name="fileForPage">作成されたファイルのページ目のファイル名一覧</param>
        /// <returns>PageAnnotationList</returns>
        public static DocumentCaptureCore.PageAnnotationList CreateAnnotationList(
            SaveSetting setting,
            IReadOnlyList<IImageFile> images,
            List<string> fileForPage)
        {
            // Pages are added in image order, so list position i matches images[i] and
            // fileForPage[i]; the second pass depends on this when it calls GetPage.
            DocumentCaptureCore.PageAnnotationList pages = new DocumentCaptureCore.PageAnnotationList();
            // Counts pages per output path; a count above one means several images went into one
            // multi-page file.
            Dictionary<string, int> pageCountDict = new Dictionary<string, int>();
            // Read once before the loop; every page gets the same user and machine values.
            string userName = Environment.UserName;
            string deviceName = Environment.MachineName;
            int pageIndex;
            for (pageIndex = 0; pageIndex < images.Count; pageIndex++)
            {
                DocumentCaptureCore.PageAnnotation page = new DocumentCaptureCore.PageAnnotation();
                pages.AddPage(page);

                // 区切りページの判定
                bool isSeparator = IsSeparator(setting, images[pageIndex]);

                // 区切りページの除外の判定
                bool isDeleted = IsDeleted(setting, isSeparator);

                // fileForPage is read with the image index, so it must have at least as many
                // entries as images or the indexer throws ArgumentOutOfRangeException.
                string file = fileForPage[pageIndex];

                UpdatePageAnnotation(page, images[pageIndex], isSeparator, isDeleted, file);

                // For output files A, A, B this ends as {A: 2, B: 1}.
                if (pageCountDict.ContainsKey(file))
                {
                    pageCountDict[file] = pageCountDict[file] + 1;
                }
                else
                {
                    pageCountDict[file] = 1;
                }

                // 負荷情報
                page.SetProperty("UserName", userName);
                page.SetProperty("MachineName", deviceName);
            }

            // Runs after the first loop because a page's total count is known only once every page
            // of its file has been counted.
            pageIndex = UpdateDocumentPageInfo(images, fileForPage, pages, pageCountDict);
            return pages;
        }

        /// <summary>
        /// Tracks runs of equal consecutive file names: pageCount restarts at zero when the name
        /// changes and grows by one otherwise, so A, A, B gives page numbers 1, 2, 1 and totals 2,
        /// 2, 1.
        /// </summary>
        private static int UpdateDocumentPageInfo(IReadOnlyList<IImageFile> images, IReadOnlyList<string> fileForPage, DocumentCaptureCore.PageAnnotationList pages, Dictionary<string, int> pageCountDict)
        {
            // 文書中ページ
            string lastFile = string.Empty;
            int pageCount = 0;
            int pageIndex;
            for (pageIndex = 0; pageIndex < images.Count; pageIndex++)
            {
                DocumentCaptureCore.PageAnnotation page = pages.GetPage(pageIndex);
                string file = fileForPage[pageIndex];
                if (lastFile != file)
                {
                    // 前回と違うファイルを出力した場合
                    lastFile = file;
                    pageCount = 0;
                }
                else
                {
                    pageCount++;
                }

                // Keyも取得時にチェックするためここでのキーの存在チェックは不要。
                if (string.IsNullOrEmpty(lastFile))
                {
                    page?.SetProperty("TotalDocumentPageCount", string.Empty);
                    page?.SetProperty("DocumentPageNumber", string.Empty);
                }
                else
                {
                    // Every non-empty name was added to pageCountDict in the first pass, so this
                    // lookup finds it.
                    page?.SetProperty(
                        "TotalDocumentPageCount",
                        pageCountDict[lastFile].ToString(CultureInfo.InvariantCulture));
                    // pageCount is zero-based within the run, hence the +1.
                    page?.SetProperty(
                        "DocumentPageNumber",
                        (pageCount + 1).ToString(CultureInfo.InvariantCulture));
                }
            }

            return pageIndex;
        }

        /// <summary>
        /// Returns true only when job separation is on, separator pages are set to be deleted, and
        /// this page is a separator; if any of the three is false the page is kept.
        /// </summary>
        public static bool IsDeleted(SaveSetting setting, bool isSeparator)
        {
            bool isDeleted = false;
            if (setting.JobSeparationSettings.UseJobSeparation
                && setting.JobSeparationSettings.DeleteSeparatorPage
                && isSeparator)
            {
                // ジョブ分離があり、分離シートを削除ありかつ、区切りページ
                isDeleted = true;
            }

            return isDeleted;
        }

        /// <summary>
        /// 取り込み画像ページリストが区切りページか判定をする。
        /// </summary>
        /// <param name="setting">SaveSetting。</param>
        /// <param name="file">取り込み画像ページ。</param>
        /// <returns>区切りページか判定の結果。</returns>
        public static bool IsSeparator(SaveSetting setting, IImageFile file)
        {
            bool isSeparator = false;
            // A null image is treated as an ordinary page.
            if (file != null)
            {
                object property = file.GetProperty("IsSeparator");
                // The flag counts only when the image property holds a boxed bool; a missing value
                // or one of any other type leaves the page ordinary, as does job separation being
                // off.
                if ((property != null) && (property is bool))
                {
                    // 区切りページかつ、ジョブ分離あり
                    if (setting.JobSeparationSettings.UseJobSeparation && (bool)property)
                    {
                        isSeparator = true;
                    }
                }
            }

            return isSeparator;
        }

        /// <summary>
        /// PageAnnotation を更新する。
        /// </summary>
        /// <param name="page">PageAnnotation</param>
        /// <param name="file">IImageFile</param>
        /// <param name="isSeparator">区切りページか</param>
        /// <param name="isDeleted">削除するか</param>
        /// <param name="outputFileName">出力したファイル</param>
        private static void UpdatePageAnnotation(DocumentCaptureCore.PageAnnotation page, IImageFile file, bool isSeparator, bool isDeleted, string outputFileName)
        {
            // Booleans are stored as the strings "True" or "False".
            page.SetProperty("IsDeleted", isDeleted.ToString(CultureInfo.InvariantCulture));
            page.SetProperty("IsSeparator", isSeparator.ToString(CultureInfo.InvariantCulture));
            // FileName holds only the name part; FilePath keeps the full path as passed in.
            page.SetProperty("FileName", System.IO.Path.GetFileName(outputFileName));
            page.SetProperty("FilePath", outputFileName);

            try
            {
                // Creation time and size are set only when the file exists, so these two keys can
                // be missing from a page.
                if (System.IO.File.Exists(outputFileName))
                {
                    FileInfo info = new FileInfo(outputFileName);
                    // Local creation time, formatted with the K specifier so the UTC offset is
                    // appended.
                    page.SetProperty("FileCreationDate", info.CreationTime.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture));
                    page.SetProperty("FileSize", info.Length.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch
            {
                // ラベルの情報がなくデータの不整合になるよりはセットしないだけにしておく
            }

            // The same recognised texts are copied once under the "Folder." prefix and once under
            // "File.".
            SetTextProperty(page, file, "Folder.");
            SetTextProperty(page, file, "File.");
        }

        /// <summary>
        /// Builds keys as prefix + item TypeId + "." + two-digit slot + ".Text" and copies each
        /// value from the image to the annotation, writing an empty string when the image has none.
        /// This way every key is present on every page. Barcodes use slots 00 to 03; OCR and form
        /// use slot 00 only.
        /// </summary>
        private static void SetTextProperty(DocumentCaptureCore.PageAnnotation pageInfo, IImageFile file, string type)
        {
            BarcodeCharacterNamingItem barcodeItem = new BarcodeCharacterNamingItem();
            OcrCharacterNamingItem ocrItem = new OcrCharacterNamingItem();
            FormCharacterNamingItem formItem = new FormCharacterNamingItem();
            string text = string.Empty;
            string key = string.Empty;
            for (int idx = 0; idx < 4; idx++)
            {
                key = type + barcodeItem.TypeId.ToString() + "." + idx.ToString("D2", CultureInfo.InvariantCulture) + ".Text";
                // A null value casts fine and becomes empty below; a non-string value under this
                // key makes the cast throw InvalidCastException.
                text = (String)file.GetProperty(key);
                if (string.IsNullOrEmpty(text))
                {
                    text = string.Empty;
                }

                pageInfo.SetProperty(key, text);
            }

            text = string.Empty;
            key = type + ocrItem.TypeId.ToString() + "." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text";
            text = (String)file.GetProperty(key);
            if (string.IsNullOrEmpty(text))
            {
                text = string.Empty;
            }

            pageInfo.SetProperty(key, text);

            text = string.Empty;
            key = type + formItem.TypeId.ToString() + "." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text";
            text = (String)file.GetProperty(key);
            if (string.IsNullOrEmpty(text))
            {
                text = string.Empty;
            }

            pageInfo.SetProperty(key, text);
        }
    }
}
