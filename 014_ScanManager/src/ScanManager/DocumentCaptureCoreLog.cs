/*
 * Appends plain-text lines to a shared log file in the common application data folder, through one
 * lazily created instance. The first access to Instance in a process deletes any log left from
 * earlier runs. After that, each write appends a line. Writes happen only when the log folder
 * already exists, because nothing here creates it. Any error during a write is ignored.
 */
using System;
using System.IO;

namespace ScanManager
{
    /// <summary>
    /// DocumentCaptureCore.dll専用のログ出力クラス
    /// </summary>
    class DocumentCaptureCoreLog
    {
        private static DocumentCaptureCoreLog _instance = null;
        static string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"mivolix\ScanSmart\");
        static string logPath = Path.Combine(logDir, "DocumentCaptureCore.log");

        public static DocumentCaptureCoreLog Instance
        {
            // The old log is deleted only when the instance is first created. Later accesses reuse
            // the instance and keep appending.
            get {
                if (_instance == null)
                {
                    _instance = new DocumentCaptureCoreLog();
                    if (System.IO.Directory.Exists(logDir) && System.IO.File.Exists(logPath))
                    {
                        System.IO.File.Delete(logPath);
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// ログファイルにメッセージをログ出力する
        /// </summary>
        public void WriteLogToFile(string message)
        {
            try
            {
                // If the folder is missing, the message is silently dropped.
                if (System.IO.Directory.Exists(logDir))
                {
                    System.IO.File.AppendAllText(logPath, message + Environment.NewLine);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// ログファイルにメッセージをログ出力する
        /// </summary>
        public void WriteLogToFile(string format, params object[] args)
        {
            try
            {
                if (System.IO.Directory.Exists(logDir))
                {
                    // Only exact placeholders such as {0} are replaced. A placeholder with a
                    // format, such as {0:X}, is left as text. A null argument throws, and the
                    // catch then drops the whole message.
                    for (int i = 0; i < args.Length; i++)
                    {
                        format = format.Replace("{" + i + "}", args[i].ToString());
                    }
                    System.IO.File.AppendAllText(logPath, format + Environment.NewLine);
                }
            }
            catch
            { }
        }
    }
}
