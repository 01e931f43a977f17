using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DralaNia
{
    /// <summary>
    /// Writes the selected rows of the receipt list as a CSV file: the visible columns in the
    /// order shown, under their headers, each cell as the list copies it.
    /// </summary>
    public class CSVExporter
    {
        /// <summary>
        /// False when the file cannot be written.
        /// </summary>
        public bool Export(string fileName, DataGrid dataGrid)
        {
            var columns = dataGrid.Columns
                .Where(x => x.Visibility == Visibility.Visible)
                .OrderBy(x => x.DisplayIndex)
                .ToList();
            var selected = new HashSet<object>(dataGrid.SelectedItems.Cast<object>());
            var rows = dataGrid.Items.Cast<object>()
                .Where(x => selected.Contains(x))
                .Select(item => columns.Select(x => x.OnCopyingCellClipboardContent(item)?.ToString()).ToList())
                .ToList();
            return Write(fileName, columns.Select(x => x.Header?.ToString()).ToList(), rows);
        }

        /// <summary>
        /// One line for the header and one for each row, in UTF-8 with a byte order mark so that
        /// spreadsheets read it as such. A value holding a comma, quote or line break is quoted.
        /// </summary>
        public bool Write(string fileName, IEnumerable<string> header, IEnumerable<IEnumerable<string>> rows)
        {
            try
            {
                using (var writer = new StreamWriter(fileName, false, new UTF8Encoding(true)))
                {
                    writer.WriteLine(ToLine(header));
                    foreach (var row in rows)
                    {
                        writer.WriteLine(ToLine(row));
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        static string ToLine(IEnumerable<string> values)
        {
            return string.Join(",", values.Select(Quote));
        }

        static string Quote(string value)
        {
            value = value ?? string.Empty;
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
