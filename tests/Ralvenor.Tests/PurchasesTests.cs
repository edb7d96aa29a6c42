/*
 * Checks purchase-order reads, stock increments, item cost updates and stock totals through the
 * service, repository and DAO chains, each test on its own disposable database. The Order helper
 * seeds SAOPEI headers and numbered SAITEMOPI lines that the document tests then read back through
 * DocumentService. The inventory and item tests seed SAEXIS or SAPROD directly, call the service
 * and confirm the stored values with Scalar queries that bypass the services.
 */
using System;
using System.Linq;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Xunit;

namespace Ralvenor.Tests
{
    /// <summary>
    /// Purchases and inventory (issue 6) through DocumentService, InventoryService and ItemsService as
    /// the views join them, each test on a fresh database. DocumentDao's Insert, CloseOrder and
    /// InsertDischarge name MessageBox in their bodies and are not run here.
    /// </summary>
    public class PurchasesTests
    {
        /// <summary>
        /// The range covers one whole month and ends one second before midnight, so an order
        /// stamped late on the last day still falls inside it.
        /// </summary>
        static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31, 23, 59, 59);

        /// <summary>
        /// Builds the DAO, repository and service chain over the test database's connection string,
        /// so every call reaches the fresh database.
        /// </summary>
        static DocumentService Documents(TestDatabase db) =>
            new DocumentService(new DocumentRepository(new DocumentDao(db.ConnectionString)));

        /// <summary>
        /// Reads one value straight from the database, so a test checks what was really stored
        /// rather than what a service returns.
        /// </summary>
        static T Scalar<T>(TestDatabase db, string sql) => new DatabaseOperations().ExecuteScalar<T>(db.ConnectionString, sql);

        // An 'S' order header and its lines (code, ordered, already closed).
        static void Order(TestDatabase db, string num, string date, string respon, int isClose = 0, string type = "S",
            params (string code, decimal qty, decimal closed)[] lines)
        {
            // Every header gets customer C1, warehouse 01 and total 50, which
            // DocumentById_HeaderAndLines reads back.
            db.Run($"INSERT INTO SAOPEI (CodSucu, TipoOpI, NumeroD, Respon, CodClie, CodUbic, Monto, FechaE, FechaV, CodUsua, IsClose) " +
                   $"VALUES ('00000', '{type}', '{num}', '{respon}', 'C1', '01', 50, '{date}', '{date}', 'ADM', {isClose})");
            // Line numbers start at 1 in the order the lines are passed, and the tests read them
            // back as each line's Id; every line costs 2 and is priced at 3.
            int n = 1;
            foreach (var (code, qty, closed) in lines)
                db.Run($"INSERT INTO SAITEMOPI (CodSucu, TipoOpI, NumeroD, NroLinea, CodItem, Descrip1, Cantidad, CantidadA, Costo, Precio, EsServ) " +
                       $"VALUES ('00000', '{type}', '{num}', {n++}, '{code}', 'Item {code}', {qty}, {closed}, 2, 3, 0)");
        }

        [Fact]
        public void PendingOrders_InRange_WithOpenBalance()
        {
            using var db = new TestDatabase();
            // Line A has 10 ordered and 4 closed, so 6 is still open; line B has 5 of 5 closed, so
            // it is dropped from the result.
            Order(db, "00000001", "2026-03-10 09:00:00", "Ana", 0, "S", ("A", 10, 4), ("B", 5, 5));
            Order(db, "00000002", "2026-01-05 09:00:00", "Ana", 0, "S", ("A", 10, 0));   // outside the range
            Order(db, "00000003", "2026-03-11 09:00:00", "Ana", 1, "S", ("A", 10, 0));   // cancelled (IsClose)
            Order(db, "00000004", "2026-03-12 09:00:00", "Ana", 0, "S", ("A", 10, 10));  // fully closed
            var svc = Documents(db);

            // Empty text matches every number, so the range, IsClose and open-balance filters
            // alone leave only the first order.
            var order = Assert.Single(svc.FindPendingOrders("", From, To));
            Assert.Equal("00000001", order.DocumentNumber);
            Assert.Equal("01", order.WarehouseCode);
            // Only the open line, with what is left to close as its quantity.
            var line = Assert.Single(order.items);
            // The quantity is the open balance, 10 - 4 = 6, shown beside the ordered and closed
            // amounts.
            Assert.Equal(("A", 1, 6m, 10m, 4m), (line.Code, line.Id, line.Quantity, line.OriginalQuantity, line.ClosedQuantity));

            // The text matches Respon or the number; no match gives an empty list.
            Assert.Single(svc.FindPendingOrders("ana", From, To));
            // A partial document number matches too: 0001 occurs only in 00000001.
            Assert.Single(svc.FindPendingOrders("0001", From, To));
            Assert.Empty(svc.FindPendingOrders("Luis", From, To));
        }

        [Fact]
        public void DocumentById_HeaderAndLines()
        {
            using var db = new TestDatabase();
            Order(db, "00000010", "2026-03-10 09:00:00", "Ana", 0, "S", ("A", 2, 0), ("B", 3, 1));
            var svc = Documents(db);

            // The document is found by its number together with its type.
            var doc = svc.GetDocumentById("00000010", "S");
            Assert.Equal(("S", "Ana", "C1", "01", 50m), (doc.Type, doc.Descrip, doc.CustomerCode, doc.WarehouseCode, doc.Total));
            // The stored timestamp comes back whole, time of day included.
            Assert.Equal(new DateTime(2026, 3, 10, 9, 0, 0), doc.date);
            // Unlike the pending-orders search, these lines keep the ordered quantity: B shows 3
            // even though 1 is already closed.
            Assert.Equal(new[] { ("A", 1, 2m, 2m, 3m), ("B", 2, 3m, 2m, 3m) },
                doc.items.Select(i => (i.Code, i.Id, i.Quantity, i.Cost, i.Price)));

            // An unknown number comes back without a number, which InvoiceSearchWindow skips.
            Assert.Null(svc.GetDocumentById("99999999", "S").DocumentNumber);
        }

        [Fact]
        public void DocumentsByText_InRange_EachWithItsLines()
        {
            using var db = new TestDatabase();
            Order(db, "00000020", "2026-03-10 09:00:00", "Ana Pérez", 0, "S", ("A", 2, 0));
            Order(db, "00000021", "2026-03-15 09:00:00", "Luis", 0, "S", ("B", 1, 0), ("C", 4, 0));
            Order(db, "00000022", "2026-02-15 09:00:00", "Ana Pérez", 0, "S", ("A", 1, 0)); // outside the range
            Order(db, "00000023", "2026-03-16 09:00:00", "Ana Pérez", 0, "P", ("A", 1, 0)); // a discharge
            var svc = Documents(db);

            // ana matches Ana Pérez without regard to case; order 22 falls outside the range and
            // order 23 has type P, so only order 20 remains.
            var ana = Assert.Single(svc.GetDocumentsByName("ana", From, To));
            Assert.Equal("00000020", ana.DocumentNumber);
            Assert.Equal("A", Assert.Single(ana.items).Code);

            // Empty text lists every S order in the range, each with its own lines attached.
            var all = svc.GetDocumentsByName("", From, To).OrderBy(d => d.DocumentNumber).ToList();
            Assert.Equal(new[] { "00000020", "00000021" }, all.Select(d => d.DocumentNumber));
            Assert.Equal(new[] { "B", "C" }, all[1].items.Select(i => i.Code));
            // As with pending orders, part of the number is enough to find the document.
            Assert.Single(svc.GetDocumentsByName("0021", From, To));
            Assert.Empty(svc.GetDocumentsByName("nadie", From, To));
        }

        [Fact]
        public void ProducedQuantity_AddedToStock()
        {
            using var db = new TestDatabase();
            // Item A has stock in two warehouses, so the test can show that only the named
            // warehouse changes.
            db.Run("INSERT INTO SAEXIS (CodSucu, CodProd, CodUbic, Existen) VALUES ('00000', 'A', '01', 10), ('00000', 'A', '02', 7)");
            var svc = new InventoryService(new InventoryRepository(new InventoryDao(db.ConnectionString)));

            // Adds to the stored amount rather than replacing it: 10 + 3 = 13 in warehouse 01,
            // while warehouse 02 stays at 7.
            svc.UpdateInventoryQuantity("A", "01", 3);
            svc.UpdateInventoryQuantity("B", "01", 2);   // no stock row yet: one is made with the quantity

            Assert.Equal(13m, Scalar<decimal>(db, "SELECT Existen FROM SAEXIS WHERE CodProd = 'A' AND CodUbic = '01'"));
            Assert.Equal(7m, Scalar<decimal>(db, "SELECT Existen FROM SAEXIS WHERE CodProd = 'A' AND CodUbic = '02'"));
            Assert.Equal(2m, Scalar<decimal>(db, "SELECT Existen FROM SAEXIS WHERE CodProd = 'B' AND CodUbic = '01'"));
        }

        [Fact]
        public void PriceUpdate_ShowsPricesAndWritesCost()
        {
            using var db = new TestDatabase();
            // The prices are seeded apart from the cost, so the test can show that saving the cost
            // leaves them unchanged.
            db.Run("INSERT INTO SAPROD (CodProd, Descrip, CostAct, Precio1, Precio2, Precio3) VALUES ('A', 'Mesa', 5, 10, 9, 8)");
            var svc = new ItemsService(new ItemsRepository(new ItemsDao(db.ConnectionString)));

            // The three prices PriceUpdateWindow shows, then its save: the item with the new cost.
            var item = svc.GetItemsById("A");
            Assert.Equal((10m, 9m, 8m), (item.Price1, item.Price2, item.Price3));
            // Only the cost changes; the item read from the database carries its stored prices
            // into the update.
            item.Cost = 7.5m;
            Assert.True(svc.UpdateItems(item));
            Assert.Equal(7.5m, Scalar<decimal>(db, "SELECT CostAct FROM SAPROD WHERE CodProd = 'A'"));
            Assert.Equal(10m, Scalar<decimal>(db, "SELECT Precio1 FROM SAPROD WHERE CodProd = 'A'"));

            // An unknown code: nothing found, nothing written.
            Assert.Null(svc.GetItemsById("X").Code);
            // Updating a code that no row holds reports false instead of inserting a row.
            Assert.False(svc.UpdateItems(new Items { Code = "X", Cost = 1 }));
        }

        [Fact]
        public void StockOnHand_SumsWarehouses()
        {
            using var db = new TestDatabase();
            // A fractional amount in one warehouse checks that the total keeps its decimals: 2.5 +
            // 4 = 6.5.
            db.Run("INSERT INTO SAEXIS (CodSucu, CodProd, CodUbic, Existen) VALUES ('00000', 'A', '01', 2.5), ('00000', 'A', '02', 4)");
            var svc = new ItemsService(new ItemsRepository(new ItemsDao(db.ConnectionString)));

            // The Existencia column of InventoryCharge: every warehouse, 0 for an item without stock.
            Assert.Equal(6.5m, svc.GetQuantity("A"));
            // An item without stock rows gives 0, not null.
            Assert.Equal(0m, svc.GetQuantity("B"));
        }
    }
}
