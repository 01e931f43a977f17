/*
 * Exercises the receipt database against a LiteDB file in a folder made for each test. The static
 * InitializeDataBase must succeed first; its callback answers whatever problem it reports.
 * Instances are then opened on the same path several times in a row, so each value is checked
 * after an earlier, disposed instance wrote it. Receipts with page images are added, partly
 * updated, rotated, combined and deleted. Master value lists are kept free of duplicates and can
 * be hidden. WriteFile builds files of older or newer versions directly with LiteDB to show how
 * each is reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;
using ReceiptDB;
using ReceiptDB.Model;
using Xunit;

namespace Suite.Tests
{
    public class ReceiptDBTests : IDisposable
    {
        // The receipt manager keeps its database at <data folder>\Data\receipt.db.
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string DbPath => Path.Combine(folder, "Data", "receipt.db");

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static ReceiptInfo NewReceipt(string vendor, decimal total)
        {
            // Tax is a tenth of the total; for example, 11 gives 1.1.
            return new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = vendor, Category = "Meals", SubCategory = "Lunch", PaymentMethod = "Cash", Total = total, Tax = total / 10 };
        }

        [Fact]
        public void ReceiptsWithTheirImagesAreAddedUpdatedCombinedAndDeleted()
        {
            // The callback declines any problem; a new file should raise none, so initialisation
            // must still return true.
            Assert.True(ReceiptDataBase.InitializeDataBase(DbPath, err => false));
            long first, second;
            using (var db = new ReceiptDataBase(DbPath))
            {
                // As the import does: the page files are already in the image folder.
                first = db.AddReceipt(NewReceipt("Corner Cafe", 11m), new[] { new ImageInfo(0, 0, "a.rcp", "a_g.rcp"), new ImageInfo(0, 0, "b.rcp") }, true).Id;
                // AddReceipt hands back the stored receipt, and the ids it assigns must differ
                // between the two receipts.
                second = db.AddReceipt(NewReceipt("Book Shop", 5.5m), new[] { new ImageInfo(0, 0, "c.rcp"), new ImageInfo(0, 0, "d.rcp") }, true).Id;
                Assert.NotEqual(first, second);
                // Adding a receipt also records its vendor in the vendor list.
                Assert.Contains(db.Vendors(), x => x.Value == "Corner Cafe");
            }

            using (var db = new ReceiptDataBase(DbPath))
            {
                var receipt = db.Receipts().Single(x => x.Id == first);
                // Images come back in the order they were added, and only the first one carries an
                // OCR target file.
                Assert.Equal(new[] { "a.rcp", "b.rcp" }, receipt.Images.Select(x => x.ImageFile));
                Assert.Equal("a_g.rcp", receipt.Images[0].OCRTargetFile);

                // Confirming writes only the named columns.
                receipt.Status = DocumentStatus.Confirmed;
                // This change stays in memory only; the column list below leaves Vendor out, so
                // the next instance still reads Corner Cafe.
                receipt.Vendor = "typed but not saved";
                receipt.UpdateModify();
                Assert.True(db.UpdateReceiptInfo(receipt, new[] { "Status", "ModifiedDate" }));
                // Rotation is stored for each image, addressed by receipt id and image id; here it
                // is b.rcp.
                Assert.True(db.UpdateRotation(first, receipt.Images[1].Id, RotateType.Rotate90));
            }

            using (var db = new ReceiptDataBase(DbPath))
            {
                var receipts = db.Receipts().ToList();
                var baseItem = receipts.Single(x => x.Id == first);
                Assert.Equal(DocumentStatus.Confirmed, baseItem.Status);
                Assert.Equal("Corner Cafe", baseItem.Vendor);
                // EnumReceiptImages reads a receipt's images by id; index 1 is b.rcp, the image
                // rotated earlier.
                Assert.Equal(RotateType.Rotate90, db.EnumReceiptImages(first).ElementAt(1).RotateType);

                // Combining, as the main view does: the sums go on the first, the rest follow.
                var others = receipts.Where(x => x.Id != first).ToList();
                // The caller adds the totals itself before combining: 11 + 5.5 = 16.5, which the
                // combined receipt must then show.
                baseItem.Total += others.Sum(x => x.Total);
                baseItem.Status = DocumentStatus.Unchecked;
                // CombineReceipt keeps baseItem, appends the other receipts' images after its own
                // and deletes those receipts, leaving exactly one.
                Assert.True(db.CombineReceipt(baseItem, others));

                var combined = db.Receipts().Single();
                Assert.Equal(16.5m, combined.Total);
                Assert.Equal(new[] { "a.rcp", "b.rcp", "c.rcp", "d.rcp" }, db.EnumReceiptImages(first).Select(x => x.ImageFile));

                // Removing index 1 (b.rcp) returns the receipt with its remaining images in their
                // order.
                var removed = db.RemoveReceiptImage(first, combined.Images[1].Id);
                Assert.Equal(new[] { "a.rcp", "c.rcp", "d.rcp" }, removed.Images.Select(x => x.ImageFile));
                // That image id is gone now, so a second removal returns null.
                Assert.Null(db.RemoveReceiptImage(first, combined.Images[1].Id));

                Assert.True(db.DeleteReceipt(first));
                Assert.Empty(db.Receipts());
                // Deleting the receipt also drops its images.
                Assert.Empty(db.EnumReceiptImages(first));
            }
        }

        [Fact]
        public void MasterListsKeepEachValueOnceAndHideIt()
        {
            Assert.True(ReceiptDataBase.InitializeDataBase(DbPath, err => false));
            using (var db = new ReceiptDataBase(DbPath))
            {
                var vendorId = db.VendorValuesId("Corner Cafe");
                // Asking for the same value again returns the existing id instead of adding a
                // duplicate.
                Assert.Equal(vendorId, db.VendorValuesId("Corner Cafe"));
                var travel = db.CategoryValuesId("Travel");
                // A sub-category is its own entry under its parent, so its id differs and
                // Categories lists only the parent.
                var taxi = db.CategoryValuesId("Travel", "Taxi");
                Assert.NotEqual(travel, taxi);
                Assert.Equal(new[] { "Travel" }, db.Categories(false).Select(x => x.Value));
                Assert.Equal(taxi, db.SubCategories(travel, false).Single().Id);
                db.PaymentAccountValuesId("Visa");
                db.SalesTaxNamesId("GST");
                // The rate is set by tax name and read back as 5 by the next instance.
                Assert.True(db.UpdateSalesTaxRate("GST", 5));
                // Check is a preset payment method that exists without being added.
                Assert.Contains(db.PaymentMethods(false), x => x.Value == "Check" && x.IsPreset);

                // The settings page hides an entry; the edit lists then leave it out.
                var vendor = db.Vendors(false).Single(x => x.Id == vendorId);
                // A hidden entry is still listed when the flag is false but left out when it is
                // true, as the next instance checks.
                Assert.True(db.UpdateVisible(vendor, false));
                Assert.True(db.UpdateVisible(db.SubCategories(travel, false).Single(), false));
                Assert.True(db.UpdateVisible(db.SaleTaxes(false).Single(), false));
            }

            using (var db = new ReceiptDataBase(DbPath))
            {
                Assert.Empty(db.Vendors(true));
                Assert.False(db.Vendors(false).Single().IsVisible);
                var travel = db.Categories(true).Single().Id;
                Assert.Empty(db.SubCategories(travel, true));
                Assert.Empty(db.SaleTaxes(true));
                Assert.Equal(5, db.SaleTaxes(false).Single().Rate);
                Assert.Equal("Visa", db.PaymentAccounts(true).Single().Value);

                // An import of the same vendor shows it again.
                db.VendorValuesId("Corner Cafe", true);
                // Passing true for an existing vendor makes it visible again instead of adding a
                // second entry, since Single finds just one.
                Assert.Equal("Corner Cafe", db.Vendors(true).Single().Value);
            }
        }

        [Fact]
        public void OlderNewerAndUnreadableFilesAreReportedThroughTheCallback()
        {
            // Made here because WriteFile creates the file directly, without InitializeDataBase
            // running first.
            Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
            var reported = new List<ReceiptDataBase.InitizaliseError>();

            // A file of an older version: opened only once the user agrees to the upgrade.
            WriteFile(0);
            // Declining the upgrade leaves the file as it was, so it still reports as needing an
            // upgrade.
            Assert.False(ReceiptDataBase.InitializeDataBase(DbPath, err => { reported.Add(err); return false; }));
            Assert.Equal(ReceiptDataBase.InitizaliseError.UpgradeNeeded, ReceiptDataBase.CheckDataBaseVersion(DbPath));
            // Agreeing upgrades the file in place, and the receipt WriteFile stored survives it.
            Assert.True(ReceiptDataBase.InitializeDataBase(DbPath, err => { reported.Add(err); return true; }));
            Assert.Equal(ReceiptDataBase.InitizaliseError.None, ReceiptDataBase.CheckDataBaseVersion(DbPath));
            using (var db = new ReceiptDataBase(DbPath))
            {
                Assert.Equal("Kept", db.Receipts().Single().Vendor);
            }

            // A file of a newer version is never opened.
            RemoveFile();
            // One version above the one this code supports.
            WriteFile(ReceiptDataBase.DataBaseVersion + 1);
            Assert.False(ReceiptDataBase.InitializeDataBase(DbPath, err => { reported.Add(err); return true; }));
            // CheckDataBaseVersion reports a newer file as OldError, while the callback was given
            // FileIsNewer.
            Assert.Equal(ReceiptDataBase.InitizaliseError.OldError, ReceiptDataBase.CheckDataBaseVersion(DbPath));

            // A file that is no database is set aside for a new one when the user agrees.
            RemoveFile();
            // 2000 lines of 15 characters, 30000 bytes of text that LiteDB cannot open as a
            // database.
            var text = string.Concat(Enumerable.Repeat("not a database\n", 2000));
            File.WriteAllText(DbPath, text);
            Assert.Equal(ReceiptDataBase.InitizaliseError.NewError, ReceiptDataBase.CheckDataBaseVersion(DbPath));
            Assert.True(ReceiptDataBase.InitializeDataBase(DbPath, err => { reported.Add(err); return true; }));
            // With the user's agreement the unreadable file is kept byte for byte as
            // receipt.db.bak, and an empty database replaces it.
            Assert.Equal(text, File.ReadAllText(DbPath + ".bak"));
            using (var db = new ReceiptDataBase(DbPath))
            {
                Assert.Empty(db.Receipts());
            }

            // The declined and the accepted upgrade each report UpgradeNeeded, the newer file is
            // reported once, and the unreadable file as Others.
            Assert.Equal(new[]
            {
                ReceiptDataBase.InitizaliseError.UpgradeNeeded,
                ReceiptDataBase.InitizaliseError.UpgradeNeeded,
                ReceiptDataBase.InitizaliseError.FileIsNewer,
                ReceiptDataBase.InitizaliseError.Others,
            }, reported.ToArray());
        }

        void RemoveFile()
        {
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(DbPath)))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Writes one receipt and the given UserVersion with LiteDB itself, bypassing the receipt
        /// database code so that any version number can be stored.
        /// </summary>
        void WriteFile(int version)
        {
            using (var db = new LiteDatabase(DbPath))
            {
                db.GetCollection("receipts").Insert(new BsonDocument
                {
                    ["_id"] = 1L,
                    ["CreatedDate"] = DateTime.Now,
                    ["ModifiedDate"] = DateTime.Now,
                    ["Vendor"] = "Kept",
                });
                db.UserVersion = version;
            }
        }
    }
}
