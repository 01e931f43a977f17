// Stand-in for the scanner driver bridge (DocumentCaptureCore.DeviceRunner, ScanContext), which
// drives the scanner through its driver and hands each scanned page to the application. Here a
// scan returns the page files of the folder named by the environment variable SCAN_PAGE_FOLDER, in
// name order: each is copied to a new temporary folder (the application deletes its pages later)
// and its name is written to the application's pipe as the driver would. Without the folder the
// scanner is reported as not online.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace DocumentCaptureCore
{
    /// <summary>The settings of one scan, as the application passes them to the driver.</summary>
    public class ScanContext
    {
        public ScanContext(IntPtr windowHandle, string driverName, string settingFile, string address, bool needReset, bool? duplex,
            bool needRawImage, int? documentSize, bool isSupportAccountingApp, int? monoHighSpeed, int? unitType, int? scanSettingType)
        {
            WindowHandle = windowHandle;
            DriverName = driverName;
            SettingFile = settingFile;
            Address = address;
            NeedReset = needReset;
            Duplex = duplex;
            NeedRawImage = needRawImage;
            DocumentSize = documentSize;
            IsSupportAccountingApp = isSupportAccountingApp;
            MonoHighSpeed = monoHighSpeed;
            UnitType = unitType;
            ScanSettingType = scanSettingType;
        }

        public IntPtr WindowHandle { get; }
        public string DriverName { get; }
        public string SettingFile { get; }
        public string Address { get; }
        public bool NeedReset { get; }
        public bool? Duplex { get; }
        public bool NeedRawImage { get; }
        public int? DocumentSize { get; }
        public bool IsSupportAccountingApp { get; }
        public int? MonoHighSpeed { get; }
        public int? UnitType { get; }
        public int? ScanSettingType { get; }

        public bool IsPreviewScan { get; set; }
        public bool IsShowUI { get; set; }
        public bool IsSilent { get; set; }
        public bool IsContinueScanMode { get; set; }

        /// <summary>Client end of the application's anonymous pipe; page file names go there.</summary>
        public string PipeServerHandleString { get; set; }

        public DeviceConnection Connection { get; private set; }

        public void Connnect(DeviceConnection connection)
        {
            Connection = connection;
        }

        public override string ToString()
        {
            return DriverName + " (" + Address + ")";
        }
    }

    public static class DeviceRunner
    {
        private const string PageFolderVariable = "SCAN_PAGE_FOLDER";

        /// <summary>Size of one message on the pipe: a page file name in UTF-16, padded with zeros.</summary>
        private const int PipeMessageSize = 1024;

        public static Task<ScanImageResult> DoScan(ScanContext context)
        {
            return Task.Run(() =>
            {
                var source = Environment.GetEnvironmentVariable(PageFolderVariable);
                if (string.IsNullOrEmpty(source) || !Directory.Exists(source))
                {
                    return new ScanImageResult(ScanResult.DeviceNotOnline, null, null);
                }
                var target = Path.Combine(Path.GetTempPath(), "ScanPages", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(target);
                var pages = new List<string>();
                var properties = new Dictionary<int, Dictionary<string, object>>();
                foreach (var file in Directory.GetFiles(source).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    var page = Path.Combine(target, Path.GetFileName(file));
                    File.Copy(file, page);
                    properties[pages.Count] = new Dictionary<string, object> { { "PaperIndex", pages.Count } };
                    pages.Add(page);
                }
                SendPageNames(context.PipeServerHandleString, pages);
                return new ScanImageResult(ScanResult.Success, pages, properties);
            });
        }

        private static void SendPageNames(string pipeHandle, List<string> pages)
        {
            if (string.IsNullOrEmpty(pipeHandle))
            {
                return;
            }
            using (var pipe = new AnonymousPipeClientStream(PipeDirection.Out, pipeHandle))
            {
                foreach (var page in pages)
                {
                    var message = new byte[PipeMessageSize];
                    var name = Encoding.Unicode.GetBytes(page);
                    Array.Copy(name, message, Math.Min(name.Length, PipeMessageSize - 2));
                    pipe.Write(message, 0, message.Length);
                }
            }
        }
    }
}
