/*
 * Builds the file and folder paths the application uses from the application data folder, Program
 * Files, the running assembly's folder and registry values. Several roots are computed on first
 * use and kept in static fields. Some getters create their directory as a side effect, so reading
 * a path can touch the file system. Most per-item paths are built on DocumentCaptureDataFolder,
 * EventManagerDataFolder or ExecutingAssemblyDirectory.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Globalization;

namespace ScanManager
{
    public static class SpecialPath
    {
        /// <summary>
        /// Cached root for EventInfoDir and AppInfoFolder, filled on first use and never created on
        /// disk.
        /// </summary>
        private static string programCommonDir = string.Empty;
        public static string ActionExtensionsDir
        {
            get
            {
                // Recomputed on each call and not created on disk.
                return ExecutingAssemblyDirectory + Path.DirectorySeparatorChar + "Resources" + 
                    Path.DirectorySeparatorChar + "Applications" + Path.DirectorySeparatorChar + "Extensions";
            }
        }

        public static string DeviceListFile
        {
            get
            {
                return Path.Combine(DocumentCaptureDataFolder, "AllMivolixDS.ini");
            }
        }

        public static string DeviceListByIPAddressFile
        {
            get
            {
                return Path.Combine(DocumentCaptureDataFolder, "DeviceListByIPAddress.xml");
            }
        }

        public static string FormDbPath
        {
            get
            {
                // Joined by plain concatenation with backslashes rather than Path.Combine. The
                // folder is not created here.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Mivolix\Document Capture\FormDB";
            }
        }

        /// <summary>
        /// Caches for the root folders. An empty value means not yet computed, and once set a value
        /// is not recomputed for the life of the process.
        /// </summary>
        static string documentCaptureDataFolder = string.Empty;
        static string eventManagerDataFolder = string.Empty;
        static string jobIconFolder = string.Empty;

        public static string OCRBasePath
        {
            get
            {
                // Reads the registry on each call without caching. Returns an empty string when
                // the key is absent or the stored folder does not exist on disk.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MIVOLIX\\Mivolix Scan OCR Pro"))
                {
                    if (key != null)
                    {
                        string folder = (string)key.GetValue("InstallFolder");
                        if (Directory.Exists(folder))
                        {
                            return folder;
                        }
                    }
                }
                return string.Empty;
            }
        }

        public static string GetDeviceScanProfilePath(DeviceInfo deviceInfo)
        {
            // Writes the model id as four upper-case hex digits, so 300 gives 012C. The folder is
            // created if needed before it is returned.
            string path = Path.Combine(Path.Combine(DocumentCaptureDataFolder, "ScanProfiles"), deviceInfo.ModelId.ToString("X4", System.Globalization.CultureInfo.InvariantCulture));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string GetDeviceDirectory(DeviceInfo device)
        {
            string path;
            // Model-dependent devices get their own Model subfolder named with the same four-digit
            // hex id, while others share the data folder. Neither folder is created here.
            if (device.ModelDependency)
            {
                path = DocumentCaptureDataFolder + Path.DirectorySeparatorChar + "Model" + device.ModelId.ToString("X4", CultureInfo.InvariantCulture);
            }
            else
            {
                path = DocumentCaptureDataFolder;
            }
            return path;
        }

        private static string EventManagerProgramCommonDir
        {
            get
            {

                if (string.IsNullOrEmpty(programCommonDir))
                {
                    programCommonDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                            + Path.DirectorySeparatorChar + "Mivolix Software" + Path.DirectorySeparatorChar + "Common";
                }
                return programCommonDir;
            }
        }

        public static string EventInfoDir
        {
            get
            {
                return Path.Combine(EventManagerProgramCommonDir, "EventInfo");
            }
        }

        public static string AppInfoFolder
        {
            get
            {
                return Path.Combine(EventManagerProgramCommonDir, "AppInfo1");
            }
        }

        public static string ScannerCapabilityFile
        {
            get
            {
                // Creates the folder on each access if it is missing. Unlike the data folders, the
                // path is not cached.
                string dir = AppDataFolder + "\\Mivolix\\Scan Assistant\\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return dir + "\\ScannerCap.ini";
            }

        }
        public static string MonitorFolderProjectDir
        {
            get
            {
                // Created on access, unlike the sibling actions folder below.
                string path = Path.Combine(Path.Combine(DocumentCaptureDataFolder, "MonitorFolder2"), "AppInfo1");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public static string MonitorFolderActionDir
        {
            get
            {
                string path = Path.Combine(Path.Combine(DocumentCaptureDataFolder, "MonitorFolder2"), "actions");
                return path;
            }
        }
        public static string DeviceInfoFile
        {
            get
            {
                return Path.Combine(DocumentCaptureDataFolder, "ScanModule.ini");
            }
        }

        public static string EventMappingFile
        {
            get
            {
                return Path.Combine(EventManagerDataFolder, "MappingTable.ini");
            }
        }

        public static string DevInfFile
        {
            get
            {
                return Path.Combine(ExecutingAssemblyDirectory, "DEVINF.def");
            }
        }

        public static string DocumentCaptureDataFolder
        {
            get
            {
                // Computed and created once. If the folder is deleted later in the run, this
                // getter will not recreate it, because the cached path is no longer empty.
                if (string.IsNullOrEmpty(documentCaptureDataFolder))
                {
                    documentCaptureDataFolder = Path.Combine(Path.Combine(AppDataFolder, "Mivolix"), "ScanSmart\\Core");
                    if (!Directory.Exists(documentCaptureDataFolder))
                    {
                        Directory.CreateDirectory(documentCaptureDataFolder);
                    }
                }
                return documentCaptureDataFolder;
            }
        }

        public static string EventManagerDataFolder
        {
            get
            {
                // Uses the same create-once caching as DocumentCaptureDataFolder.
                if (string.IsNullOrEmpty(eventManagerDataFolder))
                {
                    string path = Path.Combine(AppDataFolder, "Mivolix");
                    path = Path.Combine(path, "Event Manager");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    eventManagerDataFolder = path;
                }
                return eventManagerDataFolder;
            }
        }

        public static string EventSettingFile
        {
            get
            {
                return Path.Combine(EventManagerDataFolder, "EventSetting.ini");
            }
        }

        public static string JobIconFolder
        {
            get
            {
                if (string.IsNullOrEmpty(jobIconFolder))
                {
                    // Cached like the data folders, but never created on disk.
                    jobIconFolder = Path.Combine(ExecutingAssemblyDirectory, @"Resources\Icons");
                }
                return jobIconFolder;
            }
        }

        public static string GetSavetFormatModulePath(SaveFormat format)
        {
            string moduleName;
            // BMP and PNG need no module and give an empty string, and any format not listed falls
            // back to the JPEG module.
            switch (format)
            {
                case SaveFormat.BMP:
                    return string.Empty;
                case SaveFormat.JPEG:
                    moduleName = "epjpg.dll";
                    break;
                case SaveFormat.MultiTiff:
                    moduleName = "Epmtf.dll";
                    break;
                case SaveFormat.PDF:
                    moduleName = "eppdf.dll";
                    break;
                case SaveFormat.TIFF:
                    moduleName = "eptif.dll";
                    break;
                case SaveFormat.PNG:
                    return string.Empty;
                case SaveFormat.DOCX:
                    moduleName = "epdocx.dll";
                    break;
                case SaveFormat.XLSX:
                    moduleName = "epxlsx.dll";
                    break;
                case SaveFormat.PPTX:
                    moduleName = "eppptx.dll";
                    break;
                default:
                    moduleName = "epjpg.dll";
                    break;
            }
            return Path.Combine(ExecutingAssemblyDirectory, moduleName);
        }

        public static string ExecutingAssemblyDirectory
        {
            get
            {
                // Uses the location of the assembly holding this class, so the result follows
                // where this library is loaded from, not necessarily the host executable.
                return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        static string AppDataFolder
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }

        static string deviceDependentInfoFile = string.Empty;
        public static string GetDeviceDependentInfoFile()
        {
            // If building the path throws, the exception is swallowed and the cached value is
            // returned, which is empty if the first attempt failed.
            try
            {
                if (string.IsNullOrEmpty(deviceDependentInfoFile))
                {
                    deviceDependentInfoFile =
                        Path.Combine(
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.ProgramFiles),
                        "Mivolix Software\\Event Manager\\Assistants\\Scan Assistant\\ScannerDevCap.ini");
                }
            }
            catch { }
            return deviceDependentInfoFile;
        }

        public static string GetMivolixScan2CoreDir()
        {
            // With the registry key or value missing, the base is empty and the result is just
            // "core", a relative path.
            return Path.Combine(
                (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\MIVOLIX\\Mivolix Scan 2\\", "BaseModulePath", string.Empty) ?? string.Empty,
                "core");
        }

        public static string GetMivolixScan2DataDir()
        {
            // Registry.GetValue returns null when the key itself is missing and the empty default
            // when only the value is missing, so callers can receive either.
            return (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\MIVOLIX\\Mivolix Scan 2\\", "BaseDataPath", string.Empty);
        }

        public static string GetMivolixScan2UtilityPath()
        {
            return Path.Combine(GetMivolixScan2CoreDir(), "ES2Utility.exe");
        }

        public static string GetAppModelInfoPath()
        {
            return Path.Combine(ExecutingAssemblyDirectory, "modelinfo.ini");
        }

        public static string GetMivolixScan2ModelInfoPath(string modelID)
        {
            // Inserts the model id as given after an ES prefix, so 45 places the file in a
            // Models\ES45 folder under the data directory.
            return Path.Combine(GetMivolixScan2DataDir(), string.Format("Models\\ES{0}\\ScanSmart.ini", modelID));
        }

        public static string GetMivolixScan2DCPModelInfoPath(string modelID)
        {
            return Path.Combine(GetMivolixScan2DataDir(), string.Format("Models\\ES{0}\\dcp.ini", modelID));
        }

        static string GetActionSettingDir()
        {
            // Creates the folder on every call if it is missing, so each action config path below
            // implies the folder exists.
            string path = Path.Combine(DocumentCaptureDataFolder, @"actionsetting\");
            Directory.CreateDirectory(path);
            return path;
        }

        public static string ReceiptAppPath()
        {
            return ExecutingAssemblyDirectory + Path.DirectorySeparatorChar + "DralaNia.exe";
        }
        /// <summary>
        /// Each action setting path is a fixed config file name in that shared folder.
        /// </summary>
        public static string PrintActionSettingPath()
        {
            return Path.Combine(GetActionSettingDir(), "print.config");
        }
        public static string GoogleDriveActionSettingPath()
        {
            return Path.Combine(GetActionSettingDir(), "google.config");
        }
        public static string DropboxActionSettingPath()
        {
            return Path.Combine(GetActionSettingDir(), "dropbox.config");
        }
        public static string EvernoteActionSettingPath()
        {
            return Path.Combine(GetActionSettingDir(), "evernote.config");
        }
        public static string OneDriveActionSettingPath()
        {
            return Path.Combine(GetActionSettingDir(), "OneDrive.config");
        }
        public static string GmailActionSettingPath()
        {
            return Path.Combine(GetActionSettingDir(), "gmail.config");
        }
    }
}
