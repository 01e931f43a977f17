/*
 * Runs the address book and update-download code of the EPPlusStart assembly, reached through an
 * extern alias, against temp databases and a local HTTP server. The constructor points both
 * address database paths into a fresh temp folder, sets the working folder and XDG_DATA_HOME, and
 * clears the URL variable. It also resets UpdateInfoManager's private static _instance by
 * reflection, so each test gets a new manager. Dispose clears the variables and the SQLite pools
 * before deleting the folder. Import and Export pass CSV files through PasswordZip archives,
 * StoredAddresses reads back the new database, and UpdateServer serves whatever the tests put in
 * _files.
 */
extern alias EPPlusStart;

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PasswordZipLibrary;
using Xunit;
using AddressContext = EPPlusStart::EPPlus.Data.AddressContext;
using AddressContext2 = EPPlusStart::EPPlus.Data.AddressContext2;
using App = EPPlusStart::EPPlus.App;
using AppConfig = EPPlusStart::EPPlus.Util.AppConfig;
using DatabaseAddress = EPPlusStart::EPPlus.Data.DatabaseAddress;
using DatabaseJointName = EPPlusStart::EPPlus.Data.DatabaseJointName;
using DatabaseSendee = EPPlusStart::EPPlus.Data.DatabaseSendee;
using EcnFileUtil = EPPlusStart::EPPlus.Util.EcnFileUtil;
using PrintLog = EPPlusStart::EPPlus.Data.PrintLog;
using UpdateInfoManager = EPPlusStart::EPPlus.Data.UpdateInfoManager;
using WebClientWithTimeout = EPPlusStart::EPPlus.Util.WebClientWithTimeout;

namespace Suite.Tests
{
    /// <summary>
    /// EPPlus (001): the address book (import and export of .ecn files, the move from the old
    /// database) and the template and postcode downloads, through tests/EPPlus.Start.
    /// </summary>
    public class EPPlusAddressTests : IDisposable
    {
        /// <summary>
        /// Export must reproduce this header exactly, so any change to its columns breaks the
        /// round-trip test.
        /// </summary>
        private const string Header = "姓,名,フリガナ,敬称,自宅 7桁〒,住所１,住所２,会社名_カラリオ,部署名_カラリオ,役職名_カラリオ,"
            + "年1_カラリオ,年1(喪中)_カラリオ,年1(送済)_カラリオ,年1(受領)_カラリオ,年2_カラリオ,年2(喪中)_カラリオ,年2(送済)_カラリオ,"
            + "印刷履歴,連名1,連名2,連名3,連名4,連名5,敬称(連名１),敬称(連名２),敬称(連名３),敬称(連名４),敬称(連名５)";

        /// <summary>
        /// The first row has a company, print history 1 and one joint name with an honorific; the
        /// second has print history 0 and no joint names. Both are expected back unchanged after
        /// import and export.
        /// </summary>
        private static readonly string[] Rows =
        {
            "山田,太郎,ヤマダタロウ,様,1234567,東京都千代田区1-1,丸の内ビル,山田商事,営業部,部長,,,,,,,,1,花子,,,,,様,,,,",
            "佐藤,一郎,サトウイチロウ,先生,7654321,大阪府大阪市2-2,,,,,,,,,,,,0,,,,,,,,,,",
        };

        /// <summary>
        /// A unique folder per test instance holds both databases, the CSV files, the archives and
        /// the data home.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EPPlusAddressTests-" + Guid.NewGuid().ToString("N"));

        public EPPlusAddressTests()
        {
            Directory.CreateDirectory(_dir);
            AddressContext.DATA_SOURCE_PATH = Path.Combine(_dir, "Address.db");
            AddressContext2.DATA_SOURCE_PATH = Path.Combine(_dir, "Address2.db");
            // EcnFileUtil reads Resources\AddressHeader.json from the working folder, which the
            // program has beside its exe.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The update folders are under LocalApplicationData, which Mono takes from XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_dir, "data"));
            Environment.SetEnvironmentVariable("E_DGE321_URL", null);
            // Clearing the singleton field stops a manager from an earlier test carrying over into
            // this one.
            typeof(UpdateInfoManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("E_DGE321_URL", null);
            // Pooled connections are cleared before the folder holding the database files is
            // deleted.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        private string WriteCsv(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            // Written as UTF-8 without a byte order mark.
            File.WriteAllText(path, text, new UTF8Encoding(false));
            return path;
        }

        private static string Csv(params string[] rows)
        {
            // Every row, the header included, ends in CRLF, so Csv(Rows) is the exact text Export
            // must return.
            return string.Concat(new[] { Header }.Concat(rows).Select(row => row + "\r\n"));
        }

        /// <summary>What ManageSendeeDialog does on import: extract the .ecn and read every file in it.</summary>
        private void Import(string ecnPath)
        {
            var cacheDir = Path.Combine(_dir, "import");
            // Each file extracted from the archive is imported, and each import must report
            // success.
            PasswordZip.ExtractAll(ecnPath, cacheDir);
            foreach (var filePath in Directory.EnumerateFiles(cacheDir))
            {
                Assert.True(EcnFileUtil.WriteDatabaseFromCsv(filePath));
            }
        }

        /// <summary>What ManageSendeeDialog does on export: write the CSV, then pack it.</summary>
        private string Export()
        {
            var exportDir = Path.Combine(_dir, "export");
            Directory.CreateDirectory(exportDir);
            var csvPath = Path.Combine(exportDir, "epsonphotoplus.csv");
            EcnFileUtil.WriteCsvFromDatabase(csvPath);
            var ecnPath = Path.Combine(_dir, "exported.ecn");
            // The CSV is packed and then unpacked into another folder, so the returned text is
            // what the archive actually holds.
            PasswordZip.Save(csvPath, ecnPath);
            var checkDir = Path.Combine(_dir, "check");
            PasswordZip.ExtractAll(ecnPath, checkDir);
            return File.ReadAllText(Path.Combine(checkDir, "epsonphotoplus.csv"), Encoding.UTF8);
        }

        private static List<EPPlusStart::EPPlus.Data.DatabaseAddress2> StoredAddresses()
        {
            using (var context = AddressContext2.Create())
            {
                // ToList runs the query before the context is disposed.
                return context.GetAddresses().ToList();
            }
        }

        [SQLiteFact]
        public void AddressesImportedFromAnEcnFileExportAgainWithTheSameRows()
        {
            // The row with no name at all is skipped on import.
            var csv = WriteCsv("book.csv", Csv(Rows[0], Rows[1], ",,ナシ,様,1111111,どこか,,,,,,,,,,,,0,,,,,,,,,,"));
            var ecn = Path.Combine(_dir, "book.ecn");
            PasswordZip.Save(csv, ecn);

            Import(ecn);

            var stored = StoredAddresses();
            Assert.Equal(2, stored.Count);
            // Stored order follows file order, so the first row of Rows comes first.
            Assert.Equal("山田", stored[0].Sendee.FamilyName);
            Assert.Equal("山田商事", stored[0].Sendee.CompanyName);
            // Print history 1 reads back as PrintLog.Printed.
            Assert.Equal(PrintLog.Printed, stored[0].PrintLog);
            // One joint name in the file still yields five entries, with the unused ones empty.
            Assert.Equal(new[] { "花子", "", "", "", "" }, stored[0].JointNames.Select(j => j.Name));

            // Both rows come back exactly as in Rows, and the skipped nameless row is not among
            // them.
            Assert.Equal(Csv(Rows), Export());
        }

        [SQLiteFact]
        public void MissingEmptyOrForeignAddressFilesAreRefused()
        {
            // A missing file throws rather than returning false.
            Assert.Throws<FileNotFoundException>(() => EcnFileUtil.WriteDatabaseFromCsv(Path.Combine(_dir, "missing.csv")));
            // A header with no rows under it.
            Assert.Throws<InvalidOperationException>(() => EcnFileUtil.WriteDatabaseFromCsv(WriteCsv("empty.csv", Header + "\r\n")));
            // Headers that AddressHeader.json names nowhere, in either encoding.
            Assert.False(EcnFileUtil.WriteDatabaseFromCsv(WriteCsv("foreign.csv", "a,b\r\n1,2\r\n")));
            // None of the refused files stored anything.
            Assert.Empty(StoredAddresses());
        }

        private static void PrepareStartup()
        {
            // PrepareStartup is private, so it is found by reflection and invoked on a new App,
            // and its Task<bool> result is waited for inside Foreground.Run.
            Foreground.Run(() =>
            {
                // App_Startup creates AppConfig on the UI thread before PrepareStartup runs.
                AppConfig.GetInstance();
                var prepareStartup = typeof(App).GetMethod("PrepareStartup", BindingFlags.NonPublic | BindingFlags.Instance);
                return ((Task<bool>)prepareStartup.Invoke(new App(), null)).Result;
            });
        }

        private static void AddOldAddress(string familyName, params string[] jointNames)
        {
            using (var old = AddressContext.Create())
            {
                // The old database is initialized before its first row is added.
                old.Database.Initialize(false);
                old.Addresses.Add(new DatabaseAddress
                {
                    Postcode = "1234567",
                    Address1 = "東京都",
                    Sendee = new DatabaseSendee { FamilyName = familyName, FirstName = "太郎", Honorific = "様" },
                    JointNames = jointNames.Select(name => new DatabaseJointName { Name = name, Honorific = "様" }).ToList(),
                });
                old.SaveChanges();
            }
        }

        [SQLiteFact]
        public void OldAddressBookMovesIntoTheNewOneOnceAtStart()
        {
            // Two old addresses, the first with two joint names.
            AddOldAddress("山田", "花子", "次郎");
            AddOldAddress("佐藤");

            PrepareStartup();

            var moved = StoredAddresses();
            // Addresses keep their order, joint names and postcode, and every moved address starts
            // with PrintLog.None.
            Assert.Equal(new[] { "山田", "佐藤" }, moved.Select(a => a.Sendee.FamilyName));
            Assert.Equal(new[] { "花子", "次郎" }, moved[0].JointNames.Select(j => j.Name));
            Assert.Equal("1234567", moved[0].Postcode);
            Assert.All(moved, a => Assert.Equal(PrintLog.None, a.PrintLog));

            // The new database now exists, so a later start leaves it alone.
            AddOldAddress("鈴木");
            PrepareStartup();
            // The new address went into the old database only, so the count stays at 2.
            Assert.Equal(2, StoredAddresses().Count);
        }

        /// <summary>
        /// Paths the update server serves, with their bodies. Tests fill entries as they need them,
        /// and a path not listed gets a 404.
        /// </summary>
        private readonly Dictionary<string, string> _files = new Dictionary<string, string>();

        /// <summary>
        /// The vendor's redirect server (the product name picks the folder) and its update and
        /// download folders, which serve _files, on 127.0.0.1.
        /// </summary>
        private LocalHttpServer UpdateServer()
        {
            // Declared first so the handler can read server.BaseUri once the server exists.
            LocalHttpServer server = null;
            // The /go path answers 302. It points to the app page when the query holds
            // PRN=Photo_Plus_Update, to the download folder when it holds EPV=, and otherwise to
            // the update-info folder. Paths ending in '/' answer an empty 200.
            server = new LocalHttpServer(request =>
                request.Path == "/go" ? Tuple.Create(302, server.BaseUri + (request.Query.Contains("PRN=Photo_Plus_Update") ? "app/"
                    : request.Query.Contains("EPV=") ? "download/" : "updateinfo/"))
                : request.Path.EndsWith("/") ? Tuple.Create(200, "")
                : _files.TryGetValue(request.Path, out var text) ? Tuple.Create(200, text) : Tuple.Create(404, ""));
            return server;
        }

        private static string UpdateInfoJson(int version, int revision)
        {
            // One group G1 holding one category C1. The format version and the category revision
            // are the parameters, and templates/_info.json is its only file.
            return "{\"version\":" + version + ",\"groups\":[{\"name\":\"G1\",\"categories\":[{\"id\":\"C1\",\"name\":\"New Year\",\"revision\":" + revision
                + ",\"size\":2097152,\"files\":[\"templates/_info.json\"]}]}]}";
        }

        [Fact]
        public async Task UpdateCheckDownloadsTheCatalogueAndATemplate()
        {
            using (var server = UpdateServer())
            {
                _files["/updateinfo/UpdateInfo.json"] = UpdateInfoJson(1, 2);
                _files["/updateinfo/G1/templates/_info.json"] = "{\"categories\":[]}";
                _files["/updateinfo/UpdatePostcode.json"] = "{\"version\":1,\"revision\":1,\"size\":10}";
                _files["/updateinfo/PostcodeList.csv"] = "1000001,東京都,千代田区,千代田";
                _files["/download/G1/templates/C1/T1.etdx"] = "template";
                Environment.SetEnvironmentVariable("E_DGE321_URL", server.BaseUri + "go");
                // The manager is taken only after the URL variable points at this server.
                var manager = UpdateInfoManager.GetInstance();

                await manager.UpdateCheck();
                await manager.UpdatePostcodeCheck();
                // Revision 2 of C1 has not been downloaded into the empty data home, so a download
                // is needed.
                Assert.True(manager.NeedsDownload);
                Assert.True(manager.IsNeedsDownload);
                Assert.Equal("New Year", manager.GetUpdateCategoriesMessage());

                await manager.DownloadUpdateContentAsync(null, CancellationToken.None);
                await manager.DownloadUpdatePostcodeAsync(null, CancellationToken.None);
                manager.RefreshUpdateInfoJson();
                manager.RefreshUpdatePostcodeJson();

                // Group files land under LocalBaseDir/G1 at the same relative path as on the
                // server, and the postcode list goes to TemplatesBaseDir.
                var groupDir = Path.Combine(manager.LocalBaseDir, "G1");
                Assert.Equal("{\"categories\":[]}", File.ReadAllText(Path.Combine(groupDir, "templates", "_info.json")));
                Assert.True(File.Exists(Path.Combine(manager.TemplatesBaseDir, "PostcodeList.csv")));
                Assert.True(manager.GetExtTemplateDirPathInfo()[groupDir]);

                // What was downloaded is current now; a new revision on the server is news again.
                await manager.UpdateCheck();
                Assert.False(manager.NeedsDownload);
                // Raising the revision from 2 to 3 makes the same category news again.
                _files["/updateinfo/UpdateInfo.json"] = UpdateInfoJson(1, 3);
                await manager.UpdateCheck();
                Assert.True(manager.NeedsDownload);

                // A template is fetched on demand from the download folder, as SelectLayoutPage does.
                Assert.True(await manager.GetTemplatesDownloadUri());
                var templatePath = Path.Combine(_dir, "T1.etdx");
                using (var webClient = new WebClientWithTimeout(30000))
                {
                    await webClient.DownloadFileTaskAsync(new Uri(manager.TemplatesDownloadUri, "G1/templates/C1/T1.etdx"), templatePath);
                }
                Assert.Equal("template", File.ReadAllText(templatePath));
            }
        }

        [Fact]
        public async Task UpdateCheckReportsServerFailures()
        {
            // No server known to the URL lookup, then a server that does not answer.
            await Assert.ThrowsAsync<UpdateInfoManager.ConnectServerException>(() => UpdateInfoManager.GetInstance().UpdateCheck());
            // FreePort gives a port with no server behind it, so the connection itself fails.
            Environment.SetEnvironmentVariable("E_DGE321_URL", "http://127.0.0.1:" + LocalHttpServer.FreePort() + "/go");
            await Assert.ThrowsAsync<UpdateInfoManager.ConnectServerException>(() => UpdateInfoManager.GetInstance().UpdateCheck());

            using (var server = UpdateServer())
            {
                Environment.SetEnvironmentVariable("E_DGE321_URL", server.BaseUri + "go");
                var manager = UpdateInfoManager.GetInstance();
                // The server answers, but UpdateInfo.json is not in _files yet, so its 404 is a
                // failed download.
                await Assert.ThrowsAsync<UpdateInfoManager.FailedDownloadFileException>(() => manager.UpdateCheck());

                // Cut-off JSON fails to parse.
                _files["/updateinfo/UpdateInfo.json"] = "{\"version\":";
                await Assert.ThrowsAsync<UpdateInfoManager.ParseJsonException>(() => manager.UpdateCheck());

                // A newer format than this version reads: the app's update page is offered instead.
                _files["/updateinfo/UpdateInfo.json"] = UpdateInfoJson(2, 1);
                // Format version 2 is refused. The manager marks it unsupported, keeps the app
                // page the redirect gave and asks for no download.
                await Assert.ThrowsAsync<UpdateInfoManager.UpdateInfoJsonVersionUnmatchException>(() => manager.UpdateCheck());
                Assert.True(manager.IsServerUpdateInfoJsonVersionUnsupported);
                Assert.Equal(server.BaseUri + "app/", manager.AppUpdateUri.AbsoluteUri);
                Assert.False(manager.NeedsDownload);
            }
        }
    }

    /// <summary>A fact that needs the SQLite engine, which the served packages have for x64 Linux and Windows only.</summary>
    public sealed class SQLiteFactAttribute : FactAttribute
    {
        /// <summary>
        /// The constructor opens an in-memory SQLite connection. If the native engine fails to load
        /// with one of the three exception types below, the test is marked skipped instead of
        /// failing; any other exception is not caught.
        /// </summary>
        public SQLiteFactAttribute()
        {
            try
            {
                using (var connection = new SQLiteConnection("Data Source=:memory:"))
                {
                    connection.Open();
                }
            }
            catch (Exception e) when (e is DllNotFoundException || e is BadImageFormatException || e is EntryPointNotFoundException)
            {
                Skip = "The SQLite engine (SQLite.Interop) does not load on this machine.";
            }
        }
    }
}
