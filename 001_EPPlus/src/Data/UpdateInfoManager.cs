/*
 * Single shared instance that checks a remote server for newer template categories and postcode
 * data, then downloads them into a per-user folder. UpdateCheck and UpdatePostcodeCheck fetch the
 * server JSON into the Temp folder, compare it with the local copies and set NeedsDownload and
 * IsNeedsDownload, while keeping the categories and the postcode size to fetch.
 * GetUpdateCategoriesMessage and GetUpdateCategoriesTotalSize describe that pending work.
 * DownloadUpdateContentAsync and DownloadUpdatePostcodeAsync then fetch it, and
 * RefreshUpdateInfoJson and RefreshUpdatePostcodeJson copy the temp JSON over the local copy so
 * the next check compares against it. Checks must run before downloads, and each refresh after its
 * download succeeds; failures surface as the nested exception types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using EPPlus.UI;
using EPPlus.Util;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// 最新テンプレート・郵便番号データの更新確認とダウンロード
    /// </summary>
    /// <remarks>
    /// The server is found through GoMivolix. Its update-info folder holds UpdateInfo.json (the
    /// template groups, their categories with a revision, a size and the catalogue files, paths
    /// relative to the group folder), UpdatePostcode.json (a revision and a size) and
    /// PostcodeList.csv; a group's files are under &lt;group&gt;/. Templates themselves are
    /// fetched one by one from the download folder (&lt;group&gt;/templates/&lt;category&gt;/&lt;file&gt;).
    /// What was last downloaded is remembered in the local copies of the two JSON files.
    /// </remarks>
    public class UpdateInfoManager
    {
        /// <summary>
        /// These exceptions carry no message, so callers tell one failure from another by type
        /// alone.
        /// </summary>
        [Serializable]
        public class NetworkDisableException : Exception { }

        [Serializable]
        public class ConnectServerException : Exception { }

        [Serializable]
        public class FailedDownloadFileException : Exception { }

        [Serializable]
        public class ParseJsonException : Exception { }

        [Serializable]
        public class UpdateInfoJsonVersionUnmatchException : Exception { }

        [Serializable]
        public class DownloadCancelException : Exception { }

        #region JSON
        /// <summary>
        /// Has no JSON attributes, so Newtonsoft maps keys onto these property names by default; a
        /// missing groups key leaves the empty list.
        /// </summary>
        internal class UpdateInfoJson
        {
            public int version { get; set; }
            public List<UpdateInfoGroup> groups { get; set; } = new List<UpdateInfoGroup>();
        }

        internal class UpdateInfoGroup
        {
            public string name { get; set; }
            public List<UpdateInfoCategory> categories { get; set; } = new List<UpdateInfoCategory>();
        }

        internal class UpdateInfoCategory
        {
            public string id { get; set; }
            public string name { get; set; }
            /// <summary>
            /// Compared with the local revision of the same group and category id to decide whether
            /// to download.
            /// </summary>
            public int revision { get; set; }
            /// <summary>
            /// Bytes, summed and shown in MB by GetUpdateCategoriesTotalSize.
            /// </summary>
            public long size { get; set; }
            public List<string> files { get; set; } = new List<string>();
        }

        internal class UpdatePostcodeJson
        {
            public int version { get; set; }
            public int revision { get; set; }
            public long size { get; set; }
        }
        #endregion

        private static readonly string UPDATE_INFO_JSON_FILENAME = "UpdateInfo.json";
        private static readonly string UPDATE_POSTCODE_JSON_FILENAME = "UpdatePostcode.json";
        private static readonly string POSTCODE_LIST_FILENAME = "PostcodeList.csv";
        /// <summary>このアプリが読めるJSONの版</summary>
        private static readonly int UPDATE_INFO_JSON_VERSION = 1;
        /// <summary>
        /// A server file whose version is above this marks the server format as unsupported; an
        /// equal or lower version is read.
        /// </summary>
        private static readonly int UPDATE_POSTCODE_JSON_VERSION = 1;

        private static UpdateInfoManager _instance = null;
        private static readonly LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// Looked up once on the first download and kept for the life of the instance.
        /// </summary>
        private Uri _updateInfoBaseUri;
        /// <summary>ダウンロードが必要なカテゴリ（グループ名とカテゴリ）</summary>
        private List<Tuple<string, UpdateInfoCategory>> _updateCategories = new List<Tuple<string, UpdateInfoCategory>>();
        /// <summary>
        /// Set by UpdatePostcodeCheck; it counts towards the total only while IsNeedsDownload is
        /// true.
        /// </summary>
        private long _updatePostcodeSize;

        private UpdateInfoManager()
        {
        }

        /// <summary>
        /// The first call creates the instance, and later calls return the same one.
        /// </summary>
        public static UpdateInfoManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new UpdateInfoManager();
            }
            return _instance;
        }

        #region Paths
        /// <summary>ユーザーごとのテンプレートデータの置き場所（郵便番号データ、更新情報もここ）</summary>
        public string TemplatesBaseDir
        {
            get
            {
                // Under the per-user local application data folder, so each Windows user gets
                // their own templates and postcode data.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Ixvomex_Mivolix_Corporation", "PhotoPlus");
            }
        }

        /// <summary>ダウンロードしたテンプレートグループの置き場所</summary>
        public string LocalBaseDir
        {
            get { return Path.Combine(TemplatesBaseDir, AppConfig.TemplatesDirName); }
        }

        /// <summary>ダウンロード中のファイルの一時置き場</summary>
        public string TempUpdateInfoDirPath
        {
            get
            {
                var path = Path.Combine(TemplatesBaseDir, "Temp");
                // Created on every read, so a caller can write into the returned path at once;
                // this does nothing when the folder exists.
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// 追加テンプレートのディレクトリと、その中のテンプレートがサーバーから取得するもの（true）か
        /// インストール済みのもの（false）か
        /// </summary>
        public IDictionary<string, bool> GetExtTemplateDirPathInfo()
        {
            // Installed folders are added first as false, and each repeated path is added only
            // once.
            var result = new Dictionary<string, bool>();
            foreach (var dir in AppConfig.GetExtTemplateInstallDirPathList() ?? new List<string>())
            {
                if (!result.ContainsKey(dir))
                {
                    result.Add(dir, false);
                }
            }
            if (Directory.Exists(LocalBaseDir))
            {
                // Each downloaded group folder is set to true, overriding an installed entry with
                // the same path; ordinal order keeps the listing stable.
                foreach (var dir in Directory.GetDirectories(LocalBaseDir).OrderBy(d => d, StringComparer.Ordinal))
                {
                    result[dir] = true;
                }
            }
            return result;
        }
        #endregion

        #region Flags and URIs
        /// <summary>更新されたテンプレートカテゴリがある</summary>
        public bool NeedsDownload { get; private set; }

        /// <summary>更新された郵便番号データがある</summary>
        public bool IsNeedsDownload { get; private set; }

        public bool IsServerUpdateInfoJsonVersionUnsupported { get; private set; }

        public bool IsServerUpdatePostcodeJsonVersionUnsupported { get; private set; }

        public Uri AppUpdateUri { get; private set; }

        public bool IsAppUpdateUrlCached
        {
            get { return AppUpdateUri != null; }
        }

        public Uri TemplatesDownloadUri { get; private set; }

        public bool IsTemplatesDownloadUriCached
        {
            get { return TemplatesDownloadUri != null; }
        }

        /// <summary>
        /// Resets only the flag; the category list from the last check stays in place.
        /// </summary>
        public void InitNeedDownloadCategoriesFlag()
        {
            NeedsDownload = false;
        }

        public void InitNeedDownloadPostcodeFlag()
        {
            IsNeedsDownload = false;
        }

        /// <summary>
        /// Clears both unsupported-version flags, which the checks set before throwing
        /// UpdateInfoJsonVersionUnmatchException.
        /// </summary>
        public void InitNeedUpdateAppFlag()
        {
            IsServerUpdateInfoJsonVersionUnsupported = false;
            IsServerUpdatePostcodeJsonVersionUnsupported = false;
        }

        /// <summary>
        /// テンプレートのダウンロード先URIを取得してキャッシュする。取得できなければ false。
        /// </summary>
        public async Task<bool> GetTemplatesDownloadUri()
        {
            // Outside the try, so a missing network raises NetworkDisableException instead of
            // returning false.
            CheckNetwork();
            try
            {
                TemplatesDownloadUri = await GoMivolix.GetDownloadBaseURLAsync();
                return true;
            }
            catch (Exception e)
            {
                // Any lookup failure is logged and reported as false, and the URI cached earlier
                // is kept.
                _logUtil.I(e.ToString());
                return false;
            }
        }
        #endregion

        #region Checks
        /// <summary>
        /// サーバーの UpdateInfo.json を取得し、前回ダウンロードしたものより新しいカテゴリを調べる
        /// </summary>
        public async Task UpdateCheck()
        {
            var tempJsonPath = Path.Combine(TempUpdateInfoDirPath, UPDATE_INFO_JSON_FILENAME);
            // Waits without a cancellation token, so this check cannot be cancelled.
            await DownloadFromUpdateInfoBaseAsync(UPDATE_INFO_JSON_FILENAME, tempJsonPath, CancellationToken.None);
            var server = ReadJson<UpdateInfoJson>(tempJsonPath);
            // Throws before the comparison, so _updateCategories and NeedsDownload keep the values
            // from the previous check.
            if (server.version > UPDATE_INFO_JSON_VERSION)
            {
                IsServerUpdateInfoJsonVersionUnsupported = true;
                await CacheAppUpdateUri();
                throw new UpdateInfoJsonVersionUnmatchException();
            }

            var localJsonPath = Path.Combine(TemplatesBaseDir, UPDATE_INFO_JSON_FILENAME);
            // With no local file every server category counts as new.
            var local = File.Exists(localJsonPath) ? ReadJson<UpdateInfoJson>(localJsonPath) : new UpdateInfoJson();
            // A category is queued when no local category has the same group name and id, or when
            // the local revision is lower; server 3 against local 2 is queued, local 3 or 4 is
            // not. When several local categories match, the first one found wins.
            _updateCategories = (from serverGroup in server.groups
                                 from serverCategory in serverGroup.categories
                                 let localRevision = (from localGroup in local.groups
                                                      where localGroup.name == serverGroup.name
                                                      from localCategory in localGroup.categories
                                                      where localCategory.id == serverCategory.id
                                                      select (int?)localCategory.revision).FirstOrDefault()
                                 where localRevision == null || localRevision < serverCategory.revision
                                 select Tuple.Create(serverGroup.name, serverCategory)).ToList();
            NeedsDownload = _updateCategories.Any();
        }

        /// <summary>
        /// サーバーの UpdatePostcode.json を取得し、郵便番号データが新しくなったか調べる
        /// </summary>
        public async Task UpdatePostcodeCheck()
        {
            var tempJsonPath = Path.Combine(TempUpdateInfoDirPath, UPDATE_POSTCODE_JSON_FILENAME);
            await DownloadFromUpdateInfoBaseAsync(UPDATE_POSTCODE_JSON_FILENAME, tempJsonPath, CancellationToken.None);
            var server = ReadJson<UpdatePostcodeJson>(tempJsonPath);
            if (server.version > UPDATE_POSTCODE_JSON_VERSION)
            {
                IsServerUpdatePostcodeJsonVersionUnsupported = true;
                await CacheAppUpdateUri();
                throw new UpdateInfoJsonVersionUnmatchException();
            }

            var localJsonPath = Path.Combine(TemplatesBaseDir, UPDATE_POSTCODE_JSON_FILENAME);
            // A missing local file means no record of a download exists yet.
            var local = File.Exists(localJsonPath) ? ReadJson<UpdatePostcodeJson>(localJsonPath) : null;
            _updatePostcodeSize = server.size;
            // Also true when the revision is current but PostcodeList.csv has gone from the data
            // folder.
            IsNeedsDownload = local == null || local.revision < server.revision
                || !File.Exists(Path.Combine(TemplatesBaseDir, POSTCODE_LIST_FILENAME));
        }

        /// <summary>更新されるカテゴリの名前（1行に1つ）</summary>
        public string GetUpdateCategoriesMessage()
        {
            // Falls back to the id for a category without a name; an empty list gives an empty
            // string.
            return string.Join(Environment.NewLine, _updateCategories.Select(c => c.Item2.name ?? c.Item2.id));
        }

        /// <summary>ダウンロードする大きさ（例: "1.5 MB"）</summary>
        public string GetUpdateCategoriesTotalSize()
        {
            // Example: categories of 1048576 and 524288 bytes with no postcode update give 1572864
            // / 1048576 = 1.5, shown as "1.5 MB" with the current culture's decimal mark.
            long size = _updateCategories.Sum(c => c.Item2.size) + (IsNeedsDownload ? _updatePostcodeSize : 0);
            return string.Format(CultureInfo.CurrentCulture, "{0:0.0} MB", size / (1024.0 * 1024.0));
        }
        #endregion

        #region Downloads
        /// <summary>
        /// 更新されたカテゴリのファイルをダウンロードし、テンプレートグループのフォルダに置く
        /// </summary>
        public async Task DownloadUpdateContentAsync(Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            // Flattens the queued categories into one list of group and file pairs, so progress
            // counts files, not categories.
            var files = (from category in _updateCategories
                         from file in category.Item2.files
                         select new { Group = category.Item1, File = file }).ToList();
            var tempDir = Path.Combine(TempUpdateInfoDirPath, "content");
            int done = 0;
            foreach (var file in files)
            {
                // One relative path serves both as the URL relative to the update-info folder and
                // as the path under the temp and local folders.
                var relativePath = file.Group + "/" + file.File;
                await DownloadFromUpdateInfoBaseAsync(relativePath, Path.Combine(tempDir, relativePath), cancellationToken);
                // Integer percent after each file; for three files it reports 33, 66 and 100. An
                // empty list skips the loop, so Count is never divided by.
                progress?.Report(new CommonProgressDialog.ProgressInfo(++done * 100 / files.Count, true));
            }

            // すべて揃ってから置き換える
            foreach (var file in files)
            {
                var relativePath = file.Group + "/" + file.File;
                var dstPath = Path.Combine(LocalBaseDir, relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
                // Overwrites older copies; a failure or cancellation in the first loop throws
                // before this point, so the local groups stay unchanged.
                File.Copy(Path.Combine(tempDir, relativePath), dstPath, true);
            }
        }

        /// <summary>
        /// 郵便番号データが新しくなっていればダウンロードして置き換える
        /// </summary>
        public async Task DownloadUpdatePostcodeAsync(Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            // Returns without reporting progress when the last postcode check found nothing new or
            // never ran.
            if (!IsNeedsDownload)
            {
                return;
            }
            var tempPath = Path.Combine(TempUpdateInfoDirPath, POSTCODE_LIST_FILENAME);
            await DownloadFromUpdateInfoBaseAsync(POSTCODE_LIST_FILENAME, tempPath, cancellationToken);
            // The CSV is replaced only after a complete download, so a failure leaves the old data
            // in place.
            File.Copy(tempPath, Path.Combine(TemplatesBaseDir, POSTCODE_LIST_FILENAME), true);
            progress?.Report(new CommonProgressDialog.ProgressInfo(100, true));
        }

        /// <summary>ダウンロードが済んだ更新情報を、次回の比較のために保存する</summary>
        public void RefreshUpdateInfoJson()
        {
            // Call only after the matching download succeeded; otherwise the next check would
            // treat the skipped categories as already fetched.
            RefreshLocalJson(UPDATE_INFO_JSON_FILENAME);
        }

        public void RefreshUpdatePostcodeJson()
        {
            RefreshLocalJson(UPDATE_POSTCODE_JSON_FILENAME);
        }

        public void DeleteTempFile()
        {
            try
            {
                // Builds the path directly, since reading TempUpdateInfoDirPath would create the
                // folder again.
                var path = Path.Combine(TemplatesBaseDir, "Temp");
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception e)
            {
                // A failure to delete is logged and swallowed, so cleanup never breaks the caller.
                _logUtil.I(e.ToString());
            }
        }
        #endregion

        #region Private
        private void RefreshLocalJson(string fileName)
        {
            var tempPath = Path.Combine(TempUpdateInfoDirPath, fileName);
            // When no check has run since the temp folder was cleared, nothing is copied and the
            // local JSON stays as it was.
            if (File.Exists(tempPath))
            {
                File.Copy(tempPath, Path.Combine(TemplatesBaseDir, fileName), true);
            }
        }

        private static void CheckNetwork()
        {
            // Only tells whether a network interface is up; it does not prove that the server is
            // reachable.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                throw new NetworkDisableException();
            }
        }

        private async Task CacheAppUpdateUri()
        {
            try
            {
                // On failure AppUpdateUri keeps its previous value; the caller still throws its
                // version exception afterwards.
                AppUpdateUri = await GoMivolix.GetAppUpdateURLAsync();
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());
            }
        }

        /// <summary>
        /// 更新情報フォルダのファイルを dstPath にダウンロードする。フォルダのURIは GoMivolix で一度だけ調べる。
        /// </summary>
        private async Task DownloadFromUpdateInfoBaseAsync(string relativePath, string dstPath, CancellationToken cancellationToken)
        {
            CheckNetwork();
            // A failed lookup leaves the cache null, so the next download tries the lookup again.
            if (_updateInfoBaseUri == null)
            {
                try
                {
                    _updateInfoBaseUri = await GoMivolix.GetUpdateInfoBaseURLAsync();
                }
                catch (Exception e)
                {
                    _logUtil.I(e.ToString());
                    throw new ConnectServerException();
                }
            }
            // Creates the parent folder, which a nested group path such as
            // group/templates/category needs.
            Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
            // Resolved against the cached folder URI by the standard relative-URI rules.
            await DownloadFileAsync(new Uri(_updateInfoBaseUri, relativePath), dstPath, cancellationToken);
        }

        private static Task DownloadFileAsync(Uri uri, string dstPath, CancellationToken cancellationToken)
        {
            return TaskUtil.Run(() =>
            {
                var downloader = new FileDownloader();
                FileDownloader.DownloadCompletedEventArgs result = null;
                // Set by the completion handler, which also stores the result for the checks
                // below.
                var completed = new ManualResetEventSlim(false);
                downloader.DownloadCompleted = (sender, e) => { result = e; completed.Set(); };
                // Cancelling the token calls the downloader's Cancel; the registration is removed
                // when this block ends.
                using (cancellationToken.Register(downloader.Cancel))
                {
                    downloader.DownloadFile(uri, dstPath);
                    // The completion is raised just after the client stops being busy.
                    completed.Wait(5000);
                }
                downloader.Dispose();
                // Cancellation is checked before errors, so a cancelled download reports
                // DownloadCancelException even when an error came with it.
                if (cancellationToken.IsCancellationRequested || result?.Cancelled == true)
                {
                    throw new DownloadCancelException();
                }
                // No result within the five-second wait counts as a failed download, as does a
                // reported error.
                if (result == null || result.Error != null)
                {
                    _logUtil.I(uri + ": " + result?.Error);
                    throw new FailedDownloadFileException();
                }
            });
        }

        /// <summary>
        /// Reads and deserializes path; malformed JSON and a literal null both become
        /// ParseJsonException, while file errors from ReadAllText pass through unchanged.
        /// </summary>
        private static T ReadJson<T>(string path)
        {
            try
            {
                var value = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                if (value == null)
                {
                    throw new ParseJsonException();
                }
                return value;
            }
            catch (JsonException)
            {
                throw new ParseJsonException();
            }
        }
        #endregion
    }
}
