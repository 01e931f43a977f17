/*
 * Wraps the QuickBooks request processor COM object: it opens a connection and a session, sends
 * qbXML request strings, and reads status and IDs back from Add responses. The expected order is
 * SetApplicationInfo, then ConnectToQB, then any Get or Do method, then DisconnectFromQB.
 * getRequest needs the processor and ticket that ConnectToQB stores, and returns null when they
 * are missing or the call fails. Query results are parsed by the Info classes, while Add results
 * go through getAddResultSet, which looks up the response element named after each object's
 * ItemName.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using Interop.QBXMLRP2;

namespace DralaNia.QuickBooksDesktop
{
    public class QBDesktopUtility
    {
        /// <summary>
        /// These are static, so every instance shares them, and each constructor call resets them
        /// to empty. Call SetApplicationInfo after creating the instance that will connect.
        /// </summary>
        private static string AppId;
        private static string AppName;
        /// <summary>
        /// This is the session ticket from BeginSession; null means no session. Every
        /// ProcessRequest call passes it.
        /// </summary>
        private string ticket;
        private RequestProcessor2 requestProcessor;
        private string ResultData;
        /// <summary>
        /// Set when a session begins and cleared when the connection closes.
        /// </summary>
        private bool IsBeginMessageSet;

        /// <summary>
        /// ConnectToQB fills these from the HostQuery response; they stay null until a session has
        /// begun.
        /// </summary>
        public string ProductName;
        public string Country;
        public string MajorVersion;
        public string MinorVersion;

        /// <summary>
        /// These keys must match the constants used inside getAddResultSet, because callers index
        /// its dictionary with them.
        /// </summary>
        public const string RESULT_STATUS_CODE = "statusCode";
        public const string RESULT_STATUS_SEVERITY = "statusSeverity";
        public const string RESULT_STATUS_MESSAGE = "statusMessage";
        public const string RESULT_LIST_ID = "ListID";
        public const string RESULT_TRANSACTION_ID = "TxnID";

        public QBDesktopUtility()
        {
            AppId = string.Empty;
            AppName = string.Empty;
            ticket = null;
            requestProcessor = null;
            IsBeginMessageSet = false;
        }

        // アプリケーションIDや名前をセット
        public void SetApplicationInfo(string id, string name)
        {
            AppId = id;
            AppName = name;
        }

        //QuickBooks登録チェック
        public bool IsExistQuickBooks()
        {
            var result = false;
            try
            {
                // Only checks that the COM class can be created. If creation fails, CreateInstance
                // throws, the catch below handles it, and the method returns false.
                RequestProcessor2 rp = (RequestProcessor2)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("{923E98AB-5060-48C0-935C-2A0839C61779}")));    //QuickBooks用の変数となるものQuickBooksSDKが持っている変数オブジェクト
                if (rp != null)
                {
                    result = true;
                }
            }
            catch (System.Exception)
            {
            }
            return result;
        }

        // QB此方と接続処理
        public async Task ConnectToQB(string companyFile)
        {
            // The COM calls run on a thread-pool thread. The two null checks make repeated calls
            // reuse the existing connection and session instead of opening new ones.
            await Task.Run(() =>
            {
                if (requestProcessor == null)
                {
                    requestProcessor = new RequestProcessor2Class();
                    // OpenConnection2 takes the application id and name, so SetApplicationInfo has
                    // to run first.
                    requestProcessor.OpenConnection2(AppId, AppName, QBXMLRPConnectionTypeEnum.qbXMLRPLocalQBD);
                }
                if (this.ticket == null)
                {
                    // Opens the given company file in single-user mode; every later request has to
                    // pass the ticket returned here.
                    this.ticket = requestProcessor.BeginSession(companyFile, QBFileModeEnum.qbFileOpenSingleUser);
                    if (this.ticket != null)
                    {
                        this.IsBeginMessageSet = true;
                        string RequestString = HostInfo.QueryRequestString;
                        // The ticket field is already set at this point, so the host query can go
                        // through the same getRequest path as any other request.
                        string ResultData = this.getRequest(RequestString);
                        var infoList = HostInfo.GetListFormRsXml(ResultData);
                        // If more than one HostRet comes back, the last one's values are the ones
                        // kept.
                        foreach (var info in infoList)
                        {
                            this.ProductName = info.ProductName.Trim();
                            this.Country = info.Country.Trim();
                            this.MajorVersion = info.MajorVersion.Trim();
                            this.MinorVersion = info.MinorVersion.Trim();
                        }
                    }
                }
            });
        }

        // QB此方との接続終了
        public void DisconnectFromQB()
        {
            if (requestProcessor != null)
            {
                // The session is ended before the connection is closed, since the ticket belongs
                // to that connection. The finally block clears the ticket even if EndSession
                // throws.
                if (ticket != null)
                {
                    try
                    {
                        requestProcessor.EndSession(ticket);
                    }
                    catch (System.Exception) { }
                    finally { ticket = null; }
                }
                try
                {
                    // Errors are swallowed and requestProcessor is cleared either way, so a later
                    // ConnectToQB starts a new connection.
                    requestProcessor.CloseConnection();
                    IsBeginMessageSet = false;
                }
                catch (System.Exception) { }
                finally { requestProcessor = null; }
            }
        }

        /// <summary>
        /// 取引先リストを取得する
        /// </summary>
        /// <returns></returns>
        public List<VendorInfo> GetVendorList()
        {
            // Each Get method builds a query, sends it, and hands the raw response to the matching
            // parser. If getRequest returns null, the parser receives null.
            return VendorInfo.GetListFormRsXml(getRequest(VendorInfo.QueryRequestString));
        }

        /// <summary>
        /// 支払条件リストを取得する
        /// </summary>
        /// <returns></returns>
        public List<TermsInfo> GetTermsList()
        {
            return TermsInfo.GetListFormRsXml(getRequest(TermsInfo.QueryRequestString));
        }

        /// <summary>
        /// 勘定科目一覧を取得する
        /// </summary>
        /// <returns>勘定科目一覧のリスト</returns>
        public List<AccountInfo> GetAccountList()
        {
            return AccountInfo.GetListFormRsXml(getRequest(AccountInfo.QueryRequestString));
        }

        public List<HostInfo> GetHostInfo()
        {
            return HostInfo.GetListFormRsXml(getRequest(HostInfo.QueryRequestString));
        }

        /// <summary>
        /// Shared by the list-entry Do methods. It returns the new ListID, or an empty string when
        /// the request text is null or sending fails.
        /// </summary>
        private string doItemAdd(IAddItemInfo info)
        {
            string RequestString = info.RequestString;
            if (RequestString is null)
            {
                return string.Empty;
            }
            string ResultData = this.getRequest(RequestString);
            if (ResultData is null)
            {
                return string.Empty;
            }
            string ResultId = string.Empty;
            try
            {
                Dictionary<string, string> results = getAddResultSet(ResultData, info.ItemName);
                // Status code 0 means success. A nonzero code with a non-empty message is raised
                // as an exception carrying that message.
                if (int.Parse(results[RESULT_STATUS_CODE]) != 0)
                {
                    if (!string.IsNullOrEmpty(results[RESULT_STATUS_MESSAGE]))
                    {
                        throw new Exception(results[RESULT_STATUS_MESSAGE]);
                    }
                }
                // If no <ItemName>Ret/ListID node was found, this indexer throws
                // KeyNotFoundException. If the response could not be parsed, results is null and
                // the earlier indexing throws; both exceptions reach the caller.
                ResultId = results[RESULT_LIST_ID];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ResultId;
        }

        /// <summary>
        /// 取引先を登録する
        /// </summary>
        /// <param name="name">取引先名</param>
        /// <returns>作成した取引先のリストID</returns>
        public string DoVendorAdd(string name)
        {
            // Sends a VendorAdd request in which name fills both Name and CompanyName, and returns
            // the new vendor's ListID.
            var info = new VendorAddInfo()
            {
                Name = name
            };
            return doItemAdd(info);
        }

        /// <summary>
        /// 支払条件を登録する
        /// </summary>
        /// <param name="name">支払条件名</param>
        /// <param name="days">支払い期限</param>
        /// <returns>作成した支払条件のリストID</returns>
        public string DoTermsAdd(string name, int days)
        {
            // days becomes StdDueDays in a StandardTermsAdd request.
            var info = new TermsAddInfo()
            {
                Name = name,
                StandardDueDays = days
            };
            return doItemAdd(info);
        }

        //勘定科目を作る
        public string DoAccountAdd(string name, string parentId, string accountType)
        {
            var info = new AccountAddInfo()
            {
                Name = name,
                ParentId = parentId,
                AccountType = accountType
            };
            // Returns the new account's ListID, or an empty string, by the same rules as the other
            // list adds.
            return doItemAdd(info);
        }

        /// <summary>
        /// 引数の情報を持つトランザクションを作成する
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool DoAddTransaction(IAddInfo info)
        {
            // Returns false when the request text is null or empty or sending fails. A QuickBooks
            // error that carries a message is thrown instead. Otherwise it returns true; the new
            // TxnID is read but not returned.
            string RequestString = info.RequestString;
            if (string.IsNullOrEmpty(RequestString))
            {
                return false;
            }
            string ResultData = this.getRequest(RequestString);
            if (ResultData is null)
            {
                return false;
            }
            try
            {
                Dictionary<string, string> results = getAddResultSet(ResultData, info.ItemName);
                if (int.Parse(results[RESULT_STATUS_CODE]) != 0)
                {
                    if (!string.IsNullOrEmpty(results[RESULT_STATUS_MESSAGE]))
                    {
                        throw new Exception(results[RESULT_STATUS_MESSAGE]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        private Dictionary<string, string> getAddResultSet(string xmlData)
        {
            // Uses "Txn" as the name, so it reads TxnAddRs and TxnRet.
            return getAddResultSet(xmlData, "Txn");
        }

        /// <summary>
        /// Addの戻り値から、ResultSetを返します
        /// </summary>
        /// <param name="xmlData"></param>
        /// <param name="resultListElementName"></param>
        /// <returns></returns>
        private Dictionary<string, string> getAddResultSet(string xmlData, string resultListElementName)
        {
            Dictionary<string, string> result_item = new Dictionary<string, string>();
            try
            {
                var xdoc = new XmlDocument();
                xdoc.LoadXml(xmlData);
                const string resultCode = "statusCode";
                const string resultSeverity = "statusSeverity";
                const string resultMessage = "statusMessage";
                const string resultListElement = "ListID";
                const string resultTxnId = "TxnID";

                // For example, ItemName "Check" gives the key CheckAddRs, and the ListID and TxnID
                // lookups below use //CheckRet.
                var xKey = resultListElementName + "AddRs";

                // If no such element exists, Item(0) is null and reading Attributes throws; the
                // catch turns that into a null return.
                XmlAttributeCollection xAclResultKey = xdoc.GetElementsByTagName(xKey).Item(0).Attributes;

                // A missing attribute stores null rather than leaving the key out, so all three
                // status keys are present whenever parsing succeeds.
                result_item[resultCode] = xAclResultKey.GetNamedItem(resultCode)?.Value.ToString();
                result_item[resultSeverity] = xAclResultKey.GetNamedItem(resultSeverity)?.Value.ToString();
                result_item[resultMessage] = xAclResultKey.GetNamedItem(resultMessage)?.Value.ToString();

                // The path searched is //<name>Ret/ListID. For example, with the name "Vendor" it
                // looks for //VendorRet/ListID. The key is added only when the node exists.
                XmlNode listID = xdoc.SelectSingleNode("//" + resultListElementName + "Ret/" + resultListElement);
                if (listID != null)
                {
                    result_item[resultListElement] = listID.InnerText;
                }
                // Transactions come back with a TxnID and list entries with a ListID. Both are
                // probed, and only the keys actually found are added.
                XmlNode txnId = xdoc.SelectSingleNode("//" + resultListElementName + "Ret/" + resultTxnId);
                if (txnId != null)
                {
                    result_item[resultTxnId] = txnId.InnerText;
                }
            }
            catch (Exception)
            {
                // Any parse or lookup failure returns null instead of a partial dictionary.
                result_item = null;
            }
            return result_item;
        }

        #region QB共通部分
        /// <summary>
        /// QBにリクエストを投げるよ
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        private string getRequest(string Request)
        {
            try
            {
                // If there is no connection, requestProcessor is null and the resulting exception
                // is caught here, as is any COM error from QuickBooks; both give null.
                var result = requestProcessor.ProcessRequest(ticket, Request);
                return result;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
