/*
 * Moves address-book records between the database and CSV files. Export reads every stored
 * address, turns each into a dictionary keyed by header and writes those values under the fixed
 * SENDEE_CSV_HEADERS columns. Import parses the CSV into header-keyed rows. It tries UTF-8 and
 * then Shift_JIS until the header row shares a name with Resources\AddressHeader.json, then maps
 * each row to a new address using that file's lists of alternative header names per field, cutting
 * values to fixed lengths. Rows with neither a family nor a first name are skipped, and all added
 * rows are saved together.
 */
using CsvHelper;
using EPPlus.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EPPlus.Util
{
    internal static class EcnFileUtil
    {
        /// <summary>
        /// The relative path resolves against the process's current directory. The JSON maps field
        /// keys such as familyName or jointName1 to arrays of header spellings.
        /// </summary>
        private static readonly string AddressHeaderFilePath = @"Resources\AddressHeader.json";

        /// <summary>
        /// Matches one whitespace character and also lists the ideographic space. It is used to
        /// strip spaces from header names and values and to split a full name.
        /// </summary>
        private static readonly Regex spaceRegex = new Regex(@"[\s　]");

        private static readonly string FAMILY_NAME_CSV_HEADER = "姓";
        private static readonly string FIRST_NAME_CSV_HEADER = "名";
        private static readonly string FURIGANA_CSV_HEADER = "フリガナ";
        private static readonly string HONORIFIC_CSV_HEADER = "敬称";
        private static readonly string POSTCODE_CSV_HEADER = "自宅 7桁〒";
        private static readonly string ADDRESS_1_CSV_HEADER = "住所１";
        private static readonly string ADDRESS_2_CSV_HEADER = "住所２";
        private static readonly string COMPANY_NAME_CSV_HEADER = "会社名";
        private static readonly string COMPANY_COLORIO_NAME_CSV_HEADER = "会社名_カラリオ";
        private static readonly string DEPARTMENT_NAME_CSV_HEADER = "部署名";
        private static readonly string DEPARTMENT_COLORIO_NAME_CSV_HEADER = "部署名_カラリオ";
        private static readonly string POSITION_NAME_CSV_HEADER = "役職名";
        private static readonly string POSITION_COLORIO_NAME_CSV_HEADER = "役職名_カラリオ";
        private static readonly string YEAR_1_COLORIO_CSV_HEADER = "年1_カラリオ";
        private static readonly string YEAR_1_MOURNING_COLORIO_CSV_HEADER = "年1(喪中)_カラリオ";
        private static readonly string YEAR_1_SENT_COLORIO_CSV_HEADER = "年1(送済)_カラリオ";
        private static readonly string YEAR_1_RECEIPT_COLORIO_CSV_HEADER = "年1(受領)_カラリオ";
        private static readonly string YEAR_2_COLORIO_CSV_HEADER = "年2_カラリオ";
        private static readonly string YEAR_2_MOURNING_COLORIO_CSV_HEADER = "年2(喪中)_カラリオ";
        private static readonly string YEAR_2_SENT_COLORIO_CSV_HEADER = "年2(送済)_カラリオ";
        private static readonly string PRINT_LOG_CSV_HEADER = "印刷履歴";
        private static readonly string[] JOINT_NAME_CSV_HEADERS = new[] { "連名1", "連名2", "連名3", "連名4", "連名5" };
        private static readonly string[] JOINT_NAME_HONORIFIC_CSV_HEADERS = new[] { "敬称(連名１)", "敬称(連名２)", "敬称(連名３)", "敬称(連名４)", "敬称(連名５)" };

        /// <summary>
        /// Column order of the exported CSV; columns the export dictionary lacks, such as the year
        /// columns, are written as empty fields.
        /// </summary>
        private static readonly string[] SENDEE_CSV_HEADERS = new[]
        {
            FAMILY_NAME_CSV_HEADER,
            FIRST_NAME_CSV_HEADER,
            FURIGANA_CSV_HEADER,
            HONORIFIC_CSV_HEADER,
            POSTCODE_CSV_HEADER,
            ADDRESS_1_CSV_HEADER,
            ADDRESS_2_CSV_HEADER,
            COMPANY_COLORIO_NAME_CSV_HEADER,
            DEPARTMENT_COLORIO_NAME_CSV_HEADER,
            POSITION_COLORIO_NAME_CSV_HEADER,
            YEAR_1_COLORIO_CSV_HEADER,
            YEAR_1_MOURNING_COLORIO_CSV_HEADER,
            YEAR_1_SENT_COLORIO_CSV_HEADER,
            YEAR_1_RECEIPT_COLORIO_CSV_HEADER,
            YEAR_2_COLORIO_CSV_HEADER,
            YEAR_2_MOURNING_COLORIO_CSV_HEADER,
            YEAR_2_SENT_COLORIO_CSV_HEADER,
            PRINT_LOG_CSV_HEADER,
            JOINT_NAME_CSV_HEADERS[0],
            JOINT_NAME_CSV_HEADERS[1],
            JOINT_NAME_CSV_HEADERS[2],
            JOINT_NAME_CSV_HEADERS[3],
            JOINT_NAME_CSV_HEADERS[4],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[0],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[1],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[2],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[3],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[4]
        };

        /// <summary>
        /// データベースからCSV出力用のDictionaryを生成する
        /// </summary>
        private static IEnumerable<Dictionary<string, string>> ReadDatabase()
        {
            // Because the method is an iterator, the context stays open for the whole enumeration
            // and is disposed only when the caller's foreach ends or is abandoned.
            using (var db = AddressContext2.Create())
            {
                foreach (var d in db.Addresses)
                {
                    Dictionary<string, string> temp = new Dictionary<string, string>()
                    {
                        { FAMILY_NAME_CSV_HEADER, d.Sendee.FamilyName },
                        { FIRST_NAME_CSV_HEADER, d.Sendee.FirstName },
                        { FURIGANA_CSV_HEADER, d.Sendee.NameFurigana },
                        { HONORIFIC_CSV_HEADER, d.Sendee.Honorific },
                        { COMPANY_COLORIO_NAME_CSV_HEADER, d.Sendee.CompanyName },
                        { DEPARTMENT_COLORIO_NAME_CSV_HEADER, d.Sendee.DepartmentName },
                        { POSITION_COLORIO_NAME_CSV_HEADER, d.Sendee.PositionName },
                        { ADDRESS_1_CSV_HEADER, d.Address1 },
                        { ADDRESS_2_CSV_HEADER, d.Address2 },
                        { POSTCODE_CSV_HEADER, d.Postcode },
                        { PRINT_LOG_CSV_HEADER, ((int)d.PrintLog).ToString() }
                    };
                    // Zip stops at the shorter sequence, so at most five joint names are exported;
                    // a record with fewer leaves the remaining keys absent, and they are later
                    // written as empty fields.
                    foreach (var pair in d.JointNames.Zip(JOINT_NAME_CSV_HEADERS,
                        (jointName, csvHeader) => new KeyValuePair<string, DatabaseJointName>(csvHeader, jointName)))
                    {
                        temp[pair.Key] = pair.Value.Name;
                    }
                    foreach (var pair in d.JointNames.Zip(JOINT_NAME_HONORIFIC_CSV_HEADERS,
                        (jointName, csvHeader) => new KeyValuePair<string, DatabaseJointName>(csvHeader, jointName)))
                    {
                        temp[pair.Key] = pair.Value.Honorific;
                    }

                    yield return temp;
                }
            }
        }

        /// <summary>
        /// データベースから全宛先をCSVに出力する
        /// </summary>
        public static void WriteCsvFromDatabase(string csvPath)
        {
            // Nothing is queried yet; the database is read lazily inside the row loop below, after
            // the header line has been written.
            IEnumerable<Dictionary<string, string>> rows = ReadDatabase();
            using (var writer = File.CreateText(csvPath))
            using (var csv = new CsvWriter(writer))
            {
                foreach (var header in SENDEE_CSV_HEADERS)
                {
                    csv.WriteField(header);
                }
                csv.NextRecord();

                foreach (var row in rows)
                {
                    foreach (var header in SENDEE_CSV_HEADERS)
                    {
                        // Keys are matched exactly, and a key that is absent produces an empty
                        // field so every row keeps the same column count.
                        if (row.ContainsKey(header)) csv.WriteField(row[header]);
                        else csv.WriteField(string.Empty);
                    }
                    csv.NextRecord();
                }
            }
        }

        /// <summary>
        /// CSVからデータベースに宛先を読み込む
        /// </summary>
        /// <param name="csvPath">ファイルパス</param>
        /// <returns>
        /// true  - 成功した場合
        /// false - 宛先一覧表と一致しなかったとき
        /// </returns>
        public static bool WriteDatabaseFromCsv(string csvPath)
        {
            // ParseSendeeCsv is lazy, so First() opens the file only to read the header keys, and
            // the foreach further down opens and parses it again from the start. First() throws if
            // the file has no data row after the header.
            var rows = ParseSendeeCsv(csvPath, Encoding.UTF8);
            if (!IsValidEncoding(rows.First().Select(pair => pair.Key)))
            {
                // Fallback for Shift_JIS files, whose Japanese headers do not decode under UTF-8
                // and so match none of the configured names.
                rows = ParseSendeeCsv(csvPath, Encoding.GetEncoding("shift_jis"));
                if (!IsValidEncoding(rows.First().Select(pair => pair.Key)))
                {
                    return false;
                }
            }

            using (var db = AddressContext2.Create())
            {
                foreach (var row in rows)
                {
                    DatabaseAddress2 address = CreateDatabaseAddress(row);
                    // Rows with neither name part, such as blank lines, are left out of the
                    // database.
                    if (string.IsNullOrEmpty(address.Sendee?.FamilyName) &&
                        string.IsNullOrEmpty(address.Sendee?.FirstName))
                    {
                        continue;
                    }

                    db.Addresses.Add(address);
                }
                // A single SaveChanges after the loop commits the import as one batch; an
                // exception thrown earlier, for example from int.Parse, means nothing from this
                // import is saved.
                db.SaveChanges();
            }
            return true;
        }

        private static bool IsValidEncoding(IEnumerable<string> importFileCsvheaderNames)
        {
            IEnumerable<string> addressHeaderFileHeaderNames =
                from pair in LoadOtherCompanyCsvHeaderNames(AddressHeaderFilePath)
                from headerName in pair.Value
                select headerName;
            // The encoding counts as correct when at least one header of the file exactly equals
            // any spelling in the header file. The JSON is read again on each call.
            return importFileCsvheaderNames.Intersect(addressHeaderFileHeaderNames).Any();
        }

        private static DatabaseAddress2 CreateDatabaseAddress(Dictionary<string, string> dictionary)
        {
            // The header file is read again for every row. Each key used below must exist in it,
            // or the indexer throws KeyNotFoundException.
            var header4Names = LoadOtherCompanyCsvHeaderNames(AddressHeaderFilePath);

            string familyName = GetValue(dictionary, header4Names["familyName"]);
            string firstName = GetValue(dictionary, header4Names["firstName"]);
            if (string.IsNullOrEmpty(familyName) && string.IsNullOrEmpty(firstName))
            {
                // When both separate name columns are empty, a single full-name column is split on
                // whitespace: "AA BB CC" gives family "AA" and first "BB", "CC" is dropped, and a
                // name with no space leaves firstName null.
                string name = GetValue(dictionary, header4Names["name"]).Trim();
                string[] split = spaceRegex.Split(name);
                familyName = split.ElementAtOrDefault(0);
                firstName = split.ElementAtOrDefault(1);
            }
            familyName = Cut(familyName, 10);
            firstName = Cut(firstName, 10);

            string postcode = GetValue(dictionary, header4Names["postcode"]);
            if (postcode != null)
            {
                // Only digits are kept, and then at most seven of them: "123-4567" becomes
                // "1234567".
                postcode = Regex.Replace(postcode, @"[^\d]", string.Empty);
                postcode = Cut(postcode, 7);
            }

            PrintLog printLog = PrintLog.None;
            // The string overload of GetValue matches any header that contains this text, not just
            // an equal one.
            if (!string.IsNullOrEmpty(GetValue(dictionary, PRINT_LOG_CSV_HEADER)))
            {
                // int.Parse throws on non-numeric text, which ends the whole import; any number is
                // cast to PrintLog without a range check.
                printLog = (PrintLog)int.Parse(GetValue(dictionary, PRINT_LOG_CSV_HEADER));
            }

            // The multi-column address is cut to 30 characters. The single address1 column is used
            // only when that result is empty or whitespace.
            string address1 = GetHagakiKitAddress(dictionary, header4Names["addressHagakiKit"], 30);
            if (string.IsNullOrWhiteSpace(address1))
            {
                address1 = GetValue(dictionary, header4Names["address1"], 30);
            }
            string address2 = GetValue(dictionary, header4Names["address2"], 30);
            string address3 = GetValue(dictionary, header4Names["address3"], 30);

            return new DatabaseAddress2
            {
                Sendee = new DatabaseSendee
                {
                    FamilyName = familyName,
                    FirstName = firstName,
                    NameFurigana = GetValue(dictionary, header4Names["nameKana"], 30),
                    Honorific = GetHonorific(dictionary, header4Names["nameTitle"]),
                    CompanyName = GetValue(dictionary, COMPANY_NAME_CSV_HEADER, 50),
                    DepartmentName = GetValue(dictionary, DEPARTMENT_NAME_CSV_HEADER, 50),
                    PositionName = GetValue(dictionary, POSITION_NAME_CSV_HEADER, 50)
                },
                Postcode = postcode,
                Address1 = address1,
                Address2 = address2 + address3,
                JointNames = new[]
                {
                    new DatabaseJointName { Name = GetValue(dictionary, header4Names["jointName1"], 10), Honorific = GetHonorific(dictionary, header4Names["jointName1Title"]) },
                    new DatabaseJointName { Name = GetValue(dictionary, header4Names["jointName2"], 10), Honorific = GetHonorific(dictionary, header4Names["jointName2Title"]) },
                    new DatabaseJointName { Name = GetValue(dictionary, header4Names["jointName3"], 10), Honorific = GetHonorific(dictionary, header4Names["jointName3Title"]) },
                    new DatabaseJointName { Name = GetValue(dictionary, header4Names["jointName4"], 10), Honorific = GetHonorific(dictionary, header4Names["jointName4Title"]) },
                    new DatabaseJointName { Name = GetValue(dictionary, header4Names["jointName5"], 10), Honorific = GetHonorific(dictionary, header4Names["jointName5Title"]) }
                },
                PrintLog = printLog
            };
        }

        /// <summary>
        /// Honorificの値を検査する。不正な場合は正常なものに置換する
        /// </summary>
        private static string GetHonorific(Dictionary<string, string> dictionary, IEnumerable<string> headerNames)
        {
            // A value outside the dialog's list, including the empty string returned for a missing
            // column, is replaced by the list's second entry, so the list needs at least two
            // items.
            string honorific = GetValue(dictionary, headerNames);
            List<string> Honorifics = Dialog.SendeeEditDialog.Honorifics;
            if (Honorifics.Contains(honorific))
            {
                return honorific;
            }
            return Honorifics[1];
        }

        private static string GetHagakiKitAddress(Dictionary<string, string> dictionary, IEnumerable<string> headerNames, int maxLength = int.MaxValue)
        {
            // Unlike GetValue, this joins the values of every matching column in the configured
            // order. Keys are matched exactly after spaces are removed from the configured names
            // only, and spaces are removed from the values as well.
            IEnumerable<string> spaceRemovedHeaderNames = headerNames.Select(headerName => spaceRegex.Replace(headerName, string.Empty));
            string address = "";
            foreach (string spaceRemovedHeaderName in spaceRemovedHeaderNames)
            {
                if (dictionary.ContainsKey(spaceRemovedHeaderName))
                {
                    address += spaceRegex.Replace(dictionary[spaceRemovedHeaderName], string.Empty);
                }
            }
            return Cut(address, maxLength);
        }

        private static string GetValue(Dictionary<string, string> dictionary, IEnumerable<string> headerNames, int maxLength = int.MaxValue)
        {
            IEnumerable<string> spaceRemovedHeaderNames = headerNames.Select(headerName => spaceRegex.Replace(headerName, string.Empty));
            foreach (var pair in dictionary)
            {
                // Returns the value of the first dictionary entry whose key equals one of the
                // names once spaces are removed from both sides, treating full-width and
                // half-width forms alike. A missing column gives an empty string, not null.
                if (spaceRemovedHeaderNames.Any(headerName => string.Compare(headerName, spaceRegex.Replace(pair.Key, string.Empty), System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreWidth) == 0))
                {
                    return Cut(pair.Value, maxLength);
                }
            }
            return string.Empty;
        }

        private static string Cut(string value, int length)
        {
            // Truncates to at most length characters; null and shorter strings are returned
            // unchanged.
            return (value != null && value.Length > length) ? value.Substring(0, length) : value;
        }

        private static string GetValue(Dictionary<string, string> dictionary, string key, int maxLength = int.MaxValue)
        {
            // Substring matching is tried first, so the key "会社名" also matches a header "会社名_カラリオ"
            // if that header comes first. Only when no header contains the key is a
            // width-insensitive equality tried, and that returns null when nothing matches.
            if (dictionary.Any(pair => pair.Key.Contains(key)))
            {
                var pair = dictionary.First(p => p.Key.Contains(key));
                return Cut(pair.Value, maxLength);
            }
            return Cut(dictionary.FirstOrDefault(pair => string.Compare(pair.Key, key, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreWidth) == 0).Value, maxLength);
        }

        /// <summary>
        /// 宛先のCSVファイルを解析する
        /// </summary>
        private static IEnumerable<Dictionary<string, string>> ParseSendeeCsv(string filePath, Encoding encoding)
        {
            using (var streamReader = new StreamReader(filePath, encoding))
            using (var csvHelper = new CsvHelper.CsvReader(streamReader))
            {
                // The first record is the header row; each later record becomes a dictionary keyed
                // by those header names.
                csvHelper.Read();
                var headerRecord = csvHelper.Context.Record;
                while (csvHelper.Read())
                {
                    var aSendee = new Dictionary<string, string>();
                    var row = csvHelper.Context.Record;
                    for (int i = 0; i < headerRecord.Length; i++)
                    {
                        // Add throws on a repeated header name, and row[i] throws when the record
                        // has fewer fields than the header. Both exceptions are swallowed, so the
                        // first duplicate column wins and short rows simply lack the missing keys.
                        try
                        {
                            aSendee.Add(headerRecord[i], row[i]);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    yield return aSendee;
                }
            }
        }

        /// <summary>
        /// AddressHeader.jsonを読み込む
        /// </summary>
        private static Dictionary<string, IEnumerable<string>> LoadOtherCompanyCsvHeaderNames(string path)
        {
            using (var reader = File.OpenText(path))
            using (var jsonReader = new JsonTextReader(reader))
            {
                var jsonObject = JObject.Load(jsonReader);
                var otherCompanyCsvHeaderNames = new Dictionary<string, IEnumerable<string>>();
                foreach (var property in jsonObject.Children().OfType<JProperty>())
                {
                    // Only properties whose value is a JSON array are kept. Each element is
                    // converted to a string lazily, each time the sequence is enumerated.
                    var jarray = property.Value as JArray;
                    if (jarray != null)
                    {
                        otherCompanyCsvHeaderNames.Add
                        (
                            property.Name,
                            jarray.Select(jtoken => jtoken.Value<string>())
                        );
                    }
                }
                return otherCompanyCsvHeaderNames;
            }
        }
    }
}
