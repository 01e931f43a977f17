using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LiteDB;
using ReceiptDB.Model;

namespace ReceiptDB
{
    /// <summary>
    /// The receipt database: one LiteDB file at the path the caller gives, holding the receipts,
    /// their page images (file names; the files lie in the caller's image folder) and the master
    /// lists. Instances opened on the same file share one connection, so the main view, the
    /// settings page and the connectors can each open their own.
    /// </summary>
    public class ReceiptDataBase : IDisposable
    {
        /// <summary>
        /// What InitializeDataBase reports to its callback, and what CheckDataBaseVersion returns.
        /// OldError is FileIsNewer (this program is older than the file) and NewError is Others
        /// (not a file this version can read).
        /// </summary>
        public enum InitizaliseError
        {
            None = 0,
            FileIsNewer,
            UpgradeNeeded,
            Others,
            OldError = FileIsNewer,
            NewError = Others,
        }

        /// <summary>
        /// The layout version this program writes, kept in the file's user version.
        /// </summary>
        public const int DataBaseVersion = 1;

        const string LiteDbHeader = "** This is a LiteDB file **";
        const string ReceiptTableName = "receipts";
        const string ImageTableName = "images";

        static readonly Dictionary<Type, string> ListTableNames = new Dictionary<Type, string>
        {
            { typeof(VendorInfo), "vendors" },
            { typeof(CategoryInfo), "categories" },
            { typeof(PaymentMethodInfo), "payment_methods" },
            { typeof(PaymentAccountInfo), "payment_accounts" },
            { typeof(SalesTaxInfo), "sales_taxes" },
        };

        static readonly string[] PresetPaymentMethods = { "Cash", "Check", "Credit Card" };

        static readonly BsonMapper Mapper = new BsonMapper { EnumAsInteger = true };

        class SharedConnection
        {
            public LiteDatabase Db;
            public int Count;
        }

        static readonly Dictionary<string, SharedConnection> Connections = new Dictionary<string, SharedConnection>();

        readonly string dbPath;
        LiteDatabase db;

        public ReceiptDataBase(string dbPath)
        {
            this.dbPath = Path.GetFullPath(dbPath);
            Open();
        }

        #region open and version

        /// <summary>
        /// Opens (creating it when missing) the database at path and checks its version. A file
        /// written by an older version is upgraded only when onError(UpgradeNeeded) returns true; a
        /// file that is not a readable database is set aside (as path.bak) and replaced by a new
        /// one only when onError(Others) returns true; a file from a newer version is reported
        /// with onError(FileIsNewer) and is never opened.
        /// </summary>
        public static bool InitializeDataBase(string path, Func<InitizaliseError, bool> onError)
        {
            path = Path.GetFullPath(path);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var err = CheckDataBaseVersion(path);
                switch (err)
                {
                    case InitizaliseError.FileIsNewer:
                        onError?.Invoke(err);
                        return false;

                    case InitizaliseError.UpgradeNeeded:
                        if (onError?.Invoke(err) != true) return false;
                        using (var dataBase = new ReceiptDataBase(path))
                        {
                            Prepare(dataBase.db);
                        }
                        break;

                    case InitizaliseError.Others:
                        if (onError?.Invoke(err) != true) return false;
                        // LiteDB keeps unsaved pages in a log file beside the data file; it goes
                        // with the file set aside, so the new database does not read it.
                        var log = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "-log" + Path.GetExtension(path));
                        foreach (var file in new[] { path, log }.Where(File.Exists))
                        {
                            File.Delete(file + ".bak");
                            File.Move(file, file + ".bak");
                        }
                        break;
                }
                using (var dataBase = new ReceiptDataBase(path))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// None for a file of this version (or no file), UpgradeNeeded for an older one,
        /// FileIsNewer for a newer one and Others for a file that cannot be read.
        /// </summary>
        public static InitizaliseError CheckDataBaseVersion(string path)
        {
            path = Path.GetFullPath(path);
            if (!File.Exists(path)) return InitizaliseError.None;
            int version;
            try
            {
                lock (Connections)
                {
                    if (Connections.TryGetValue(path, out var connection))
                    {
                        version = connection.Db.UserVersion;
                    }
                    else
                    {
                        // LiteDB trims a file it opens to whole pages, so a file without its
                        // header is reported before LiteDB can change it.
                        var header = new byte[LiteDbHeader.Length + 32];
                        using (var file = File.OpenRead(path))
                        {
                            if (file.Read(header, 0, header.Length) < header.Length || Encoding.ASCII.GetString(header, 32, LiteDbHeader.Length) != LiteDbHeader)
                            {
                                return InitizaliseError.Others;
                            }
                        }
                        using (var db = new LiteDatabase(new ConnectionString { Filename = path, Connection = ConnectionType.Direct, ReadOnly = true }, Mapper))
                        {
                            version = db.UserVersion;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return InitizaliseError.Others;
            }
            if (version < DataBaseVersion) return InitizaliseError.UpgradeNeeded;
            if (version > DataBaseVersion) return InitizaliseError.FileIsNewer;
            return InitizaliseError.None;
        }

        public void Open()
        {
            if (db != null) return;
            var isNew = !File.Exists(dbPath);
            db = Acquire(dbPath);
            if (isNew) Prepare(db);
        }

        /// <summary>
        /// Lets go of the file (the last instance open on it closes it), e.g. to copy it; Open
        /// takes it again.
        /// </summary>
        public void Close()
        {
            if (db == null) return;
            db = null;
            Release(dbPath);
        }

        public void Dispose()
        {
            Close();
        }

        static LiteDatabase Acquire(string path)
        {
            lock (Connections)
            {
                if (!Connections.TryGetValue(path, out var connection))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    connection = new SharedConnection
                    {
                        Db = new LiteDatabase(new ConnectionString { Filename = path, Connection = ConnectionType.Direct }, Mapper),
                    };
                    Connections.Add(path, connection);
                }
                connection.Count++;
                return connection.Db;
            }
        }

        static void Release(string path)
        {
            lock (Connections)
            {
                if (Connections.TryGetValue(path, out var connection) && --connection.Count <= 0)
                {
                    Connections.Remove(path);
                    connection.Db.Dispose();
                }
            }
        }

        /// <summary>
        /// Brings a new or older file to this version: indexes, the preset payment methods, and
        /// the version number.
        /// </summary>
        static void Prepare(LiteDatabase db)
        {
            db.GetCollection<ImageInfo>(ImageTableName).EnsureIndex(x => x.ReceiptId);
            var methods = db.GetCollection<PaymentMethodInfo>(ListTableNames[typeof(PaymentMethodInfo)]);
            foreach (var name in PresetPaymentMethods)
            {
                if (!methods.Exists(x => x.Value == name))
                {
                    methods.Insert(new PaymentMethodInfo { Value = name, IsPreset = true });
                }
            }
            db.UserVersion = DataBaseVersion;
        }

        ILiteCollection<ReceiptInfo> ReceiptTable => db.GetCollection<ReceiptInfo>(ReceiptTableName);
        ILiteCollection<ImageInfo> ImageTable => db.GetCollection<ImageInfo>(ImageTableName);
        ILiteCollection<T> ListTable<T>() where T : ValueInfo => db.GetCollection<T>(ListTableNames[typeof(T)]);

        #endregion

        #region receipts

        /// <summary>
        /// Every receipt, each with its images.
        /// </summary>
        public IEnumerable<ReceiptInfo> Receipts()
        {
            var images = ImageTable.FindAll().OrderBy(x => x.Page).ToLookup(x => x.ReceiptId);
            var receipts = ReceiptTable.FindAll().ToList();
            foreach (var receipt in receipts)
            {
                receipt.Images = images[receipt.Id].ToList();
            }
            return receipts;
        }

        /// <summary>
        /// Stores a new receipt with its images in the given page order. The receipt and the
        /// images get their ids, and the receipt is returned. With addToLists its vendor,
        /// category, payment method and account, and sales tax join the master lists.
        /// </summary>
        public ReceiptInfo AddReceipt(ReceiptInfo info, ImageInfo[] images, bool addToLists)
        {
            info.Id = 0;
            ReceiptTable.Insert(info);
            info.Images = new List<ImageInfo>();
            foreach (var image in images ?? new ImageInfo[0])
            {
                image.Id = 0;
                image.ReceiptId = info.Id;
                image.Page = info.Images.Count;
                ImageTable.Insert(image);
                info.Images.Add(image);
            }
            if (addToLists)
            {
                VendorValuesId(info.Vendor);
                CategoryValuesId(info.Category, info.SubCategory);
                PaymentMethodValuesId(info.PaymentMethod);
                PaymentAccountValuesId(info.PaymentAccount);
                SalesTaxNamesId(info.SalesTax);
            }
            return info;
        }

        /// <summary>
        /// Writes the named properties of info (all of them when propertyNames is null) over the
        /// stored receipt. With updateImage the file names of its images are written too (rotation
        /// and page order have their own methods). False when the receipt is not stored.
        /// </summary>
        public bool UpdateReceiptInfo(ReceiptInfo info, string[] propertyNames = null, bool updateImage = true)
        {
            var stored = ReceiptTable.FindById(info.Id);
            if (stored == null) return false;
            if (propertyNames == null)
            {
                stored = info;
            }
            else
            {
                foreach (var name in propertyNames)
                {
                    var property = typeof(ReceiptInfo).GetProperty(name);
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(stored, property.GetValue(info));
                    }
                }
            }
            ReceiptTable.Update(stored);
            if (updateImage && info.Images != null)
            {
                foreach (var image in info.Images)
                {
                    var storedImage = ImageTable.FindById(image.Id);
                    if (storedImage == null || storedImage.ReceiptId != info.Id) continue;
                    storedImage.ImageFile = image.ImageFile;
                    storedImage.OCRTargetFile = image.OCRTargetFile;
                    ImageTable.Update(storedImage);
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the receipt and its image records (the caller deletes the files).
        /// </summary>
        public bool DeleteReceipt(long id)
        {
            ImageTable.DeleteMany(x => x.ReceiptId == id);
            return ReceiptTable.Delete(id);
        }

        /// <summary>
        /// Stores baseItem as it stands, moves the images of items after its own pages, in the
        /// order given, and removes the items.
        /// </summary>
        public bool CombineReceipt(ReceiptInfo baseItem, List<ReceiptInfo> items)
        {
            if (ReceiptTable.FindById(baseItem.Id) == null) return false;
            var pages = EnumReceiptImages(baseItem.Id).ToList();
            foreach (var item in items)
            {
                if (item.Id == baseItem.Id) continue;
                pages.AddRange(EnumReceiptImages(item.Id));
                ReceiptTable.Delete(item.Id);
            }
            for (int page = 0; page < pages.Count; page++)
            {
                pages[page].ReceiptId = baseItem.Id;
                pages[page].Page = page;
                ImageTable.Update(pages[page]);
            }
            baseItem.Images = pages;
            return ReceiptTable.Update(baseItem);
        }

        #endregion

        #region images

        /// <summary>
        /// The receipt's images in page order.
        /// </summary>
        public IEnumerable<ImageInfo> EnumReceiptImages(long receiptId)
        {
            return ImageTable.Find(x => x.ReceiptId == receiptId).OrderBy(x => x.Page).ToList();
        }

        public IEnumerable<ImageInfo> ReceiptImagesForReceiptInfo(long receiptId)
        {
            return EnumReceiptImages(receiptId);
        }

        /// <summary>
        /// Removes one page record (the caller deletes its files) and returns the receipt as it
        /// now stands, or null when the receipt has no such image.
        /// </summary>
        public ReceiptInfo RemoveReceiptImage(long receiptId, long imageId)
        {
            var image = ImageTable.FindById(imageId);
            var receipt = ReceiptTable.FindById(receiptId);
            if (image == null || receipt == null || image.ReceiptId != receiptId) return null;
            ImageTable.Delete(imageId);
            receipt.Images = EnumReceiptImages(receiptId).ToList();
            for (int page = 0; page < receipt.Images.Count; page++)
            {
                receipt.Images[page].Page = page;
                ImageTable.Update(receipt.Images[page]);
            }
            return receipt;
        }

        public bool UpdateRotation(long receiptId, long imageId, RotateType rotateType)
        {
            var image = ImageTable.FindById(imageId);
            if (image == null || image.ReceiptId != receiptId) return false;
            image.RotateType = rotateType;
            return ImageTable.Update(image);
        }

        #endregion

        #region master lists

        public IEnumerable<VendorInfo> Vendors(bool visibleOnly = true) => List<VendorInfo>(visibleOnly);

        /// <summary>
        /// The top-level categories; SubCategories gives those under one of them.
        /// </summary>
        public IEnumerable<CategoryInfo> Categories(bool visibleOnly = true) => List<CategoryInfo>(visibleOnly).Where(x => x.ParentId == 0);

        public IEnumerable<CategoryInfo> SubCategories(long parentId, bool visibleOnly = true) => List<CategoryInfo>(visibleOnly).Where(x => x.ParentId == parentId);

        public IEnumerable<PaymentMethodInfo> PaymentMethods(bool visibleOnly = true) => List<PaymentMethodInfo>(visibleOnly);

        public IEnumerable<PaymentAccountInfo> PaymentAccounts(bool visibleOnly = true) => List<PaymentAccountInfo>(visibleOnly);

        public IEnumerable<SalesTaxInfo> SaleTaxes(bool visibleOnly = true) => List<SalesTaxInfo>(visibleOnly);

        List<T> List<T>(bool visibleOnly) where T : ValueInfo
        {
            return ListTable<T>().FindAll().Where(x => !visibleOnly || x.IsVisible).ToList();
        }

        /// <summary>
        /// The Id of the vendor named value, added when missing; with setVisible a hidden one is
        /// shown again. 0 for an empty name.
        /// </summary>
        public long VendorValuesId(string value, bool setVisible = false) => ValuesId<VendorInfo>(value, setVisible);

        /// <summary>
        /// The Id of the category, or of the sub-category under it when subCategory is given; both
        /// are added when missing.
        /// </summary>
        public long CategoryValuesId(string category, string subCategory = null, bool setVisible = false)
        {
            var parentId = ValuesId<CategoryInfo>(category, setVisible);
            if (parentId == 0 || string.IsNullOrEmpty(subCategory)) return parentId;
            return ValuesId<CategoryInfo>(subCategory, setVisible, parentId);
        }

        public long PaymentMethodValuesId(string value, bool setVisible = false) => ValuesId<PaymentMethodInfo>(value, setVisible);

        public long PaymentAccountValuesId(string value, bool setVisible = false) => ValuesId<PaymentAccountInfo>(value, setVisible);

        public long SalesTaxNamesId(string name, bool setVisible = false) => ValuesId<SalesTaxInfo>(name, setVisible);

        long ValuesId<T>(string value, bool setVisible, long parentId = 0) where T : ValueInfo, new()
        {
            if (string.IsNullOrEmpty(value)) return 0;
            var table = ListTable<T>();
            var item = table.FindAll().FirstOrDefault(x => x.Value == value && ((x as CategoryInfo)?.ParentId ?? 0) == parentId);
            if (item == null)
            {
                item = new T { Value = value };
                if (item is CategoryInfo category) category.ParentId = parentId;
                table.Insert(item);
            }
            else if (setVisible && !item.IsVisible)
            {
                item.IsVisible = true;
                table.Update(item);
            }
            return item.Id;
        }

        /// <summary>
        /// Sets the rate (percent) of the named sales tax; false when there is none of that name.
        /// </summary>
        public bool UpdateSalesTaxRate(string name, double rate)
        {
            var table = ListTable<SalesTaxInfo>();
            var item = table.FindAll().FirstOrDefault(x => x.Value == name);
            if (item == null) return false;
            item.Rate = rate;
            return table.Update(item);
        }

        /// <summary>
        /// Shows or hides a master-list entry.
        /// </summary>
        public bool UpdateVisible<T>(T item, bool isVisible) where T : ValueInfo
        {
            var table = ListTable<T>();
            var stored = table.FindById(item.Id);
            if (stored == null) return false;
            stored.IsVisible = isVisible;
            item.IsVisible = isVisible;
            return table.Update(stored);
        }

        /// <summary>
        /// For the OCR: each vendor with the category of its latest receipt. With
        /// presetCategoriesOnly only categories that came with the database count, not those the
        /// user added or imported.
        /// </summary>
        public Dictionary<string, string> VendorExtensionInfoDictionary(bool presetCategoriesOnly = false)
        {
            var presets = new HashSet<string>(List<CategoryInfo>(false).Where(x => x.IsPreset).Select(x => x.Value));
            var dictionary = new Dictionary<string, string>();
            foreach (var receipt in ReceiptTable.FindAll().OrderBy(x => x.ModifiedDate))
            {
                if (string.IsNullOrEmpty(receipt.Vendor) || string.IsNullOrEmpty(receipt.Category)) continue;
                if (presetCategoriesOnly && !presets.Contains(receipt.Category)) continue;
                dictionary[receipt.Vendor] = receipt.Category;
            }
            return dictionary;
        }

        #endregion
    }
}
