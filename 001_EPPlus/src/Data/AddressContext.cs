/*
 * Maps the older address-book file, Address.db under the user's local application data folder,
 * onto SQLite through Entity Framework 6, so that its rows can be read as DatabaseAddress objects
 * with their sendee columns and joint names. Create hands the context a connection from
 * AddressDatabaseInitializer. The initializer registered in the static constructor creates any
 * missing tables on first use.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.IO;

namespace EPPlus.Data
{
    /// <summary>
    /// 住所録の宛先（旧データベース、印刷履歴なし）
    /// </summary>
    public class DatabaseAddress
    {
        public int DatabaseAddressId { get; set; }
        public string Postcode { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public DatabaseSendee Sendee { get; set; }
        public virtual ICollection<DatabaseJointName> JointNames { get; set; } = new List<DatabaseJointName>();
    }

    /// <summary>
    /// 旧住所録データベース。起動時に一度だけ AddressContext2 へ移される。
    /// </summary>
    public class AddressContext : DbContext
    {
        public static string DATA_SOURCE_PATH = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Ixvomex_Mivolix_Corporation", "PhotoPlus", "Address.db");

        /// <summary>
        /// The names here must match what the model produces: class names without plurals,
        /// complex-type columns prefixed "Sendee_", and the joint-name foreign key named after the
        /// owning type and its key.
        /// </summary>
        private static readonly string[] CreateTableCommands =
        {
            "CREATE TABLE IF NOT EXISTS \"DatabaseAddress\" (\"DatabaseAddressId\" INTEGER PRIMARY KEY AUTOINCREMENT, \"Postcode\" TEXT, \"Address1\" TEXT, \"Address2\" TEXT, "
                + "\"Sendee_FamilyName\" TEXT, \"Sendee_FirstName\" TEXT, \"Sendee_NameFurigana\" TEXT, \"Sendee_Honorific\" TEXT, \"Sendee_CompanyName\" TEXT, \"Sendee_DepartmentName\" TEXT, \"Sendee_PositionName\" TEXT)",
            "CREATE TABLE IF NOT EXISTS \"DatabaseJointName\" (\"DatabaseJointNameId\" INTEGER PRIMARY KEY AUTOINCREMENT, \"Name\" TEXT, \"Honorific\" TEXT, "
                + "\"DatabaseAddress_DatabaseAddressId\" INTEGER REFERENCES \"DatabaseAddress\" (\"DatabaseAddressId\") ON DELETE CASCADE)",
        };

        static AddressContext()
        {
            // A static constructor runs before the first context is made, so the initializer is in
            // place before Entity Framework first initializes this context type.
            Database.SetInitializer(new AddressDatabaseInitializer<AddressContext>(CreateTableCommands));
        }

        /// <summary>
        /// Passing true makes the context own the connection, so disposing the context also
        /// disposes the connection.
        /// </summary>
        private AddressContext(DbConnection connection) : base(connection, true)
        {
        }

        public static AddressContext Create()
        {
            return new AddressContext(AddressDatabaseInitializer<AddressContext>.OpenConnection(DATA_SOURCE_PATH));
        }

        public DbSet<DatabaseAddress> Addresses { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, Entity Framework would look for plural table names such as
            // DatabaseAddresses, and the create commands never make those tables.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }
    }
}
