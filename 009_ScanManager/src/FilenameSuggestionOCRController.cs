/*
 * Runs OCR on a scanned image in the background to produce file name and directory suggestions.
 * StartFilenameSuggestion turns the configured language codes into OCR languages and starts the
 * task, which is stored in OCRTask. WaitFinishFilenameSuggestion then awaits that task and returns
 * the OCredData field the task wrote. Start must therefore be called first; otherwise Wait returns
 * whatever OCredData already holds. The OCR runs on a temporary copy of the image. When the image
 * was rotated, the rectangles it reports are mapped with the rotation before they are handed back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mivolix.OCR.FileName_Directory;
using Mivolix.OCR.Parameter;
using System.IO;
using System.Windows.Media.Imaging;
using Mivolix.OCR;

namespace ScanManager
{
    public class FilenameSuggestionOCRController
    {
        /// <summary>
        /// Null when the source file was missing, or before any start. WaitFinishFilenameSuggestion
        /// then skips the await.
        /// </summary>
        private Task<bool> OCRTask;

        /// <summary>
        /// Written on a thread-pool thread inside the task, and read by
        /// WaitFinishFilenameSuggestion after the await. A second start overwrites it.
        /// </summary>
        private FileNameDirectoryOcredData OCredData;
        /// <summary>
        /// ファイル OCR処理
        /// </summary>
        /// <returns></returns>
        internal Task<bool> OCRforFilenameSuggestionTask
            (string targetSrcFileName, int width, int height, int resolution, List<OCRLanguage> langList, Rotation rotation)
        {
            string tmpName = Path.GetTempFileName();
            // A missing source file makes this return null instead of a task.
            // StartFilenameSuggestion stores that null and still reports true.
            if (File.Exists(targetSrcFileName))
            {
                // OCRを別プロセスで動かすために一時ファイルを介して行う
                File.Copy(targetSrcFileName, tmpName, true);
                // The filename history is read on the calling thread before Task.Run, and the
                // lambda captures that array.
                String[] filenameHistry = DocumentCaptureCore.AppGlobalSettings.Instance.FileNameHistory;
                return Task.Run<bool>(() =>
                {
                    // The OCR angle comes from the rotation. The current directory comes from a
                    // freshly created save setting, and the size info is the width, height and
                    // resolution the caller passed.
                    FileNameDirectoryOcrParameter param = new FileNameDirectoryOcrParameter()
                    {
                        Angle = GetAngleFromRotation(rotation),
                        CurrentDirectory = ActionViewModelBase.CreateSaveSetting(true).GetSaveFolder(),
                        UserFilenameKeyword = filenameHistry,
                        OCRImageSizeInfo = new OCRImageSizeInfo()
                        {
                            height = height,
                            width = width,
                            resolution = resolution
                        }
                    };

                    // The context is disposed only after the temporary copy has been deleted and
                    // the rectangles have been adjusted.
                    using (FileNameDirectoryOcrContext ctx = FileNameDirectoryOcrContextFactory.Create
                        (SpecialPath.ExecutingAssemblyDirectory, SpecialPath.OCRBasePath, langList))
                    {
                        OCredData = ctx.DoOcr(tmpName, param);

                        //処理終了後OCRのためのコピーファイルを削除
                        for (int i = 0; i < 3; i++)
                        {
                            // The delete is tried up to three times with 200 ms pauses. Every
                            // exception is swallowed, so after three failures the copy stays on
                            // disk and no error is reported.
                            try
                            {
                                File.Delete(tmpName);
                                break;
                            }
                            catch (Exception)
                            {
                                Thread.Sleep(200);
                            }
                        }
                        // Coordinates are remapped only for 90, 180 and 270 degree rotations.
                        if (rotation != Rotation.Rotate0)
                        {
                            AdjustRectRotation(width, height, rotation, ref OCredData);
                        }

                    }
                    // The task always completes with true. An exception from DoOcr surfaces as a
                    // faulted task instead.
                    return true;
                });
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each Rotation maps to the TurnLeft value with the same number of degrees. Unlisted
        /// values fall back to TurnLeft0.
        /// </summary>
        private RotationAngle GetAngleFromRotation(Rotation rotation)
        {
            RotationAngle angle = RotationAngle.TurnLeft0;
            switch (rotation)
            {
                case Rotation.Rotate90:
                    angle = RotationAngle.TurnLeft90;
                    break;
                case Rotation.Rotate180:
                    angle = RotationAngle.TurnLeft180;
                    break;
                case Rotation.Rotate270:
                    angle = RotationAngle.TurnLeft270;
                    break;
                case Rotation.Rotate0:
                default:
                    angle = RotationAngle.TurnLeft0;
                    break;
            }

            return angle;
        }

        /// <summary>
        /// OCR項目のRect回転対応
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="rotation"></param>
        /// <param name="info"></param>
        private void AdjustRectRotationSub(int width, int height, Rotation rotation, OcredObject info)
        {
            // A null item, such as a missing DateInfo, is left alone. Example with width 100,
            // height 200 and rect L10 T20 W30 H40: Rotate90 gives L20 T160 W40 H30; Rotate180
            // gives L60 T140 W30 H40; Rotate270 gives L40 T10 W40 H30.
            if (info != null)
            {
                // The originals are saved first because every new coordinate is computed from the
                // old values, and writing in place would feed updated values into later lines.
                var oldw = info.Width;
                var oldh = info.Height;
                var oldl = info.Left;
                var oldt = info.Top;
                switch (rotation)
                {
                    case Rotation.Rotate90:
                        info.Left = oldt;
                        info.Top = height - (oldl + oldw);
                        info.Width = oldh;
                        info.Height = oldw;
                        break;
                    case Rotation.Rotate180:
                        info.Left = width - (oldw + oldl);
                        info.Top = height - (oldh + oldt);
                        break;
                    case Rotation.Rotate270:
                        info.Left = width - (oldt + oldh);
                        info.Top = oldl;
                        info.Width = oldh;
                        info.Height = oldw;
                        break;
                    case Rotation.Rotate0:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// OCR項目のRect回転対応
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="rotation"></param>
        /// <param name="ocredData"></param>
        private void AdjustRectRotation(int width, int height, Rotation rotation, ref FileNameDirectoryOcredData ocredData)
        {
            //ディレクトリ候補
            foreach (OcredObject item in ocredData.DirectorySuggestList.OcredList)
            {
                // Only directory entries with a value and a nonzero width are remapped. The rest
                // keep their coordinates.
                if (item.Value != null && item.Width != 0)
                {
                    AdjustRectRotationSub(width, height, rotation, item);
                }
            }

            //ファイル名候補
            foreach (OcredObject item in ocredData.FileNameSuggestList.OcredList)
            {
                // File name entries are filtered by the same rule as the directory entries above.
                if (item.Value != null && item.Width != 0)
                {
                    AdjustRectRotationSub(width, height, rotation, item);
                }
            }

            // DateInfo is passed without a check, because the helper ignores null.
            AdjustRectRotationSub(width, height, rotation, ocredData.DateInfo);
        }

        /// <summary>
        /// Maps a two-letter or region code to an OCR language. An unknown code, including null,
        /// becomes English, so several unknown codes give duplicate English entries.
        /// </summary>
        private OCRLanguage GetFilenameOCRLangIdFromFFMTLangId(string id)
        {
            switch (id)
            {
                case "ru":
                    return OCRLanguage.Russian;
                case "tr":
                    return OCRLanguage.Turkish;
                case "el":
                    return OCRLanguage.Greek;
                case "ja":
                    return OCRLanguage.Japanese;
                case "ko":
                    return OCRLanguage.Korean;
                case "zh-CN":
                    return OCRLanguage.ChineseSimplified;
                case "zh-TW":
                    return OCRLanguage.ChineseTraditional;
                case "en":
                    return OCRLanguage.English;
                case "fr":
                    return OCRLanguage.French;
                case "de":
                    return OCRLanguage.German;
                case "es":
                    return OCRLanguage.Spanish;
                case "it":
                    return OCRLanguage.Italian;
                case "pt":
                    return OCRLanguage.Portuguese;
                case "nl":
                    return OCRLanguage.Dutch;
                case "no":
                    return OCRLanguage.Norwegian;
                case "sv":
                    return OCRLanguage.Swedish;
                case "fi":
                    return OCRLanguage.Finnish;
                case "uk":
                    return OCRLanguage.Ukrainian;
                case "pl":
                    return OCRLanguage.Polish;
                case "cs":
                    return OCRLanguage.Czech;
                case "hu":
                    return OCRLanguage.Hungarian;
                case "ro":
                    return OCRLanguage.Romanian;
                case "sk":
                    return OCRLanguage.Slovakian;
                case "da":
                    return OCRLanguage.Danish;
                case "vi":
                    return OCRLanguage.Vietnamese;
                case "ar":
                    return OCRLanguage.Arabic;
                case "ms":
                    return OCRLanguage.Malay;
                case "th":
                    return OCRLanguage.Thai;
                case "he":
                    return OCRLanguage.Hebrew;
                default:
                    return OCRLanguage.English;
            }
        }

        /// <summary>
        /// This always returns true, even when no task was started because the file is missing.
        /// </summary>
        public bool StartFilenameSuggestion(string filePath, int width, int height, int resolution, Rotation rotation)
        {
            var langList = new List<OCRLanguage>();
            // AppGlobalSettings内にOCR言語設定情報が無い場合でも、ファイル名ヒント作成のためにデフォルト値とする
            langList = new List<OCRLanguage>();
            // The configured codes are used whenever the setting is non-null. An empty array
            // therefore yields an empty language list and does not fall back to the default.
            if (DocumentCaptureCore.AppGlobalSettings.Instance.FilenameOcrLanguages != null)
            {
                foreach (var lang in DocumentCaptureCore.AppGlobalSettings.Instance.FilenameOcrLanguages)
                {
                    langList.Add(GetFilenameOCRLangIdFromFFMTLangId(lang));
                }
            }
            else
            {
                // Without a setting, the default language combo item supplies the codes, so OCR
                // still has languages to work with.
                var defaultLang = OCRViewViewModel.DefautLangComboItem();

                foreach(var lang in defaultLang.languageCodes)
                {
                    langList.Add(GetFilenameOCRLangIdFromFFMTLangId(lang));
                }
            }
            // The stored task replaces any earlier one. A null here means Wait will not await
            // anything.
            OCRTask = this.OCRforFilenameSuggestionTask(filePath, width, height, resolution, langList, rotation);
            return true;
        }

        /// <summary>
        /// The progress is marked busy with the analyse message and cleared afterwards. The result
        /// is the shared OCredData, which is null if no OCR has finished yet.
        /// </summary>
        public async Task<FileNameDirectoryOcredData> WaitFinishFilenameSuggestion(IProgressInfo progresss)
        {
            progresss.IsBusy = true;
            progresss.ProgressText = Properties.Resources.MESSAGE_ANALYZE_IN_PROGRESS;

            // With no task, this skips straight to clearing busy and returns the data from an
            // earlier run, if there was one.
            if (OCRTask != null)
            {
                var OCRresult = await OCRTask;
            }
            progresss.IsBusy = false;
            return OCredData;
        }
    }
}
