using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ScanManager
{
    /// <summary>
    /// Writes the index log of a save: one record per saved page with the values of the log
    /// setting's keys, read from the page properties of the image database. CSV gets a header line
    /// when the file is new; XML keeps one Page element per record under IndexLog.
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(LogSetting setting, string imageFolder, IImageDatabase database)
        {
            if (!setting.CreateLog)
            {
                return;
            }
            var folder = setting.LogLocation == LogSetting.LogLocationIndex.CustomFolder ? setting.LogPath : imageFolder;
            Directory.CreateDirectory(folder);
            var keys = setting.GetKeys().Where(k => !string.IsNullOrEmpty(k)).ToArray();
            if (setting.LogFormat == LogSetting.LogFormatIndex.XML)
            {
                var path = Path.Combine(folder, setting.LogFileName + ".xml");
                var doc = !setting.OverwriteFile && File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("IndexLog"));
                for (int i = 0; i < database.ItemCount; i++)
                {
                    doc.Root.Add(new XElement("Page", keys.Select(k => new XElement(k, Value(database, i, k)))));
                }
                doc.Save(path);
            }
            else
            {
                var path = Path.Combine(folder, setting.LogFileName + ".csv");
                var append = !setting.OverwriteFile && File.Exists(path);
                var text = new StringBuilder();
                if (!append)
                {
                    text.AppendLine(string.Join(",", keys.Select(Quote)));
                }
                for (int i = 0; i < database.ItemCount; i++)
                {
                    text.AppendLine(string.Join(",", keys.Select(k => Quote(Value(database, i, k)))));
                }
                if (append)
                {
                    File.AppendAllText(path, text.ToString(), Encoding.UTF8);
                }
                else
                {
                    File.WriteAllText(path, text.ToString(), Encoding.UTF8);
                }
            }
        }

        private static string Value(IImageDatabase database, int index, string key)
        {
            return database.GetImageProperty(index, key)?.ToString() ?? string.Empty;
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
