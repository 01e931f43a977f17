/*
 * Static helpers shared by the job code. They make unique temp names under one cached temp folder
 * with a shared counter, and measure and cut strings by encoded byte length. They shorten paths to
 * placeholders such as %DOCUMENTS% and expand them back. They pick a localized string file by UI
 * culture, build registry key names, keep right-to-left message box options and append lines to a
 * log file. The temp path, the counter and the message box options are static fields shared by
 * every caller, with no locking around them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace ScanManager
{
    public static class ProjectUtility
    {
        /// <summary>
        /// Only ever grows. Each temp name search starts from the last number used and moves past
        /// names already on disk.
        /// </summary>
        static int tempCounter;
        static string tempPath;
        private static Dictionary<int, int> officeInfoCache = new Dictionary<int, int>();

        // Held as the number of a MessageBoxOptions value, so that this class also loads where
        // WPF is missing (Mono) for the jobs that show no message box.
        private static int messageBoxOptions = (int)MessageBoxOptions.None;

        /// <summary>
        /// WriteLogToFile appends here only when this folder already exists. It never creates the
        /// folder.
        /// </summary>
        private static string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"mivolix\ScanSmart\");
        private static string logPath = Path.Combine(logDir, @"ScanSmart.log");


        public static object CreateInstance(string assemblyName, string className)
        {
            // The assembly is loaded from the executing assembly's folder. CreateInstance returns
            // null when no type has that name.
            return Assembly.LoadFile(Path.Combine(SpecialPath.ExecutingAssemblyDirectory, assemblyName)).CreateInstance(className);
        }

        // Set security protcol.
        // Occurs squltyple error in .NET framework of verion 4.0 or earlier. (2019/04/03)
        public static void SetSecurityProtocol()
        {
            try
            {
                // OR-ing keeps any protocols already enabled and adds TLS 1.1 and 1.2. An
                // exception from the setter is swallowed.
                ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch
            { }
        }

        // The directory delete operation may scceed despite of not completing the deletion, so confirm it.
        // The retry number (100) has been decided by generuous regard for shared PC mainly.
        public static void DeleteDirectory(string dir)
        {
            int dc = 0;
            // The delete is recursive. The loop then polls up to 100 times with 1 ms sleeps and
            // returns without error even if the folder is still there.
            Directory.Delete(dir, true);
            // The directory delete operation may scceed despite of not completing the deletion, so confirm it.
            while (Directory.Exists(dir) && dc < 100)
            {
                System.Threading.Thread.Sleep(1);
                dc++;
            }

        }

        public static int ReadHex(string value)
        {
            // Strings of three characters or fewer return 0 without parsing, so "0x5" gives 0
            // while "0x05" gives 5. The length is measured before trimming, so spaces count.
            if (value.Length > 3)
            {
                value = value.Trim();
                return Convert.ToInt32(value, 16);
            }
            return 0;
        }

        public static SaveFormat[] GetAvailableSaveFormats(int modelId)
        {
            bool isOfficeSupported = IsOfficeSupported(modelId);
            List<SaveFormat> list = new List<SaveFormat>();
            // Walks every SaveFormat value. The three Office formats are dropped only when the
            // model is not Office-capable.
            foreach (SaveFormat f in Enum.GetValues(typeof(SaveFormat)))
            {
                if (isOfficeSupported)
                {
                    list.Add(f);
                }
                else
                {
                    switch (f)
                    {
                        case SaveFormat.DOCX:
                        case SaveFormat.PPTX:
                        case SaveFormat.XLSX:
                            break;
                        default:
                            list.Add(f);
                            break;
                    }
                }
            }
            return list.ToArray();
        }

        public static void DeleteFile(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch
            {
            }
        }

        static bool IsOfficeSupported(int modelId)
        {
            try
            {
                // The try returns true in every case, so GetAvailableSaveFormats keeps every
                // SaveFormat value.
                return true;
            }
            catch
            { }
            return false;
        }

        public static string CreateHexString(int value)
        {
            string res = string.Empty;
            // X4 sets a minimum width of four hex digits. 3 gives "0x0003", 0x12345 gives
            // "0x12345" and -1 gives "0xFFFFFFFF".
            res = value.ToString("X4", CultureInfo.InvariantCulture);
            return "0x" + res;
        }

        /// <summary>
        /// Tolerance added to a measured size in IsAlmostGreater before it is compared with the
        /// paper size.
        /// </summary>
        const float Epsilon = 0.1f;
        public static string GetTempFolder(bool bCreateIfNotExist = true)
        {
            // The folder path is computed once and cached. The folder is created only when the
            // caller asks for it.
            if (tempPath == null)
            {
                tempPath = Path.Combine(Path.GetTempPath(), "EpESS");
            }
            if (!Directory.Exists(tempPath) & bCreateIfNotExist)
            {
                Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }
        public static string GetTempFileName()
        {
            tempPath = GetTempFolder(true);
            // Probes temp<N>.tmp upward from the counter until a name is free, without creating
            // the file. With temp0 and temp1 present and the counter at 0, it returns temp2.tmp
            // and leaves the counter at 2. Two calls before either file exists return the same
            // name.
            string file = Path.Combine(tempPath, "temp" + tempCounter.ToString(CultureInfo.InvariantCulture) + ".tmp");
            while (File.Exists(file))
            {
                tempCounter++;
                file = Path.Combine(tempPath, "temp" + tempCounter.ToString(CultureInfo.InvariantCulture) + ".tmp");
            }
            return file;
        }

        public static string GetTempFileNameWithSuffix(string suffix)
        {
            tempPath = GetTempFolder(true);
            // Same search as GetTempFileName, sharing the same counter. The suffix should carry
            // its own dot, such as ".pdf".
            string file = Path.Combine(tempPath, "temp" + tempCounter.ToString(CultureInfo.InvariantCulture) + suffix);
            while (File.Exists(file))
            {
                tempCounter++;
                file = Path.Combine(tempPath, "temp" + tempCounter.ToString(CultureInfo.InvariantCulture) + suffix);
            }
            return file;

        }

        /// <summary>
        /// Make temporary directory
        /// 1 directory may contain multiple images
        /// </summary>
        /// <returns></returns>
        public static string GetTempDirName()
        {
            tempPath = GetTempFolder(true);
            string file = Path.Combine(tempPath, "temp" + tempCounter.ToString(CultureInfo.InvariantCulture));
            while (Directory.Exists(file))
            {
                tempCounter++;
                file = Path.Combine(tempPath, "temp" + tempCounter.ToString(CultureInfo.InvariantCulture));
            }
            // The folder is created before returning, so later calls see it as taken. This is
            // unlike the two file-name helpers.
            Directory.CreateDirectory(file);
            return file;
        }

        public static bool IsValidLengthStringInBytes(string text, int maxLengthInBytes)
        {
            // Null or empty text fits any non-negative limit. Otherwise the text is measured in
            // Encoding.Default, the system ANSI code page on .NET Framework.
            if (string.IsNullOrEmpty(text))
            {
                return (maxLengthInBytes >= 0);
            }
            return Encoding.Default.GetByteCount(text) <= maxLengthInBytes;
        }

        public static string SubStringWithByteLength(string text, int maxLenInBytes)
        {
            int byteLen = 0;
            StringBuilder sb = new StringBuilder();
            // Takes whole characters greedily and stops at the first one that would exceed the
            // limit. With a limit of 3 and two 2-byte characters, only the first is kept (2
            // bytes).
            foreach (char c in text)
            {
                byte[] b = Encoding.Default.GetBytes(new char[] { c });
                if (b.Length + byteLen > maxLenInBytes)
                {
                    break;
                }
                sb.Append(c);
                byteLen += b.Length;
            }
            return sb.ToString();
        }

        public static string LoadString(string baseDir, string name, string keyName)
        {
            string file = GetStringFileName(baseDir, name);
            if (File.Exists(file))
            {
                IniDocument doc = new IniDocument();
                doc.Load(file);
                // Looks in the "String" section first and falls back to a "-" section. A missing
                // file gives an empty string.
                string caption = doc.GetValueAsString("String", keyName, String.Empty);
                if (string.IsNullOrEmpty(caption))
                {
                    caption = doc.GetValueAsString("-", keyName, String.Empty);
                }
                return caption;
            }
            return String.Empty;
        }

        public static void ReplaceIfLarge(ref DcSizeF sz1, DcSizeF sz2)
        {
            // sz1 is replaced only when sz2 is at least as large in both dimensions. (10,20)
            // against (12,18) stays (10,20).
            if ((sz1.Width <= sz2.Width) && (sz1.Height <= sz2.Height))
            {
                sz1 = sz2;
            }
        }

        // あるサイズに対し、互換性を考慮した許容誤差をつけた大小の比較を行って良いかどうかを判定する
        public static bool IsAlmostGreater(DcSizeF szArea, DcRectangleF paperArea)
        {
            // With a 209.95 by 297 area and a 210 by 297 paper, 209.95 + 0.1 = 210.05 is at least
            // 210, so the result is true.
            return (szArea.Width + Epsilon >= paperArea.Width) &&
                    (szArea.Height + Epsilon >= paperArea.Height);
        }

        public static string GetDocumentCaptureSaveFormatRegsitryKey(DeviceInfo di)
        {
            // The key ends in "Model" plus the model id as four uppercase hex digits, so model
            // 0x1A gives "Model001A".
            return @"Software\Mivolix\Document Capture\Model" + di.ModelId.ToString("X4", CultureInfo.InvariantCulture);
        }

        public static string GetLongPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            string root;
            string current;
            // A path that names no existing file is split off at its parent, which is resolved
            // recursively, and its file name is added back. A directory is not a file either, so
            // the recursion climbs to the root and reassembles the path from its own pieces.
            if (!File.Exists(path))
            {
                try
                {
                    string dir = Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(dir))
                    {
                        return path;
                    }
                    return Path.Combine(GetLongPath(dir), Path.GetFileName(path));
                }
                catch (ArgumentException)
                {
                    return path;
                }
            }

            root = Path.GetPathRoot(path);
            var paths = path.Substring(root.Length).Split(Path.DirectorySeparatorChar);

            current = root;

            foreach (string p in paths)
            {
                var dir = new DirectoryInfo(current);

                // Each segment is looked up in the real directory, and the entry's FullName
                // replaces what was typed, for example a short or differently cased name. A
                // segment matching zero or several entries returns the input path unchanged.
                var infos = dir.GetFileSystemInfos(p);

                if (infos.Length == 1)
                {
                    current = infos[0].FullName;
                }
                else
                {
                    return path;
                }
            }

            return current;
        }

        public static string MakeSaveRegistryName(int modelId, int projectId, int streamNumber)
        {
            if (streamNumber == 0)
            {
                // Model 0x1A, project 5 and stream 0 give "...Model001A\CustomProject0005". Stream
                // 3 gives "...CustomProject0005.03".
                return @"Software\Mivolix\Document Capture\Model" + modelId.ToString("X4", CultureInfo.InvariantCulture) +
                        "\\CustomProject" + projectId.ToString("D4", CultureInfo.InvariantCulture);
            }
            else
            {
                return @"Software\Mivolix\Document Capture\Model" + modelId.ToString("X4", CultureInfo.InvariantCulture) +
                        "\\CustomProject" + projectId.ToString("D4", CultureInfo.InvariantCulture) + "." + streamNumber.ToString("D2", CultureInfo.InvariantCulture);
            }
        }

        public static string GetValidFileName(string fileName)
        {
            // Removes every occurrence of each invalid file-name character, so "a:b?.txt" becomes
            // "ab.txt".
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                int n;
                while ((n = fileName.IndexOf(c)) >= 0)
                {
                    fileName = fileName.Remove(n, 1);
                }
            }

            return fileName;
        }

        static string GetStringFileName(string baseDir, string name)
        {
            string baseName = baseDir + "\\" + name;
            CultureInfo ci = CultureInfo.CurrentUICulture;

            // Bokmal Norwegian is a sub-culture of Norwegian. but it is regarded
            // as a different culture in OS settings. So replace Bokmal Norwegian 
            // with Norwegian.
            if (ci.LCID == 0x0414 || ci.LCID == 0x0814 || ci.LCID == 0x2000)
            {
                ci = new CultureInfo("no");
            }

            // The IETF tag uses '-' but file names use '_'. For fr-CA the candidates are
            // String_fr_CA.def, then String_fr.def, then String.def in <baseDir>\<name>.
            string file = ci.IetfLanguageTag;
            file = file.Replace('-', '_');

            // string_{language}-{country/area}.def
            string name1 = baseName + Path.DirectorySeparatorChar + "String_" + file + ".def";
            if (!File.Exists(name1))
            {
                // string_{language}.def
                name1 = baseName + Path.DirectorySeparatorChar + "String_" + ci.TwoLetterISOLanguageName + ".def";
                if (!File.Exists(name1))
                {
                    // string.def
                    name1 = baseName + Path.DirectorySeparatorChar + "String.def";
                }
            }
            // The last candidate is returned even if it is missing. LoadString then checks
            // existence and returns an empty string.
            return name1;
        }

        const string PicturesFolderKey = "%PICTURES%";
        const string DocumentsFolderKey = "%DOCUMENTS%";
        const string DesktopFolderKey = "%DESKTOP%";
        const string AppDataFolderKey = "%APPDATA%";
        const string PesonalFolderKey = "%PERSONAL%";
        const string TempFolderKey = "%TEMP%";

        /// <summary>
        /// The folder text is replaced only when the path starts with the folder.
        /// C:\Users\a\Pictures\scan.pdf becomes %PICTURES%\scan.pdf. A null or empty path, or an
        /// unknown special folder, returns the input.
        /// </summary>
        private static string ReplacePathWithEnvironmentVariable(string path, Environment.SpecialFolder specialFolder, string environmentaValiable)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string replacedPath = Environment.GetFolderPath(specialFolder);
            if (string.IsNullOrEmpty(replacedPath))
            {
                return path;
            }

            if (path.StartsWith(replacedPath, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(replacedPath, environmentaValiable);
            }
            return path;
        }

        public static string PathToEnvironmentVariable(string path)
        {
            path = GetLongPath(path);
            // Pictures is tried before Documents, so when the pictures folder sits inside the
            // documents folder the deeper placeholder wins.
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.MyPictures, PicturesFolderKey);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.Personal, DocumentsFolderKey);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.DesktopDirectory, DesktopFolderKey);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.ApplicationData, AppDataFolderKey);
            path = ReplacePathWithEnvironmentVariable(path, Environment.SpecialFolder.Personal, PesonalFolderKey);

            // GetTempPath ends with a separator, and GetDirectoryName strips it. C:\Temp\ becomes
            // C:\Temp, so C:\Temp\a.tmp turns into %TEMP%\a.tmp.
            string tempDir = Path.GetDirectoryName(Path.GetTempPath());
            if ((!string.IsNullOrEmpty(tempDir)) && (!string.IsNullOrEmpty(path))
                && path.StartsWith(tempDir, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(tempDir, TempFolderKey);
            }

            return path;
        }

        public static string EnvironmentVariableToPath(string path)
        {

            // Reverses PathToEnvironmentVariable. A placeholder is expanded only at the start of
            // the path, so %DOCUMENTS%\Scans becomes the documents folder plus \Scans. A null path
            // throws.
            path = ExpandEnvironmentalVariable(path, PicturesFolderKey, Environment.SpecialFolder.MyPictures);
            path = ExpandEnvironmentalVariable(path, DocumentsFolderKey, Environment.SpecialFolder.Personal);
            path = ExpandEnvironmentalVariable(path, DesktopFolderKey, Environment.SpecialFolder.DesktopDirectory);
            path = ExpandEnvironmentalVariable(path, AppDataFolderKey, Environment.SpecialFolder.ApplicationData);
            path = ExpandEnvironmentalVariable(path, PesonalFolderKey, Environment.SpecialFolder.Personal);

            if (path.StartsWith(TempFolderKey, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(TempFolderKey, Path.GetDirectoryName(Path.GetTempPath()));
            }

            return path;
        }

        private static string ExpandEnvironmentalVariable(string path, string envValue, Environment.SpecialFolder specialFolder)
        {
            if (path.StartsWith(envValue, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(envValue, Environment.GetFolderPath(specialFolder));
            }

            return path;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void SaveAsPng(IBitmapImage img, string fileName)
        {
            try
            {
                // Any encoder failure is swallowed, so the caller gets no sign that the PNG was
                // not written.
                DcBitmapEncoder.Save(img, fileName, ImageFileType.PNG, new Dictionary<string, string>());
            }
            catch (Exception)
            {
            }
        }

        public static void SetMessageBoxOptions(FrameworkElement control)
        {
            // A right-to-left control replaces the stored value with both RTL flags, and an RTL UI
            // culture ORs them in. Nothing here resets the value to None once it is set.
            if (control != null && control.FlowDirection == FlowDirection.RightToLeft)
            {
                messageBoxOptions = (int)(MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
            if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                messageBoxOptions |= (int)(MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
        }
        public static MessageBoxOptions GetMessageBoxOptions()
        {
            // Turns the stored number back into the WPF enum for the message box call.
            return (MessageBoxOptions)messageBoxOptions;
        }

        public static void SetRtlLayout(Control control)
        {
        }
        public static void WriteLogToFile(string message)
        {
            try
            {
                // The line is appended only when the log folder already exists, and any write
                // error is dropped.
                if (Directory.Exists(logDir))
                {
                    File.AppendAllText(logPath, message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
        public static void WriteLogToFile(string format, params object[] args)
        {
            try
            {
                if (Directory.Exists(logDir))
                {
                    // Does plain text substitution of "{0}", "{1}" and so on, without format
                    // specifiers. ("saved {0} in {1}", "a.pdf", 12) gives "saved a.pdf in 12". A
                    // null argument throws inside the try, and the line is dropped.
                    for (int i = 0; i < args.Length; i++)
                    {
                        format = format.Replace("{" + i + "}", args[i].ToString());

                    }
                    File.AppendAllText(logPath, format + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
