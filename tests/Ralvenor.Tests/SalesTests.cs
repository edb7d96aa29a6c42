using System;
using System.Data;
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
    /// Sales (issue 9) through DocumentService and CustomersServices as Sales, Total, CustomersView and
    /// ReprintingDocView join them, each test on a fresh database. The windows themselves (number and
    /// factor on screen, price list, totals, the cash/credit split, printing) are followed through
    /// the code.
    /// </summary>
    public class SalesTests
    {
        static DocumentService Documents(TestDatabase db) =>
            new DocumentService(new DocumentRepository(new DocumentDao(db.ConnectionString)));

        static DataTable Query(TestDatabase db, string sql) => new DatabaseOperations().ExecuteQuery(db.ConnectionString, sql);

        // The document Sales.GetDocument builds, with the split Total puts on it (cash, the rest on credit).
        static Document Sale(string number, string type, string customer, decimal cash, params (string code, decimal price, decimal qty, bool tax)[] lines)
        {
            var items = lines.Select(l => new DocumentItems(number, type, l.code, 1, "Item " + l.code, "largo " + l.code, "", "", "", "", "", "", "", "",
                0, l.price, l.qty, false, l.tax, false)).ToList();
            decimal total = lines.Sum(l => l.price * l.qty);
            var doc = new Document(number, type, customer, null, "C1", "001", "D000", total, 100, 16, 0, 0, 0, 0, 36.5m, items, "ADM");
            doc.Cash = cash;
            doc.Credit = total - cash;
            doc.Balance = doc.Credit;
            return doc;
        }

        [Fact]
        public void Totalizar_SavesDocumentWithLines_AndAdvancesTheTypesCorrelative()
        {
            using var db = new TestDatabase();
            db.Run("UPDATE Correlative SET Value = 7 WHERE Field = 'FAC'; UPDATE Correlative SET Value = 3 WHERE Field = 'NEV'");
            var svc = Documents(db);

            Assert.True(svc.AddDocumentCom(Sale("00000007", "FAC", "Ana Pérez", 50, ("A", 116, 1, true), ("B", 10, 2, false))));
            svc.AdvanceCorrelative("FAC");

            var head = Query(db, "SELECT * FROM Documents").Rows.Cast<DataRow>().Single();
            Assert.Equal(("00000007", "FAC", "Ana Pérez", "C1", "001", "D000", "ADM"),
                ((string)head["DocumentNumber"], (string)head["Type"], (string)head["Descrip"], (string)head["CustomerCode"],
                 (string)head["SellerCode"], (string)head["WarehouseCode"], (string)head["UserCode"]));
            Assert.Equal(new[] { 136m, 100m, 16m, 50m, 86m, 86m, 36.5m },
                new[] { "Total", "TaxBase", "TaxAmount", "Cash", "Credit", "Balance", "Factor" }.Select(c => Convert.ToDecimal(head[c])));

            var lines = Query(db, "SELECT * FROM DocumentItems ORDER BY Code").Rows.Cast<DataRow>().ToList();
            Assert.Equal(new[] { "A", "B" }, lines.Select(r => (string)r["Code"]));
            Assert.All(lines, r => Assert.Equal(("00000007", "FAC"), ((string)r["DocumentNumber"], (string)r["Type"])));
            Assert.Equal(("largo A", 116m, 1m, true), ((string)lines[0]["Descrip2"], Convert.ToDecimal(lines[0]["Price"]),
                Convert.ToDecimal(lines[0]["Quantity"]), Convert.ToBoolean(lines[0]["IsTax"])));
            Assert.Equal((10m, 2m, false), (Convert.ToDecimal(lines[1]["Price"]), Convert.ToDecimal(lines[1]["Quantity"]), Convert.ToBoolean(lines[1]["IsTax"])));

            // Sales reads its next number with this query: only the saved type moved on.
            Assert.Equal(8, Convert.ToInt32(Query(db, "Select top 1 value from Correlative where field = 'FAC'").Rows[0]["value"]));
            Assert.Equal(3, Convert.ToInt32(Query(db, "Select top 1 value from Correlative where field = 'NEV'").Rows[0]["value"]));
        }

        [Fact]
        public void Totalizar_ALineThatFails_LeavesNothingSaved()
        {
            using var db = new TestDatabase();
            var doc = Sale("00000001", "NEV", "Ana", 10, ("A", 10, 1, false), ("B", 5, 1, false));
            doc.items[1].Type = null;   // DocumentItems.Type is NOT NULL: the second line fails

            Assert.False(Documents(db).AddDocumentCom(doc));
            Assert.Equal(0, Convert.ToInt32(Query(db, "SELECT COUNT(*) AS n FROM Documents").Rows[0]["n"]));
            Assert.Equal(0, Convert.ToInt32(Query(db, "SELECT COUNT(*) AS n FROM DocumentItems").Rows[0]["n"]));
        }

        [Fact]
        public void Customer_CreatedInCustomers_AndFoundByCodeInSaclie()
        {
            using var db = new TestDatabase();
            var svc = new CustomersServices(new CustomersRepository(new CustomersDao(db.ConnectionString)));

            // CustomersView: the new customer goes to Customers, missing fields as "".
            svc.AddCustomer(new Customers { CustomerCode = "J-123", Name = "Comercial Lara", Phone = "0212" });
            var row = Query(db, "SELECT * FROM Customers").Rows.Cast<DataRow>().Single();
            Assert.Equal(("J-123", "Comercial Lara", "0212", ""), ((string)row["CustomerCode"], (string)row["Name"], (string)row["Phone"], (string)row["City"]));

            // Sales' Enter on the code: a host customer comes back with its name; an unknown code
            // comes back with a null code, the sign that opens CustomersView.
            db.Run("INSERT INTO SACLIE (CodClie, Descrip, Direc1, Telef) VALUES ('V-9', 'Ana Pérez', 'Calle 1', '0414')");
            var found = svc.GetCustomersById("V-9");
            Assert.Equal(("V-9", "Ana Pérez", "Calle 1"), (found.CustomerCode, found.Name, found.Address));
            Assert.Null(svc.GetCustomersById("X-0").CustomerCode);
        }

        [Fact]
        public void Reprint_FindsSavedSalesDocumentsByNumberOrCustomer()
        {
            using var db = new TestDatabase();
            var svc = Documents(db);
            Assert.True(svc.AddDocumentCom(Sale("00000042", "FAC", "Ana Pérez", 20, ("A", 20, 1, false))));
            Assert.True(svc.AddDocumentCom(Sale("00000005", "PRE", "Luis Mora", 0, ("B", 8, 1, false))));
            // A collection (COB) in Documents is not a sales document.
            db.Run("INSERT INTO Documents (DocumentNumber, Type, Descrip, Total) VALUES ('00000042', 'COB', 'Ana Pérez', 20)");

            var doc = Assert.Single(svc.GetSales("0042"));
            Assert.Equal(("FAC", "00000042", "Ana Pérez", 20m), (doc.Type, doc.DocumentNumber, doc.Descrip, doc.Total));
            Assert.Equal(DateTime.Today, doc.date.Date);
            Assert.Equal("PRE", Assert.Single(svc.GetSales("luis")).Type);
            Assert.Equal(new[] { "FAC", "PRE" }, svc.GetSales("").Select(d => d.Type).OrderBy(t => t));
            Assert.Empty(svc.GetSales("Pedro"));
        }
    }
}
