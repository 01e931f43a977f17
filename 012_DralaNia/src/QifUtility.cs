using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ReceiptDB.Model;

namespace QifUtility
{
    /// <summary>
    /// Writes receipts as Quicken Interchange Format (QIF) transactions: one per receipt, spent
    /// (a negative amount) on its date, with its vendor as payee and its category.
    /// </summary>
    public class QifWriter
    {
        /// <param name="isUseAccount">Name the account the transactions belong to; otherwise
        /// Quicken asks for it, and they are cash transactions.</param>
        public void Write(string fileName, List<ReceiptInfo> receipts, bool isUseAccount, string accountName, string accountType)
        {
            var type = isUseAccount && !string.IsNullOrEmpty(accountType) ? accountType : "Cash";
            using (var writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
            {
                if (isUseAccount)
                {
                    writer.WriteLine("!Account");
                    writer.WriteLine("N" + accountName);
                    writer.WriteLine("T" + type);
                    writer.WriteLine("^");
                }
                writer.WriteLine("!Type:" + type);
                foreach (var receipt in receipts)
                {
                    writer.WriteLine("D" + (receipt.DateIssued ?? receipt.CreatedDate).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                    writer.WriteLine("T" + (-receipt.Total).ToString("0.00", CultureInfo.InvariantCulture));
                    if (!string.IsNullOrEmpty(receipt.InvoiceNo))
                    {
                        writer.WriteLine("N" + receipt.InvoiceNo);
                    }
                    writer.WriteLine("P" + receipt.Vendor);
                    if (!string.IsNullOrEmpty(receipt.Category))
                    {
                        writer.WriteLine("L" + receipt.Category + (string.IsNullOrEmpty(receipt.SubCategory) ? string.Empty : ":" + receipt.SubCategory));
                    }
                    if (!string.IsNullOrEmpty(receipt.Description))
                    {
                        writer.WriteLine("M" + receipt.Description.Replace("\r", " ").Replace("\n", " "));
                    }
                    writer.WriteLine("^");
                }
            }
        }
    }

    /// <summary>
    /// Reads the categories and accounts a QIF file names.
    /// </summary>
    public class QifReader
    {
        /// <param name="fieldNames">The categories, "Category:Sub" for a sub-category: those of the
        /// category list and those the transactions use, each once.</param>
        /// <param name="typeNames">The accounts, as (name, type).</param>
        public void Read(string fileName, out List<string> fieldNames, out List<Tuple<string, string>> typeNames)
        {
            fieldNames = new List<string>();
            typeNames = new List<Tuple<string, string>>();

            var section = string.Empty;
            var fields = new Dictionary<char, string>();
            foreach (var rawLine in File.ReadAllLines(fileName))
            {
                var line = rawLine.TrimEnd();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line[0] == '!')
                {
                    // "!Option:..." and "!Clear:..." switch settings, not the kind of records.
                    if (!line.StartsWith("!Option", StringComparison.OrdinalIgnoreCase) && !line.StartsWith("!Clear", StringComparison.OrdinalIgnoreCase))
                    {
                        section = line.Substring(1);
                    }
                    fields.Clear();
                    continue;
                }
                if (line[0] != '^')
                {
                    fields[line[0]] = line.Substring(1);
                    continue;
                }

                string value;
                if (string.Equals(section, "Account", StringComparison.OrdinalIgnoreCase))
                {
                    if (fields.TryGetValue('N', out value) && !typeNames.Any(x => x.Item1 == value))
                    {
                        typeNames.Add(Tuple.Create(value, fields.TryGetValue('T', out var type) ? type : string.Empty));
                    }
                }
                else if (string.Equals(section, "Type:Cat", StringComparison.OrdinalIgnoreCase))
                {
                    if (fields.TryGetValue('N', out value))
                    {
                        AddCategory(fieldNames, value);
                    }
                }
                else if (section.StartsWith("Type:", StringComparison.OrdinalIgnoreCase))
                {
                    if (fields.TryGetValue('L', out value))
                    {
                        AddCategory(fieldNames, value);
                    }
                }
                fields.Clear();
            }
        }

        /// <summary>
        /// A transfer to another account ("[Account]") and a class after '/' are no category.
        /// </summary>
        static void AddCategory(List<string> categories, string value)
        {
            var slash = value.IndexOf('/');
            if (slash >= 0)
            {
                value = value.Substring(0, slash);
            }
            if (value.Length == 0 || value.StartsWith("["))
            {
                return;
            }
            if (!categories.Contains(value))
            {
                categories.Add(value);
            }
        }
    }
}
