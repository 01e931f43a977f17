/*
 * Uploads captured files to Google Drive as a saveable capture action, and handles OAuth sign-in
 * and the encrypted token cache behind it. DoAction is the entry point: it signs in through Login
 * if no DriveService exists yet, then resolves or creates the target folder path, and uploads each
 * queued file under a name that does not collide with files already there. Files are queued
 * beforehand with AddFile. Cancel may be called from another thread; it sets a volatile flag and
 * cancels the shared token source, and the polling loops check both. The settings Name, Id and
 * Folder round-trip through ReadXml and WriteXml. The nested data store encrypts tokens on disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

using Mivolix.Action;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Http;
using Google.Apis.Json;
using Google.Apis.Services;
using Google.Apis.Util.Store;

using GoogleDriveAction.Properties;

using File = Google.Apis.Drive.v3.Data.File;


namespace Mivolix.DocumentCapture.Action
{
    /// <summary>
    /// Serialized under the root element "GoogleDocAction"; because the class implements
    /// IXmlSerializable, XmlSerializer calls ReadXml and WriteXml instead of reflecting over
    /// properties.
    /// </summary>
    [XmlRoot("GoogleDocAction")]
    public class GoogleDriveActionImpl : IAction, IXmlSerializable
    {
        #region Private Field

        /// <summary>
        /// Built by Login and cleared by Logout or a failed scope check; every Drive request goes
        /// through it, so IsLoggedIn simply tests it for null.
        /// </summary>
        private DriveService _service = null;
        private UserCredential _credential = null;

        /// <summary>
        /// Replaced at the start of each DoAction, so a cancellation from an earlier run does not
        /// carry over into a new one.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Volatile because Cancel writes it from another thread while DoAction and
        /// RequestWithProgress poll it.
        /// </summary>
        private volatile bool _cancel = false;

        /// <summary>
        /// Files queued by AddFile; DoAction consumes them in order and swaps in a fresh list in
        /// its finally block, even when the run fails.
        /// </summary>
        private List<IFileInfo> _fileInfo = new List<IFileInfo>();

        private static readonly string _docName = StringResolver.Resolve(1376181564);
        /// <summary>
        /// Login requests both scopes, and afterwards accepts the grant only if DriveFile is among
        /// the granted scopes.
        /// </summary>
        private static readonly string[] _scopes = new string[] {
            _docName,
            DriveService.Scope.DriveFile
        };

        /// <summary>
        /// Set to true at the start of each Login and set to false only when the granted token
        /// lacks the DriveFile scope.
        /// </summary>
        bool _isNeedScopeGranted = true;

        private string _folder;
        private Guid _id;
        private string _name;
        private ProgressChangedEventHandler _progressChanged = null;
        private static string _log = string.Empty;
#endregion

        #region Public Method and Property
        
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public GoogleDriveActionImpl()
        {
            Id = Guid.NewGuid();
            Folder = string.Empty;
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="action">コピー元のインスタンス</param>
        public GoogleDriveActionImpl(GoogleDriveActionImpl action)
        {
            Name = action.Name;
            Id = action.Id;
            Folder = action.Folder;
            // Copies the service reference, so the copy is logged in exactly when the source is;
            // the credential, queued files and token source are not copied.
            _service = action._service;
        }

        /// <summary>
        /// 認証状態の確認
        /// </summary>
        /// <returns><c>true</c>:認証済み</returns>
        public bool HasAccessToken
        {
            get
            {
                try
                {
                    // Reports a stored token when the credential folder exists and has at least
                    // one top-level file; any I/O error is treated as no token.
                    string credentialFilePath = GetCredentialFilePath();
                    return Directory.Exists(credentialFilePath) &&
                        Directory.GetFiles(credentialFilePath, "*", SearchOption.TopDirectoryOnly).Count() > 0;
                }
                catch
                {
                }

                return false;
            }
        }

        /// <summary>
        /// ログイン済み状態確認
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                return this._service != null;
            }
        }

        public bool IsNeedScopeGranted
        {
            get { return _isNeedScopeGranted; }
            set { _isNeedScopeGranted = value; }
        }

        /// <summary>
        /// アップロード先フォルダ
        /// </summary>
        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        /// <summary>
        /// Action ID
        /// </summary>
        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 任意設定のアクション名
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Guid TypeId
        {
            // The factory's and the view's type id, under which the host finds this action.
            get { return Mivolix.Action.Googledrive.ActionFactory.gdActionGuid; }
        }

        /// <summary>
        /// デバッグログ出力
        /// </summary>
        [Conditional("DEBUG")]
        static private void TraceLog(string message)
        {
            try
            {
                using (var sw = new StreamWriter(_log, true))
                {
                    sw.WriteLine(message);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Escape JSON-string.
        /// </summary>
        /// <remarks>
        /// Google-API の q が json 風の文字列評価をするため必要
        /// </remarks>
        public static string EscapeStringValue(string value)
        {
            // Prefixes each '/', '\', '"' and '\'' with a backslash so a name can sit inside a
            // quoted Drive query term; for example a'b becomes a\'b. A null value throws on
            // value.Length.
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '/': sb.AppendFormat(@"{0}{1}", '\\', '/'); break;
                    case '\\': sb.AppendFormat(@"{0}{0}", '\\'); break;
                    case '\"': sb.AppendFormat(@"{0}{1}", '\\', '\"'); break;
                    case '\'': sb.AppendFormat(@"{0}{1}", '\\', '\''); break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 認証情報保存フォルダのパス取得
        /// </summary>
        private string GetCredentialFilePath()
        {
            // Tokens live in a fixed subfolder of the roaming application-data folder;
            // HasAccessToken, Login and the credential helpers all use this same path.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Mivolix DocumentCapture Gdrive");
        }

        /// <summary>
        /// 同名ファイルが存在した場合の対応
        /// 更新ではなく末尾に数字やDATE等を追加する
        /// </summary>
        /// <param name="fileName">保存しようとしたファイル名</param>
        /// <param name="parentId">保存するフォルダID</param>
        /// <param name="exists">parentIdにあるファイル一覧</param>
        private string GetFileName(string fileName, string parentId, List<string> exists)
        {
            // Each try is built from the original name, not the previous try: count runs 1, 2, 3…,
            // and the resolved prefix, the number and the resolved suffix are inserted just before
            // the last dot. The name must contain a dot, because LastIndexOf returns -1 without
            // one and Insert then throws ArgumentOutOfRangeException.
            string outFileName = fileName;
            int count = 1;

            while (exists.Contains(outFileName))
            {
                outFileName = fileName.Insert(fileName.LastIndexOf('.'), StringResolver.Resolve(1376181641) + count.ToString() + StringResolver.Resolve(1376181632));
                // Once the counter would overflow, it falls back to a timestamp suffix and stops
                // looping.
                if (count == int.MaxValue)
                {
                    outFileName = fileName.Insert(fileName.LastIndexOf('.'), DateTime.Now.ToString(" (yyyymmdd_hh_mm_ss)"));
                    break;
                }
                count++;
            }

            return outFileName;
        }

        /// <summary>
        /// ファイルを Google Drive にアップロード
        /// </summary>
        public void Upload(string fileName, string parentId)
        {
            // Collects the names of the files already in the target folder, so that the new file
            // gets a name that is not among them instead of overwriting or duplicating one.
            var exists = GetFileList(parentId, string.Empty);

            var meta = new File
            {
                Name = GetFileName(Path.GetFileName(fileName), parentId, exists),
                Parents = new string[] { parentId }
            };

            // The stream must stay open until the upload finishes, which is why
            // RequestWithProgress blocks inside this using block.
            using (var stream = System.IO.File.OpenRead(fileName))
            {
                var migration = _service.Files.Create(meta
                    , stream
                    , GetMimeType(Path.GetExtension(fileName)));
                RequestWithProgress(migration);
            }
        }

        /// <summary>
        /// リクエスト実行
        /// </summary>
        private void RequestWithProgress(FilesResource.CreateMediaUpload request)
        {
            // The upload runs asynchronously while this thread polls every 100 ms, because
            // cancellation has to be noticed from the flag as well as from the token.
            var task = request.UploadAsync(_tokenSource.Token);
            while (!task.IsCompleted)
            {
                if (_cancel)
                {
                    // On cancel, the token is cancelled and the wait stops at once, without
                    // waiting for the upload task to observe the cancellation.
                    this.Cancel_Request(); // 進捗イベントが来ないため
                    break;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// ログイン
        /// </summary>
        public async Task<bool> Login(CancellationToken token)
        {
            this.IsNeedScopeGranted = true;

            #region 認可
            // The client secret is kept encrypted in resources and decrypted in memory only for
            // the authorization call.
            string sourceKeyData = EncryptUtility.DecryptString(Resources.CredentialJson
                                , StringResolver.Resolve(1376181310));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(sourceKeyData)))
            {
                // FileDataStore here resolves to the nested private class, so the token the broker
                // saves is stored encrypted; the user key "user" must match the key used by
                // ContainOldScopeInCredentialFile and DeleteCredentialFile.
                this._credential = await GoogleWebAuthorizationBroker.AuthorizeAsync
                    (
                    GoogleClientSecrets.Load(stream).Secrets,
                    _scopes,
                    "user",
                    token,
                    new FileDataStore(GetCredentialFilePath(), true) // オプション引数の fullPath に true を指定
                    );

                // The granted scope string is space-separated; the service is built only if
                // DriveFile is one of its entries.
                if (!(this._credential?.Token.Scope.Split(' ')).Contains(DriveService.Scope.DriveFile))
                {
                    this.IsNeedScopeGranted = false;

                    // スコープが無い場合のリカバリ処理
                    try
                    {
                        // Revoke errors are ignored so that the local token is still deleted and
                        // the next Login prompts again.
                        await this._credential?.RevokeTokenAsync(token);
                    }
                    catch
                    {
                        // NOP
                    }
                    await DeleteCredentialFile();
                    this._credential = null;
                    this._service = null;
                    return false;
                }
            }
            #endregion

            #region サービス生成
            // The credential is the HTTP initializer, so every request carries its access token
            // and refreshes it when needed.
            this._service = new DriveService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = this._credential,
                ApplicationName = StringResolver.Resolve(1376181470)
            });

            return true;
            #endregion
        }

        /// <summary>
        /// ログアウト
        /// </summary>
        public async Task Logout(CancellationToken token)
        {
            try
            {
                // Any revoke error is swallowed, so the local state is always cleared afterwards;
                // the token file on disk is left alone.
                await _credential?.RevokeTokenAsync(token);
            }
            catch
            {
                // NOP
            }
            _credential = null;
            _service = null;
        }

        /// <summary>
        ///  認証情報保存ファイル内に古いスコープが含まれているかどうか確認する
        /// </summary>
        public async Task<bool> ContainOldScopeInCredentialFile()
        {
            try
            {
                string credentialFilePath = GetCredentialFilePath();
                if (!Directory.Exists(credentialFilePath) ||
                    Directory.GetFiles(credentialFilePath, "*", SearchOption.TopDirectoryOnly).Count() <= 0)
                {
                    // 認証情報なし
                    return false;
                }

                // Reads the stored TokenResponse through the encrypting store and returns true
                // when its scopes include the full Drive scope rather than only DriveFile; a
                // missing folder, a missing token or an error gives false.
                var dataStore = new FileDataStore(credentialFilePath, true);
                var tokenResponse = await dataStore?.GetAsync<Google.Apis.Auth.OAuth2.Responses.TokenResponse>("user");
                var scopes = tokenResponse?.Scope.Split(' ');
                if (scopes != null && scopes.Contains(DriveService.Scope.Drive))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// 認証ファイル削除
        /// </summary>
        public async Task DeleteCredentialFile()
        {
            try
            {
                string credentialFilePath = GetCredentialFilePath();
                if (Directory.Exists(credentialFilePath) &&
                    Directory.GetFiles(credentialFilePath, "*", SearchOption.TopDirectoryOnly).Count() > 0)
                {
                    // Removes only the TokenResponse entry for "user"; the folder itself remains,
                    // and errors are swallowed.
                    var dataStore = new FileDataStore(credentialFilePath, true);
                    await dataStore?.DeleteAsync<Google.Apis.Auth.OAuth2.Responses.TokenResponse>("user");
                }
            }
            catch
            { }
        }
        #endregion

        #region Private Method

        #region Directory ディレクトリツリー生成回り

        /// <summary>
        /// ディレクトリツリー取得
        /// </summary>
        public async Task<IEnumerable<DirectoryInfo>> GetAlbumList()
        {
            try
            {
                // Any failure, such as having no service or a network error, yields an empty
                // sequence instead of an exception.
                return await GetListTree();
            }
            catch
            {
            }
            return new DirectoryInfo[] { };
        }

        /// <summary>
        /// フォルダ一覧を取得する
        /// </summary>
        private async Task<IEnumerable<DirectoryInfo>> GetListTree()
        {
            return await GetListAsync("root", string.Empty);
        }


        /// <summary>
        /// フォルダ一覧生成メソッド（directory指定時は名前で絞り込む）
        /// </summary>
        private List<DirectoryInfo> GetList(string id, string directory)
        {
            List<DirectoryInfo> list = new List<DirectoryInfo>();
            string pageToken = null;

            do
            {
                var request = _service.Files.List();
                // Pages of 10 results are requested, and the loop follows NextPageToken until the
                // service returns none, so every match is collected.
                request.PageSize = 10;
                request.Fields = "nextPageToken, files(id, name, parents)";
                request.PageToken = pageToken;
                // Matches non-trashed folders, narrowed to an exact name when directory is given;
                // each hit is wrapped with only its Drive id.
                string Q = string.Format(@"mimeType=""application/vnd.google-apps.folder"" and trashed=false");
                if (!string.IsNullOrWhiteSpace(directory))
                {
                    Q += " and name='" + EscapeStringValue(directory) + "'";
                }
                request.Q = Q;

                var result = request.Execute();

                var files = result.Files;
                if (files != null && files.Count > 0)
                {
                    list.AddRange(files.Select(f => new DirectoryInfo(string.Empty, f.Id)));
                }

                pageToken = result.NextPageToken;
            } while (pageToken != null);

            return list;
        }

        /// <summary>
        /// 現在のフォルダにあるファイル名の一覧生成メソッド
        /// </summary>
        private List<string> GetFileList(string parentId, string directory)
        {
            List<string> list = new List<string>();
            string pageToken = null;

            do
            {
                var request = _service.Files.List();
                request.PageSize = 10;
                request.Fields = "nextPageToken, files(id, name, parents)";
                request.PageToken = pageToken;
                //https://developers.google.com/drive/api/v3/search-files
                //指定したフォルダ直下（孫階層は含まない）以下のファイルを全て取得する
                string Q = string.Format(@"'{0}' in parents and trashed=false", EscapeStringValue(parentId));
                if (!string.IsNullOrWhiteSpace(directory))
                {
                    Q += " and name='" + EscapeStringValue(directory) + "'";
                }
                request.Q = Q;

                var result = request.Execute();

                var files = result.Files;
                if (files != null && files.Count > 0)
                {
                    list.AddRange(files.Select(f => f.Name));
                }

                pageToken = result.NextPageToken;
            } while (pageToken != null);

            return list;
        }

        /// <summary>
        /// フォルダ一覧を非同期で取得する
        /// </summary>
        private async Task<IEnumerable<DirectoryInfo>> GetListAsync(string id, string directory)
        {
            var list = new List<DirectoryInfo>();

            // Runs the blocking paged query on the thread pool so that the caller can await it.
            await Task.Run(() =>
            {
                list.AddRange(GetList(id, directory));
            });

            return list;
        }

        #endregion

        #region Upload回り

        /// <summary>
        /// ファイル追加
        /// </summary>
        /// <param name="fileInfo"></param>
        public void AddFile(IFileInfo fileInfo)
        {
            _fileInfo.Add(fileInfo);
        }

        /// <summary>
        /// キャンセル状態たらしめる
        /// </summary>
        /// <returns><c>true</c>:　常にtrue</returns>
        public bool Cancel()
        {
            // The flag stops the polling loops and the token stops in-flight requests; both are
            // needed because some waits check only one of them.
            _cancel = true;
            this.Cancel_Request();
            return true;
        }

        private void Cancel_Request()
        {
            try
            {
                // Cancels only once; a null source is skipped, and errors such as a disposed
                // source are swallowed.
                if (_tokenSource?.IsCancellationRequested == false)
                {
                    _tokenSource.Cancel();
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// フォルダ作成
        /// </summary>
        /// <param name="parentId">親フォルダID</param>
        /// <param name="directory">作成するフォルダのパス</param>
        private DirectoryInfo CreateFolders(string parentId, string directory)
        {
            // Splits on backslash and creates each segment as a child of the previous one,
            // chaining ids. For "A\B" under root: A is created under root and gets id a, then B is
            // created under a and gets id b, and b is returned. On a failure the id of the last
            // folder created (or the starting parent) is returned.
            directory = directory.TrimEnd('\\');
            directory = directory.Trim();
            string[] directories = directory.Split('\\');
            try
            {
                if (directories.Length > 0)
                {
                    for (int i = 0; i < directories.Length; i++)
                    {
                        string item = directories[i];
                        // Folder metadataを生成
                        var meta = new File
                        {
                            Name = item,
                            MimeType = "application/vnd.google-apps.folder",
                            Parents = new List<string>() { parentId }
                        };

                        // Folderを作成
                        var request = _service.Files.Create(meta);
                        // Only the new folder's id is requested, since it becomes the parent of
                        // the next segment.
                        request.Fields = "id";
                        parentId = request.Execute().Id;
                    }
                }
            }
            catch
            {
            }
            return new DirectoryInfo(string.Empty, parentId);
        }

        private string CreateFolders(string directory)
        {
            // Returns the Drive id of the folder for a backslash path, finding existing folders
            // first and creating missing ones; an empty path, an empty id or any error gives
            // "root".
            string parentId = "root";
            string photoId = parentId;
            try
            {
                if (!string.IsNullOrEmpty(directory))
                {
                    var directoryInfos = CreateFolders("root", directory, 0);
                    if (directoryInfos == null)
                        directoryInfos = CreateFolders(directory, "root");

                    photoId = directoryInfos.Id;
                }

                if (string.IsNullOrEmpty(photoId))
                    photoId = "root";
            }
            catch
            {
            }
            return photoId;
        }

        /// <summary>
        /// フォルダ配列作成
        /// </summary>
        /// <param name="parentId">親フォルダID</param>
        /// <param name="directory">作成するフォルダのパス</param>
        /// <param name="depth">階層の深さ</param>
        private DirectoryInfo CreateFolders(string parentId, string directory, int depth)
        {
            // Resolves a path recursively. Folders named after the first segment are looked up,
            // and for a deeper path each match is searched for the rest, where the first non-null
            // result wins. If no match holds the rest, the rest is created under the first match.
            // At depth 0 with no match at all, the whole path is created under root. Deeper levels
            // return null so the caller can try its next candidate.
            directory = directory.TrimEnd(Path.DirectorySeparatorChar);
            directory = directory.Trim();
            string[] directories = directory.Split(Path.DirectorySeparatorChar);

            if (directories.Length > 0 &&
                directories[0].Trim().Length > 0)
            {
                string root = directories[0].Trim();
                var folders = this.GetList(parentId, root); // 最も浅い階層からリスト取得

                if (directories.Length > 1)
                {
                    //// Folderがすでに作成されていた場合は即作成済みのディレクトリIDを返す
                    StringBuilder subdirectory = new StringBuilder();
                    // Rebuilds the remaining segments with a trailing separator, which the
                    // recursive call trims again before splitting.
                    for (int i = 1; i < directories.Length; i++)
                    {
                        subdirectory.Append(directories[i]);
                        subdirectory.Append(Path.DirectorySeparatorChar);
                    }

                    foreach (var folder in folders)
                    {
                        var id = CreateFolders(folder.Id, subdirectory.ToString(), depth + 1);
                        if (id != null)
                        {
                            return id;
                        }
                    }

                    ///// 無い場合はフォルダ作成
                    if (folders.Count() > 0)
                    {
                        return CreateFolders(folders.First().Id, subdirectory.ToString());
                    }
                }
                else
                {
                    //// すでに作られていた場合
                    if (folders.Count() > 0)
                    {
                        return folders.First();
                    }
                }

                ///// 無い場合はフォルダ作成
                if (depth == 0)
                {
                    //// ディレクトリ作成
                    return CreateFolders("root", directory);
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// DoAction
        /// </summary>
        public void DoAction()
        {
            // Resets per-run cancellation state; a Cancel made before this call is discarded.
            _cancel = false;
            _tokenSource = new CancellationTokenSource();

            try
            {
                if (this._service == null)
                {
                    // Login is awaited by polling so that Cancel can end the wait; its token is
                    // the new token source, so cancelling also aborts the browser authorization.
                    var task = Task.Run(() => _Login());

                    while (!task.IsCompleted)
                    {
                        Thread.Sleep(100);
                        if (_cancel)
                        {
                            this.Cancel_Request();
                            throw new OperationCanceledException();
                        }
                    }
                }

                // Resolves or creates the configured folder once, up front; it is the default
                // target for every file.
                string parentId = this.CreateFolders(Folder);

                int offset = 0;

                foreach (var file in _fileInfo)
                {
                    string outputFile = file.FileName;

                    if (_cancel)
                    {
                        this.Cancel_Request();
                        throw new OperationCanceledException();
                    }

                    try
                    {
                        if (_service == null)
                        {
                            throw new UnauthorizedAccessException();
                        }

                        string useFolderId = parentId;
                        try
                        {
                            // フォルダを用いたファイル分別による送信先フォルダ設定
                            var group = (string) file.GetProperty("Group");
                            if (!String.IsNullOrEmpty(group))
                            {
                                if (String.IsNullOrEmpty(Folder))
                                {
                                    useFolderId = this.CreateFolders(group);
                                }
                                else
                                {
                                    useFolderId = this.CreateFolders(Path.Combine(Folder, group));
                                }
                            }
                        }
                        catch
                        {
                        }
                        Upload(outputFile, useFolderId);

                        // Reported before offset is incremented, so four files report 0, 25, 50
                        // and 75.
                        _progressChanged?.Invoke(this, new ProgressChangedEventArgs(100 * offset / this._fileInfo.Count, null));
                        offset++;
                    }
                    catch (Exception ex)
                    {                        
                        // Any per-file failure ends the whole run; the outer catch then wraps it
                        // again, keeping only its message.
                        throw new ActionException(Resources.Message_Error_UploadFail + Environment.NewLine + StringResolver.Resolve(1376181641) + ex.Message + StringResolver.Resolve(1376181632), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ActionException(ex.Message);
            }
            finally
            {
                this._fileInfo = new List<IFileInfo>();
            }
        }
        
        /// <summary>
        /// プログレスイベント
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                // Lock-free subscribe: the combined delegate is swapped in only if the field still
                // holds the value that was read, and the loop retries when another thread changed
                // it in between.
                ProgressChangedEventHandler _event;
                ProgressChangedEventHandler _event2 =  _progressChanged;
                do
                {
                    _event = _event2;
                    _event2 = System.Threading.Interlocked.CompareExchange(ref _progressChanged, (ProgressChangedEventHandler)Delegate.Combine(_event, value), _event);
                }
                while (_event2 != _event);
            }
            remove
            {
                // Same compare-and-swap retry as add, using Delegate.Remove.
                ProgressChangedEventHandler _event;
                ProgressChangedEventHandler _event2 = _progressChanged;
                do
                {
                    _event = _event2;
                    _event2 = System.Threading.Interlocked.CompareExchange(ref _progressChanged, (ProgressChangedEventHandler)Delegate.Remove(_event, value), _event);
                }
                while (_event2 != _event);
            }

        }

        /// <summary>
        /// 作成したActionを保存
        /// </summary>
        /// <param name="fileName">パス名</param>
        public void Save(string fileName)
        {
            // Serialization goes through WriteXml, so only Version, Name, Id and Folder are
            // written and no login state.
            XmlSerializer serializer = new XmlSerializer(typeof(GoogleDriveActionImpl));
            //引数に指定したファイル名でファイルを開く
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                serializer.Serialize(sw, this);
            }
        }


        /// <summary>
        /// サービスメソッド
        /// </summary>
        public void SetParameter(string name, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 拡張子からMIMEタイプを取得
        /// </summary>
        /// <param name="extension">拡張子</param>
        private string GetMimeType(string extension)
        {
            // Case-insensitive ordinal match on the extension including its dot, so ".JPG" maps to
            // image/jpeg; unknown extensions give an empty string.
            return
            String.Compare(extension, ".jpg", StringComparison.OrdinalIgnoreCase) == 0 ? "image/jpeg" :
            String.Compare(extension, ".jpeg", StringComparison.OrdinalIgnoreCase) == 0 ? "image/jpeg" :
            String.Compare(extension, ".jpe", StringComparison.OrdinalIgnoreCase) == 0 ? "image/jpeg" :
            String.Compare(extension, StringResolver.Resolve(1376182017), StringComparison.OrdinalIgnoreCase) == 0 ? StringResolver.Resolve(1376182074) :
            String.Compare(extension, StringResolver.Resolve(1376182058), StringComparison.OrdinalIgnoreCase) == 0 ? StringResolver.Resolve(1376182239) :
            String.Compare(extension, StringResolver.Resolve(1376182223), StringComparison.OrdinalIgnoreCase) == 0 ? StringResolver.Resolve(1376182211) :
            String.Compare(extension, StringResolver.Resolve(1376182258), StringComparison.OrdinalIgnoreCase) == 0 ? StringResolver.Resolve(1376182211) :
            String.Compare(extension, StringResolver.Resolve(1376182247), StringComparison.OrdinalIgnoreCase) == 0 ? StringResolver.Resolve(1376182168) :
            String.Compare(extension, StringResolver.Resolve(1376182150), StringComparison.OrdinalIgnoreCase) == 0 ? StringResolver.Resolve(1376182202) :
            String.Compare(extension, StringResolver.Resolve(1376180328), StringComparison.OrdinalIgnoreCase) == 0 ? StringResolver.Resolve(1376180252) :
            String.Compare(extension, StringResolver.Resolve(1376180436), StringComparison.OrdinalIgnoreCase) == 0 ? StringResolver.Resolve(1376180424) :
            String.Empty;
        }
        #endregion


        #region Connecter生成
        async private Task _Login()
        {
            // Uses the current run's token source, which DoAction has just replaced.
            await Login(_tokenSource.Token);
        }

        #endregion

        #region Get/Seter
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Each element name maps to a handler that reads its text; "Version" defaults to
            // "3.6.12" when the element is missing.
            Dictionary<string, XmlElementFoundEventHandler> parse = new Dictionary<string, XmlElementFoundEventHandler>();

            Version version = new Version("3.6.12");

            parse.Add("Version", delegate (XmlReader reader2, int index)
            {
                version = new Version(reader2.ReadString());
            });
            parse.Add("Name", delegate (XmlReader reader2, int index)
            {
                this.Name = reader2.ReadString();
            });
            parse.Add("Id", delegate (XmlReader reader2, int index)
            {
                // The Guid constructor accepts the braced "B" format that WriteXml emits.
                this.Id = new Guid(reader2.ReadString());
            });
            parse.Add("Folder", delegate (XmlReader reader2, int index)
            {
                this.Folder = reader2.ReadString();
            });

            SerializationUtility.ParseTree(reader, parse, "GoogleDocAction");
        }

        public void WriteXml(XmlWriter writer)
        {
            // A null writer writes nothing and raises no error.
            if (writer == null)
                return;

            // データをXMLファイルに書き込む
            writer.WriteElementString("Version", "3.6.12");
            writer.WriteElementString("Name", this.Name);
            // Format "B" writes the id in braces, for example
            // {00000000-0000-0000-0000-000000000000}.
            writer.WriteElementString("Id", this.Id.ToString("B"));
            writer.WriteElementString("Folder", Folder);
        }
        #endregion

        #region 認証情報保存

        /// <summary>
        /// 暗号化して認証情報を保存するデータストア
        /// </summary>
        private sealed class FileDataStore : IDataStore
        {
            private readonly string _folderPath;

            public FileDataStore(string folder, bool fullPath = false)
            {
                // With fullPath, the folder is used as given, which is how every caller here
                // constructs it; otherwise it sits under GetHomeDirectory. The folder is created
                // when it is missing.
                _folderPath = fullPath ? folder : Path.Combine(this.GetHomeDirectory(), folder);
                if (!Directory.Exists(_folderPath))
                {
                    Directory.CreateDirectory(_folderPath);
                }
            }

            /// <summary>
            /// A single completed task shared by the synchronous operations, since all file work
            /// happens before they return.
            /// </summary>
            private static readonly Task _completedTask = Task.FromResult(0);

            public Task ClearAsync()
            {
                if (Directory.Exists(_folderPath))
                {
                    // Deletes the folder with its contents and recreates it empty, so later stores
                    // still have a place to write.
                    Directory.Delete(_folderPath, true);
                    Directory.CreateDirectory(_folderPath);
                }
                return _completedTask;
            }

            public Task DeleteAsync<T>(string key)
            {
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException(StringResolver.Resolve(1376181444));
                }
                string filePath = Path.Combine(_folderPath, BuildKey(key, typeof(T)));
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
                return _completedTask;
            }

            private string GetHomeDirectory()
            {
                // Checks environment variables in turn; the second branch prefers a configured
                // directory over a default built from the base directory, and having neither
                // throws PlatformNotSupportedException.
                string directory = Environment.GetEnvironmentVariable(StringResolver.Resolve(1376181480));
                if (!string.IsNullOrEmpty(directory))
                {
                    return directory;
                }
                string baseDirectory = Environment.GetEnvironmentVariable(StringResolver.Resolve(1376181406));
                if (!string.IsNullOrEmpty(baseDirectory))
                {
                    string configDirectory = Environment.GetEnvironmentVariable(StringResolver.Resolve(1376181395));
                    if (string.IsNullOrEmpty(configDirectory))
                    {
                        configDirectory = Path.Combine(baseDirectory, StringResolver.Resolve(1376181439), StringResolver.Resolve(1376181426));
                    }
                    return Path.Combine(configDirectory, StringResolver.Resolve(1376181414));
                }
                throw new PlatformNotSupportedException(StringResolver.Resolve(1376181579));
            }

            public Task<T> GetAsync<T>(string key)
            {
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException(StringResolver.Resolve(1376181444));
                }
                TaskCompletionSource<T> completionSource = new TaskCompletionSource<T>();
                string filePath = Path.Combine(_folderPath, BuildKey(key, typeof(T)));
                // A missing file yields default(T), which is null for TokenResponse, and the
                // callers read that as no stored token.
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        string json = string.Empty;
                        try
                        {
                            // A decryption error is swallowed, leaving json empty; whatever the
                            // deserializer then throws is put on the returned task.
                            json = EncryptUtility.DecryptString(System.IO.File.ReadAllText(filePath), StringResolver.Resolve(1376181310));
                        }
                        catch
                        {
                        }
                        completionSource.SetResult(NewtonsoftJsonSerializer.Instance.Deserialize<T>(json));
                    }
                    catch (Exception ex)
                    {
                        completionSource.SetException(ex);
                    }
                }
                else
                {
                    completionSource.SetResult(default(T));
                }
                return completionSource.Task;
            }

            public static string BuildKey(string key, Type type)
            {
                // The file name is the type's full name, a resolved separator and the key, so one
                // key can store several value types side by side.
                return type.FullName + StringResolver.Resolve(1376181508) + key;
            }

            public Task StoreAsync<T>(string key, T value)
            {
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException(StringResolver.Resolve(1376181444));
                }
                // Overwrites any existing file for the same key and type.
                string json = NewtonsoftJsonSerializer.Instance.Serialize(value);
                System.IO.File.WriteAllText(Path.Combine(_folderPath, BuildKey(key, typeof(T))), EncryptUtility.EncryptString(json, StringResolver.Resolve(1376181310)));
                return _completedTask;
            }
        }

        #endregion
    }
}
