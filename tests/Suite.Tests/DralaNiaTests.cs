using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DralaNia.ViewModel;
using ReceiptDB;
using ReceiptDB.Model;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// DralaNia (012) is WPF; these run its WPF-free parts under Mono.
    /// </summary>
    public class DralaNiaTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly ReceiptDataBase db;
        readonly ReceiptInfo listed;

        public DralaNiaTests()
        {
            var path = Path.Combine(folder, "Data", "receipt.db");
            Assert.True(ReceiptDataBase.InitializeDataBase(path, err => false));
            db = new ReceiptDataBase(path);
            db.AddReceipt(new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "Corner Cafe", Total = 11m }, new ImageInfo[0], true);
            // The main list's item, as MainViewModel hands it to the edit pane.
            listed = db.Receipts().Single();
        }

        public void Dispose()
        {
            db.Dispose();
            Directory.Delete(folder, true);
        }

        // Edit a receipt (J6): fields typed into the edit pane reach the list's receipt, the database
        // and the vendor list only when committed.
        [Fact]
        public void EditedFieldsAreCommittedToTheReceiptTheDatabaseAndTheLists()
        {
            var edit = new ReceiptEditViewModel();
            edit.UpdateData(listed, db, false);
            Assert.Equal("Corner Cafe", edit.Vendor);
            Assert.Contains(edit.Vendors, x => x.Name == "Corner Cafe");

            edit.Vendor = "Book Shop";
            edit.Total = 12.5m;
            Assert.Equal("Corner Cafe", listed.Vendor);

            edit.CommitData();
            Assert.Equal("Book Shop", listed.Vendor);
            var stored = db.Receipts().Single();
            Assert.Equal("Book Shop", stored.Vendor);
            Assert.Equal(12.5m, stored.Total);
            Assert.Contains(db.Vendors(), x => x.Value == "Book Shop");
        }

        [Fact]
        public void UndoGoesBackOneRecordedEditAndAnOcrResultIsOneStep()
        {
            var edit = new ReceiptEditViewModel();
            edit.UpdateData(listed, db, false);
            Assert.False(edit.UndoCommand.CanExecute(null));

            edit.Vendor = "A";
            edit.AddUndo("Vendor");
            edit.AddUndo("Vendor"); // nothing changed since: no second step
            edit.UpdateCurrentInfoAndAddUndo(new ReceiptInfo(edit.CurrentReceipt) { Vendor = "OCR", Total = 99m });
            Assert.Equal(listed.Id, edit.CurrentReceipt.Id);

            edit.UndoCommand.Execute(null);
            Assert.Equal("A", edit.Vendor);
            Assert.Equal(11m, edit.Total);
            edit.UndoCommand.Execute(null);
            Assert.Equal("Corner Cafe", edit.Vendor);
            Assert.False(edit.UndoCommand.CanExecute(null));
        }

        [Fact]
        public void ConfirmingSavesTheReceiptAndTellsTheMainView()
        {
            var edit = new ReceiptEditViewModel();
            edit.UpdateData(listed, db, true);
            string raised = null;
            edit.ConfirmedReceived += (s, e) => raised = e.PropertyName;
            edit.Description = "lunch";

            edit.IsConfirmed = true;

            Assert.Equal("Status", raised);
            var stored = db.Receipts().Single();
            Assert.Equal(DocumentStatus.Confirmed, stored.Status);
            Assert.Equal("lunch", stored.Description);
        }

        [Fact]
        public void RemovingAListEntryHidesItButPresetEntriesStay()
        {
            var edit = new ReceiptEditViewModel();
            edit.UpdateData(listed, db, false);

            edit.RemoveVendor(edit.Vendors.Single(x => x.Value == "Corner Cafe"));
            edit.RemovePaymentMethod(edit.PaymentMethods.Single(x => x.Value == "Cash"));

            Assert.DoesNotContain(edit.Vendors, x => x.Value == "Corner Cafe");
            Assert.DoesNotContain(db.Vendors(), x => x.Value == "Corner Cafe");
            Assert.Contains(db.PaymentMethods(), x => x.Value == "Cash");
        }
    }
}
