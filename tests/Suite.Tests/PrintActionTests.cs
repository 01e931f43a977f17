/*
 * Round-trips a print action through its config file and the action factory. It also checks that a
 * config whose stored DEVMODE byte count disagrees with its data is refused. A third test shows
 * that printing to a printer name that is not installed throws before any page is printed. Each
 * test works in its own temporary folder, made in the constructor and removed with its contents in
 * Dispose.
 */
using System;
using System.IO;
using Mivolix.Action;
using Mivolix.Action.Print;
using Xunit;

namespace Suite.Tests
{
    // The print view (009) creates the action from print.config through the factory, and the
    // transfer prints the scans on the saved printer with its copies and DEVMODE.
    public class PrintActionTests : IDisposable
    {
        /// <summary>
        /// The type id handed to the factory to build a print action; the reloaded action's TypeId
        /// must equal it.
        /// </summary>
        static readonly Guid PrintTypeId = new Guid("4BC1135B-AFE0-483f-8B86-1F5DA1314D55");
        readonly string dir = Path.Combine(Path.GetTempPath(), "PrintActionTests-" + Guid.NewGuid().ToString("N"));

        public PrintActionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SavedPrinterCopiesAndDevmodeAreCreatedAgainByTheFactory()
        {
            var action = new PrintActionImpl
            {
                Name = "Print",
                DriverName = "Office Printer",
                DeviceRawData = new byte[] { 0x44, 0x00, 0x45, 0xFF, 0x10 },
                ShowConfirmationScreen = true,
            };
            action.SetParameter("Copies", 3);
            string config = Path.Combine(dir, "print.config");
            action.Save(config);

            var again = (PrintActionImpl)new ActionFactory().Create(PrintTypeId, config);
            Assert.Equal("Office Printer", again.DriverName);
            Assert.Equal(3, again.Copies);
            Assert.Equal(new byte[] { 0x44, 0x00, 0x45, 0xFF, 0x10 }, again.DeviceRawData);
            Assert.True(again.ShowConfirmationScreen);
            Assert.Equal("Print", again.Name);
            // The id is saved in the config and restored, so the reloaded action is the same
            // action rather than a new one.
            Assert.Equal(action.Id, again.Id);
            Assert.Equal(PrintTypeId, again.TypeId);
        }

        // A DEVMODE whose stored byte count does not match its data is refused, not applied.
        [Fact]
        public void ATruncatedDevmodeIsNotRead()
        {
            var action = new PrintActionImpl { DriverName = "Office Printer", DeviceRawData = new byte[] { 1, 2, 3 } };
            string config = Path.Combine(dir, "print.config");
            action.Save(config);
            // Only the stored count is changed, so the three data bytes no longer match the
            // declared four.
            File.WriteAllText(config, File.ReadAllText(config).Replace("bytecount=\"3\"", "bytecount=\"4\""));

            var ex = Assert.Throws<InvalidOperationException>(() => new ActionFactory().Create(PrintTypeId, config));
            // The factory wraps the reader's InvalidOperationException inside its own.
            Assert.IsType<InvalidOperationException>(ex.InnerException);
        }

        [Fact]
        public void PrintingOnAPrinterThatIsNotInstalledFailsBeforeAnyPage()
        {
            string scan = Path.Combine(dir, "page1.png");
            File.WriteAllBytes(scan, new byte[0]);
            // The fresh Guid in the name keeps any installed printer from matching it.
            var action = new PrintActionImpl { Name = "No Such Printer " + Guid.NewGuid() };
            action.AddFile(new ScannedFile { FileName = scan });

            var ex = Assert.Throws<ActionException>(() => action.DoAction());
            Assert.Equal("The printer could not be found. Check that it is installed.", ex.Message);
        }
    }
}
