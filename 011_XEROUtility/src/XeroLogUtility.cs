/*
 * Appends plain-text log lines to xero.log in the roaming application data folder. WriteLogToFile
 * writes one message per call, and OutputException registers a handler that logs each first-chance
 * exception in the app domain; both share the path fields.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;

namespace XEROUtility
{
    class XeroLogUtility
    {
        private static string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"mivolix\ScanSmart\");
        private static string logPath = Path.Combine(logDir, "xero.log");

        public static void WriteLogToFile(string message)
        {
            // Any exception is swallowed, so logging never throws to the caller.
            try
            {
                DateTime currentDTime = DateTime.Now;

                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }

                // Messages containing "Call" get a tab and the local timestamp appended; others
                // are written unchanged.
                if (message.Contains(@"Call"))
                {
                    File.AppendAllText(logPath, message + "\t" + currentDTime + Environment.NewLine);
                }
                else
                {
                    File.AppendAllText(logPath, message + Environment.NewLine);
                }
            }
            catch
            {

            }
        }

        public static void OutputException()
        {
            try
            {
                // Each call adds another handler, so calling this twice logs every exception
                // twice.
                AppDomain.CurrentDomain.FirstChanceException += (o, e) =>
                {
                    string medName = e.Exception.TargetSite.Name;
                    string message = e.Exception.Message;

                    var logMsg = $"例外が{medName}で発生。プログラムは継続します。\r\nエラーメッセージ：{message}";
                    // The handler runs when the exception is first thrown, before any catch block.
                    File.AppendAllText(logPath, logMsg + Environment.StackTrace.ToString() + Environment.NewLine + Environment.NewLine);
                };
            }
            catch
            {

            }
        }
    }
}
