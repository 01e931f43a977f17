// Stand-in for a QuickBooks Desktop company file, held in memory for the life of the process: the
// host information, the vendor, terms and account lists, and the transactions added to it. Process
// answers a qbXML request message as the request processor does: a message that does not fit qbXML
// (an unknown or misplaced element, a bad value, a missing required element) raises a COMException
// before any of its requests runs; each request that fits is answered by its ...Rs element, whose
// status attributes tell whether it worked. Only the requests and fields DralaNia.QuickBooksDesktop
// sends are known: host, vendor, terms and account queries; vendor, standard terms and account
// adds; bill, check, credit card charge and vendor credit adds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace Interop.QBXMLRP2
{
    internal class CompanyFile
    {
        /// <summary>
        /// Company files live only in this static table, so everything added is lost when the
        /// process ends. QuickBooks, by contrast, keeps a company file on disk. Any name opens a
        /// file here, made on first use with the same seeded items.
        /// </summary>
        private static readonly Dictionary<string, CompanyFile> files = new Dictionary<string, CompanyFile>(StringComparer.OrdinalIgnoreCase);

        // The child elements known, per element, in the order qbXML wants them: "!" marks one that
        // is required, "*" one that may repeat. An element not listed holds text.
        private static readonly Dictionary<string, string[]> schema = new Dictionary<string, string[]>
        {
            { "HostQueryRq", new[] { "IncludeRetElement*" } },
            { "VendorQueryRq", new[] { "FullName", "IncludeRetElement*" } },
            { "TermsQueryRq", new[] { "FullName", "IncludeRetElement*" } },
            { "AccountQueryRq", new[] { "FullName", "IncludeRetElement*" } },
            { "VendorAddRq", new[] { "!VendorAdd" } },
            { "StandardTermsAddRq", new[] { "!StandardTermsAdd" } },
            { "AccountAddRq", new[] { "!AccountAdd" } },
            { "BillAddRq", new[] { "!BillAdd" } },
            { "CheckAddRq", new[] { "!CheckAdd" } },
            { "CreditCardChargeAddRq", new[] { "!CreditCardChargeAdd" } },
            { "VendorCreditAddRq", new[] { "!VendorCreditAdd" } },
            { "VendorAdd", new[] { "!Name", "CompanyName" } },
            { "StandardTermsAdd", new[] { "!Name", "StdDueDays", "StdDiscountDays", "DiscountPct" } },
            { "AccountAdd", new[] { "!Name", "ParentRef", "!AccountType" } },
            { "BillAdd", new[] { "!VendorRef", "TxnDate", "DueDate", "RefNumber", "TermsRef", "Memo", "ExpenseLineAdd*" } },
            { "CheckAdd", new[] { "!AccountRef", "PayeeEntityRef", "RefNumber", "TxnDate", "Memo", "ExpenseLineAdd*" } },
            { "CreditCardChargeAdd", new[] { "!AccountRef", "PayeeEntityRef", "TxnDate", "RefNumber", "Memo", "ExpenseLineAdd*" } },
            { "VendorCreditAdd", new[] { "!VendorRef", "TxnDate", "RefNumber", "Memo", "ExpenseLineAdd*" } },
            { "ExpenseLineAdd", new[] { "AccountRef", "Amount", "Memo" } },
            { "VendorRef", new[] { "ListID", "FullName" } },
            { "PayeeEntityRef", new[] { "ListID", "FullName" } },
            { "AccountRef", new[] { "ListID", "FullName" } },
            { "ParentRef", new[] { "ListID", "FullName" } },
            { "TermsRef", new[] { "ListID", "FullName" } },
        };

        // The list each reference points into.
        private static readonly Dictionary<string, string> refLists = new Dictionary<string, string>
        {
            { "VendorRef", "Vendor" },
            { "PayeeEntityRef", "Vendor" },
            { "AccountRef", "Account" },
            { "ParentRef", "Account" },
            { "TermsRef", "StandardTerms" },
        };

        private static readonly string[] accountTypes =
        {
            "AccountsPayable", "AccountsReceivable", "Bank", "CostOfGoodsSold", "CreditCard", "Equity", "Expense", "FixedAsset",
            "Income", "LongTermLiability", "NonPosting", "OtherAsset", "OtherCurrentAsset", "OtherCurrentLiability", "OtherExpense", "OtherIncome",
        };

        private readonly XmlDocument store = new XmlDocument();
        private readonly XmlElement host;
        private readonly Dictionary<string, List<XmlElement>> lists = new Dictionary<string, List<XmlElement>>
        {
            { "Vendor", new List<XmlElement>() },
            { "StandardTerms", new List<XmlElement>() },
            { "Account", new List<XmlElement>() },
        };
        private readonly List<XmlElement> transactions = new List<XmlElement>();
        private readonly long created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        private uint lastId = 0x80000000;

        /// <summary>A new company file holds a bank and an expense account, two terms and a vendor.</summary>
        private CompanyFile()
        {
            // The host answer holds only these four fixed fields. QuickBooks reports the installed
            // product and more fields, such as SupportedQBXMLVersion.
            host = store.CreateElement("HostRet");
            Append(host, "ProductName", "In-memory company file");
            Append(host, "MajorVersion", "16");
            Append(host, "MinorVersion", "0");
            Append(host, "Country", "US");
            Process("<QBXML><QBXMLMsgsRq onError=\"stopOnError\">"
                + "<AccountAddRq><AccountAdd><Name>Checking</Name><AccountType>Bank</AccountType></AccountAdd></AccountAddRq>"
                + "<AccountAddRq><AccountAdd><Name>Office Supplies</Name><AccountType>Expense</AccountType></AccountAdd></AccountAddRq>"
                + "<StandardTermsAddRq><StandardTermsAdd><Name>2% 10 Net 30</Name><StdDueDays>30</StdDueDays><StdDiscountDays>10</StdDiscountDays><DiscountPct>2</DiscountPct></StandardTermsAdd></StandardTermsAddRq>"
                + "<StandardTermsAddRq><StandardTermsAdd><Name>Net 30</Name><StdDueDays>30</StdDueDays></StandardTermsAdd></StandardTermsAddRq>"
                + "<VendorAddRq><VendorAdd><Name>Office Store</Name></VendorAdd></VendorAddRq>"
                + "</QBXMLMsgsRq></QBXML>");
        }

        /// <summary>The company file of that name, made on first use.</summary>
        internal static CompanyFile Open(string name)
        {
            lock (files)
            {
                CompanyFile file;
                if (!files.TryGetValue(name, out file))
                {
                    file = new CompanyFile();
                    files[name] = file;
                }
                return file;
            }
        }

        internal string Process(string request)
        {
            var rq = new XmlDocument();
            try
            {
                rq.LoadXml(request);
            }
            catch (XmlException ex)
            {
                throw ParseError(ex.Message);
            }
            XmlElement msgs = rq.DocumentElement.Name == "QBXML" ? rq.DocumentElement["QBXMLMsgsRq"] : null;
            if (msgs == null)
            {
                throw ParseError("the message is no QBXML/QBXMLMsgsRq.");
            }
            List<XmlElement> requests = msgs.ChildNodes.OfType<XmlElement>().ToList();
            foreach (XmlElement r in requests)
            {
                // A request type that qbXML defines but the schema table lacks, such as
                // InvoiceAddRq, makes the whole message fail here with a parse error. QuickBooks
                // would run such a request.
                if (!r.Name.EndsWith("Rq") || !schema.ContainsKey(r.Name))
                {
                    throw ParseError(r.Name + " is no request known here.");
                }
                Check(r);
            }

            var rs = new XmlDocument();
            rs.AppendChild(rs.CreateXmlDeclaration("1.0", null, null));
            XmlNode msgsRs = rs.AppendChild(rs.CreateElement("QBXML")).AppendChild(rs.CreateElement("QBXMLMsgsRs"));
            lock (this)
            {
                foreach (XmlElement r in requests)
                {
                    XmlElement answer = r.Name.EndsWith("QueryRq") ? Query(rs, r) : Add(rs, r.ChildNodes.OfType<XmlElement>().First());
                    msgsRs.AppendChild(answer);
                    if (answer.GetAttribute("statusSeverity") == "Error" && msgs.GetAttribute("onError") == "stopOnError")
                    {
                        break;
                    }
                }
            }
            return rs.OuterXml;
        }

        private XmlElement Query(XmlDocument rs, XmlElement rq)
        {
            string kind = rq.Name.Substring(0, rq.Name.Length - "QueryRq".Length);
            XmlElement answer = rs.CreateElement(kind + "QueryRs");
            IEnumerable<XmlElement> found = kind == "Host" ? new[] { host } : lists[kind == "Terms" ? "StandardTerms" : kind];
            if (rq["FullName"] != null)
            {
                found = found.Where(x => string.Equals(FullNameOf(x), rq["FullName"].InnerText, StringComparison.OrdinalIgnoreCase));
            }
            List<string> include = rq.ChildNodes.OfType<XmlElement>().Where(x => x.Name == "IncludeRetElement").Select(x => x.InnerText.Trim()).ToList();
            foreach (XmlElement ret in found)
            {
                var copy = (XmlElement)answer.AppendChild(rs.ImportNode(ret, true));
                foreach (XmlElement field in copy.ChildNodes.OfType<XmlElement>().ToList())
                {
                    if (include.Count > 0 && !include.Contains(field.Name))
                    {
                        copy.RemoveChild(field);
                    }
                }
            }
            return answer.HasChildNodes ? Status(answer, 0, "Status OK") : Status(answer, 1, "A query request did not find a matching object.");
        }

        private XmlElement Add(XmlDocument rs, XmlElement add)
        {
            string kind = add.Name.Substring(0, add.Name.Length - "Add".Length);
            XmlElement answer = rs.CreateElement(kind + "AddRs");
            bool isList = lists.ContainsKey(kind);
            XmlElement ret = store.CreateElement(kind + "Ret");
            // Each Ret holds only the new id and the fields sent. QuickBooks also adds fields such
            // as TimeCreated, TimeModified and EditSequence, plus IsActive for list items, and
            // callers will not find these here.
            Append(ret, isList ? "ListID" : "TxnID", NewId());
            string missing = Fill(ret, add);
            if (missing != null)
            {
                return Status(answer, 3140, "There is an invalid reference to " + missing + " in the " + kind + ".");
            }
            if (isList)
            {
                string fullName = ret["ParentRef"] == null ? ret["Name"].InnerText : ret["ParentRef"]["FullName"].InnerText + ":" + ret["Name"].InnerText;
                if (lists[kind].Any(x => string.Equals(FullNameOf(x), fullName, StringComparison.OrdinalIgnoreCase)))
                {
                    return Status(answer, 3100, "The name \"" + fullName + "\" of the list element is already in use.");
                }
                if (kind == "Account")
                {
                    ret.InsertAfter(NewText("FullName", fullName), ret["Name"]);
                    ret.InsertBefore(NewText("Sublevel", (fullName.Split(':').Length - 1).ToString(CultureInfo.InvariantCulture)), ret["AccountType"]);
                }
                lists[kind].Add(ret);
            }
            else
            {
                // Transactions are only stored here. No balance changes and no total such as
                // AmountDue is worked out, as QuickBooks would do.
                transactions.Add(ret);
            }
            answer.AppendChild(rs.ImportNode(ret, true));
            return Status(answer, 0, "Status OK");
        }

        /// <summary>
        /// Copies the fields of an add into its Ret, each reference as the ListID and FullName of the
        /// item it names and each expense line with a line id. Returns the reference that names no
        /// item, or null.
        /// </summary>
        private string Fill(XmlElement ret, XmlElement add)
        {
            foreach (XmlElement field in add.ChildNodes.OfType<XmlElement>())
            {
                string list;
                if (field.Name == "ExpenseLineAdd")
                {
                    XmlElement line = Append(ret, "ExpenseLineRet", null);
                    Append(line, "TxnLineID", NewId());
                    string missing = Fill(line, field);
                    if (missing != null)
                    {
                        return missing;
                    }
                }
                else if (refLists.TryGetValue(field.Name, out list))
                {
                    string key = (field["ListID"] ?? field["FullName"])?.InnerText ?? string.Empty;
                    XmlElement item = lists[list].FirstOrDefault(x => x["ListID"].InnerText == key || string.Equals(FullNameOf(x), key, StringComparison.OrdinalIgnoreCase));
                    if (item == null)
                    {
                        return list + " \"" + key + "\"";
                    }
                    XmlElement reference = Append(ret, field.Name, null);
                    Append(reference, "ListID", item["ListID"].InnerText);
                    Append(reference, "FullName", FullNameOf(item));
                }
                else
                {
                    Append(ret, field.Name, field.InnerText);
                }
            }
            return null;
        }

        /// <summary>Throws a parse error unless the element's children and text fit the schema above.</summary>
        private static void Check(XmlElement e)
        {
            string[] fields;
            if (!schema.TryGetValue(e.Name, out fields))
            {
                if (e.ChildNodes.OfType<XmlElement>().Any() || !IsValue(e.Name, e.InnerText))
                {
                    throw ParseError(e.Name + " does not hold \"" + e.InnerXml + "\".");
                }
                return;
            }
            var seen = new List<string>();
            int at = 0;
            foreach (XmlElement child in e.ChildNodes.OfType<XmlElement>())
            {
                int i = Array.FindIndex(fields, f => f.Trim('!', '*') == child.Name);
                // A child element that qbXML allows but the table does not list, such as
                // ActiveStatus or MaxReturned in a VendorQueryRq, is refused here as a parse
                // error. QuickBooks would accept such an element.
                if (i < 0 || i < at || (seen.Contains(child.Name) && !fields[i].EndsWith("*")))
                {
                    throw ParseError(child.Name + " does not belong there in " + e.Name + ".");
                }
                at = i;
                seen.Add(child.Name);
                Check(child);
            }
            foreach (string f in fields.Where(f => f.StartsWith("!")))
            {
                if (!seen.Contains(f.Trim('!', '*')))
                {
                    throw ParseError(e.Name + " lacks " + f.Trim('!', '*') + ".");
                }
            }
        }

        private static bool IsValue(string name, string text)
        {
            DateTime date;
            decimal amount;
            int days;
            switch (name)
            {
                case "TxnDate":
                case "DueDate":
                    return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                case "Amount":
                case "DiscountPct":
                    return decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount);
                case "StdDueDays":
                case "StdDiscountDays":
                    return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out days);
                case "AccountType":
                    return accountTypes.Contains(text);
                default:
                    return true;
            }
        }

        private static string FullNameOf(XmlElement item)
        {
            return (item["FullName"] ?? item["Name"]).InnerText;
        }

        private static XmlElement Status(XmlElement answer, int code, string message)
        {
            answer.SetAttribute("statusCode", code.ToString(CultureInfo.InvariantCulture));
            answer.SetAttribute("statusSeverity", code > 1 ? "Error" : "Info");
            answer.SetAttribute("statusMessage", message);
            return answer;
        }

        private static COMException ParseError(string reason)
        {
            return new COMException("The request message does not fit qbXML: " + reason);
        }

        private string NewId()
        {
            lastId++;
            return lastId.ToString("X8", CultureInfo.InvariantCulture) + "-" + created.ToString(CultureInfo.InvariantCulture);
        }

        private XmlElement NewText(string name, string text)
        {
            XmlElement e = store.CreateElement(name);
            e.InnerText = text;
            return e;
        }

        private XmlElement Append(XmlElement parent, string name, string text)
        {
            return (XmlElement)parent.AppendChild(text == null ? store.CreateElement(name) : NewText(name, text));
        }
    }
}
