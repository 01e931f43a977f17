/*
 * Loads, copies and saves the settings of one scan job, kept as an INI project file plus a
 * scan-setting file and a support-data folder beside it. Loading runs through the constructor that
 * takes a file name: it reads the launch keys, finds the scan-setting file, then loads the
 * caption, icon path, job icon bytes and the two log settings in that order. Saving runs through
 * the inherited Save, which calls the SaveProperties override after the support folder exists.
 * That override renames the scan-setting file to the Uid, writes the profile and log settings, and
 * then writes the job icon. A lazily created dictionary holds extra per-action values that are
 * never written to disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DocumentCaptureCore.Properties;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Microsoft.Win32;

namespace ScanManager
{
    public class ProjectInfo : ProjectInfoBase
    {
        /// <summary>
        /// Stays null until the first SetAttchedActionProperties call. The key list and
        /// GetAttachedActionProperty treat null as an empty set.
        /// </summary>
        Dictionary<string, object> attachedActionProperties;

        public const int CustomJobIconIndex = -1;
        /// <summary>
        /// Section names for the two LogSetting objects inside the same project INI document. Load
        /// and save must use the same pair, or saved log settings come back as defaults.
        /// </summary>
        const string LogSettingsSectionKey = "LogSettings";
        const string LogSettings2SectionKey = "LogSettings2";
        /// <summary>
        /// Name of the job icon file inside the support-data folder, which is the folder named
        /// after the Uid next to the project file.
        /// </summary>
        const string JobIconFileName = "icon.png";

        /// <summary>
        /// Scan Profile
        /// </summary>
        public ScanSetting ScanProfile { set; get; }

        public LogSetting LogSettings { set; get; }

        public LogSetting LogSettings2 { set; get; }

        /// <summary>
        /// Scan Profile file path
        /// </summary>
        public string ScanSettingFile { get; protected set; }

        /// <summary>
        /// Icon file for Event
        /// </summary>
        public string IconFile { set; get; }

        /// <summary>
        /// Predefined flag
        /// </summary>
        public bool Predefined { get; protected set; }

        /// <summary>
        /// DeleteFileAfterSent Flag
        /// </summary>
        public bool DeleteFileAfterSent { set; get; }

        /// <summary>
        /// registry key that indicate path of Accossiate Application
        /// </summary>
        public string AppRegKey { get; protected set; }

        /// <summary>
        /// Exe name of accossiate application
        /// </summary>
        public string AppExeName { get; protected set; }

        /// <summary>
        /// Command option for accossiate application
        /// </summary>
        public string CmdOption { set; get; }

        /// <summary>
        /// display flag
        /// </summary>
        public int ShowFlag { set; get; }

        public int OrderHint { set; get; }
        public bool PanelOperationLock { set; get; }

        public bool IsActionValid
        {
            get
            {
                // Only action id 900 depends on an associated application being installed. Any
                // other id counts as valid without touching the registry.
                return (Action.Id != 900) || ValidateActionIsInstalled();
            }
        }

        public int JobIconIndex { get; set; }

        public byte[] JobIconData { get; set; }

        /// <summary>
        /// A new job gets type mask 3 and a fresh Uid from the base. LogSettings2 stays null, and
        /// SaveProperties skips it.
        /// </summary>
        public ProjectInfo()
            : base()
        {
            Predefined = false;
            ScanSettingFile = string.Empty;
            ScanProfile = new ScanSetting();
            ProjectTypeMask = 3;
            LogSettings = new LogSetting();
        }

        public ProjectInfo(ProjectInfo pi)
            : base(pi)
        {
            // Left empty because SaveProperties rebuilds the path from the copy's new Uid. The
            // clone therefore writes its own .scp file instead of the source's.
            ScanSettingFile = string.Empty;
            Predefined = pi.Predefined;
            CmdOption = pi.CmdOption;
            IconFile = pi.IconFile;
            ShowFlag = pi.ShowFlag;
            DeleteFileAfterSent = pi.DeleteFileAfterSent;
            // Profile and log settings are built through their copy constructors. JobIconData
            // below is an array assignment, so the clone shares the same byte array as the source.
            ScanProfile = new ScanSetting(pi.ScanProfile);
            OrderHint = pi.OrderHint;
            LogSettings = new LogSetting(pi.LogSettings);
            // LogSettings2 can be null on a default-constructed source, so it is copied only when
            // present.
            if (pi.LogSettings2 != null)
            {
                LogSettings2 = new LogSetting(pi.LogSettings2);
            }
            PanelOperationLock = pi.PanelOperationLock;
            JobIconIndex = pi.JobIconIndex;
            JobIconData = pi.JobIconData;
        }

        public static string GetJobIconPath(int jobIconIndex)
        {
            // D2 pads to at least two digits. Index 7 gives "job07.png" and index 123 gives
            // "job123.png", both under the job icon folder.
            return Path.Combine(SpecialPath.JobIconFolder, "job" + jobIconIndex.ToString("D2", CultureInfo.InvariantCulture) + ".png");
        }

        /// <summary>
        /// The parameterless base constructor runs first and sets a new Uid and default action,
        /// which the values read here then overwrite. Malformed Guid or hex text makes this
        /// constructor throw.
        /// </summary>
        public ProjectInfo(string fileName, bool predfined)
        {
            Predefined = predfined;

            ProjectFile = fileName;

            IniDocument doc = new IniDocument();
            doc.Load(fileName);

            // Default values are filled in for values which do not need to change
            Id = doc.GetValueAsInt(LaunchKey, "ProjectID", NullId);
            // A file without ProjectUid gets a new random Uid on every load. Its support folder
            // and caption lookup then point somewhere different each time.
            Uid = new Guid(doc.GetValueAsString(LaunchKey, "ProjectUid", Guid.NewGuid().ToString()));
            Action = new ActionProject();
            Action.Id = doc.GetValueAsInt(LaunchKey, "ActionID", 0);
            Action.Uid = new Guid(doc.GetValueAsString(EventLaunchKey, "ExtActionUid", Guid.Empty.ToString()));
            Action.TypeId = new Guid(doc.GetValueAsString(EventLaunchKey, "ExtActionTypeId", Guid.Empty.ToString()));
            // Hex flags are stored as text such as "0x0003". Convert.ToInt32 with base 16 accepts
            // the 0x prefix, so that text gives 3.
            ShowFlag = Convert.ToInt32(doc.GetValueAsString(LaunchKey, "Show", "0x0").Trim(), 16);
            ProjectTypeMask = Convert.ToInt32(doc.GetValueAsString(LaunchKey, "ProjectType", "0x0").Trim(), 16);
            ScanSettingFile = doc.GetValueAsString(LaunchKey, "ScanSetting", "");
            // With no ScanSetting key, the name falls back in two steps. For C:\Jobs\Scan.ini it
            // tries C:\Jobs\Scan.scp, and if that is absent it uses C:\Jobs\<Uid>.scp, even when
            // that file is missing too.
            if (string.IsNullOrEmpty(ScanSettingFile))
            {
                ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".scp");
                if (!File.Exists(ScanSettingFile))
                {
                    // Backup for old version. Scan-setting file name has been changed to GUID, and to
                    // avoid lost project settings, scan this suplemental name.
                    ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), Uid.ToString() + ".scp");
                }
            }
            ScanProfile = new ScanSetting(ScanSettingFile);
            OrderHint = doc.GetValueAsInt(LaunchKey, "OrderHint", 0);
            AppRegKey = doc.GetValueAsString(EventLaunchKey, "Reg", "");
            AppExeName = doc.GetValueAsString(EventLaunchKey, "Path", "");
            CmdOption = doc.GetValueAsString(EventLaunchKey, "Option", "");
            DeleteFileAfterSent = doc.GetValueAsInt(LaunchKey, "DeleteFileAfterSent", 0) != 0;
            // This must follow the Uid assignment, because the caption lookup prefers a folder
            // named after the Uid.
            LoadCaptionString(fileName);

            string dir = Path.GetDirectoryName(fileName);
            // LoadIcon branches on Predefined and reads through SupportDataDirectory. Predefined
            // and ProjectFile must therefore be set before this call, or the property throws.
            LoadIcon(fileName, doc, dir);

            // Unlike the default constructor, loading always creates both log settings. The second
            // one is read from its own section.
            LogSettings = new LogSetting();
            LogSettings.Load(doc, LogSettingsSectionKey);

            LogSettings2 = new LogSetting();
            LogSettings2.Load(doc, LogSettings2SectionKey);

            PanelOperationLock = doc.GetValueAsInt(LaunchKey, "PanelOperationLock", 0) != 0;
            JobIconIndex = doc.GetValueAsInt(LaunchKey, "JobIconIndex", 0);
        }

        /// <summary>
        /// An explicit Icon value wins. Otherwise a predefined job uses a folder named after its
        /// project file, so C:\Jobs\Scan.ini gives C:\Jobs\Scan\icon.png. A custom job uses the
        /// shared icon under the app info folder.
        /// </summary>
        private void LoadIcon(string fileName, IniDocument doc, string dir)
        {
            string fileValue = doc.GetValueAsString(LaunchKey, "Icon", "");

            if (string.IsNullOrEmpty(fileValue))
            {
                if (Predefined)
                {
                    fileValue = dir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileName) + "\\icon.png";
                }
                else
                {
                    fileValue = SpecialPath.AppInfoFolder + "\\Custom Project\\icon.png";
                }
            }
            IconFile = fileValue;

            LoadJobIcon(dir);
        }

        /// <summary>
        /// Reads the whole icon.png from the support folder into JobIconData. A missing file leaves
        /// JobIconData as it was, and any read error is swallowed so the load goes on.
        /// </summary>
        private void LoadJobIcon(string dir)
        {
            string jobIconFile = Path.Combine(SupportDataDirectory, JobIconFileName);
            if (File.Exists(jobIconFile))
            {
                try
                {
                    using (var fs = new FileStream(jobIconFile, FileMode.Open))
                    {
                        JobIconData = new byte[fs.Length];
                        fs.Read(JobIconData, 0, (int)fs.Length);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Predefined jobs refuse deletion. A job missing either path, such as one never saved or
        /// loaded, returns without deleting anything.
        /// </summary>
        public void DeleteProjectFile()
        {
            if (Predefined)
            {
                throw new InvalidOperationException();
            }

            if (string.IsNullOrEmpty(ScanSettingFile) || string.IsNullOrEmpty(ProjectFile))
            {
                return;
            }

            try
            {
                // The files go first and the support folder last. Directory.Delete without
                // recursion throws IOException when other files remain, and only IOException is
                // caught; other exceptions reach the caller.
                File.Delete(ProjectFile);
                File.Delete(ScanSettingFile);
                ScanProfile.DeleteSetting(Path.GetDirectoryName(ProjectFile));

                if (File.Exists(CaptionFileName))
                {
                    File.Delete(CaptionFileName);
                }
                // CaptionFileName lives in the support-data folder, so this is the folder deleted
                // at the end.
                string dir = Path.GetDirectoryName(CaptionFileName);
                string jobIconFile = Path.Combine(SupportDataDirectory, JobIconFileName);
                if (File.Exists(jobIconFile))
                {
                    File.Delete(jobIconFile);
                }
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir);
                }
            }
            catch (IOException)
            {
                System.Diagnostics.Debug.WriteLine("Error while deleting project file");
            }
        }

        /// <summary>
        /// Runs from the base Save after ProjectFile is set and the support folder is created. The
        /// base call writes the shared launch keys first.
        /// </summary>
        protected override void SaveProperties(IniDocument document)
        {
            base.SaveProperties(document);
            document.SetValueAsInt(LaunchKey, "OrderHint", OrderHint);
            document.SetValueAsInt(LaunchKey, "DeleteFileAfterSent", DeleteFileAfterSent ? 1 : 0);

            document.SetValueAsString(EventLaunchKey, "Reg", AppRegKey);
            document.SetValueAsString(EventLaunchKey, "Path", AppExeName);
            document.SetValueAsString(EventLaunchKey, "Option", CmdOption);
            // Always stored empty, in the same way as in the base.
            document.SetValueAsString(EventLaunchKey, "ProjectAppName", string.Empty);

            // The path is recomputed on every save and drops any name found at load. A job loaded
            // from C:\Jobs\Scan.scp is next saved to C:\Jobs\<Uid>.scp, and the older file is not
            // removed here.
            ScanSettingFile = Path.GetDirectoryName(ProjectFile) + Path.DirectorySeparatorChar + Uid + ".scp";
            document.SetValueAsString(LaunchKey, "ScanSetting", ScanSettingFile);
            ScanProfile.Save(ScanSettingFile);
            if (LogSettings != null)
            {
                LogSettings.Save(document, LogSettingsSectionKey);
            }
            if (LogSettings2 != null)
            {
                LogSettings2.Save(document, LogSettings2SectionKey);
            }

            document.SetValueAsInt(LaunchKey, "PanelOperationLock", PanelOperationLock ? 1 : 0);
            document.SetValueAsInt(LaunchKey, "JobIconIndex", JobIconIndex);

            // This runs last, after Save has created the support folder the icon is written into.
            SaveJobIcon();
        }

        private void SaveJobIcon()
        {
            // With no icon data, any icon.png already in the folder is left untouched. Otherwise
            // FileMode.Create overwrites it.
            if (JobIconData != null)
            {
                using (var jobIconStream = new FileStream(Path.Combine(SupportDataDirectory, JobIconFileName), FileMode.Create))
                {
                    jobIconStream.Write(JobIconData, 0, JobIconData.Length);
                }
            }
        }

        /// <summary>
        /// AppRegKey is either a full registry key path or "key,name". The value is read as a file
        /// path, and the method returns true only if that file exists.
        /// </summary>
        private bool ValidateActionIsInstalled()
        {

            try
            {
                string key = AppRegKey;
                string name = String.Empty;
                //looking Regkey string is "key, name"
                if (AppRegKey.IndexOf(',') >= 0)
                {
                    // Exactly one comma splits the key from the value name. More commas leave the
                    // whole string as the key and the name empty, which reads the key's default
                    // value.
                    string[] str = AppRegKey.Split(',');
                    if (str.Length == 2)
                    {
                        key = str[0];
                        name = str[1];
                    }
                }
                // Registry.GetValue returns null when the key is absent, and File.Exists(null) is
                // false. Only SecurityException is caught; other failures propagate.
                string value = (string)Registry.GetValue(key, name, String.Empty);
                return File.Exists(value);
            }
            catch (System.Security.SecurityException)
            {
                // If return false without catch, default Test Scan was masked. (2013/03/22)
            }

            return false;
        }

        public static ProjectInfo CreateNullProject()
        {
            // The initializer runs after the default constructor, so it replaces the type mask 3
            // and the new Uid. Predefined true makes DeleteProjectFile throw for this placeholder.
            ProjectInfo pi = new ProjectInfo { Name = Resources.Label_TakeNoAction, Predefined = true, Id = 0, Uid = Guid.Empty, ProjectTypeMask = 1 };
            return pi;
        }

        /// <summary>
        /// Creates the dictionary on first use. A repeated key overwrites the earlier value, and a
        /// null key throws ArgumentNullException.
        /// </summary>
        public void SetAttchedActionProperties(string key, object value)
        {
            if (attachedActionProperties == null)
            {
                attachedActionProperties = new Dictionary<string, object>();
            }

            attachedActionProperties[key] = value;
        }

        /// <summary>
        /// An iterator, so nothing is read until enumeration. Setting a new key while enumerating
        /// makes the dictionary throw InvalidOperationException.
        /// </summary>
        public IEnumerable<string> AttachedActionPropertyKeys
        {
            get
            {
                if (attachedActionProperties == null)
                {
                    yield break;
                }

                foreach (string key in attachedActionProperties.Keys)
                {
                    yield return key;
                }
            }
        }
        /// <summary>
        /// Returns null both for an unknown key and for a key stored with a null value. Callers
        /// cannot tell these cases apart.
        /// </summary>
        public object GetAttachedActionProperty(string key)
        {
            if (attachedActionProperties == null)
            {
                return null;
            }

            if (attachedActionProperties.ContainsKey(key))
            {
                return attachedActionProperties[key];
            }
            else
            {
                return null;
            }

        }
    }
}
