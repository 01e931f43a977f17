/*
 * Keeps the address book in the SQLite file Address2.db through Entity Framework 6. Each
 * DatabaseAddress2 row holds a postcode, two address lines, the sendee's name and company columns
 * and a print log, and its joint names sit in a table linked by a cascading foreign key. The
 * static constructor registers an initializer that runs CREATE TABLE IF NOT EXISTS commands.
 * Create gets a connection with foreign keys turned on, and AddressDbConfiguration registers the
 * SQLite provider with Entity Framework. The update, remove and clear methods look up each passed
 * address by id in this context and only stage changes, which are written when the caller calls
 * SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;

namespace EPPlus.Data
{
    /// <summary>
    /// 宛先の印刷履歴
    /// </summary>
    public enum PrintLog
    {
        /// <summary>
        /// Stored as its integer value in the PrintLog column, whose default 0 reads back as None.
        /// </summary>
        None = 0,
        Printed = 1,
        Mourning = 2,
    }

    /// <summary>
    /// 宛先の氏名と会社情報（宛先テーブルの列）
    /// </summary>
    [ComplexType]
    public class DatabaseSendee
    {
        public string FamilyName { get; set; }
        public string FirstName { get; set; }
        public string NameFurigana { get; set; }
        public string Honorific { get; set; }
        public string CompanyName { get; set; }
        public string DepartmentName { get; set; }
        public string PositionName { get; set; }
    }

    /// <summary>
    /// 連名
    /// </summary>
    public class DatabaseJointName
    {
        public int DatabaseJointNameId { get; set; }
        public string Name { get; set; }
        public string Honorific { get; set; }
    }

    /// <summary>
    /// 住所録の宛先（新データベース）
    /// </summary>
    public class DatabaseAddress2
    {
        public int DatabaseAddress2Id { get; set; }
        public string Postcode { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public DatabaseSendee Sendee { get; set; }
        public virtual ICollection<DatabaseJointName> JointNames { get; set; } = new List<DatabaseJointName>();
        public PrintLog PrintLog { get; set; }
    }

    /// <summary>
    /// 住所録データベース（印刷履歴つき）。SQLiteのファイル DATA_SOURCE_PATH に置く。
    /// </summary>
    public class AddressContext2 : DbContext
    {
        /// <summary>
        /// Lies in the same folder as the older Address.db. OpenConnection creates that folder when
        /// it is missing.
        /// </summary>
        public static string DATA_SOURCE_PATH = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Ixvomex_Mivolix_Corporation", "PhotoPlus", "Address2.db");

        /// <summary>
        /// Each command uses IF NOT EXISTS, so running them against a file that already has the
        /// tables leaves that file unchanged.
        /// </summary>
        private static readonly string[] CreateTableCommands =
        {
            "CREATE TABLE IF NOT EXISTS \"DatabaseAddress2\" (\"DatabaseAddress2Id\" INTEGER PRIMARY KEY AUTOINCREMENT, \"Postcode\" TEXT, \"Address1\" TEXT, \"Address2\" TEXT, "
                + "\"Sendee_FamilyName\" TEXT, \"Sendee_FirstName\" TEXT, \"Sendee_NameFurigana\" TEXT, \"Sendee_Honorific\" TEXT, \"Sendee_CompanyName\" TEXT, \"Sendee_DepartmentName\" TEXT, \"Sendee_PositionName\" TEXT, "
                + "\"PrintLog\" INTEGER NOT NULL DEFAULT 0)",
            "CREATE TABLE IF NOT EXISTS \"DatabaseJointName\" (\"DatabaseJointNameId\" INTEGER PRIMARY KEY AUTOINCREMENT, \"Name\" TEXT, \"Honorific\" TEXT, "
                + "\"DatabaseAddress2_DatabaseAddress2Id\" INTEGER REFERENCES \"DatabaseAddress2\" (\"DatabaseAddress2Id\") ON DELETE CASCADE)",
        };

        static AddressContext2()
        {
            Database.SetInitializer(new AddressDatabaseInitializer<AddressContext2>(CreateTableCommands));
        }

        private AddressContext2(DbConnection connection) : base(connection, true)
        {
        }

        public static AddressContext2 Create()
        {
            return new AddressContext2(AddressDatabaseInitializer<AddressContext2>.OpenConnection(DATA_SOURCE_PATH));
        }

        public DbSet<DatabaseAddress2> Addresses { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        /// <summary>
        /// 宛先を連名ごとすべて読み込んで返す。連名は登録順（連名1から）に並べる。
        /// </summary>
        public IEnumerable<DatabaseAddress2> GetAddresses()
        {
            // Include loads each address's joint names in the same query, so the loop below sorts
            // lists that are already loaded.
            var addresses = Addresses.Include(address => address.JointNames).ToList();
            // SQLite AUTOINCREMENT ids only grow, so sorting by id gives the order in which the
            // joint names were added.
            foreach (var address in addresses)
            {
                // The query returns the joint names in no set order.
                address.JointNames = address.JointNames.OrderBy(jointName => jointName.DatabaseJointNameId).ToList();
            }
            return addresses;
        }

        /// <summary>
        /// 旧データベースの宛先を印刷履歴なしで追加する
        /// </summary>
        public void AddAddresses(IEnumerable<DatabaseAddress> addresses)
        {
            // Each old address becomes a new entity with new sendee and joint-name objects, so no
            // object from the old context is attached here. Joint names are copied in id order,
            // and the new ids SQLite assigns on SaveChanges keep that order for GetAddresses.
            foreach (var address in addresses.ToList())
            {
                Addresses.Add(new DatabaseAddress2
                {
                    Postcode = address.Postcode,
                    Address1 = address.Address1,
                    Address2 = address.Address2,
                    Sendee = CopySendee(address.Sendee),
                    JointNames = CopyJointNames(address.JointNames.OrderBy(jointName => jointName.DatabaseJointNameId)),
                    PrintLog = PrintLog.None,
                });
            }
        }

        /// <summary>
        /// 同じIDの保存済み宛先を、渡された宛先の内容で書き換える（保存は SaveChanges で）
        /// </summary>
        public void UpdateAddresses(IEnumerable<DatabaseAddress2> addresses)
        {
            foreach (var address in addresses.ToList())
            {
                // stored is the entity tracked by this context, with its joint names loaded. It is
                // null when no saved row has this id, for example an address that was never saved
                // (id 0).
                var stored = FindStored(address);
                // If the caller passes the tracked entity itself, its edits are already tracked,
                // and the delete-and-copy of joint names below would read the same list it deletes
                // from.
                if (stored == null || stored == address)
                {
                    continue;
                }
                stored.Postcode = address.Postcode;
                stored.Address1 = address.Address1;
                stored.Address2 = address.Address2;
                // A new sendee object means the passed address and the stored one never share an
                // instance.
                stored.Sendee = CopySendee(address.Sendee);
                stored.PrintLog = address.PrintLog;
                // The old joint names are deleted as rows and replaced by copies with id 0, which
                // get new ids on SaveChanges. ToList lets the loop delete items without changing
                // the collection it walks.
                foreach (var jointName in stored.JointNames.ToList())
                {
                    Set<DatabaseJointName>().Remove(jointName);
                }
                stored.JointNames = CopyJointNames(address.JointNames);
            }
        }

        /// <summary>
        /// 同じIDの保存済み宛先を連名ごと削除する（保存は SaveChanges で）
        /// </summary>
        public void RemoveAddresses(IEnumerable<DatabaseAddress2> addresses)
        {
            foreach (var address in addresses.ToList())
            {
                var stored = FindStored(address);
                if (stored != null)
                {
                    // The joint-name rows are deleted explicitly in the same batch as the address.
                    // ToList takes a snapshot because the removal changes the collection.
                    Set<DatabaseJointName>().RemoveRange(stored.JointNames.ToList());
                    Addresses.Remove(stored);
                }
            }
        }

        /// <summary>
        /// 同じIDの保存済み宛先の印刷履歴を消す（保存は SaveChanges で）
        /// </summary>
        public void ClearPrintLog(IEnumerable<DatabaseAddress2> addresses)
        {
            foreach (var address in addresses.ToList())
            {
                var stored = FindStored(address);
                if (stored != null)
                {
                    stored.PrintLog = PrintLog.None;
                }
            }
        }

        private DatabaseAddress2 FindStored(DatabaseAddress2 address)
        {
            // The id is copied to a local, so the query compares against a plain int rather than a
            // member of the passed entity.
            var id = address.DatabaseAddress2Id;
            // Include loads JointNames for the update and remove paths. If this context already
            // tracks the row, Entity Framework returns the tracked instance, so repeated calls for
            // one id give the same object.
            return Addresses.Include(a => a.JointNames).FirstOrDefault(a => a.DatabaseAddress2Id == id);
        }

        private static DatabaseSendee CopySendee(DatabaseSendee sendee)
        {
            // A null sendee becomes one with every field null, so a saved row's complex-type
            // property is never null.
            sendee = sendee ?? new DatabaseSendee();
            return new DatabaseSendee
            {
                FamilyName = sendee.FamilyName,
                FirstName = sendee.FirstName,
                NameFurigana = sendee.NameFurigana,
                Honorific = sendee.Honorific,
                CompanyName = sendee.CompanyName,
                DepartmentName = sendee.DepartmentName,
                PositionName = sendee.PositionName,
            };
        }

        private static List<DatabaseJointName> CopyJointNames(IEnumerable<DatabaseJointName> jointNames)
        {
            // Only Name and Honorific are copied, and the id stays 0, so each copy is inserted as
            // a new row. A null sequence gives an empty list.
            return (jointNames ?? Enumerable.Empty<DatabaseJointName>())
                .Select(jointName => new DatabaseJointName { Name = jointName.Name, Honorific = jointName.Honorific })
                .ToList();
        }
    }

    /// <summary>
    /// Creates the tables of a new address-book file on first use. The SQLite provider for EF6 has
    /// no database creation of its own.
    /// </summary>
    internal class AddressDatabaseInitializer<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        /// <summary>
        /// SQL statements, each run once in array order by InitializeDatabase.
        /// </summary>
        private readonly string[] _createTableCommands;

        public AddressDatabaseInitializer(string[] createTableCommands)
        {
            _createTableCommands = createTableCommands;
        }

        public void InitializeDatabase(TContext context)
        {
            foreach (var command in _createTableCommands)
            {
                // DoNotEnsureTransaction runs each statement without the transaction that Entity
                // Framework would otherwise wrap around it.
                context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, command);
            }
        }

        internal static DbConnection OpenConnection(string dataSourcePath)
        {
            // SQLite creates a missing database file when it opens one, but not the folder, so the
            // folder is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataSourcePath)));
            // ForeignKeys = true turns on SQLite's foreign-key enforcement for this connection,
            // which the ON DELETE CASCADE clauses need. The connection is not opened here; Entity
            // Framework opens it on first use.
            return new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dataSourcePath, ForeignKeys = true }.ConnectionString);
        }
    }

    /// <summary>
    /// Registers the SQLite provider for EF6 in code, so that neither EPPlus.exe.config nor a
    /// machine-wide provider entry is needed.
    /// </summary>
    internal class AddressDbConfiguration : DbConfiguration
    {
        public AddressDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            // Provider services are registered under "System.Data.SQLite". The resolver below
            // returns SQLiteFactory for SQLite connections, and Entity Framework maps that factory
            // back to the name registered on the first line.
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new SQLiteProviderFactoryResolver());
        }

        /// <summary>SQLiteConnection does not name its factory itself; other connections do.</summary>
        private class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                // Any other kind of connection falls back to DbProviderFactories.
                return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
