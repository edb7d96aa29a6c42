/*
 * Checks the schema script's tables against the models, the migrator's handling of matching,
 * missing and changed tables, and DatabaseOperations' keyed insert and update. Tests that only add
 * rows use the class fixture's shared database, while tests that drop or alter tables build their
 * own TestDatabase and dispose it, so the shared one keeps the script's shape. Every read goes
 * through Scalar, which opens one connection per query. Backups spots a rebuild by counting the
 * tables whose names follow the backup pattern.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Ralvenor.Database.Migration;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Xunit;

namespace Ralvenor.Tests
{
    /// <summary>
    /// database/schema.sql (its columns and seeded rows), DatabaseMigrator (one model at a time: SyncAllModels over the program's
    /// assembly needs its WPF types) and DatabaseOperations' keyed insert and update.
    /// </summary>
    public class DatabaseTests : IClassFixture<TestDatabase>
    {
        /// <summary>
        /// xUnit builds one fixture for all tests in this class, so rows inserted by one test stay
        /// visible to the others. Distinct codes such as MIG-1 and OPS-1 keep those tests from
        /// colliding.
        /// </summary>
        readonly TestDatabase _db;

        public DatabaseTests(TestDatabase db) => _db = db;

        /// <summary>
        /// Opens and disposes a connection per call. Dapper maps the first column of the first row
        /// to T and binds the properties of args as named parameters.
        /// </summary>
        static T Scalar<T>(TestDatabase db, string sql, object args = null)
        {
            using var cn = new SqlConnection(db.ConnectionString);
            return cn.ExecuteScalar<T>(sql, args);
        }

        /// <summary>
        /// A rebuild leaves a table named after the original plus _BACKUP_ and a suffix, so
        /// matching on that prefix counts them without knowing the suffix. In LIKE each underscore
        /// matches any one character.
        /// </summary>
        static int Backups(TestDatabase db, string table) =>
            Scalar<int>(db, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE @t", new { t = table + "_BACKUP_%" });

        [Fact]
        public void SchemaHoldsEveryColumnTheModelsWriteAndJoinsTheTwoNames()
        {
            // InsertObject/UpdateObject write every public property of these models.
            foreach (var (type, schema, table) in new[] {
                (typeof(Step), "Delta", "Steps"), (typeof(Ralvenor.Models.Route), "Delta", "Routes"),
                (typeof(RouteStep), "Delta", "RouteSteps"), (typeof(ItemBOM), "Delta", "ProductBillOfMaterials"),
                (typeof(Items), "dbo", "Items"), (typeof(QuantitiesItems), "dbo", "Inventory"),
                (typeof(Providers), "dbo", "Providers"), (typeof(Seller), "dbo", "Sellers") })
                foreach (var p in type.GetProperties())
                    Assert.True(Scalar<int>(_db, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = @schema AND TABLE_NAME = @table AND COLUMN_NAME = @c",
                        new { schema, table, c = p.Name }) == 1, $"{schema}.{table}.{p.Name}");

            // The rows the sales (FAC, NEV, PRE, DEV), order and discharge screens read as they open.
            Assert.Equal(1, Scalar<int>(_db, "SELECT COUNT(*) FROM Company"));
            // The counts are exact, so a duplicated seed row for one of these codes fails just as
            // a missing one does.
            Assert.Equal(4, Scalar<int>(_db, "SELECT COUNT(*) FROM Correlative WHERE Field IN ('FAC', 'NEV', 'PRE', 'DEV')"));
            Assert.Equal(3, Scalar<int>(_db, "SELECT COUNT(*) FROM SACORRELSIS WHERE FieldName IN ('PrxOrd', 'PrxDesc', 'PrxCargo')"));

            // Written under one name, read under the other (DocumentDao, ProductionPlanningService).
            new PlanningConfigDao(_db.ConnectionString).Upsert("WarehouseCode", "02", "General", "Depósito de producción");
            // The read names the Obledex schema explicitly, so it passes only if the Upsert
            // reached that same table.
            Assert.Equal("02", Scalar<string>(_db, "SELECT TOP 1 ConfigValue FROM Obledex.PlanningConfig WHERE ConfigKey = 'WarehouseCode'"));
            new ItemBOMDao(_db.ConnectionString).InsertItemBOM(new ItemBOM { ParentItemCode = "SYN-PT", ComponentItemCode = "TELA", Quantity = 2.5m, IsActive = true });
            // The column loop above found ProductBillOfMaterials under Delta, yet this read names
            // OBLEDEX, so passing means both names lead to the same rows.
            Assert.Equal(2.5m, Scalar<decimal>(_db, "SELECT Quantity FROM OBLEDEX.ProductBillOfMaterials WHERE ParentItemCode = 'SYN-PT'"));
            // The insert leaves the schema unqualified and the read names Delta, so the
            // unqualified name must resolve to Delta's Resources.
            _db.Run("INSERT INTO Resources (Code, Description, Active) VALUES ('MQ-SYN', 'Máquina', 1)");
            Assert.Equal("Máquina", Scalar<string>(_db, "SELECT Description FROM Delta.Resources WHERE Code = 'MQ-SYN' AND Active = 1"));
        }

        [Fact]
        public void MigratorLeavesTheTablesOfSchemaSqlAlone()
        {
            // One row in each, so that a mismatch would rebuild it with a backup table.
            _db.Run(@"INSERT INTO Items (Code, Description, Cost, Price1, Price2, Price3) VALUES ('MIG-1', 'Camisa', 10.5, 20, 19, 18);
                INSERT INTO Inventory (ItemCode, WarehouseCode, Quantity) VALUES ('MIG-1', '01', 4);
                INSERT INTO Customers (CustomerCode, Name) VALUES ('MIG-C', 'Cliente');
                INSERT INTO Providers (ProviderCode, Name) VALUES ('MIG-P', 'Proveedor');
                INSERT INTO Sellers (SellerCode, Name) VALUES ('MIG-S', 'Vendedor')");
            // Each model is synced on its own. A count of zero backups right after each sync means
            // that table was not rebuilt.
            var migrator = new DatabaseMigrator(_db.ConnectionString);
            foreach (var (type, table) in new[] { (typeof(Items), "Items"), (typeof(QuantitiesItems), "Inventory"),
                (typeof(Customers), "Customers"), (typeof(Providers), "Providers"), (typeof(Seller), "Sellers") })
            {
                migrator.SyncTable(type);
                Assert.Equal(0, Backups(_db, table));
            }
            // The decimal cost inserted above is still there, which also shows the row was not
            // copied out and back.
            Assert.Equal(10.5m, Scalar<decimal>(_db, "SELECT Cost FROM Items WHERE Code = 'MIG-1'"));
        }

        [Fact]
        public void MigratorCreatesAMissingTableThatItThenLeavesAlone()
        {
            // Uses its own database because it drops Sellers, which the shared fixture's other
            // tests still need.
            using var db = new TestDatabase();
            db.Run("DROP TABLE Sellers");
            var migrator = new DatabaseMigrator(db.ConnectionString);
            migrator.SyncTable(typeof(Seller));

            var dao = new SellerDao(db.ConnectionString);
            dao.Insert(new Seller { SellerCode = "V01", Name = "Ana" });
            Assert.Equal("Ana", dao.FindById("V01").Name);
            // Checks that the key column made from the Seller model refuses nulls.
            Assert.Equal("NO", Scalar<string>(db, "SELECT IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Sellers' AND COLUMN_NAME = 'SellerCode'"));

            // A second sync on the table the migrator itself built must find no difference: no
            // backup is made and the row stays.
            migrator.SyncTable(typeof(Seller));
            Assert.Equal(0, Backups(db, "Sellers"));
            Assert.Equal("Ana", dao.FindById("V01").Name);
        }

        [Fact]
        public void MigratorRebuildsAChangedTableKeepingItsRowsAndABackup()
        {
            using var db = new TestDatabase();
            // Providers is recreated in a shape that differs from the model: it has Fax and lacks
            // Rif. The two rows give the rebuild something to carry over.
            db.Run(@"DROP TABLE Providers
                GO
                CREATE TABLE Providers (ProviderCode NVARCHAR(50) NOT NULL PRIMARY KEY, Name NVARCHAR(100) NULL, Fax NVARCHAR(20) NULL)
                GO
                INSERT INTO Providers (ProviderCode, Name, Fax) VALUES ('P01', 'Telas CA', '555'), ('P02', 'Hilos SA', NULL)");

            var migrator = new DatabaseMigrator(db.ConnectionString);
            migrator.SyncTable(typeof(Providers));

            var dao = new ProviderDao(db.ConnectionString);
            var rows = dao.GetProviders().OrderBy(p => p.ProviderCode).ToList();
            Assert.Equal(new[] { "Telas CA", "Hilos SA" }, rows.Select(p => p.Name));
            // Rif did not exist in the old table, so every copied row has it as null.
            Assert.All(rows, p => Assert.Null(p.Rif));
            Assert.Equal(1, Backups(db, "Providers"));
            string backup = Scalar<string>(db, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'Providers_BACKUP_%'");
            // The old Fax values survive only in the backup table, looked up by the name found
            // above.
            Assert.Equal("555", Scalar<string>(db, $"SELECT Fax FROM [{backup}] WHERE ProviderCode = 'P01'"));

            // The rebuilt table has the model's shape: written whole, and left alone next time.
            Assert.True(dao.CreateProvider(new Providers { ProviderCode = "P03", Rif = "J-1", Name = "Botones", Address = "Centro", Phone = "0212" }));
            // The count stays at 1: the rebuilt table matches the model, so this sync makes no
            // second backup.
            migrator.SyncTable(typeof(Providers));
            Assert.Equal(1, Backups(db, "Providers"));
            Assert.Equal("J-1", dao.GetProviderByCode("P03").Rif);
        }

        /// <summary>
        /// Model for the identity test. The Table attribute maps it to Lots, which the test creates
        /// keyed on Code, with no Id, Quantity or Label.
        /// </summary>
        [Table("Lots")]
        public class Lot
        {
            [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)] public int Id { get; set; }
            [Required, MaxLength(20)] public string Code { get; set; }
            public string Name { get; set; }
            public int? Quantity { get; set; }
            public byte[] Label { get; set; }
        }

        [Fact]
        public void MigratorNumbersANewIdentityKeyAndKeepsNullableAndBinaryColumns()
        {
            using var db = new TestDatabase();
            db.Run(@"CREATE TABLE Lots (Code NVARCHAR(20) NOT NULL PRIMARY KEY, Name NVARCHAR(50) NULL)
                GO
                INSERT INTO Lots (Code, Name) VALUES ('L1', 'Tela'), ('L2', 'Hilo')");
            var migrator = new DatabaseMigrator(db.ConnectionString);

            // The new identity key numbers the rows copied over.
            migrator.SyncTable(typeof(Lot));
            // The copied rows are numbered by the new identity in copy order: L1 gets 1 and L2
            // gets 2.
            using (var cn = new SqlConnection(db.ConnectionString))
                Assert.Equal(new[] { 1, 2 }, cn.Query<int>("SELECT Id FROM Lots ORDER BY Code"));

            // An int? column takes NULL, and a byte[] column matches the table on the next sync.
            db.Run("INSERT INTO Lots (Code, Name, Quantity, Label) VALUES ('L3', 'Botón', NULL, NULL)");
            migrator.SyncTable(typeof(Lot));
            // The one backup comes from the first sync. The second sync adds none and keeps all
            // three rows, including L3 with its NULL int? and byte[] values.
            Assert.Equal(1, Backups(db, "Lots"));
            Assert.Equal(3, Scalar<int>(db, "SELECT COUNT(*) FROM Lots"));
        }

        [Fact]
        public void InsertAndUpdateObjectGoByTheKeyAndReadBack()
        {
            // Inventory has a two-column key: the update's WHERE takes both.
            var dao = new InventoryDao(_db.ConnectionString);
            dao.Insert(new QuantitiesItems { ItemCode = "OPS-1", WarehouseCode = "01", Quantity = 5m, ReservedQuantity = 1m });
            dao.Insert(new QuantitiesItems { ItemCode = "OPS-1", WarehouseCode = "02", Quantity = 7m });
            // This update leaves ReservedQuantity unset. Because every property is written, the
            // stored 1 becomes 0, as asserted below.
            dao.Update(new QuantitiesItems { ItemCode = "OPS-1", WarehouseCode = "01", WarehouseName = "Principal", Quantity = 3.25m });

            var first = dao.FindById("OPS-1", "01");
            Assert.Equal(("Principal", 3.25m, 0m), (first.WarehouseName, first.Quantity, first.ReservedQuantity));
            Assert.Equal(7m, dao.FindById("OPS-1", "02").Quantity);
            // No row: a new, empty model rather than null.
            Assert.Null(dao.FindById("OPS-1", "99").ItemCode);

            // A key already taken is refused, and an update of a missing key changes nothing.
            var ops = new DatabaseOperations();
            // Fails because OPS-1/01 already exists from the inserts above.
            Assert.False(ops.InsertObject(_db.ConnectionString, "Inventory", new QuantitiesItems { ItemCode = "OPS-1", WarehouseCode = "01", Quantity = 1m }));
            // No row has warehouse 99, so nothing is updated and the call returns false. The read
            // below confirms the 3.25 stays.
            Assert.False(ops.UpdateObject(_db.ConnectionString, "Inventory", new QuantitiesItems { ItemCode = "OPS-1", WarehouseCode = "99", Quantity = 1m }));
            Assert.Equal(3.25m, dao.FindById("OPS-1", "01").Quantity);

            // A property described "None" has no column in the table CreateTableFromModel makes.
            Assert.True(ops.CreateTableFromModel<Shift>(_db.ConnectionString));
            // Label has no column, yet insert and update still succeed with it set, so that
            // property must be skipped when writing.
            Assert.True(ops.InsertObject(_db.ConnectionString, "Shift", new Shift { Code = "T1", Name = "Mañana", Label = "M" }));
            Assert.True(ops.UpdateObject(_db.ConnectionString, "Shift", new Shift { Code = "T1", Name = "Tarde", Label = "T" }));
            Assert.Equal("Tarde", Scalar<string>(_db, "SELECT Name FROM Shift WHERE Code = 'T1'"));
        }

        /// <summary>
        /// Model for CreateTableFromModel. Code is its key, and Label's "None" description keeps
        /// Label out of the table.
        /// </summary>
        public class Shift
        {
            [Key, MaxLength(10)] public string Code { get; set; }
            public string Name { get; set; }
            [Display(Description = "None")] public string Label { get; set; }
        }
    }
}
