using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace EPPlus.Util
{
    /// <summary>
    /// Debug log, switched on by the /log start-up parameter. Each line carries the time, the
    /// level, the thread and the calling class and method; nothing is written while IsEnabled is
    /// false.
    /// </summary>
    public class LogUtil
    {
        private static readonly LogUtil _instance = new LogUtil();
        private static readonly string LogFileName = "EPPlus.log";
        private readonly object _lock = new object();

        public static LogUtil GetInstance()
        {
            return _instance;
        }

        public bool IsEnabled { get; set; }

        /// <summary>The file the log is appended to, in AppConfig's debug folder.</summary>
        public string LogFilePath
        {
            get { return Path.Combine(AppConfig.GetDebugDirPath(), LogFileName); }
        }

        public void I(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
        {
            Write("I", message, memberName, filePath);
        }

        public void W(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
        {
            Write("W", message, memberName, filePath);
        }

        public void E(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
        {
            Write("E", message, memberName, filePath);
        }

        /// <summary>
        /// Writes the process start time and the machine and program versions at the head of a
        /// logging run.
        /// </summary>
        public void WriteSystemInfo(string startUpTime)
        {
            I("StartUpTime: " + startUpTime);
            I("OS: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " 64bit" : " 32bit"));
            I("CLR: " + Environment.Version + (Environment.Is64BitProcess ? " 64bit process" : " 32bit process"));
            I("Application: " + Assembly.GetExecutingAssembly().GetName().Version);
            I("Culture: " + CultureInfo.CurrentCulture.Name + " / UI " + CultureInfo.CurrentUICulture.Name);
        }

        private void Write(string level, string message, string memberName, string filePath)
        {
            if (!IsEnabled)
            {
                return;
            }

            // The file name of the caller stands for its class, for example "App.xaml.cs" gives "App".
            string className = Path.GetFileName(filePath ?? "");
            int dot = className.IndexOf('.');
            if (dot > 0)
            {
                className = className.Substring(0, dot);
            }
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] [{2}] {3}.{4} {5}",
                DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, className, memberName, message);
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
