/*
 * Manages the receipt-feature license of the selected scanner through a native license library and
 * a separate registration executable. A lazily created singleton checks both components'
 * signatures, opens a native license handle, and releases it in Terminate, which the finalizer
 * runs. Gated state properties read a ReceiptLicense cached per selected scanner DS name and
 * serial, and that object's change events are renamed into this manager's PropertyChanged for
 * binding. Trial start and activation launch the executable elevated with quoted arguments, then
 * re-verify so the state it wrote is read back.
 */
using DocumentCaptureCore;
using ScanManager.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// Raises PropertyChanged with the names of its own computed properties, so bindings refresh
    /// when the selected license or the global trial-display setting changes.
    /// </summary>
    public class LicenseManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Instance, created on the first read of Instance.
        /// </summary>
        private static LicenseManager _instance = null;
        /// <summary>
        /// Cached license for the selected scanner; it is reached only through
        /// AppSelectedScannerReceiptLicense, whose setter moves the PropertyChanged subscription
        /// along with it.
        /// </summary>
        private ReceiptLicense _appSelectedScannerLicense;
        /// <summary>
        /// Geo class passed to GetUserGeoID to ask for the nation-level location ID.
        /// </summary>
        private const int GEOCLASS_NATION = 16;

        /// <summary>エラーコード</summary>
        private const int LICENSE_ERR_INVALIDPARAM = 2;
        /// <summary>
        /// Returned by the trial and activation calls when initialization failed and no native
        /// handle exists.
        /// </summary>
        private const int LICENSE_ERR_NOLICENSE = 8;
        /// <summary>
        /// Returned by StartLicenseProcess when activation is requested without a serial key.
        /// </summary>
        private const int LICENSE_ERR_ACTIVATE_FAILED = 0x01000001;
        /// <summary>
        /// Returned when the license object reports that a trial or activation is not allowed in
        /// its current state.
        /// </summary>
        private const int LICENSE_ERR_INVALIDLICSTATE = 0x08000001;
        /// <summary>
        /// Used for a missing runner executable, a Win32Exception while launching it, and a
        /// non-administrator caller of DoStartTrial or DoActivation, so callers cannot tell these
        /// apart by code.
        /// </summary>
        private const int LICENSE_ERR_FILE_NOT_FOUND = 0x40000000;

        /// <summary>
        /// Win32 call that returns the user's geographic ID for the given geo class;
        /// IsReceiptAvailableArea is its only caller here.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        static extern int GetUserGeoID(int geoId);

        /// <summary>
        /// [AppSetting.IsShowReceiptTrial] ライセンス関連操作（結果）を画面表示へ反映
        /// </summary>
        private static void AppGlobalSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The global setting decides IsShowReceiptManagerIconOnLauncher, which feeds
            // IsShowTrialInfoOnLauncher, so both are re-announced on the singleton.
            if (e.PropertyName == "IsShowReceiptTrial")
            {
                Instance.PropertyChanged?.Invoke(Instance, new System.ComponentModel.PropertyChangedEventArgs("IsShowReceiptManagerIconOnLauncher"));
                Instance.PropertyChanged?.Invoke(Instance, new System.ComponentModel.PropertyChangedEventArgs("IsShowTrialInfoOnLauncher"));
            }
        }

        /// <summary>
        /// SSRegistへのPATH
        /// </summary>
        private string RunnerPath => Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "SSRegist.exe");

        /// <summary>
        /// License.dllへのPATH
        /// </summary>
        private string DllPath => Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "License.dll");

        /// <summary>
        /// ライセンス状態変更イベント(システム用)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>初期化完了判定</summary>
        private bool IsInitialized
        {
            get;
            set;
        }

        /// <summary>
        /// Receipt 機能の利用可能地域かどうか（国・タイムゾーンで判定）
        /// </summary>
        private bool IsReceiptAvailableArea()
        {
            // Both the geo ID and the time zone must pass; the first failing check returns false.
            int geoId = GetUserGeoID(GEOCLASS_NATION);
            App.WriteLogToFile("IsReceiptAvailableArea  geoid={0}", geoId);
            // Only two nation IDs are accepted; the ID is logged first so a rejection can be
            // traced.
            if (geoId != 244 && geoId != 39)
            {
                App.WriteLogToFile("IsReceiptAvailableArea geoid check return false");
                return false;
            }

            TimeZoneInfo zone = TimeZoneInfo.Local;
            App.WriteLogToFile("IsReceiptAvailableArea  zone={0}", zone.BaseUtcOffset.ToString());
            // BaseUtcOffset must lie within -10:00 to -03:00 inclusive: -05:00 passes, while
            // -02:00 or +09:00 fails. BaseUtcOffset is the standard offset, so daylight saving
            // does not change the result.
            if (zone.BaseUtcOffset > new TimeSpan(-3, 0, 0) || zone.BaseUtcOffset < new TimeSpan(-10, 0, 0))
            {
                App.WriteLogToFile("IsReceiptAvailableArea timezone check return false");
                return false;
            }

            App.WriteLogToFile("IsReceiptAvailableArea  return true");
            return true;
        }

#region IReceiptLicense
        /// <summary>
        /// Receipt ライセンスの検証インターフェイス
        /// </summary>
        protected internal interface IReceiptLicense
        {
            /// <summary>
            /// The manager's Verify casts a ReceiptLicense to this interface and calls VerifyMethod
            /// with the native handle held here. A license type that does not implement it would
            /// throw InvalidCastException.
            /// </summary>
            Task Verify(IntPtr hdl, bool isOnline);

            /// <summary>
            /// Receipt ライセンスの有効性をチェックする
            /// </summary>
            /// <param name="hdl">ライセンスハンドル</param>
            /// <param name="isOnline">オンライン検証を行うかどうか</param>
            Task VerifyMethod(IntPtr hdl, bool isOnline);
        }
#endregion

        /// <summary>
        /// Singleton Pattern
        /// </summary>
        public static LicenseManager Instance
        {
            get
            {
                // Lazy creation; the static settings handler is attached only here, so an instance
                // assigned through the setter gets no extra subscription.
                if (_instance == null)
                {
                    _instance = new LicenseManager();
                    AppGlobalSettings.Instance.PropertyChanged += AppGlobalSettings_PropertyChanged;
                }

                return _instance;
            }
            set
            {
                // Replaces the singleton directly; the previous instance's native handle is
                // released when its finalizer runs Terminate.
                _instance = value;
            }
        }

        /// <summary>
        /// Selects which command line StartLicenseProcess builds for the registration executable.
        /// </summary>
        private enum LicenseProcessType
        {
            StartTrial,
            Activate
        }

        /// <summary>コンストラクタ</summary>
        public LicenseManager()
        {
            // Construction runs the signature checks and native setup; a failure leaves
            // IsInitialized false instead of throwing.
            Initialize();
        }

        /// <summary>デストラクタ</summary>
        ~LicenseManager()
        {
            // Releases the native license handle when the garbage collector finalizes the object.
            Terminate();
        }

        /// <summary>ライセンスマネージャー初期化処理</summary>
        private void Initialize()
        {
            // The guard makes repeated calls harmless once setup has succeeded.
            if (!IsInitialized)
            {
                try
                {
                    InitializeImpl();
                    IsInitialized = true;
                }
                catch (Exception)
                {
                    // Any failure, whether a signature mismatch or a native error, is swallowed.
                    // The trial, activation and dialog methods then return LICENSE_ERR_NOLICENSE
                    // or false.
                    IsInitialized = false;
                }
            }
        }

        /// <summary>ライセンスマネージャー初期化処理本体</summary>
        private void InitializeImpl(bool bVerify = true)
        {
            // Signature verification runs before any call into the native library.
            if (bVerify && !VerifyComponents())
            {
                throw new NotSupportedException();
            }

            // Zero value that the create call overwrites with the new handle through the ref
            // parameter.
            _licenseHandle = new IntPtr();

            // A nonzero result from either native call is a failure; the handle is reset to zero
            // so Terminate and later calls see no instance.
            if (0 != LicenseDll.EPCWLCreateInstance(ref _licenseHandle))
            {
                _licenseHandle = IntPtr.Zero;
                throw new Exception("Failer : EPCWLCreateInstance");
            }

            if (0 != LicenseDll.EPCWLInitialize(_licenseHandle))
            {
                // Initialization failed after creation, so the created instance is deleted before
                // throwing.
                LicenseDll.EPCWLDeleteInstance(_licenseHandle);
                _licenseHandle = IntPtr.Zero;
                throw new Exception("Failer : EPCWLInitialize");
            }
        }

        /// <summary>ライセンスマネージャー終了処理</summary>
        private void Terminate()
        {
            // Finalize precedes delete; exceptions from the native calls are ignored so the
            // finalizer cannot throw.
            if (IsInitialized)
            {
                if (_licenseHandle != IntPtr.Zero)
                {
                    try
                    {
                        LicenseDll.EPCWLFinalize(_licenseHandle);
                        LicenseDll.EPCWLDeleteInstance(_licenseHandle);
                    }
                    catch (Exception)
                    {
                    }

                    _licenseHandle = IntPtr.Zero;
                }
            }
            IsInitialized = false;
        }

        /// <summary>
        /// Mivolix Certification Chk
        /// </summary>
        /// <param name="filename">check filename</param>
        /// <param name="check">check string</param>
        private bool VerifyDigitalSignature(string filename, string check)
        {
            try
            {
                // Reads the certificate from the file's Authenticode signature; an unsigned or
                // missing file throws and is reported as false. The subject must contain the check
                // text, ignoring case, so extra subject fields around it still match.
                X509Certificate2 certificate2 = new X509Certificate2(X509Certificate.CreateFromSignedFile(filename));
                if (certificate2.Subject.ToLower().Contains(check.ToLower())) return true;
                else return false;
            }
            catch (Exception)
            {
                // エラーとなった場合は失敗
                return false;
            }
        }

        /// <summary>
        /// VerifyComponents Epsonの署名チェック
        /// </summary>
        private bool VerifyComponents()
        {
            // Non-short-circuit &= checks and logs both files even after the first fails; either
            // failure makes the result false.
            bool bRet = true;
            // Subject text that both signed components must contain.
            string check = "IXVOMEX MIVOLIX CORPORATION";

            bRet &= VerifyDigitalSignature(DllPath, check);
            App.WriteLogToFile("VerifyComponents  dll={0}", bRet);

            bRet &= VerifyDigitalSignature(RunnerPath, check);
            App.WriteLogToFile("VerifyComponents  exe={0}", bRet);

            return bRet;
        }

        /// <summary>現在利用しているライセンスの状態取得</summary>
        /// <param name="license">ライセンス情報</param>
        public async Task Verify(ReceiptLicense license, bool isOnline)
        {
            // A null license is a no-op. Otherwise the license refreshes its own state with this
            // manager's handle, and if it is the cached selection its change events reach
            // AppSelectedScannerLicense_PropertyChanged.
            if (license != null)
            {
                await ((IReceiptLicense)license).VerifyMethod(_licenseHandle, isOnline);
            }
        }

        /// <summary>
        /// ライセンス状態の更新
        /// </summary>
        public async Task UpdateActivateState()
        {
            // Offline verification first; its resulting state decides whether an online check
            // follows.
            await Verify(AppSelectedScannerReceiptLicense, false);
            {
                LicenseState? state = Instance.ReceiptLicenseStatus;
                // Only an activated or activation-limited license is rechecked online; other
                // states keep the offline result.
                if (LicenseState.Activated == state || LicenseState.ActivateLimited == state)
                {
                    Verify(AppSelectedScannerReceiptLicense, true);
                }
            }
        }

        /// <summary>ライセンスハンドル</summary>
        private IntPtr _licenseHandle = IntPtr.Zero;

        /// <summary>
        /// コンピュータにインストールされているスキャナライセンス一覧を取得
        /// </summary>
        public async Task<List<ReceiptLicense>> GetScannerLicenseList()
        {
            // Filled inside Task.Run and read only after the await, so nothing else reads the list
            // while it is being filled.
            List<ReceiptLicense> retval = new List<ReceiptLicense>();
            await Task.Run(() =>
            {
                System.Int32 count = 0;
                // Two-call pattern: a null array asks for the count, then an array of that size is
                // filled. A failed first call or a count of zero yields no installed licenses.
                if ((0 == LicenseDll.EPCWLGetLicenses(_licenseHandle, null, ref count)) && (0 < count))
                {
                    LicenseDll.SEPCWLicenseInfo[] licenses = new LicenseDll.SEPCWLicenseInfo[count];

                    LicenseDll.EPCWLGetLicenses(_licenseHandle, licenses, ref count);

                    // Each native entry is wrapped one-to-one in a ReceiptLicense.
                    foreach (LicenseDll.SEPCWLicenseInfo lic in licenses)
                    {
                        var pcwLic = new ReceiptLicense(lic);
                        retval.Add(pcwLic);
                    }
                }
            });

            // IsReceiptAvailableModel requires a selected license, so this appends the selected
            // scanner's own license object even when no license is installed for it.
            if (IsReceiptAvailableModel)
            {
                // Receiptライセンスなし（Trial状態）も許可する場合は一覧表へ候補として追加しておく
                var pcwLic = AppSelectedScannerReceiptLicense;
                retval.Add(pcwLic);
            }

            return retval;
        }

        /// <summary>
        /// 引数値に二重引用符が含まれるかどうか
        /// </summary>
        private static bool HasQuote(string value)
        {
            // Null or empty counts as having no quote.
            return !string.IsNullOrEmpty(value) && value.IndexOf('"') >= 0;
        }

        /// <summary>
        /// ライセンスプロセス起動
        /// </summary>
        /// <param name="license">lic</param>
        /// <param name="type">type</param>
        /// <returns>returns：0 正常終了、：0以外　異常終了</returns>
        private int StartLicenseProcess(ReceiptLicense license, LicenseProcessType type)
        {
            // Checks run in this order: runner present, DS name and serial present, serial key
            // present for activation, then no double quote in any argument.
            if (!File.Exists(RunnerPath)) return LICENSE_ERR_FILE_NOT_FOUND;

            if ((string.IsNullOrEmpty(license.ScannerDSName)) || (string.IsNullOrEmpty(license.ScannerSerial)))
            {
                return LICENSE_ERR_INVALIDPARAM;
            }

            // Activate対象のSerialKeyチェック
            if ((LicenseProcessType.Activate == type) && string.IsNullOrEmpty(license.SerialKey))
            {
                return LICENSE_ERR_ACTIVATE_FAILED;
            }

            // Each value is wrapped in double quotes on the command line, so an embedded quote
            // would split or merge arguments; such input is refused.
            if (HasQuote(license.ScannerDSName) || HasQuote(license.ScannerSerial) || HasQuote(license.SerialKey))
            {
                return LICENSE_ERR_INVALIDPARAM;
            }

            string parameters = string.Empty;
            switch (type)
            {
                case LicenseProcessType.StartTrial:
                    // For DS name A and serial 123 this builds /TRIAL: /DS: "A" /SS: "123".
                    parameters = string.Format("/TRIAL: /DS: \"{0}\" /SS: \"{1}\"", license.ScannerDSName, license.ScannerSerial);
                    break;
                case LicenseProcessType.Activate:
                    parameters = string.Format("/ACTIVATE: /DS: \"{0}\" /SS: \"{1}\" /SK: \"{2}\"", license.ScannerDSName, license.ScannerSerial, license.SerialKey);
                    break;
                default:
                    return LICENSE_ERR_INVALIDPARAM;
            }

            var startInfo = new ProcessStartInfo(RunnerPath, parameters);
            startInfo.CreateNoWindow = true;

            // リンクから起動された場合を考慮して必ず管理者権限として起動させる
            startInfo.Verb = "RunAs"; // 管理権限で起動

            // The executable's exit code is returned as is, so 0 means success and any other value
            // is its own error code.
            int result = 0;
            try
            {
                // Blocks the calling thread until the executable exits; StartTrial and Activate
                // call this before their first await, so the caller's thread waits that long.
                using (var p = Process.Start(startInfo))
                {
                    // SsRegist.exe の終わりを待つ
                    p.WaitForExit();

                    // 終了コード
                    result = p.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // WindowsErrorCode.ERROR_CANCELLED
                // または　WindowsErrorCode.ERROR_FILE_NOT_FOUND
                // ＝＞すべてファイル見つからないエラーとみなす
                result = LICENSE_ERR_FILE_NOT_FOUND;
            }

            return result;
        }

        /// <summary>
        /// 試用版トライアル状態認証
        /// </summary>
        /// <param name="license">lic</param>
        /// <returns>returns：0 正常認証、：0以外　なんらかの認証エラー</returns>
        public async Task<int> StartTrial(ReceiptLicense license)
        {
            // Each precondition returns its own code without launching anything.
            if (!IsInitialized)
            {
                return LICENSE_ERR_NOLICENSE;
            }
            if (!license.CanTrialStart)
            {
                return LICENSE_ERR_INVALIDLICSTATE;
            }

            // The executable writes the new state; UpdateActivateState then reads it back.
            int result = StartLicenseProcess(license, LicenseProcessType.StartTrial);

            if (0 == result)
            {
                // Only on success: analytics first, then an offline and, for activated states,
                // online re-verification.
                SendTrialInformation();

                // SSRegistが書き込んだライセンス状態を情報へ反映
                await UpdateActivateState();
            }
            return result;
        }

        /// <summary>
        /// 正規版ライセンス活性認証
        /// </summary>
        /// <param name="license">lic</param>
        /// <returns>returns：0 正常認証、：0以外　なんらかの認証エラー</returns>
        public async Task<int> Activate(ReceiptLicense license)
        {
            if (!IsInitialized)
            {
                return LICENSE_ERR_NOLICENSE;
            }
            // CanActivate is read from the license passed in, not from the cached selection.
            if (!license.CanActivate)
            {
                return LICENSE_ERR_INVALIDLICSTATE;
            }
            int result = StartLicenseProcess(license, LicenseProcessType.Activate);
            if (0 == result)
            {
                // Analytics runs before Verify refreshes the license, so IsReceiptInTrial and
                // TrialReceiptRemainDays still describe the trial being ended; the reported trial
                // days depend on this order.
                SendActivateInformation();
                // Makes the activated license the cached selection so its events are forwarded;
                // the getter keeps it only while its DS name and serial match the global
                // selection.
                AppSelectedScannerReceiptLicense = license;
                // SSRegistが書き込んだライセンス状態を情報へ反映
                await Verify(license, true);
            }
            return result;
        }

        /// <summary>
        /// ライセンス認証ダイアログ表示
        /// </summary>
        /// <param name="owner">owner</param>
        public bool ShowActivationDialog(Window owner)
        {
            if (IsInitialized)
            {
                LicenseCertification dialog = new LicenseCertification();
                dialog.Owner = owner;

                // ShowDialog returns bool?; null and false both count as not certified.
                if (true == dialog.ShowDialog())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 試用版認証処理
        /// </summary>
        /// <param name="scanner">scanner</param>
        public int DoStartTrial(LicenseDll.SEPCWScanner scanner)
        {
            if (!IsInitialized)
            {
                return LICENSE_ERR_NOLICENSE;
            }

            // Non-administrators get LICENSE_ERR_FILE_NOT_FOUND, the same code StartLicenseProcess
            // uses when the elevated launch fails.
            if (!IsAdministrator())
            {
                return LICENSE_ERR_FILE_NOT_FOUND;
            }

            return LicenseDll.EPCWLStartTrial(_licenseHandle, ref scanner);
        }

        /// <summary>
        /// 正規版認証処理
        /// </summary>
        /// <param name="scanner">scanner</param>
        /// <param name="serialKey">serialKey</param>
        public int DoActivation(LicenseDll.SEPCWScanner scanner, string serialKey)
        {
            if (!IsInitialized)
            {
                return LICENSE_ERR_NOLICENSE;
            }

            if (!IsAdministrator())
            {
                return LICENSE_ERR_FILE_NOT_FOUND;
            }

            // serialKey must not be null, since its Length is read; the length passed is its count
            // of UTF-16 characters.
            int result = LicenseDll.EPCWLActivateOnline(_licenseHandle, ref scanner, serialKey, serialKey.Length);
            return result;
        }

        /// <summary>
        /// ライセンス無効エラーメッセージダイアログ表示
        /// true：　同意（再アクティベート試行する）　/ false : 不同意
        /// </summary>
        /// <param name="bCanOpenAsReadOnly">ライセンスが無効の状態で読み取り専用オプションだけで起動できるか</param>
        public bool ShowInvalidatedErrorMessage(Window owner, bool bCanOpenAsReadOnly)
        {
            // Builds the invalidated-license message, appending the read-only hint only when that
            // option is offered.
            var dialog = new LicenseErrorMessage();
            dialog.CanUseReadOnly = bCanOpenAsReadOnly;
            dialog.Message = Resources.ERROR_LICENSE_DISABLED;
            if (bCanOpenAsReadOnly)
            {
                dialog.Message += Environment.NewLine + Resources.ERROR_OPTION_READ_ONLY;
            }
            dialog.Owner = owner;

            var dialogResult = dialog.ShowDialog();
            // Closing the dialog without a result counts as declining.
            if (!dialogResult.HasValue) { return false; }
            return System.Convert.ToBoolean(dialogResult);
        }

        /// <summary>
        /// アクティベートネットワークエラーメッセージ表示
        /// true：　同意（再アクティベート試行する）　/ false : 不同意
        /// </summary>
        /// <param name="bCanOpenAsReadOnly">ライセンスが無効の状態で読み取り専用オプションだけで起動できるか</param>
        public bool ShowActivateLimitedErrorMessage(Window owner, bool bCanOpenAsReadOnly)
        {
            var dialog = new LicenseErrorMessage();
            dialog.CanUseReadOnly = bCanOpenAsReadOnly;
            dialog.Message = Resources.ERROR_LICENSE_OFFLINE;
            if (bCanOpenAsReadOnly)
            {
                dialog.Message += Environment.NewLine + Resources.ERROR_OPTION_READ_ONLY;
            }
            dialog.Owner = owner;

            var dialogResult = dialog.ShowDialog();
            if (!dialogResult.HasValue) { return false; }
            return System.Convert.ToBoolean(dialogResult);
        }

        /// <summary>
        /// Short date and short time in the current culture, joined by a space.
        /// </summary>
        private string GetTimeString(DateTime dt)
        {
            return String.Format("{0} {1}", dt.ToShortDateString(), dt.ToShortTimeString());
        }

        /// <summary>
        /// アクティベートメンテナンス情報取得
        /// </summary>
        public bool ShowActivateMaintenanceMessage(Window owner)
        {
            var info = new LicenseDll.SEPCWMaintenanceInfo();
            // A zero return means maintenance info was obtained; any other return yields false so
            // the caller shows a different message.
            if (0 == LicenseDll.EPCWLGetMaintenanceInfo(_licenseHandle, ref info))
            {
                // Caption is the owner window's title, or the application name when no owner is
                // given.
                string caption = (null != owner) ? owner.Title : Resources.String_AppName;
                string message = Resources.MESSAGE_LICENSE_SERVER_MAINTENANCE;

                message += Environment.NewLine + Resources.SERVER_MAINTENANCE_REASON + Environment.NewLine;

                string time1 = string.Empty;
                string time2 = string.Empty;

                DateTime From;
                // Bounds are parsed with current-culture rules; an unparsable or empty bound is
                // left out.
                if (System.DateTime.TryParse(info.from, out From))
                {
                    time1 = GetTimeString(From);
                }

                DateTime To;
                if (System.DateTime.TryParse(info.to, out To))
                {
                    time2 = GetTimeString(To);
                }

                string from_to = string.Empty;

                // With both bounds the label is followed by "from / to"; with one, only that bound
                // follows; with none, no schedule text is added.
                if (!string.IsNullOrEmpty(time1) || !string.IsNullOrEmpty(time2))
                {
                    from_to = Resources.SERVER_MAINTENANCE_SCHEDULE;
                    if (!string.IsNullOrEmpty(time1))
                    {
                        from_to += time1;
                        if (!string.IsNullOrEmpty(time2))
                        {
                            from_to += " / " + time2;
                        }
                    }
                    else
                    {
                        from_to += time2;
                    }
                }

                if (!string.IsNullOrEmpty(from_to))
                {
                    message += from_to;
                }

                MessageBox.Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }

            return false;
        }

        /// <summary>
        /// アクティベートエラーメッセージを表示
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="errCode">errCode</param>
        public void ShowActivateErrorMessage(Window owner, int errCode)
        {
            // For this code the maintenance dialog takes precedence; the server-busy message below
            // appears only when no maintenance info is available.
            if ((0x04100001 == errCode) && ShowActivateMaintenanceMessage(owner))
            {
                return;
            }

            string message;
            switch (errCode)
            {
                case 0x04100001:
                    message = Resources.MESSAGE_LICENSE_SERVER_BUSY;
                    break;
                case 0x04080104:
                    message = Resources.MESSAGE_LICENSE_ACTIVATED_OTHER;
                    break;
                case 0x04100002:
                    // The resource stores line breaks as the two characters backslash and n, which
                    // become real newlines here.
                    message = Resources.MESSAGE_LICENSE_CONNECTION_ERR.Replace("\\n", Environment.NewLine);
                    break;
                // Any unlisted code, including this class's own local codes, gets the generic
                // activation-failed message.
                default:
                    message = Resources.MESSAGE_LICENSE_ACTIVATE_FAILED;
                    break;
            }

            string caption = (null != owner) ? owner.Title : Resources.String_AppName;

            MessageBox.Show(owner, message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private bool IsAdministrator()
        {
            // Checks the current process token for the built-in Administrators role; under UAC an
            // unelevated process reports false.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private void SendTrialInformation()
        {
            // Falls back to an unknown-scanner label when no scanner is selected; the label is
            // also stored in App.GA_LabelScanner.
            App.GA_LabelScanner = AppGlobalSettings.Instance.LastSelectedScannerDSName ??
                                  GALabel.SCANNER_UNKNOWN;

            try
            {
                var info = new AnalyticsLicenseInfo();
                info.Model = App.GA_LabelScanner;
                info.ActionType = GALabel.LICENSE_TRIAL;

                GoogleAnalytics4Manager.GetInstance().SendLicense(info, true);
            }
            catch
            {
                // GAによる送信で失敗しても使用感に影響を与えるものではないので握りつぶす
            }
        }
        private void SendActivateInformation()
        {
            App.GA_LabelScanner = AppGlobalSettings.Instance.LastSelectedScannerDSName ??
                                  GALabel.SCANNER_UNKNOWN;

            try
            {
                // 試用日数の計算
                var info = new AnalyticsLicenseInfo();
                info.Model = App.GA_LabelScanner;
                info.ActionType = GALabel.LICENSE_ACTIVATE;

                // Trial length in days used to derive how many days were used.
                int trialDas = 30;

                // These read the cached license before it is re-verified after activation.
                if (IsReceiptInTrial)
                {
                    // Trialで認証完了した場合
                    if (TrialReceiptRemainDays.HasValue)
                    {
                        // The current day counts as used: with 10 days remaining, 30 - (10 - 1) =
                        // 21 is reported; with 30 remaining, 1. An expired trial reports the full
                        // 30.
                        info.TrialDates = trialDas - ((int)TrialReceiptRemainDays.Value - 1);
                    }
                }
                else if (IsReceiptTrialLimited)
                {
                    // 試用期限切れから認証完了した場合
                    info.TrialDates = trialDas;
                }

                GoogleAnalytics4Manager.GetInstance().SendLicense(info, true);
            }
            catch
            {
                // GAによる送信で失敗しても使用感に影響を与えるものではないので握りつぶす
            }
        }


#region Car2.2 (Receipt License)

        /// <summary>
        /// Receipt 機能が利用可能かどうか
        /// </summary>
        public bool IsReceiptFunctionAvailable
        {
            get
            {
                // No selected scanner means no license, so the feature is off and every gated
                // property reports false, null or empty.
                if (Instance.AppSelectedScannerReceiptLicense == null)
                {
                    App.WriteLogToFile("IsReceiptFunctionAvailable  AppSelectedScannerReceiptLicense is null");
                    return false;
                }

                // The trace output calls IsReceiptAvailableArea again, so one read can run the geo
                // and time-zone checks twice.
                Trace.WriteLine(Instance.AppSelectedScannerReceiptLicense.ScannerDSName);
                Trace.WriteLine(Instance.AppSelectedScannerReceiptLicense.LicenseState.ToString());
                Trace.WriteLine(IsReceiptAvailableArea());

                // A license state other than the enum default enables the feature wherever the
                // user is; with the default state only the area check decides.
                if (Instance.AppSelectedScannerReceiptLicense.LicenseState != default(LicenseState) || IsReceiptAvailableArea())
                {
                    App.WriteLogToFile("IsReceiptFunctionAvailable  return true ");
                    return true;
                }

                App.WriteLogToFile("IsReceiptFunctionAvailable  return false");
                return false;
            }
        }

        /// <summary>
        /// ライセンス管理タブを表示するかどうか
        /// </summary>
        public bool IsShowLicenseManagementTab => IsReceiptAvailableModel && App.IsAustraliaRegion ? false : IsReceiptFunctionAvailable;

        /// <summary>「現在選択中のスキャナは Receipt ライセンスの機能を必要としている」状態か</summary>
        public bool IsReceiptAvailable => IsReceiptFunctionAvailable && (AppSelectedScannerReceiptLicense?.IsAvailable ?? false);
        public bool IsReceiptActivated => IsReceiptFunctionAvailable && (AppSelectedScannerReceiptLicense?.IsActivated ?? false);

        /// <summary>
        /// True only for a license whose state is AvailableModel; GetScannerLicenseList and
        /// ApplicationName treat such a scanner like an activated one.
        /// </summary>
        public bool IsReceiptAvailableModel => IsReceiptFunctionAvailable && (AppSelectedScannerReceiptLicense?.LicenseState == LicenseState.AvailableModel);


        /// <summary>試用版情報を表示するかどうか</summary>
        public bool IsReceiptShowTrialInfo => IsReceiptFunctionAvailable && (AppSelectedScannerReceiptLicense?.IsShowTrialInfo ?? false);

        /// <summary>
        /// 試用関連の設定表示
        /// </summary>
        public bool IsShowOtherSettingForTrial
        {
            get
            {
                // True only when the feature is usable, the scanner is neither AvailableModel nor
                // activated, and the state is not Invalidated.
                if (!IsReceiptFunctionAvailable) { return false; }
                if (!IsReceiptAvailableModel && !IsReceiptActivated)
                {
                    LicenseState? state = ReceiptLicenseStatus;
                    if (LicenseState.Invalidated != state) { return true; }
                }
                return false;
            }
        }

        /// <summary>
        /// ReceiptマネージャーのIconを表示
        /// </summary>
        public bool IsShowReceiptManagerIconOnLauncher
        {
            get
            {
                if (!IsReceiptFunctionAvailable) { return false; }
                if (!IsReceiptAvailableModel && !IsReceiptActivated)
                {
                    LicenseState? state = ReceiptLicenseStatus;
                    // Activated, AvailableModel and Invalidated states show the icon; other states
                    // follow the global IsShowReceiptTrial setting, which is why that setting's
                    // handler re-raises this property.
                    if (LicenseState.Invalidated != state) { return AppGlobalSettings.Instance.IsShowReceiptTrial; }
                }
                return true;
            }
        }

        /// <summary>
        /// ライセンスマネージャー表示時に試用図案を表示
        /// </summary>
        public bool IsShowTrialInfoOnReceiptManager
        {
            get
            {
                if (IsReceiptFunctionAvailable)
                {
                    if (!IsReceiptAvailableModel && !IsReceiptActivated)
                    {
                        LicenseState? state = ReceiptLicenseStatus;
                        // Unissued is excluded here, unlike in the two properties above, so that
                        // state shows the other trial settings but no trial info in the manager.
                        if ((LicenseState.Invalidated != state) && (LicenseState.Unissued != state))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// ライセンス試用版情報を表示
        /// </summary>
        public bool IsShowTrialInfoOnLauncher => IsShowReceiptManagerIconOnLauncher && IsReceiptShowTrialInfo;

        #region SSRegist.exe 実効に依存するライセンス状態源　Mivolix License Manager の Active/Trial の個別決定用プロパティ

        /// <summary>ライセンス購入可否</summary>
        public bool CanReceiptPurcase => IsReceiptFunctionAvailable && (AppSelectedScannerReceiptLicense?.CanPurchase ?? false);

        /// <summary>ライセンスアクティベート可否</summary>
        public bool CanReceiptActivate => IsReceiptFunctionAvailable && (AppSelectedScannerReceiptLicense?.CanActivate ?? false);

        /// <summary>試用版ライセンス(Trial)の開始可否</summary>
        public bool CanReceiptTrialStart => IsReceiptFunctionAvailable && (AppSelectedScannerReceiptLicense?.CanTrialStart ?? false);

        /// <summary>試用版ライセンスに切り替わっているかどうか</summary>
        public bool IsReceiptInTrial => IsReceiptFunctionAvailable && (AppSelectedScannerReceiptLicense?.IsInTrial ?? false);

        /// <summary>試用版ライセンスが失効しているかどうか</summary>
        public bool IsReceiptTrialLimited => IsReceiptFunctionAvailable && (AppSelectedScannerReceiptLicense?.IsTrialLimited ?? false);

        /// <summary>Receiptの試用版の残日数、機能が有効化されていない場合はnull</summary>
        public int? TrialReceiptRemainDays => IsReceiptFunctionAvailable ? AppSelectedScannerReceiptLicense?.TrialRemainDays : null;

        /// <summary>Receiptのシリアルナンバー文字列。機能が有効化されていない場合は string.empty</summary>
        public string ReceiptLicenseSerialKey => IsReceiptFunctionAvailable ? AppSelectedScannerReceiptLicense?.SerialKey ?? string.Empty : string.Empty;

        /// <summary>Receiptのライセンスステータス</summary>
        public LicenseState? ReceiptLicenseStatus => IsReceiptFunctionAvailable ? AppSelectedScannerReceiptLicense?.LicenseState : null;
        #endregion

        /// <summary>アプリケーションのウィンドウタイトルに表示する名称を取得</summary>
        public string ApplicationName
        {
            get
            {
                // AvailableModel scanners get the extended title just as activated ones do.
                if (IsReceiptActivated || IsReceiptAvailableModel)
                {
                    // アプリケーション名表示
                    return Resources.LAUNCH_START_MENU + @" Accounting Edition";
                }
                return Resources.LAUNCH_START_MENU;
            }
        }
        /// <summary>アプリケーションのウィンドウ説明に表示する概要を取得</summary>
        public string ApplicationDescription
        {
            get
            {
                // Depends only on feature availability, not on activation.
                if (IsReceiptFunctionAvailable)
                {
                    return Resources.LAUNCH_DESC;
                }

                return Resources.LAUNCH_DESC_WO_RECEIPT;
            }
        }

        /// <summary>試用版情報を取得</summary>
        public string ReceiptTrialStatusString => AppSelectedScannerReceiptLicense?.TrialStatusString;

        /// <summary>試用版情報（アクションプロファイル設定用）を取得</summary>
        public string ReceiptTrialStatusStringforActionWindow => AppSelectedScannerReceiptLicense?.TrialStatusStringActionWindow;

        /// <summary>ライセンス説明文字列情報を取得</summary>
        public string ReceiptDescriptionString => AppSelectedScannerReceiptLicense?.ReceiptDescString;

        /// <summary>
        /// 試用版ライセンスが有効化（期限内）または期限切れの状況にあるかどうか
        /// </summary>
        public bool IsInReceiptTrialorLimited
        {
            get
            {
                // Unlike its neighbours, this does not require IsReceiptFunctionAvailable.
                if (null == AppSelectedScannerReceiptLicense) return false;
                return AppSelectedScannerReceiptLicense.IsInTrialorTrialLimited;
            }
        }


        /// <summary>
        /// Application Global Setting で選択しているスキャナの Receipt ライセンス情報
        /// </summary>
        public ReceiptLicense AppSelectedScannerReceiptLicense
        {
            get
            {
                // 現在選択中のスキャナー
                string dsName = AppGlobalSettings.Instance.LastSelectedScannerDSName;
                // Reading this getter can change state: a selection change replaces the cached
                // license and raises PropertyChanged from inside the getter.
                string serialName = AppGlobalSettings.Instance.LastSelectedScannerSerialNumber;
                if (null != _appSelectedScannerLicense)
                {
                    // すでに同じスキャナのライセンスを保持している場合はそれを返す
                    if ((_appSelectedScannerLicense.ScannerDSName == dsName) && (_appSelectedScannerLicense.ScannerSerial == serialName))
                    {
                        return _appSelectedScannerLicense;
                    }
                    else
                    {
                        // Clearing first detaches the old object's handler and announces the
                        // license-dependent properties before any replacement exists.
                        AppSelectedScannerReceiptLicense = null;
                    }
                }

                // A license object is created only when both identifiers are known; otherwise the
                // cache stays null.
                if ((!String.IsNullOrEmpty(dsName)) && (!String.IsNullOrEmpty(serialName)))
                {
                    AppSelectedScannerReceiptLicense = new ReceiptLicense(dsName, serialName);
                    return _appSelectedScannerLicense;
                }

                // スキャナが選択されていないのでライセンス情報はない
                return null;
            }
            private set
            {
                // Reference comparison, so assigning the same object again raises nothing.
                if (_appSelectedScannerLicense != value) // どちらかは絶対に null ではないので
                {
                    // The handler moves with the cached object so only the current selection's
                    // events are forwarded.
                    if (_appSelectedScannerLicense != null) { _appSelectedScannerLicense.PropertyChanged -= AppSelectedScannerLicense_PropertyChanged; }
                    _appSelectedScannerLicense = value;

                    if (_appSelectedScannerLicense != null) { _appSelectedScannerLicense.PropertyChanged += AppSelectedScannerLicense_PropertyChanged; }
                    else
                    {
                        // ライセンス情報がなくなった場合は関連プロパティの変更を通知
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReceiptLicenseStatus"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ApplicationName"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ApplicationDescription"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsReceiptFunctionAvailable"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReceiptTrialStatusString"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowReceiptManagerIconOnLauncher"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowTrialInfoOnLauncher"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowTrialInfoOnReceiptManager"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowOtherSettingForTrial"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReceiptDescriptionString"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsInReceiptTrialorLimited"));
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AppSelectedScannerReceiptLicense"));
                    // Raised with the license object as sender, null after clearing, unlike the
                    // other events, which use this manager.
                    PropertyChanged?.Invoke(_appSelectedScannerLicense, new PropertyChangedEventArgs("LicenseState")); //LicenseStateプロパティ変更を通知しておく
                }
            }
        }


        /// <summary>
        /// ライセンス情報本体の変更イベントを受けたハンドル
        /// </summary>
        private void AppSelectedScannerLicense_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is ReceiptLicense license )
            {
                // Events from a license for another scanner are dropped; only the DS name is
                // compared, not the serial.
                if (license.ScannerDSName != AppGlobalSettings.Instance.LastSelectedScannerDSName) return;  // 選択中のスキャナ以外のライセンスは無視する

                // Maps each license property name to the manager property that wraps it; unlisted
                // names are ignored.
                switch (e.PropertyName)
                {
                    // 外部への通知だけ
                    case "IsAvailable":
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsReceiptAvailable"));
                        break;
                    case "IsActivated":
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsReceiptActivated"));
                        break;
                    case "CanPurchase":
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanReceiptPurcase"));
                        break;
                    case "CanActivate":
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanReceiptActivate"));
                        break;
                    case "IsShowTrialInfo":
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsReceiptShowTrialInfo"));
                        break;
                    case "CanTrialStart":
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanReceiptTrialStart"));
                        break;
                    case "IsInTrial":
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsReceiptInTrial"));
                        break;
                    case "TrialRemainDays":
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TrialReceiptRemainDays"));
                        break;
                    case "SerialKey":
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReceiptLicenseSerialKey"));
                        break;
                    // LicenseState feeds IsReceiptFunctionAvailable and thus every gated property,
                    // so the same set announced when the license is cleared is raised here.
                    case "LicenseState":
                        // ライセンス状態に依存するプロパティの変更を通知
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReceiptLicenseStatus"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ApplicationName"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ApplicationDescription"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsReceiptFunctionAvailable"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReceiptTrialStatusString"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowReceiptManagerIconOnLauncher"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowTrialInfoOnLauncher"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowTrialInfoOnReceiptManager"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsShowOtherSettingForTrial"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ReceiptDescriptionString"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsInReceiptTrialorLimited"));
                        break;
                    default:
                        break;
                }
            }
        }


#endregion // CarReceiptLicense
    }
}
