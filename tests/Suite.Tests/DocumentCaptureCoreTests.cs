/*
 * Exercises the document-capture core with real files in a temporary folder that each test gets
 * for itself. The tests cover saving pages through FileEncodeManager with naming schemes and name
 * clashes, and reading back scan, save, OCR, log and global settings. They also cover reading the
 * driver's custom data and a scanner model section, building the action table and remaking a saved
 * action through its factory, and delivering a push-scan request over an IPC channel. Page,
 * FileWritingEncoder, SampleAction and SampleActionFactory at the end give the smallest image,
 * encoder and plug-in objects those paths call. Two tests write to an application path and restore
 * or delete that file in a finally block. Two tests reset the shared
 * AppGlobalSettings.ActionOptions to null afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using DocumentCaptureCore;
using Mivolix.Action;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.IO;
using ScanManager;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets a fresh folder from the
    /// constructor and loses it again in Dispose.
    /// </summary>
    public class DocumentCaptureCoreTests : IDisposable
    {
        /// <summary>
        /// Type ids that the action table test looks up, and PrintTypeId's string form is also the
        /// ActionOptions key in the global settings test.
        /// </summary>
        static readonly Guid PrintTypeId = new Guid("4BC1135B-AFE0-483f-8B86-1F5DA1314D55");
        static readonly Guid WordTypeId = new Guid("28804912-21D5-49FE-BBAD-80A3F80A4790");

        /// <summary>
        /// The GUID in N format makes the folder name unique to the instance, so tests never see
        /// each other's files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "dcc-" + Guid.NewGuid().ToString("N"));

        public DocumentCaptureCoreTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // A recursive delete also removes the Receipts subfolder, the saved action folder and
            // the settings files that tests leave behind.
            Directory.Delete(dir, true);
        }

        // Saves the pages as ScanSmart's save controller does: through FileEncodeManager with an
        // encoder from EncoderFactoryMethod, answering a name clash with the given mode.
        FileEncodeManager SaveAsJpeg(FileNamingScheme scheme, int pages, FileNameCreationMode answer, List<string> prompts)
        {
            // The factory gives a FileWritingEncoder, which writes the text "page" instead of
            // image data, so the assertions look only at names and clash handling.
            var manager = new FileEncodeManager { EncoderFactoryMethod = () => new FileWritingEncoder(".jpg") };
            for (int i = 0; i < pages; i++)
            {
                manager.AddSourceFile(new Page("scan" + i + ".jpg"));
            }
            // A Custom folder index with TargetFolder set to the test folder keeps all the output
            // inside it.
            var setting = new SaveSetting { Format = SaveFormat.JPEG, TargetFolderIndex = TargetFolderIndex.Custom, TargetFolder = dir, FileNamingScheme = scheme };
            // The clash callback adds to prompts each time it is asked and returns the fixed
            // answer, so a test can count how often a user would be asked.
            manager.Save(setting, () => { prompts.Add("asked"); return answer; });
            return manager;
        }

        [Fact]
        public void NamesComeFromFolderFixedTextDateAndCounterAndTheCounterStepsPastExistingFiles()
        {
            // Worked example: the folder item Receipts, then Scan, then 2024-03-15 14:30:05 as
            // 20240315-143005, then the counter, joined by underscores, give
            // Receipts\Scan_20240315-143005_00n.jpg.
            var scheme = new FileNamingScheme();
            // The expected paths show that the item made with true becomes a subfolder and not
            // part of the file name.
            scheme.Add(new FixedStringCharacterNamingItem("Receipts", true));
            scheme.Add(new FixedStringCharacterNamingItem("Scan", false));
            scheme.Add(new DateTimeCharacterNamingItem(new DateTime(2024, 3, 15, 14, 30, 5), false, DateFormat.YYYYMMDD, TimeFormat.HHMMSS));
            // The expected names show a counter of three digits.
            scheme.Add(new CounterCharacterNamingItem(3, 1));
            Directory.CreateDirectory(Path.Combine(dir, "Receipts"));
            // With 001 already on disk the two pages must take 002 and 003. The counter steps past
            // the existing file instead of raising a clash, so no prompt is expected.
            File.WriteAllText(Path.Combine(dir, "Receipts", "Scan_20240315-143005_001.jpg"), "earlier scan");

            var prompts = new List<string>();
            var manager = SaveAsJpeg(scheme, 2, FileNameCreationMode.Overwrite, prompts);

            var expected = new[] { "Scan_20240315-143005_002.jpg", "Scan_20240315-143005_003.jpg" }.Select(n => Path.Combine(dir, "Receipts", n));
            Assert.Equal(expected, manager.ResultFiles);
            Assert.Empty(prompts);
            // The earlier file keeps its text, which shows the Overwrite answer was never used.
            Assert.Equal("earlier scan", File.ReadAllText(Path.Combine(dir, "Receipts", "Scan_20240315-143005_001.jpg")));
            Assert.Equal(2, manager.Annotations.PageCount);
            // Annotations keep the written file name for each page, and index 1 is the second
            // page, numbered 003.
            Assert.Equal("Scan_20240315-143005_003.jpg", manager.Annotations.GetPage(1).GetProperty("FileName"));
        }

        // The user is asked once, on the first clash; the answer holds for the rest of the save.
        [Theory]
        [InlineData(FileNameCreationMode.Overwrite, new[] { "Scan.jpg" })]
        [InlineData(FileNameCreationMode.Numbering, new[] { "Scan_0001.jpg", "Scan_0002.jpg" })]
        [InlineData(FileNameCreationMode.Cancel, new string[0])]
        public void AFileNameClashIsOverwrittenNumberedOrSkippedAsTheUserAnswers(FileNameCreationMode answer, string[] written)
        {
            var scheme = new FileNamingScheme();
            scheme.Add(new FixedStringCharacterNamingItem("Scan", false));
            // The scheme has no counter, so both pages are named Scan.jpg, and this file makes the
            // first page clash.
            File.WriteAllText(Path.Combine(dir, "Scan.jpg"), "earlier scan");

            var prompts = new List<string>();
            var manager = SaveAsJpeg(scheme, 2, answer, prompts);

            // Two pages give one prompt, because the first answer is reused for the second page's
            // clash.
            Assert.Single(prompts);
            // With Overwrite, Scan.jpg appears once in the list. With Numbering, both pages take
            // the four-digit suffixes 0001 and 0002 and the old file stays. With Cancel, nothing
            // is written.
            Assert.Equal(written.Select(n => Path.Combine(dir, n)), manager.ResultFiles);
            // Only Overwrite replaces the earlier text with the encoder's "page".
            Assert.Equal(answer == FileNameCreationMode.Overwrite ? "page" : "earlier scan", File.ReadAllText(Path.Combine(dir, "Scan.jpg")));
        }

        [Fact]
        public void ScanSaveOcrAndLogSettingsAreReadBackAsSaved()
        {
            string scanFile = Path.Combine(dir, "profile.ini");
            var scan = new ScanSetting { CustomDSData = "{\"ESDocPaperSize\":{\"int\":4}}", NeedReset = false };
            scan.Save(scanFile);
            var scanRead = new ScanSetting(scanFile);
            Assert.Equal(scan.CustomDSData, scanRead.CustomDSData);
            Assert.False(scanRead.NeedReset);
            // Saving profile.ini must also create profile.ssf beside it.
            Assert.True(File.Exists(Path.Combine(dir, "profile.ssf")));

            string saveFile = Path.Combine(dir, "save.ini");
            var save = new SaveSetting(false) { Format = SaveFormat.TIFF, TargetFolderIndex = TargetFolderIndex.Custom, TargetFolder = @"D:\Scans", ShowConfirmation = true };
            save.FileFormatSettings.SetData(SaveFormat.TIFF, "Compression", "LZW");
            save.Save(saveFile);
            var saveRead = new SaveSetting(saveFile);
            Assert.Equal(SaveFormat.TIFF, saveRead.Format);
            Assert.Equal(@"D:\Scans", saveRead.GetSaveFolder());
            Assert.True(saveRead.ShowConfirmation);
            Assert.Equal("LZW", saveRead.FileFormatSettings.GetData(SaveFormat.TIFF, "Compression", null));
            Assert.Equal(save.FileNamingScheme.Items.Select(i => i.GetType()), saveRead.FileNamingScheme.Items.Select(i => i.GetType()));
            // The naming scheme was never set, so after the reload the scheme must still have the
            // same item types in order, with a first fixed item of Image.
            Assert.Equal("Image", ((FixedStringCharacterNamingItem)saveRead.FileNamingScheme.GetItem(0)).NameString);

            string ocrFile = Path.Combine(dir, "ocr.ini");
            // The target area is x 0.25, y 0, width 0.5 and height 0.125. These are exact binary
            // fractions, so Assert.Equal can compare the doubles directly.
            var ocr = new OcrSetting { Language = OcrLanguage.LNG_1BYTE_DE, FontType = OcrFontType.OCRA, OcrMode = OcrMode.MultiLang, TargetArea = new DcRectangleF(0.25, 0, 0.5, 0.125) };
            ocr.Save(ocrFile);
            var ocrRead = new OcrSetting(ocrFile);
            Assert.Equal(OcrLanguage.LNG_1BYTE_DE, ocrRead.Language);
            Assert.Equal(OcrFontType.OCRA, ocrRead.FontType);
            Assert.Equal(OcrMode.MultiLang, ocrRead.OcrMode);
            Assert.Equal(new[] { 0.25, 0, 0.5, 0.125 }, new[] { ocrRead.TargetArea.X, ocrRead.TargetArea.Y, ocrRead.TargetArea.Width, ocrRead.TargetArea.Height });

            string logFile = Path.Combine(dir, "globallog.ini");
            // LogSetting writes into a section of a shared IniDocument and not into a file of its
            // own, so the test saves and loads the document around it.
            var log = new LogSetting { CreateLog = true, LogLocation = LogSetting.LogLocationIndex.CustomFolder, LogPath = @"D:\Logs", LogFormat = LogSetting.LogFormatIndex.XML };
            log.SetLogKeys(new[] { "JobName", "FilePath" });
            var doc = new IniDocument();
            log.Save(doc, LogSetting.DefaultSectionKey);
            doc.Save(logFile);
            var docRead = new IniDocument();
            docRead.Load(logFile);
            var logRead = new LogSetting();
            logRead.Load(docRead, LogSetting.DefaultSectionKey);
            Assert.True(logRead.CreateLog);
            Assert.Equal(LogSetting.LogLocationIndex.CustomFolder, logRead.LogLocation);
            Assert.Equal(new[] { "JobName", "FilePath" }, logRead.GetKeys());
            // For the XML format the output file is indexlog.xml inside the given folder, here
            // D:\Logs\indexlog.xml.
            Assert.Equal(Path.Combine(@"D:\Logs", "indexlog.xml"), logRead.GetOutputFilePath(logRead.LogPath));
        }

        [Fact]
        public void GlobalSettingsAreSavedAndLoadedAndABrokenFileKeepsTheCurrentOnes()
        {
            // AppGlobalSettings saves to a fixed file in the real data folder. The user's copy is
            // kept here and restored in finally, or the file is deleted if there was none.
            string file = Path.Combine(SpecialPath.DocumentCaptureDataFolder, "AppGlobalSettings.xml");
            byte[] userFile = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                var changed = new List<string>();
                // The handler only adds to a local list, so the singleton can keep it after the
                // test without side effects.
                AppGlobalSettings.Instance.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                AppGlobalSettings.Instance.LastSelectedScannerSerialNumber = "X7K0012345";
                AppGlobalSettings.Instance.OcrLanguages = new[] { "en", "de" };
                AppGlobalSettings.Instance.ShouldOutputLog = true;
                AppGlobalSettings.Instance.ActionOptions = new SerializableDictionary<string, ActionOption> { { PrintTypeId.ToString(), new ActionOption { Visible = false, OrderHint = 7, LastSelectedId = "a1" } } };
                // Setting a property must raise PropertyChanged with that property's name.
                Assert.Contains(nameof(AppGlobalSettings.LastSelectedScannerSerialNumber), changed);

                AppGlobalSettings.SaveToXmlFile();
                // The value is changed after saving so the load can prove it reads the value back
                // from disk.
                AppGlobalSettings.Instance.LastSelectedScannerSerialNumber = "other";
                AppGlobalSettings.LoadFromXmlFile();

                var loaded = AppGlobalSettings.Instance;
                Assert.Equal("X7K0012345", loaded.LastSelectedScannerSerialNumber);
                Assert.Equal(new[] { "en", "de" }, loaded.OcrLanguages);
                Assert.True(loaded.ShouldOutputLog);
                // LogLocationMode was never set, so after saving and loading it must be
                // SameSaveDestination.
                Assert.Equal(LogLocationConst.SameSaveDestination, loaded.LogLocationMode);
                var option = loaded.ActionOptions[PrintTypeId.ToString()];
                Assert.Equal(new object[] { false, 7, "a1" }, new object[] { option.Visible, option.OrderHint, option.LastSelectedId });

                // Truncated XML: the load must not throw, and it must keep the same Instance
                // object.
                File.WriteAllText(file, "<AppGlobalSettings><ShouldOutputLog>maybe");
                AppGlobalSettings.LoadFromXmlFile();
                Assert.Same(loaded, AppGlobalSettings.Instance);
            }
            finally
            {
                if (userFile != null)
                {
                    File.WriteAllBytes(file, userFile);
                }
                else
                {
                    File.Delete(file);
                }
                // Other tests index ActionOptions on the same singleton, so the entry added here
                // is cleared.
                AppGlobalSettings.Instance.ActionOptions = null;
            }
        }

        // The driver's custom data: the paper size counts unless the preview has a page order.
        [Theory]
        [InlineData("{\"ESDocPaperSize\":{\"int\":5},\"ESDocImageType\":{\"int\":2}}", 5, 2)]
        [InlineData("{\"ESDocPaperSize\":{\"int\":5},\"ESPreviewInfo\":[{\"previewOrder\":{\"array_str\":[\"front\"]}}]}", 0, 0)]
        [InlineData("{\"ESDocPaperSize\":{\"string\":\"A4\"}}", 0, 0)]
        public void TheDriversCustomDataGivesPaperSizeAndImageType(string json, int size, int imageType)
        {
            // The first case reads both ints. The second has a previewOrder, so both results are
            // 0. The third gives the paper size as a string instead of an int, which also yields
            // 0.
            var setting = new ScanSetting { CustomDSData = json };
            Assert.Equal(size, setting.GetDocumentSizeInCustomDSData());
            Assert.Equal(imageType, setting.GetImageTypeInCustomDSData());
        }

        [Fact]
        public void AScannerModelIsDescribedByItsSectionInTheModelInfoFile()
        {
            // The model info file is at an application path, not in the test folder, so finally
            // deletes it.
            string file = SpecialPath.GetAppModelInfoPath();
            File.WriteAllLines(file, new[]
            {
                "[ES012C]",
                "minimumMajorVersion=3",
                "buttonNumbers=2",
                "button1=\"PDF\"",
                "button2=OPEN_PrintSettings",
                "category=11",
                "accountingAppSupport=1",
                "supportsExternalOCR=0",
            });
            try
            {
                // The section name argument ES012C selects the [ES012C] section written above.
                var device = new DeviceInfo(0x12C, "MIVOLIX ES-60W", new List<string> { "USB\\VID_04B8" }, 1, 0, "ES012C", "ES012C", false, false, false);

                // The file gives only major version 3, yet the expected minimum is 3.5.
                Assert.Equal(new Version(3, 5), device.MinimunSupportAppVer);
                Assert.Equal(2, device.ButtonNumbers);
                // button1 "PDF" in quotes maps to EVENT_PDF and button2 OPEN_PrintSettings maps to
                // EVENT_SAVETOPRINT. button3 is absent and falls back to EVENT_NORMAL.
                Assert.Equal(DeviceInfo.PushButtonEventType.EVENT_PDF, device.Button1event);
                Assert.Equal(DeviceInfo.PushButtonEventType.EVENT_SAVETOPRINT, device.Button2event);
                Assert.Equal(DeviceInfo.PushButtonEventType.EVENT_NORMAL, device.Button3event);
                // category=11 maps to the sheet-fed document kind, and the flags 1 and 0 become
                // true and false.
                Assert.Equal(DeviceInfo.DeviceType.kPrvHRD_Kind_SF_Document, device.DeviceCategory);
                Assert.True(device.IsSupportAccountingApp);
                Assert.False(device.IsSupportExternalOCR);
                Assert.False(device.IsLongPaperDefault);
                Assert.Equal("MIVOLIX ES-60W", device.DriverInfo.Name);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TheActionTableListsTheShippedActionsInTheUsersOrder()
        {
            // OrderHint 42 must sort Print to the end. Visible false and UsageFrequency 3 must
            // come through as IsVisible and UsageFrequency.
            AppGlobalSettings.Instance.ActionOptions[PrintTypeId.ToString()] = new ActionOption { Visible = false, OrderHint = 42, UsageFrequency = 3 };
            try
            {
                // Reads every .adi definition file in the action extensions folder.
                var store = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"));

                // Buttons are the actions with a real type id that support one-time use, sorted by
                // DisplayOrder. This leaves out the Guid.Empty entry, which is named Take no
                // action.
                var buttons = store.Item.Where(am => am.TypeId != Guid.Empty && am.IsOnetimeActionSupported).OrderBy(am => am.DisplayOrder).ToList();
                Assert.Equal(13, buttons.Count);
                Assert.Equal("Save", buttons[0].Name);
                Assert.Equal(PrintTypeId, buttons.Last().TypeId);
                var print = store.GetActionManager(PrintTypeId);
                Assert.Equal(new object[] { "Print", "PrintAction.dll", false, 42, 3 }, new object[] { print.Name, print.ExtModule, print.IsVisible, print.DisplayOrder, print.UsageFrequency });
                var word = store.GetActionManager(WordTypeId);
                Assert.True(word.IsSupported(SaveFormat.DOCX));
                Assert.False(word.IsSupported(SaveFormat.PDF));
                Assert.Equal("Take no action", store.GetActionManager(Guid.Empty).Name);
            }
            finally
            {
                AppGlobalSettings.Instance.ActionOptions = null;
            }
        }

        // An action saved for a type is listed in the action table and made again by the factory
        // class its definition file names, in the module beside the core.
        [Fact]
        public void ASavedActionIsListedAndRecreatedByTheModulesFactory()
        {
            // A type id of its own keeps the sample apart from every shipped action.
            Guid typeId = SampleAction.SampleTypeId;
            string adi = Path.Combine(dir, "Sample.adi");
            // ExtActionModule holds only the test assembly's file name and ExtActionFactory holds
            // the factory's full type name, which is how the store reaches SampleActionFactory.
            File.WriteAllLines(adi, new[]
            {
                "[Launch]", "TypeId=" + typeId,
                "[Launch_Win]", "ExtActionModule=" + Path.GetFileName(typeof(SampleActionFactory).Assembly.Location), "ExtActionFactory=" + typeof(SampleActionFactory).FullName,
            });
            var action = new SampleAction { Id = Guid.NewGuid(), Name = "To accounts" };

            // Location sends the saved actions into the test folder.
            var store = new ActionStore(new[] { adi }) { Location = Path.Combine(dir, "action") };
            store.Update(typeId, new IAction[] { action });

            // A second store on the same Location shows the action is read back from disk and not
            // kept in memory.
            var reopened = new ActionStore(new[] { adi }) { Location = store.Location };
            reopened.Load();
            var listed = reopened.GetActionManager(typeId).Actions.Single();
            Assert.Equal(new object[] { action.Id, "To accounts" }, new object[] { listed.Uid, listed.Name });
            // An id the store does not know gives null and not an exception.
            IAction recreated = reopened.CreateAction(typeId, listed.Uid);
            Assert.Equal("To accounts", recreated.Name);
            Assert.Null(reopened.CreateAction(typeId, Guid.NewGuid()));
        }

        // ScanSmart adds its start handler under the channel's name; the push-scan caller then sends
        // the request to the published board. Mono's IPC channel is a unix socket, which cannot be
        // registered with ensureSecurity as JobChannelServer and JobChannelClient do, so the test
        // registers the channel itself and publishes the board under the names JobChannel uses.
        [Fact]
        public void APushScanRequestReachesTheHandlerRegisteredForTheChannel()
        {
            // A unique port keeps the channel name from clashing with any earlier registration in
            // the same process.
            string port = "test" + Guid.NewGuid().ToString("N");
            var ipc = new IpcChannel(JobChannel.ChennelName + "_" + port);
            ChannelServices.RegisterChannel(ipc, false);
            // Singleton mode makes every call reach one JobChannel object.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(JobChannel), JobChannel.ClassName, WellKnownObjectMode.Singleton);
            try
            {
                var received = new List<EventArgs>();
                JobChannel channel = JobChannel.CreateObject(port);
                // Handlers are looked up by the channel's name, and this one only records its
                // arguments.
                ChannelMethods.AddMethod(channel.ChannelName, (s, e) => received.Add(e));

                channel.Start(PushScanRequestType.NewScan, 30);
                // 99 is not a defined PushScanRequestType.
                channel.Start((PushScanRequestType)99, 30);

                var start = Assert.IsType<PushScanEventArgs>(received[0]);
                Assert.Equal(new object[] { PushScanRequestType.NewScan, 30 }, new object[] { start.RequestType, start.OperationTimeOut });
                // The undefined request type reaches the handler as EventArgs.Empty and not as
                // PushScanEventArgs.
                Assert.Same(EventArgs.Empty, received[1]);
                ChannelMethods.RemoveMethod(channel.ChannelName);
            }
            finally
            {
                // Unregistering frees the channel so a later registration in the same process can
                // succeed.
                ChannelServices.UnregisterChannel(ipc);
            }
        }
    }

    // A scanned page as the image database hands it to the encoders.
    class Page : IImageFile
    {
        /// <summary>
        /// Only the file name is kept. GetBitmap and GetProperty return null, and
        /// FileWritingEncoder reads neither.
        /// </summary>
        public Page(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public IBitmapImage GetBitmap() => null;

        public object GetProperty(string keyword) => null;
    }

    // Writes each page to the file the name generator gives, as the image encoders do.
    class FileWritingEncoder : IFileEncoder
    {
        readonly string extension;
        readonly List<IImageFile> files = new List<IImageFile>();

        public FileWritingEncoder(string extension)
        {
            this.extension = extension;
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public void AddFile(IImageFile imageFile) => files.Add(imageFile);

        /// <summary>
        /// Names come from the generator by page index, and a null or empty name skips the page, so
        /// nothing is written or stored for it. The extension is added here because the expected
        /// names end in .jpg only once.
        /// </summary>
        public void Save(IFileNameGenerator nameSource, IFileNameStore nameStore)
        {
            for (int i = 0; i < files.Count; i++)
            {
                string path = nameSource.CreateFileName(i);
                if (!string.IsNullOrEmpty(path))
                {
                    File.WriteAllText(path + extension, "page");
                    // Only paths that were written reach the name store.
                    nameStore.AddFileName(path + extension);
                }
            }
            // Progress is reported once, at 100, after all pages.
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
        }

        public void SetEncoderProperty(string key, object value)
        {
        }
    }

    // An action plug-in: its settings file holds its id and name.
    public class SampleAction : IAction
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public static readonly Guid SampleTypeId = new Guid("0B3F2E51-6C1A-4F0E-9A55-2D1C7E3B9F10");

        public Guid TypeId => SampleTypeId;

        public event ProgressChangedEventHandler ProgressChanged;

        public void AddFile(IFileInfo fileInfo)
        {
        }

        /// <summary>
        /// Cancel always reports success.
        /// </summary>
        public bool Cancel() => true;

        /// <summary>
        /// DoAction does no work and only reports progress 100.
        /// </summary>
        public void DoAction() => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));

        /// <summary>
        /// Writes the id, then the name, one per line. SampleActionFactory.Create reads them back
        /// in that order.
        /// </summary>
        public void Save(string fileName) => File.WriteAllLines(fileName, new[] { Id.ToString(), Name });

        public void SetParameter(string name, object value)
        {
        }
    }

    public class SampleActionFactory : IActionFactory
    {
        /// <summary>
        /// The first line of the saved file is parsed as the Guid and the second is the name. A
        /// file with fewer than two lines throws IndexOutOfRangeException.
        /// </summary>
        public IAction Create(Guid typeId, string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            return new SampleAction { Id = new Guid(lines[0]), Name = lines[1] };
        }
    }
}
