using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Interfaces.Impl;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.Models;
using Xunit;

namespace Ralvenor.Tests
{
    /// <summary>
    /// Master data (issue 5) through the services, repositories and DAOs as ItemsView, RoutesView,
    /// ProviderView, UserRolesView, MasterSearch and the main window join them, each test on a fresh
    /// database. ResourcesView/OperatorsView (ResourcesEditor), FactorView and UserRolesView's menu
    /// save keep their SQL in window code and are not run here.
    /// </summary>
    public class MasterDataTests
    {
        static T Scalar<T>(TestDatabase db, string sql) => new DatabaseOperations().ExecuteScalar<T>(db.ConnectionString, sql);

        static ItemsService Items(TestDatabase db) => new ItemsService(new ItemsRepository(new ItemsDao(db.ConnectionString)));
        static ItemBomService Bom(TestDatabase db) => new ItemBomService(new ItemBOMRepository(new ItemBOMDao(db.ConnectionString)));
        static RouteService Routes(TestDatabase db) => new RouteService(new RouteRepo(new RouteDao(db.ConnectionString)));
        static RouteStepService RouteSteps(TestDatabase db) => new RouteStepService(new RouteStepRepository(new RouteStepDao(db.ConnectionString)));
        static ProviderService Providers(TestDatabase db) => new ProviderService(new ProviderRepository(new ProviderDao(db.ConnectionString)));

        static void Products(TestDatabase db) => db.Run(
            "INSERT INTO SAPROD (CodProd, Descrip, Refere, Tipo, CostAct) VALUES ('PT1', 'Mesa de roble', 'R-1', 'Terminado', 40), " +
            "('MP1', 'Tabla de roble', '', 'Material', 5), ('MP2', 'Tornillo', 'T-3', 'Material', 0.1)");

        static int NewRoute(RouteService svc, string code, string description) =>
            svc.InsertRoute(new Route { RouteCode = code, Description = description, IsActive = true, CreatedBy = "ana" });

        [Fact]
        public void Items_SearchStockCreateUpdateDelete()
        {
            using var db = new TestDatabase();
            Products(db);
            db.Run("INSERT INTO SADEPO (CodUbic, Descrip) VALUES ('01', 'Principal'); " +
                   "INSERT INTO SAEXIS (CodProd, CodUbic, Existen, CantCom) VALUES ('PT1', '01', 10, 2), ('PT1', '99', 3, 0)");
            var svc = Items(db);

            // The grid's search: code, descriptions or reference, anywhere; empty lists all.
            Assert.Equal(new[] { "MP1", "PT1" }, svc.GetItemsByName("roble").Select(i => i.Code).OrderBy(c => c));
            Assert.Equal("MP2", Assert.Single(svc.GetItemsByName("T-3")).Code);
            Assert.Equal(3, svc.GetItemsByName("").Count);
            // Sales builds its line from the item read: it comes back taxed.
            Assert.True(svc.GetItemsById("PT1").IsTax);
            // The stock grid: only warehouses SADEPO knows, with the reserved quantity.
            var inventory = new InventoryService(new InventoryRepository(new InventoryDao(db.ConnectionString)));
            var stock = Assert.Single(inventory.GetInventoryByItemCode("PT1"));
            Assert.Equal(("01", "Principal", 10m, 2m), (stock.WarehouseCode, stock.WarehouseName, stock.Quantity, stock.ReservedQuantity));
            // The stock search by warehouse name (SADEPO's Descrip).
            Assert.Equal("PT1", Assert.Single(new InventoryRepository(new InventoryDao(db.ConnectionString)).FindByName("Princ")).ItemCode);

            // Create writes the program's own Items table; a second insert of the code fails.
            var created = new Items { Code = "PT2", Description = "Silla", Refere = "S-1" };
            Assert.True(svc.AddItems(created));
            Assert.False(svc.AddItems(created));
            Assert.Equal("Silla", Scalar<string>(db, "SELECT Description FROM Items WHERE Code = 'PT2'"));

            // ItemsView's update: the form's texts with the stored cost, which SAPROD keeps.
            var edited = new Items { Code = "PT1", Description = "Mesa de roble 2m", Refere = "R-2", Cost = svc.GetItemsById("PT1").Cost };
            Assert.True(svc.UpdateItems(edited));
            var stored = svc.GetItemsById("PT1");
            Assert.Equal(("Mesa de roble 2m", "R-2", 40m), (stored.Description, stored.Refere, stored.Cost));

            // Borrar on a product the search lists: it leaves SAPROD and every read.
            svc.DeleteItemsById("MP2");
            Assert.Null(svc.GetItemsById("MP2").Code);
            Assert.Equal(new[] { "MP1", "PT1" }, svc.GetItemsByName("").Select(i => i.Code).OrderBy(c => c));

            // Borrar: the item from Items, then each of its stock rows from Inventory.
            db.Run("INSERT INTO Inventory (ItemCode, WarehouseCode, Quantity) VALUES ('PT2', '01', 4), ('PT1', '01', 1)");
            svc.DeleteItemsById("PT2");
            inventory.DeleteInventoryById("PT2", "01");
            Assert.Equal(0, Scalar<int>(db, "SELECT COUNT(*) FROM Items"));
            Assert.Equal("PT1", Scalar<string>(db, "SELECT ItemCode FROM Inventory"));
        }

        [Fact]
        public void BillOfMaterials_AddChangeRemove()
        {
            using var db = new TestDatabase();
            Products(db);
            var svc = Bom(db);
            int other = svc.InsertItemBOM(new ItemBOM { ParentItemCode = "PT9", ComponentItemCode = "MP2", Quantity = 1, IsActive = true });

            // Each insert returns the new line's id, which ItemsView keeps to change or remove it.
            int board = svc.InsertItemBOM(new ItemBOM { ParentItemCode = "PT1", ComponentItemCode = "MP1", Quantity = 4, Unit = "UN", Scrap = 0.5m, IsActive = true });
            int screw = svc.InsertItemBOM(new ItemBOM { ParentItemCode = "PT1", ComponentItemCode = "MP2", Quantity = 16, Unit = "UN", Scrap = 0, IsActive = true });
            Assert.Equal(new[] { 1, 2, 3 }, new[] { other, board, screw });
            var lines = svc.GetItemBOM("PT1");
            Assert.Equal(new[] { board, screw }, lines.Select(l => l.ItemBOMId));
            Assert.Equal((4m, 0.5m, "Tabla de roble"), (lines[0].Quantity, lines[0].Scrap, lines[0].ComponentDescription));

            // Saving the item writes every line back; sequence and quantity change in place.
            lines[0].Sequence = 2;
            lines[1].Sequence = 1;
            lines[1].Quantity = 12;
            lines.ForEach(svc.UpdateItemBOM);
            Assert.Equal(new[] { ("MP2", 12m), ("MP1", 4m) }, svc.GetItemBOM("PT1").Select(l => (l.ComponentItemCode, l.Quantity)));

            // A line without IsActive is stored inactive, and only active lines are listed.
            Assert.Equal(4, svc.InsertItemBOM(new ItemBOM { ParentItemCode = "PT1", ComponentItemCode = "MP3", Quantity = 1 }));
            svc.DeleteItemBOM(screw);
            Assert.Equal("MP1", Assert.Single(svc.GetItemBOM("PT1")).ComponentItemCode);
            Assert.Single(svc.GetItemBOM("PT9"));
        }

        [Fact]
        public void Routes_CreateWithSteps_Update_DeleteWithItsSteps()
        {
            using var db = new TestDatabase();
            var routes = Routes(db);
            var steps = RouteSteps(db);
            int first = NewRoute(routes, "R-OLD", "Ruta anterior");
            steps.InsertRouteStep(new RouteStep { RouteId = first, StepId = 1, Sequence = 1, Description = "Lijado", IsActive = true });

            // RoutesView's save of a new route: the header, then each step under the id it returned.
            int id = NewRoute(routes, "R-MESA", "Mesa de roble");
            Assert.NotEqual(first, id);
            foreach (var (seq, desc) in new[] { (1, "Corte"), (2, "Ensamble") })
                steps.InsertRouteStep(new RouteStep { RouteId = id, StepId = seq, Sequence = seq, Description = desc, ProcessType = "LOTE_VARIABLE", BaseTime = 10, TimePerUnit = 0.5m, IsActive = true });
            Assert.Equal(new[] { "Corte", "Ensamble" }, steps.GetRouteSteps(id).OrderBy(s => s.Sequence).Select(s => s.Description));
            Assert.Equal(("R-MESA", true), (routes.GetRouteById(id).RouteCode, routes.GetRouteById(id).IsActive));
            Assert.Equal("R-MESA", Assert.Single(routes.SearchRoutes("mesa")).RouteCode);

            // Modificar: header and a step written back by their ids.
            var route = routes.GetRouteById(id);
            route.Description = "Mesa de roble 2m";
            route.ModifiedBy = "luis";
            routes.UpdateRoute(route);
            var step = steps.GetRouteSteps(id).First();
            step.BaseTime = 12;
            steps.UpdateRouteStep(step);
            Assert.Equal(("Mesa de roble 2m", "luis"), (routes.GetRouteById(id).Description, routes.GetRouteById(id).ModifiedBy));
            Assert.Equal(12m, steps.GetRouteSteps(id).Single(s => s.RouteStepId == step.RouteStepId).BaseTime);
            // Quitar Paso on a stored step, then Guardar: the step is deleted, the other keeps its sequence.
            steps.DeleteRouteStep(steps.GetRouteSteps(id).Single(s => s.Description == "Corte").RouteStepId);
            Assert.Equal(("Ensamble", 2), steps.GetRouteSteps(id).Select(s => (s.Description, s.Sequence)).Single());

            // Borrar takes the route and its steps, and nothing of the other route.
            routes.DeleteRoute(id);
            Assert.Equal("R-OLD", Assert.Single(routes.GetAllRoutes()).RouteCode);
            Assert.Empty(steps.GetRouteSteps(id));
            Assert.Single(steps.GetRouteSteps(first));
            Assert.Null(routes.GetRouteById(id).RouteCode);
        }

        [Fact]
        public void ItemRoutes_AssignDefaultFirst_Remove()
        {
            using var db = new TestDatabase();
            var routes = Routes(db);
            int a = NewRoute(routes, "R-A", "Ruta A"), b = NewRoute(routes, "R-B", "Ruta B");
            var svc = new ItemRouteService(new ItemRouteRepository(new ItemRouteDao(db.ConnectionString)));

            // ItemsView gives the default route priority 1 and the others 99; the default shows first.
            svc.AssignRouteToItem("PT1", a, false, 99);
            int mapping = svc.AssignRouteToItem("PT1", b, true, 1);
            svc.AssignRouteToItem("PT2", a, true, 1);
            var assigned = svc.GetItemRoutes("PT1");
            Assert.Equal(new[] { ("R-B", "Ruta B", true), ("R-A", "Ruta A", false) }, assigned.Select(r => (r.RouteCode, r.RouteDescription, r.IsDefault)));
            // The assignment returns the new mapping's id, and the default route is found by it.
            Assert.Equal(mapping, assigned[0].ItemRouteId);
            var byDefault = svc.GetDefaultItemRoute("PT1");
            Assert.Equal((mapping, b, "R-B"), (byDefault.ItemRouteId, byDefault.RouteId, byDefault.RouteCode));

            svc.RemoveRouteFromItem(assigned[0].ItemRouteId.ToString());
            Assert.Equal(a, Assert.Single(svc.GetItemRoutes("PT1")).RouteId);
            Assert.Single(svc.GetItemRoutes("PT2"));
        }

        [Fact]
        public void Providers_CreateUpdateDelete()
        {
            using var db = new TestDatabase();
            var svc = Providers(db);
            var provider = new Providers { ProviderCode = "P01", Rif = "J-12345678-9", Name = "Maderas C.A.", Address = "Av. Principal 1", Phone = "0212-5551234" };

            Assert.True(svc.CreateProvider(provider));
            Assert.False(svc.CreateProvider(provider));
            provider.Name = "Maderas del Sur";
            Assert.True(svc.UpdateProvider(provider));
            Assert.Equal(("J-12345678-9", "Maderas del Sur"), (svc.GetAllProviders().Single().Rif, svc.GetAllProviders().Single().Name));

            Assert.False(svc.UpdateProvider(new Providers { ProviderCode = "P99", Name = "x" }));
            Assert.True(svc.DeleteProvider("P01"));
            Assert.False(svc.DeleteProvider("P01"));
            Assert.Empty(svc.GetAllProviders());
        }

        [Fact]
        public void ReportEntries_AddListDelete()
        {
            using var db = new TestDatabase();
            var svc = new ReportsService(new ReportsRepository(new ReportsDao(db.ConnectionString)));

            // AddReportDialog's entry for the user picked in UserRolesView.
            svc.AddReportMenu("ANA", new ReportMenu { Menu = "Ventas", Name = "Diario", Type = "", Path = @"C:\r\diario.frx", Description = "" });
            svc.AddReportMenu("LUIS", new ReportMenu { Menu = "Ventas", Name = "Mensual", Type = "Report", Path = "m.frx", Description = "Mes" });
            var entry = Assert.Single(svc.GetReportMenusByUserCode("ANA"));
            Assert.Equal(("Ventas", "Diario", @"C:\r\diario.frx", false), (entry.Menu, entry.Name, entry.Path, entry.IsDb));

            svc.DeleteReportMenu(entry.Id);
            Assert.Empty(svc.GetReportMenusByUserCode("ANA"));
            Assert.Single(svc.GetReportMenusByUserCode("LUIS"));
        }

        [Fact]
        public void MenuRights_OnlyTheUsersMenuRows()
        {
            using var db = new TestDatabase();
            // Rows as UserRolesView saves them (Type 'Menu'), beside a report row and another user's.
            db.Run("INSERT INTO Delta.UserMenuAccess (UserCode, MenuCode, Description, IsVisible, IsEnabled, Type) VALUES " +
                   "('ANA', 'ITEMS', 'Productos', 1, 1, 'Menu'), ('ANA', 'ROUTES', 'Rutas', 1, 0, 'Menu'), " +
                   "('ANA', 'OPERATORS', 'Operarios', 0, 1, 'Menu'), ('ANA', 'X', 'Reporte', 1, 1, 'Report'), ('LUIS', 'STEPS', 'Pasos', 1, 1, 'Menu')");
            var menus = new MenuService(new FileReader(), new DatabaseOperations(), new Connection(db.ConnectionString)).GetUserMenus("ANA");

            Assert.Equal(new[] { ("ITEMS", true, true), ("OPERATORS", false, true), ("ROUTES", true, false) },
                menus.OrderBy(m => m.MenuCode).Select(m => (m.MenuCode, m.IsVisible, m.IsEnabled)));
        }

        [Fact]
        public void MasterSearch_Sources()
        {
            using var db = new TestDatabase();
            Products(db);
            db.Run("INSERT INTO SADEPO (CodUbic, Descrip) VALUES ('01', 'Principal'), ('02', 'Tienda'); " +
                   "INSERT INTO SACLIE (CodClie, Descrip, Direc1, Telef) VALUES ('C1', 'Ana Pérez', 'Calle 1', '0414'), ('C2', 'Luis', 'Calle 2', '0212'); " +
                   "INSERT INTO Sellers (SellerCode, Name) VALUES ('V1', 'Carla'), ('V2', 'Pedro'); " +
                   "INSERT INTO SSUSRS (CodUsua, Descrip) VALUES ('ANA', 'Ana Pérez'), ('ADM', 'Administrador'); " +
                   "INSERT INTO SAINSTA (CodInst, Descrip) VALUES (1, 'Muebles'), (2, 'Insumos')");
            string cs = db.ConnectionString;

            var warehouses = new WarehouseService(new WarehouseRepository(new WarehouseDao(cs)));
            Assert.Equal(2, warehouses.GetAllWarehouses().Count);
            Assert.Equal("02", Assert.Single(warehouses.GetWarehousesByName("tienda")).WarehouseCode);
            Assert.Equal("Principal", warehouses.GetWarehouseById("01").Description);
            Assert.Equal("C2", Assert.Single(new CustomersServices(new CustomersRepository(new CustomersDao(cs))).GetCustomersByName("luis")).CustomerCode);
            var sellers = new SellerService(new SellerRepository(new SellerDao(cs)));
            Assert.Equal(("V2", "Pedro"), (sellers.GetSellerByName("ped").Single().SellerCode, sellers.GetSellerByName("ped").Single().Name));
            Assert.Equal(2, sellers.GetAllSeller().Count);
            var users = new UsersService(new UsersRepository(new UsersDao(cs)));
            Assert.Equal(("ANA", "Ana Pérez"), (users.GetUsersByName("pérez").Single().UserCode, users.GetUsersByName("pérez").Single().UserName));
            Assert.Equal(2, users.GetUsers().Count);
            // Instances by their whole name; references: the non-empty ones, or those matching.
            var instances = new InstanceService(new InstanceRepository(new InstanceDao(cs)));
            Assert.Equal(1, Assert.Single(instances.GetInstancesByName("Muebles")).IdInstance);
            Assert.Empty(instances.GetInstancesByName("Mueb"));
            Assert.Equal(new[] { "R-1", "T-3" }, instances.GetAllRef().OrderBy(r => r));
            Assert.Equal("T-3", Assert.Single(instances.GetRefByName("T-")));
            // Providers: the text typed filters on code, Rif or name.
            db.Run("INSERT INTO Providers (ProviderCode, Rif, Name) VALUES ('P1', 'J-1', 'Maderas'), ('P2', 'J-2', 'Tornillos')");
            Assert.Equal("P2", Assert.Single(Providers(db).GetProvidersByName("tornil")).ProviderCode);
        }

        [Fact]
        public void SearchConfiguration_SaveRunUpdateDeactivate()
        {
            using var db = new TestDatabase();
            db.Run("INSERT INTO SSUSRS (CodUsua, Descrip) VALUES ('OB', 'O''Brien'), ('ADM', 'Administrador')");
            var svc = new SearchConfigurationService(db.ConnectionString);

            // A configured type runs its query with the term in {0}, quotes doubled.
            Assert.True(svc.SaveSearchConfiguration("Usuarios", "SELECT CodUsua AS Code, Descrip AS Description FROM SSUSRS WHERE Descrip LIKE '%{0}%'"));
            Assert.True(svc.IsSearchTypeConfigured("usuarios"));
            var hit = Assert.Single(svc.ExecuteDynamicSearch("Usuarios", "o'b"));
            Assert.Equal(("OB", "O'Brien"), (hit.Code, hit.Description));
            Assert.Empty(svc.ExecuteDynamicSearch("Otro", ""));

            // Saving the type again replaces its query; an inactive type is no longer configured.
            Assert.True(svc.SaveSearchConfiguration("Usuarios", "SELECT CodUsua AS Code, Descrip AS Description FROM SSUSRS WHERE CodUsua = '{0}'"));
            Assert.Equal("Administrador", Assert.Single(svc.ExecuteDynamicSearch("Usuarios", "ADM")).Description);
            Assert.Equal(1, Scalar<int>(db, "SELECT COUNT(*) FROM Delta.SearchParameters"));
            Assert.True(svc.SaveSearchConfiguration("Usuarios", "SELECT 1", false));
            Assert.False(svc.IsSearchTypeConfigured("Usuarios"));
        }

        /// <summary>The test database's connection string for MenuService (it reads no conex.txt).</summary>
        sealed class Connection : IDatabaseConnection
        {
            readonly string _cs;
            public Connection(string cs) => _cs = cs;
            public string GetSQLConnectionString() => _cs;
            public bool SaveConnectionSql(ConnectionSql conn) => throw new NotSupportedException();
            public string GetRTMConnectionString() => throw new NotSupportedException();
            public SqlConnection GetSQLConnection() => throw new NotSupportedException();
            public DataTable ExecuteQuery(string sqlQuery) => throw new NotSupportedException();
            public int ExecuteNonQuery(string sqlQuery) => throw new NotSupportedException();
        }
    }
}
