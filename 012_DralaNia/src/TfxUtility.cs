using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ReceiptDB.Model;
using DralaNia.Model;

namespace TfxUtility
{
    /// <summary>
    /// The tax categories of the category information file that ships with the program: one
    /// category a line, "Id, Schedule, Category, TaxNumber" separated by tabs, where TaxNumber is
    /// the category's reference number in the Tax Exchange Format (TXF).
    /// </summary>
    public class TaxCategoryUtility
    {
        readonly Dictionary<int, TaxCategory> categories = new Dictionary<int, TaxCategory>();

        public TaxCategoryUtility(string path)
        {
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var fields = line.Split('\t');
                if (fields.Length < 4 || !int.TryParse(fields[0], out var id))
                {
                    continue;
                }
                categories[id] = new TaxCategory
                {
                    Id = id,
                    Schedule = fields[1],
                    Category = fields[2],
                    TaxNumber = int.TryParse(fields[3], out var number) ? number : 0,
                };
            }
        }

        /// <summary>
        /// The categories in the order of the file.
        /// </summary>
        public IEnumerable<TaxCategory> Categories => categories.Values;

        /// <summary>
        /// Empty for an unknown id.
        /// </summary>
        public string GetCategoryFromID(int id)
        {
            return categories.TryGetValue(id, out var category) ? category.Category : string.Empty;
        }

        public string GetScheduleFromID(int id)
        {
            return categories.TryGetValue(id, out var category) ? category.Schedule : string.Empty;
        }

        /// <summary>
        /// The TXF reference number; 0 for an unknown id.
        /// </summary>
        public int GetTaxNumberFromID(int id)
        {
            return categories.TryGetValue(id, out var category) ? category.TaxNumber : 0;
        }
    }

    /// <summary>
    /// Writes receipts as a Tax Exchange Format (TXF, version 042) file for tax software: one
    /// detail record per receipt under the reference number of its tax category.
    /// </summary>
    public class TurboTaxWrite
    {
        readonly TaxCategoryUtility categories;

        /// <param name="categoryInfoPath">The category information file.</param>
        public TurboTaxWrite(string categoryInfoPath)
        {
            categories = new TaxCategoryUtility(categoryInfoPath);
        }

        public void Write(string fileName, List<ReceiptInfo> receipts)
        {
            using (var writer = new StreamWriter(fileName, false, Encoding.ASCII))
            {
                writer.WriteLine("V042");
                writer.WriteLine("ADralaNia");
                writer.WriteLine("D" + DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                writer.WriteLine("^");
                foreach (var receipt in receipts)
                {
                    writer.WriteLine("TD");
                    writer.WriteLine("N" + categories.GetTaxNumberFromID(receipt.TaxCategory));
                    writer.WriteLine("C1");
                    writer.WriteLine("L1");
                    writer.WriteLine("D" + (receipt.DateIssued ?? receipt.CreatedDate).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                    writer.WriteLine("$" + receipt.Total.ToString("0.00", CultureInfo.InvariantCulture));
                    writer.WriteLine("P" + receipt.Vendor);
                    if (!string.IsNullOrEmpty(receipt.Description))
                    {
                        writer.WriteLine("X" + receipt.Description.Replace("\r", " ").Replace("\n", " "));
                    }
                    writer.WriteLine("^");
                }
            }
        }
    }
}
