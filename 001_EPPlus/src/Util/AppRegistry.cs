/*
 * Reads installation details for the application: its own folder from the executing assembly, and
 * from the local-machine registry its version and a priority-ordered list of extra template
 * folders. IsInformationFirstLaunch and UpdateInformationVersion work as a pair around a version
 * stored in user settings, so information is flagged as new once per version increase. Registry
 * and parse failures are swallowed and turned into null, empty or false results instead of
 * exceptions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;

namespace EPPlus.Util
{
    /// <summary>
    /// アプリケーション設定／レジストリ格納情報を取得するクラス
    /// </summary>
    internal class AppRegistry
    {
        #region フィールド

        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE. GetExtTemplateDirList searches both the 32-bit and
        /// 64-bit views, while GetAppVersion reads only the 32-bit one.
        /// </summary>
        private static readonly string RegKey_PhotoPlus = @"Software\MIVOLIX\PhotoPlus";
        private static readonly string RegVal_InstallPath = @"Path";
        private static readonly string RegVal_Priority = @"Priority";

        #endregion

        #region メソッド
        /// <summary>
        /// Location is the full path of the loaded assembly file, so its directory is the folder
        /// the program runs from.
        /// </summary>
        public static string GetInstallDir()
        {
            //実行ファイル位置を参照する。
            var address = Assembly.GetExecutingAssembly().Location;
            //Locationで返って来るのは実行ファイルのパスなので、
            //そのディレクトリを取得する。
            var result = Path.GetDirectoryName(address);

            return result;
        }

        /// <summary>
        /// 追加テンプレート出力先のディレクトリリストを取得する
        /// </summary>
        /// <returns></returns>
        public static List<string> GetExtTemplateDirList()
        {
            RegistryKey regPhotoPlus = null;
            try
            {
                // Tries the 32-bit view first; any exception while opening leaves regPhotoPlus
                // null.
                regPhotoPlus = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(RegKey_PhotoPlus);
                if (regPhotoPlus == null)
                {
                    // 64bitのレジストリビューも調べる
                    regPhotoPlus = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(RegKey_PhotoPlus);
                }
            }
            catch { } //Do nothing

            // A missing key, or a failure while opening it, returns null rather than an empty
            // list.
            if (regPhotoPlus == null) { return null; }
            if (regPhotoPlus.GetSubKeyNames() == null) { return null; }

            // 優先度順にソートしておくためのリストを生成
            var dirList = new SortedList<int, string>();

            // PhotoPlusのサブキー（他のテンプレートアプリに対応するディレクトリ）を順に舐める
            foreach (var subKey in regPhotoPlus.GetSubKeyNames())
            {
                var sub = regPhotoPlus.OpenSubKey(subKey);
                if (sub == null) { continue; }

                // 値を取得
                var path = sub.GetValue(RegVal_InstallPath) as string;
                // Priority must be a DWORD value, which reads back as int; any other kind gives
                // null, and the subkey is skipped, as are subkeys with no Path or an empty one.
                var priority = sub.GetValue(RegVal_Priority) as int?;

                // 取得失敗（取得できない）したものは捨てる
                if (String.IsNullOrEmpty(path)) { continue; }
                if (priority == null) { continue; }

                // 同じ優先度が指定されていたら、あとから来たものを捨てる
                if (dirList.ContainsKey(priority.Value)) { continue; }

                // リストにパスを追加
                dirList.Add(priority.Value, path);
            }

            // 優先度順に並び替えた結果をリスト化する
            var result = new List<string>();
            // SortedList keeps its keys ascending, so the smallest priority number comes first.
            // For example, subkeys with priorities 2, 1 and 2 give the priority-1 path, then the
            // first priority-2 path in GetSubKeyNames order.
            foreach (string val in dirList.Values)
            {
                result.Add(val);
            }

            return result;
        }

        /// <summary>
        /// 初回情報表示用URLを表示するかどうか
        /// </summary>
        /// <returns>初回情報表示用URLを表示する場合はtrue</returns>
        /// <remarks>
        /// 前回表示時のバージョン番号を控えておき、
        /// バージョン番号が上がったらURL表示をするようにしている。
        /// </remarks>
        public static bool IsInformationFirstLaunch()
        {
            // Any exception, including a version string that Version cannot parse, is treated as
            // nothing new, and the method returns false.
            try
            {
                var nowVersion = GetAppVersion();
                // Without a readable version in the registry there is nothing to compare, so
                // nothing is flagged as new.
                if (string.IsNullOrEmpty(nowVersion))
                {
                    return false;
                }

                Version newValue = new Version(nowVersion);

                // With no version recorded yet, as on a first run, the information counts as new.
                if (string.IsNullOrEmpty(Properties.Settings.Default.InformationVersion))
                {
                    return true;
                }
                else
                {
                    Version oldValue = new Version(Properties.Settings.Default.InformationVersion);
                    // Version compares component by component as numbers, so 2.10 is newer than
                    // 2.9 even though it sorts lower as text.
                    return newValue.CompareTo(oldValue) > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 初回情報表示用URLを表示するかどうかを設定
        /// </summary>
        public static void UpdateInformationVersion()
        {
            try
            {
                var nowVersion = GetAppVersion();

                // Records the current version, so IsInformationFirstLaunch returns false until the
                // registry version rises. A null or empty version is stored as is, and errors are
                // ignored.
                Properties.Settings.Default.InformationVersion = nowVersion;
                Properties.Settings.Default.Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// アプリケーションのバージョン情報を取得する。
        /// </summary>
        /// <returns>バージョン</returns>
        public static string GetAppVersion()
        {
            try
            {
                // Only the 32-bit registry view is read here.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(RegKey_PhotoPlus))
                {
                    if (key == null)
                    {
                        return string.Empty;
                    }
                    // Returns null, not an empty string, when the key exists but Version is absent
                    // or not a string value.
                    return key?.GetValue(@"Version") as string;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
