/*
 * Manages the scanners reported by an external runner executable and starts that runner for
 * per-device tasks. The first constructor call runs the runner with "/d", parses its INI output
 * into a static dictionary keyed by display name, and loads an optional DeviceList.csv into a
 * static list. Both are shared by every instance, so later instances reuse them. Support flags for
 * each device come from the device-dependent INI and an optional plug-in INI. Most other methods
 * start the runner with task arguments, wait for it to exit, and read and delete its output file
 * when the exit code is 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Linq;
using System.Diagnostics.Eventing.Reader;



namespace ScanManager
{
    public class DeviceManager
    {

        /// <summary>
        /// Static cache of enumerated devices keyed by display name; a later device reporting the
        /// same display name replaces the earlier entry.
        /// </summary>
        private static Dictionary<string, DeviceInfo> deviceList = new Dictionary<string, DeviceInfo>();

        /// <summary>
        /// Shared across instances, so enumeration and CSV loading happen at most once per process;
        /// it is set to true even when the runner is missing and enumeration returns false.
        /// </summary>
        private static bool isInitialized = false;

        /// <summary>
        /// Rows of DeviceList.csv in file order; GetNicknameFromDeviceID searches them from the
        /// front.
        /// </summary>
        private static List<DEVICELIST> lists = new List<DEVICELIST>();
        

        /// <summary>
        /// Runner exit code that ShowDeviceUI and DeleteES2PeviewImage report as an offline device.
        /// </summary>
        private const int P_ERR_DEVICE_NOT_ONLINE = -5;

        private const string interpreterSlowModel = "MIVOLIX DS-30";

        /// <summary>
        /// Fills the static device cache and the CSV list once per process; within this class it is
        /// called from the constructor.
        /// </summary>
        private void Initialize()
        {
            if (!isInitialized)
            {
                System.Diagnostics.Trace.WriteLine("EnumerateScannerWithRunner Start");
                EnumerateScannerWithRunner();
                System.Diagnostics.Trace.WriteLine("EnumerateScannerWithRunner End");

                string basePath =
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                // The CSV is optional and is looked up in the directory of the executing assembly.
                string csvPath = basePath + System.IO.Path.DirectorySeparatorChar + "DeviceList.csv";

                // 機種毎のサポートソフト差異を調べる
                if (System.IO.File.Exists(csvPath))
                {
                    System.IO.StreamReader sr = new System.IO.StreamReader(csvPath);
                    while (sr.EndOfStream == false)
                    {
                        // Lines are split on every comma with no quoting. Only rows with exactly
                        // five fields are kept, mapped in the order year, nickname, region, device
                        // ID, driver name.
                        string[] row = sr.ReadLine().Split(',');  // 年,品名,製品,S/W
                        if (row.Length == 5)
                        {
                            int Year = 0;
                            // A year that fails to parse is stored as 0, and the row is still
                            // kept.
                            int.TryParse(row[0], out Year);
                            lists.Add(new DEVICELIST(Year, row[1], row[2], row[3], row[4]));
                        }
                    }
                }
            }
            isInitialized = true;
        }

        /// <summary>
        /// Calls are removed in non-DEBUG builds; in DEBUG it throws unless pointers are 4 bytes,
        /// that is, unless the process runs as 32-bit.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugConfirmPointerSize()
        {
            if (IntPtr.Size != 4)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Builds the path the runner writes through "/out:". Path.GetTempFileName creates an empty
        /// file and returns its rooted path, and Path.Combine discards earlier segments when a
        /// later one is rooted, so the result is that temp-file path. The folder is created if
        /// missing, and the file is deleted so the runner creates it anew.
        /// </summary>
        internal string GetRunnerTempFilePath()
        {
            string tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Mivolix", "Runnner", System.IO.Path.GetTempFileName());
            string tempFileDir = System.IO.Path.GetDirectoryName(tempFilePath);
            if (!System.IO.Directory.Exists(tempFileDir))
            {
                System.IO.Directory.CreateDirectory(tempFileDir);
            }
            // FileIOPermission als.FullPathの引数で指定する必要があるので改めてDelete
            if (System.IO.File.Exists(tempFilePath))
            {
                System.IO.File.Delete(tempFilePath);
            }
            return tempFilePath;
        }


        /**
         * @brief   機種情報(機種別依存情報)ファイルから、機種依存ソフトリストを読みこみ検索し、結果を出力する
         */
        private void CheckSupportSoftware(string modelID,string strDispName, out supportSoftInfo soft)
        {
            // Each flag is true only when its key equals 1 in section "<prefix>.Model<modelID>"; a
            // missing key reads as the default 0. Example: modelID "013A" reads section
            // "DCEX.Model013A".
            soft = new supportSoftInfo();
            IniDocument ini = new IniDocument();
            ini.Load(SpecialPath.GetDeviceDependentInfoFile());
            //DCP
            soft.DCP = 
              (ini.GetValueAsInt("DCEX.Model" + modelID, "DCUSupport", 0) == 1) ? true : false;

            //ScanSmart
            soft.ScanSmart =
              (ini.GetValueAsInt("SMEX.Model" + modelID, "ESMSupport", 0) == 1) ? true : false;
            
            //FastFoto 
            soft.FastFoto =
              (ini.GetValueAsInt("FFEX.Model" + modelID, "FFSupport", 0) == 1) ? true : false;

            // A case-insensitive match on the display name forces ScanSmart off for these three
            // models. The plug-in merge below runs afterward and ORs values in, so a plug-in file
            // with ESMSupport=1 sets it back on.
            if(0 == string.Compare(strDispName, "MIVOLIX DS-570W",true)
                || 0 == string.Compare(strDispName, "MIVOLIX DS-360W", true)
                || 0 == string.Compare(strDispName, "MIVOLIX DS-310", true))
            {
                soft.ScanSmart = false; //ScanSmart非対応
            }

            // プラグインの Model<Model_ID>.ini の情報(追記)

            string plugInModelInfoFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Mivolix Software\\Common\\Push Scan Plugin\\", "Model" + modelID + ".ini");

            // 機種毎のサポートソフト差異を調べる
            if (File.Exists(plugInModelInfoFile))
            {
                // The plug-in file under Program Files (x86) can only add support: each flag is
                // ORed, so a 0 there never clears a flag already set from the device-dependent
                // file.
                IniDocument plugInModelInfo = new IniDocument();
                plugInModelInfo.Load(plugInModelInfoFile);
                soft.DCP = soft.DCP ||
                    ((plugInModelInfo.GetValueAsInt("DCEX.Model" + modelID, "DCUSupport", 0) == 1) ? true : false);
                soft.ScanSmart = soft.ScanSmart ||
                    ((plugInModelInfo.GetValueAsInt("SMEX.Model" + modelID, "ESMSupport", 0) == 1) ? true : false);
                soft.FastFoto = soft.FastFoto ||
                    ((plugInModelInfo.GetValueAsInt("FFEX.Model" + modelID, "FFSupport", 0) == 1) ? true : false);
            }
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private bool EnumerateScannerWithRunner()
        {
            var startTime = Environment.TickCount;

            int exitCode;
            string executablePath = DeviceManager.GetES2ProjectRunnerPath();
            // Without the runner, no devices are enumerated, false is returned and the cache stays
            // empty.
            if (!File.Exists(executablePath))
            {
                return false;
            }
            using (Process proc = new Process())
            {
                string tmpFilePath = GetRunnerTempFilePath();
                // With "/d", the output file is read below as an INI file with a [Devices]
                // section.
                proc.StartInfo.Arguments = "/d /out:\"" + tmpFilePath + "\"";
                proc.StartInfo.FileName = executablePath;
                proc.Start();
                proc.WaitForExit();
                exitCode = proc.ExitCode;
                if (exitCode == 0)
                {
                    IniDocument ini = new IniDocument();
                    ini.Load(tmpFilePath);
                    // Entries are numbered from 1 and read as keys "1.dispName", "1.deviceID" and
                    // so on, up to DeviceCount. A missing count yields no devices.
                    int deviceCount = ini.GetValueAsInt("Devices", "DeviceCount", 0);
                    for (int devIndex = 1; devIndex <= deviceCount; ++devIndex)
                    {
                        string dispName = ini.GetValueAsString("Devices", devIndex.ToString() + ".dispName", "");
                        string strDevID = ini.GetValueAsString("Devices", devIndex.ToString() + ".deviceID", "");
                        string strScannerID = ini.GetValueAsString("Devices", devIndex.ToString() + ".scannerID", "");
                        string strProductID = ini.GetValueAsString("Devices", devIndex.ToString() + ".productID", "");
                        int productId = 0;
                        // A scanner ID longer than three characters is parsed as hex from its
                        // third character, so "0x013A" gives "013A" = 314. Shorter IDs leave
                        // productId at 0. Convert.ToInt32 throws FormatException when the rest is
                        // not hex.
                        if (strScannerID.Length > 3)
                        {
                            productId = Convert.ToInt32(strScannerID.Substring(2), 16);
                        }
                        // The driver version keys carry no device index, so every device in one
                        // run gets the same values.
                        int driverMajor = ini.GetValueAsInt("Devices", "DriverMajor", 0);
                        int driverMinor = ini.GetValueAsInt("Devices", "DriverMinor", 0);

                        // The deviceID value may list several IDs separated by commas.
                        // GetDeviceInfoFromId and GetDispNameFromDeviceID match against any one of
                        // them.
                        var deviceIDs = new List<string>(strDevID.Split(','));

                        supportSoftInfo supportSoft;
                        // The product ID goes back to four uppercase hex digits to build the INI
                        // section names, for example 314 becomes "013A".
                        CheckSupportSoftware(productId.ToString("X4", CultureInfo.InvariantCulture), dispName, out supportSoft);
                        deviceList[dispName] = new DeviceInfo(
                            productId,
                            dispName,
                            deviceIDs,
                            driverMajor,
                            driverMinor,
                            strProductID,
                            strScannerID,
                            supportSoft.DCP,
                            supportSoft.ScanSmart,
                            supportSoft.FastFoto
                            );
                    }
                    // The temp file is removed only when the runner exits with 0.
                    File.Delete(tmpFilePath);
                }
            }

            var endTime = Environment.TickCount;

            // A result of true means the runner exited with 0, even when it reported zero devices.
            return (exitCode == 0);
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal bool IsSupportDuplexScan(string DSName, string strAddress, out bool DuplexSupport)
        {
            // DuplexSupport stays false unless the runner succeeds and writes more than one byte.
            DuplexSupport = false;
            int exitCode = 0;
            string executablePath = DeviceManager.GetES2ProjectRunnerPath();
            using (Process proc = new Process())
            {
                string tmpFilePath = GetRunnerTempFilePath();
                String args = "/getavvl" + " /out:\"" + tmpFilePath + "\"";
                args += " /ds:\"" + DSName + "\"";
                // USB devices are addressed as "LOCAL" on the runner command line; any other
                // address string is passed through unchanged.
                if ("USB" == strAddress)
                {
                    args += " /addr:\"LOCAL\"";
                }
                else
                {
                    args += " /addr:\"" + strAddress + "\"";
                }
                args += " /key:\"kDrvDuplex\"";
                proc.StartInfo.Arguments = args;
                proc.StartInfo.FileName = executablePath;
                proc.Start();
                proc.WaitForExit();
                exitCode = proc.ExitCode;
                if (exitCode == 0)
                {
                    FileInfo info = new FileInfo(tmpFilePath);
                    // Only the size of the output is checked, not its contents. More than one byte
                    // means duplex is supported; an empty or one-byte file gives false.
                    if (info.Length > 1)
                    {
                        DuplexSupport = true;
                    }
                    File.Delete(tmpFilePath);
                }
            }

            // The return value says whether the runner exited with 0; DuplexSupport carries
            // meaning only when it is true.
            return (exitCode == 0);
        }

        /// <summary>
        /// Blocks until the runner exits, requesting serial number, duplex type and three
        /// capability keys for one device. Returns null when the runner fails or writes no file.
        /// </summary>
        public DeviceCapability GetScannerInfosAsync(string DSName, string strAddress,  DeviceInfo devinfo)
        {
            DeviceCapability deviceCapability = null;
            string executablePath = DeviceManager.GetES2ProjectRunnerPath();
            using (Process proc = new Process())
            {
                string tmpFilePath = GetRunnerTempFilePath();
                String args = "/getvals";
                args += " /ds:\"" + DSName + "\""; 
                if ("USB" == strAddress)
                {
                    args += " /addr:\"LOCAL\"";
                }
                else
                {
                    args += " /addr:\"" + strAddress + "\"";
                }
                args += " /keys:\"kDrvSerialNumber,kDrvDuplexType\"";
                args += " /out:\"" + tmpFilePath + "\"";

                // capability system.
                args += " /capskeys:\"kDrvFunctionalUnitType,kDrvDocumentSize,kDrvUIMode\"";

                proc.StartInfo.Arguments = args;
                proc.StartInfo.FileName = executablePath;
                proc.Start();
                proc.WaitForExit();

                // Both a zero exit code and an existing output file are required; otherwise
                // deviceCapability stays null.
                if (0 == proc.ExitCode && File.Exists(tmpFilePath))
                {
                    //　装置情報格納
                    deviceCapability = DeviceCapability.CreateCapWithJson(devinfo,tmpFilePath);
                    // The capability object is saved through its own XML save before the temp file
                    // is removed.
                    deviceCapability.SaveToXmlFile();

                    File.Delete(tmpFilePath);
                }
            }
            return deviceCapability;
        }


        /// <summary>
        /// DeviceRunner.exe is expected next to the executing assembly. Unlike
        /// GetES2ProjectRunnerPath, this path gets no existence or version check.
        /// </summary>
        private static string GetDeviceRunnerPath()
        {
            string basePath =
                System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            string executablePath =
                basePath +  System.IO.Path.DirectorySeparatorChar + 
                "DeviceRunner.exe";

            return executablePath;
        }

        /// <summary>
        /// Defaults to the copy under the SpecialPath core directory. The copy beside the assembly
        /// is used instead only when it exists and its file version is equal or newer.
        /// </summary>
        private static string GetES2ProjectRunnerPath()
        {
            string executablePath = Path.Combine(SpecialPath.GetMivolixScan2CoreDir(), "ES2ProjectRunner.exe");
            string executablePathAssemblyDir = Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "ES2ProjectRunner.exe");
            if (File.Exists(executablePathAssemblyDir))
            {// バージョンチェック
                // When the assembly-directory copy exists, the core-directory copy must also
                // exist, and both need a FileVersion that Version can parse; otherwise these calls
                // throw.
                var verInfoCoreDir = FileVersionInfo.GetVersionInfo(executablePath);
                var verInfoAssemblyDir = FileVersionInfo.GetVersionInfo(executablePathAssemblyDir);
                var coreDirVer = new Version(verInfoCoreDir.FileVersion);
                var assemblyVer = new Version(verInfoAssemblyDir.FileVersion); 
                if (assemblyVer >= coreDirVer)
                {   // 同じAssembyパスにある ES2ProjectRunner.exeのバージョンが
                    // CoreInfo.IniのCoreDir以下にあるバージョン以上ならAssemblyパスの
                    // パスを優先する(インストーラで頻繁にES2Projects.dllが更新され、
                    // ES2ProjectRunner.exeの依存関係でファイルロックされないためにCoreDir
                    // 以下にあるES2ProjectRunner.exeのバージョンが古くなり、プロジェクト
                    // Runnerの不一致でエラーが発生するため)
                    executablePath = executablePathAssemblyDir;
                }
            }
            return executablePath;
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        internal static void DeployCustomProject()
        {
            string executablePath = DeviceManager.GetDeviceRunnerPath();

            //UACエレベーション。
            // Win10でユーザー権限の状態でDeviceRunnerを起動して、ユーザー権限状態からエレベーションすると
            // ES2より起動したpushScanのプロジェクトロードができなくなり、デプロイこクラッシュするためプロセスを分割
            using (Process proc = new Process())
            {
                // The exit code is not read, so the caller gets no success or failure result.
                proc.StartInfo.Arguments = "/DeployCustomProject";
                proc.StartInfo.FileName = executablePath;
                proc.Start();
                proc.WaitForExit();
            }
        }
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public DeviceManager()
        {
            // One-time enumeration starts an external process and waits for it, so the first
            // instance can block for as long as the runner takes.
            Initialize();
        }
        /// <summary>
        /// Get the display name of dispname
        /// </summary>
        /// <returns>DispName</returns>
        public string GetDispNameFromDeviceID(string strDevID)
        {
            // Returns the driver name of the first device, in dictionary order, whose ID list
            // contains strDevID exactly. Returns an empty string when nothing matches.
            foreach (DeviceInfo device in this.Devices)
            {
                if (device.DeviceIDs.Contains(strDevID))
                {
                    return device.DriverInfo.Name;
                }
            }
            return "";
        }
        public IEnumerable<DeviceInfo> Devices
        {
            get
            {
                // Enumerates the shared static dictionary lazily; if deviceList changes while a
                // caller is still iterating, the enumerator throws InvalidOperationException.
                foreach (var dev in deviceList.Values)
                {
                    yield return dev;
                }
            }
        }

        /// <summary>
        /// Show device UI (DeviceRunner)
        /// </summary>
        /// <param name="parentWnd">The handle of parent window</param>
        /// <param name="driverName">The name of driver of the scanner</param>
        /// <param name="ssfPath">The path of ssf2 file</param>
        /// <param name="strAddress">The address of the scanner</param>
        /// <param name="bNeedReset">need reset</param>
        /// <param name="size">document size</param>
        /// <param name="savedCustomDataPath">Save path of custom data settings</param>
        /// <returns>Whether the runner succeeded, and whether the device was online</returns>
        public async Task<Tuple<bool,bool>> ShowDeviceUI(System.Windows.Forms.IWin32Window parentWnd, string driverName, string ssfPath, string strAddress, bool bNeedReset, DrvDocumentSize size, string savedCustomDataPath)
        {
            var startTime = Environment.TickCount;

            bool wasDeviceOnline = true;
            int exitCode = 0;
            string executablePath = DeviceManager.GetES2ProjectRunnerPath();
            using (Process proc = new Process())
            {
                // Applies the same USB-to-LOCAL mapping as the other runner calls, to the local
                // copy of the parameter.
                if (strAddress == "USB")
                {
                    strAddress = "LOCAL";
                }

                // The runner writes custom settings straight to savedCustomDataPath rather than a
                // temp file. The parent window handle is passed as uppercase hex, so 0x1A2B
                // becomes "1A2B".
                proc.StartInfo.Arguments =
                    "/u /sf2:\"" +
                    ssfPath + "\" /ds:\"" +
                    driverName + "\" /out:\"" +
                    savedCustomDataPath + "\" /wnd:\"" +
                    parentWnd.Handle.ToInt32().ToString("X",CultureInfo.InvariantCulture) + 
                    "\" /addr:\"" +    // selected device's address (such as "LOCAL")
                    strAddress + "\"";

                if (bNeedReset)
                {
                    proc.StartInfo.Arguments += " /reset";
                }

                proc.StartInfo.Arguments += " /v25";

                
                // Size is sent only when not None, as the enum's integer value in decimal.
                if (size != DrvDocumentSize.kDrvDocumentSizeNone)
                {
                    // Example: an enum member whose value is 3 appends " /size:3".
                    proc.StartInfo.Arguments += " /size:" + Convert.ToInt32(size).ToString("D");
                }

                proc.StartInfo.FileName = executablePath;
                proc.Start();

                // Lets the runner's process bring its window to the foreground, because that
                // process was started from this one.
                UnsafeNativeMethods.AllowSetForegroundWindow(proc.Id);

                // Waiting on a pool thread keeps the calling thread free while the runner's window
                // is open.
                await Task.Run(() => proc.WaitForExit());

                exitCode = proc.ExitCode;

                // Outcomes: exit 0 gives (true, true), exit -5 gives (false, false), and any other
                // code gives (false, true).
                if (exitCode == P_ERR_DEVICE_NOT_ONLINE)
                {
                    wasDeviceOnline = false;
                }
            }

            return Tuple.Create((exitCode == 0), wasDeviceOnline);
        }

        /// <summary>
        ///  Delete preview data taken by ES2
        /// </summary>
        /// <param name="driverName">The name of driver of the scanner</param>
        /// <param name="strAddress">The address of the scanner</param>
        /// <returns>Result of process</returns>
        public Tuple<bool, bool> DeleteES2PeviewImage(string driverName, string strAddress)
        {
            // Blocks until the runner exits; the result tuple means the same as in ShowDeviceUI.
            bool wasDeviceOnline = true;
            int exitCode = 0;
            string executablePath = DeviceManager.GetES2ProjectRunnerPath();
            using (Process proc = new Process())
            {
                if (strAddress == "USB")
                {
                    strAddress = "LOCAL";
                }

                proc.StartInfo.Arguments =
                    "/erasepreview /ds:\"" +
                    driverName + "\" /addr:\"" +    // selected device's address (such as "LOCAL")
                    strAddress;

                proc.StartInfo.FileName = executablePath;
                proc.Start();

                UnsafeNativeMethods.AllowSetForegroundWindow(proc.Id);

                proc.WaitForExit();

                exitCode = proc.ExitCode;

                if (exitCode == P_ERR_DEVICE_NOT_ONLINE)
                {
                    wasDeviceOnline = false;
                }
            }

            return Tuple.Create((exitCode == 0), wasDeviceOnline);
        }

        /// <summary>
        /// Exact, case-sensitive match on the driver name; returns null when nothing matches.
        /// </summary>
        public DeviceInfo GetDeviceInfo(string deviceName)
        {
            foreach (var device in this.Devices)
            {
                if (device.DriverInfo.Name == deviceName)
                {
                    return device;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first device in dictionary order whose ID list contains deviceId, or null.
        /// </summary>
        public DeviceInfo GetDeviceInfoFromId(string deviceId)
        {
            foreach (var device in this.Devices)
            {
                if (device.DeviceIDs.Contains(deviceId))
                {
                    return device;
                }
            }

            return null;
        }

        /// <summary>
        /// Carries the three support flags from CheckSupportSoftware to the DeviceInfo constructor.
        /// </summary>
        private class supportSoftInfo
        {
            public bool DCP { get; set; }

            public bool ScanSmart { get; set; }

            public bool FastFoto { get; set; }
        }

        /// <summary>
        /// One five-field row of DeviceList.csv, mapped by position.
        /// </summary>
        private class DEVICELIST
        {
            public DEVICELIST(int year, string nick, string region, string dev, string drvName)
            {
                FiscalYear = year;
                NickName = nick;
                Region = region;
                DeviceID = dev;
                DriverName = drvName;
            }
            public int FiscalYear { get; set; }
            public String NickName { get; set; }
            
            public String Region { get; set; }
            public String DeviceID { get; set; }
            public String DriverName { get; set; }
        }
        /// <summary>
        /// Finds the first CSV row whose device ID equals dev and returns
        /// "Virtual(&lt;nickname&gt;)". With no match, or when no CSV was loaded, it returns
        /// "Virtual".
        /// </summary>
        public String GetNicknameFromDeviceID(string dev)
        {
            string strNick = "Virtual";
            DEVICELIST list = lists.FirstOrDefault(x => x.DeviceID == dev);
            if(null != list)
            {
                strNick = string.Format("Virtual({0})", list.NickName);
            }
            return strNick;
        }
        /// <summary>
        /// Wraps user32's AllowSetForegroundWindow; callers here ignore its boolean result.
        /// </summary>
        private static class UnsafeNativeMethods
        {
            [DllImport("user32.dll", SetLastError = false)]
            public static extern bool AllowSetForegroundWindow(int dwProcessId);
        }
    }
}
