/*
 * Exercises production planning against a test database: PlanningData seeds one database that
 * every PlanningTests fact shares, and the facts read it through services built the same way the
 * planning views build them. The shared facts load the April 2030 order, explode its bill of
 * materials, schedule its two route steps backward from delivery, save and reload plans, and
 * search the raw content of the PDFs produced. Rows a fact adds stay for later facts unless it
 * deletes them. Facts that need other shift settings create their own TestDatabase. A static
 * constructor prepends the stubs/msedge folder to PATH so PdfText can check that each generated
 * PDF was opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using iTextSharp.text.pdf;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Xunit;

namespace Ralvenor.Tests
{
    /// <summary>
    /// A database with the planning settings (Mon-Fri, shifts 06-14 and 14-22, 25% margin), a
    /// holiday on Tue 9 Apr 2030, a maintenance of HORNO on Thu 11 Apr 2030, order OP-7781 for 100
    /// PAN due Thu 11 Apr (route: Mezcla per unit on MEZCLA, then Horneado by fixed batch on HORNO;
    /// BOM: HARINA in stock, LEVADURA short) and order OP-7782 created outside the range.
    /// </summary>
    public sealed class PlanningData : IDisposable
    {
        /// <summary>
        /// Through IClassFixture, one instance serves every fact in PlanningTests, so seeded rows
        /// and rows added by facts are shared; Dispose passes cleanup on to the database once the
        /// class is done.
        /// </summary>
        public readonly TestDatabase Db = new TestDatabase();
        public string Cs => Db.ConnectionString;

        public PlanningData()
        {
            // Saturday is off, and the two back-to-back 480-minute shifts make 960 minutes a day.
            // With the 25% margin a step of R raw minutes is scheduled as R x 1.25; for example
            // 768 becomes 960, exactly one full day.
            PlanningTests.Settings(Cs, ("WorkDay_Saturday", "0"), ("ShiftCount", "2"), ("Shift1Start", "06:00"), ("Shift1End", "14:00"),
                ("Shift2Start", "14:00"), ("Shift2End", "22:00"), ("SafetyMargin", "25"));
            // Tuesday 9 lies between Mezcla and Horneado in the backward plan, so Mezcla has to be
            // placed before it.
            PlanningTests.Holidays(Cs).Add(new PlanningHoliday { HolidayDate = new DateTime(2030, 4, 9), DayOfWeek = "martes", Description = "Feriado" });
            // A one-day period on HORNO only, with the same start and end, so only Horneado loses
            // Thursday 11.
            PlanningTests.Maintenance(Cs).Add(new PlanningMaintenance { ResourceName = "HORNO", StartDate = new DateTime(2030, 4, 11), EndDate = new DateTime(2030, 4, 11), Description = "Limpieza" });
            // Stock is 80 HARINA and 1 LEVADURA in warehouse 01, and BOM quantities are per unit
            // of PAN, so 100 PAN need 50 and 2. Only HORNO gets a Resources row, which is where
            // the Horneado task's ResourceDescription comes from.
            Db.Run(@"INSERT INTO SACLIE (CodClie, Descrip) VALUES ('C1', 'Panadería Sol');
                INSERT INTO SAPROD (CodProd, Descrip) VALUES ('PAN', 'Pan'), ('HARINA', 'Harina'), ('LEVADURA', 'Levadura');
                INSERT INTO SADEPO (CodUbic, Descrip) VALUES ('01', 'Principal');
                INSERT INTO SAEXIS (CodProd, CodUbic, Existen) VALUES ('HARINA', '01', 80), ('LEVADURA', '01', 1);
                INSERT INTO Delta.ProductBillOfMaterials (ParentItemCode, ComponentItemCode, Quantity, Unit, IsActive)
                    VALUES ('PAN', 'HARINA', 0.5, 'KG', 1), ('PAN', 'LEVADURA', 0.02, 'KG', 1);
                INSERT INTO Resources (Code, Description, Active) VALUES ('HORNO', 'Horno rotativo', 1);");
            // Created 1 April and due 11 April, so it is the only order in the April range.
            PlanningTests.Order(Db, "OP-7781", "2030-04-01", "2030-04-11", "PAN", 100);
            // Created 20 May at the 08:00 that Order adds to every creation date; used to check
            // that the range's last day counts in full.
            PlanningTests.Order(Db, "OP-7782", "2030-05-20", "2030-05-30", "PAN", 5);
            // Mezcla: 19.2 min/unit x 100 = 1920 min; Horneado: 1 batch of 768 min.
            PlanningTests.Route(Db, "PAN", (10, "Mezcla", 1, 0, 0, 19.2m, "MEZCLA"), (20, "Horneado", 0, 768, 100, 0, "HORNO"));
        }

        public void Dispose() => Db.Dispose();
    }

    /// <summary>
    /// ProductionPlanningView's jobs (orders, materials, Gantt and PDF, saved plans) and
    /// ProductionPlanningConfigView's (settings, holidays, maintenance), through the services as
    /// the views build them; then the scheduling rules.
    /// </summary>
    public class PlanningTests : IClassFixture<PlanningData>
    {
        readonly PlanningData _data;
        /// <summary>
        /// Built once per fact instance from the shared connection string, so it holds the
        /// settings, holidays and maintenance stored when the fact starts.
        /// </summary>
        readonly ProductionPlanningService _planning;

        public PlanningTests(PlanningData data)
        {
            _data = data;
            _planning = Planning(data.Cs);
        }

        [Fact]
        public void OrdersInTheDateRange()
        {
            // For 1–30 April, OP-7782 (created in May) is left out. That leaves OP-7781 with its
            // customer name taken from SACLIE and its single line.
            var order = Assert.Single(_planning.LoadOrdersByDateRange(new DateTime(2030, 4, 1), new DateTime(2030, 4, 30)));
            Assert.Equal("OP-7781", order.OrderCode);
            Assert.Equal(100, order.Quantity);
            Assert.Equal("Panadería Sol", order.CustomerName);
            Assert.Equal(new DateTime(2030, 4, 11), order.DeliveryDate);
            Assert.Equal("PAN", Assert.Single(order.items).Code);
            // OP-7782 was created at 08:00 on the range's last day.
            Assert.Equal("OP-7782", Assert.Single(_planning.LoadOrdersByDateRange(new DateTime(2030, 5, 1), new DateTime(2030, 5, 20))).OrderCode);
        }

        [Fact]
        public void MaterialsCheckedAgainstStock()
        {
            // Needed = BOM quantity x order quantity. HARINA: 0.5 x 100 = 50 against 80 in stock.
            // LEVADURA: 0.02 x 100 = 2 against 1, so only LEVADURA is short.
            var lines = _planning.ExplodeBOM(Selected());
            var harina = lines.Single(l => l.MaterialCode == "HARINA");
            var levadura = lines.Single(l => l.MaterialCode == "LEVADURA");
            Assert.Equal((50m, 80m, false), (harina.QuantityNeeded, harina.QuantityAvailable, harina.HasShortage));
            Assert.Equal((2m, 1m, true), (levadura.QuantityNeeded, levadura.QuantityAvailable, levadura.HasShortage));
            Assert.Equal("Levadura", levadura.MaterialDescription);
        }

        [Fact]
        public void GanttSkipsHolidayWeekendAndMaintenance_AndPdfIsWritten()
        {
            var orders = Selected();
            // true plans backward from each order's delivery date.
            var tasks = _planning.CalculateGantt(orders, true);

            // Horneado (960 min with the margin) ends on the last working day of HORNO before the
            // delivery date (Thu 11 is its maintenance): Wed 10, 06:00-22:00.
            var horno = tasks.Single(t => t.WorkCenter == "HORNO");
            Assert.Equal((new DateTime(2030, 4, 10, 6, 0, 0), new DateTime(2030, 4, 10, 22, 0, 0)), (horno.StartDate, horno.EndDate));
            // One batch, because the quantity of 100 fits the batch capacity of 100; 768 x 1.25 =
            // 960, two 480-minute shifts.
            Assert.Equal((768m, 960m, 1m), (horno.RawDurationMinutes, horno.DurationMinutes, horno.Batches));
            Assert.Equal("Horno rotativo", horno.ResourceDescription);
            // Mezcla (2400 min) ends at the last shift before Horneado (Wed 06:00), past the
            // holiday (Tue 9): Mon 8, Fri 5 and the second shift of Thu 4, past the weekend.
            var mezcla = tasks.Single(t => t.WorkCenter == "MEZCLA");
            Assert.Equal((new DateTime(2030, 4, 4, 14, 0, 0), new DateTime(2030, 4, 8, 22, 0, 0)), (mezcla.StartDate, mezcla.EndDate));
            // 1920 x 1.25 = 2400, which is five 480-minute shifts over the three days named above.
            Assert.Equal((1920m, 2400m), (mezcla.RawDurationMinutes, mezcla.DurationMinutes));
            // The list is in step sequence, 10 then 20, and holds the same task objects picked out
            // above.
            Assert.Equal(new[] { mezcla, horno }, tasks);

            // From Thu 4 to Thu 11 with both ends included: Sat 6 and Sun 7 are weekend, Tue 9 is
            // the holiday and Thu 11 is HORNO's maintenance. The working days Fri 5, Mon 8 and Wed
            // 10 are left out.
            var nonWork = _planning.GetNonWorkDays(mezcla.StartDate, new DateTime(2030, 4, 11));
            Assert.Equal(new[] { (6, NonWorkDayType.Weekend), (7, NonWorkDayType.Weekend), (9, NonWorkDayType.Holiday), (11, NonWorkDayType.Maintenance) },
                nonWork.Select(n => (n.Date.Day, n.Type)));

            // The generator gets the backward plan's orders, materials, tasks and non-work days.
            // It returns the PDF path, which PdfText compares with the log and then reads.
            var text = PdfText(() => new PlanningPdfGenerator().GenerateAndOpen(orders, _planning.ExplodeBOM(orders), tasks,
                new DateTime(2030, 4, 1), new DateTime(2030, 4, 30), "Backward", nonWork));
            Assert.Contains("ORDEN: OP-7781", text);
            Assert.Contains("LEVADURA", text);
            Assert.Contains("PASO 20:", text);
            // The legend's colour keys: ■ drawn in ZapfDingbats, where it is "n".
            Assert.Contains("(  n)Tj", text);
        }

        [Fact]
        public void PlanSavedListedReadBackAndReprinted()
        {
            var service = new ProductionPlanService(_data.Cs);
            var orders = Selected();
            // Saving twice in one fact checks that the day's plan counter goes up by one per save.
            var tasks = _planning.CalculateGantt(orders, true);
            int Save() => service.SavePlan(orders, tasks, new DateTime(2030, 4, 1), new DateTime(2030, 4, 30), "Backward",
                "/tmp/plan.pdf", _planning.SafetyMarginPercent, _planning.ShiftCount);
            // With no earlier plan saved today in this database, first gets the -001 code and id
            // gets -002.
            int first = Save(), id = Save();

            var plans = service.GetAllPlans();
            Assert.Equal($"PLAN-{DateTime.Today:yyyyMMdd}-001", plans.Single(p => p.PlanId == first).PlanCode);
            var listed = plans.Single(p => p.PlanId == id);
            Assert.Equal($"PLAN-{DateTime.Today:yyyyMMdd}-002", listed.PlanCode);
            // TotalMinutes adds the margin-inclusive durations, 2400 + 960 = 3360. The margin and
            // shift count are the values given to SavePlan.
            Assert.Equal((1, 2, 3360m, 25m, 2), (listed.TotalOrders, listed.TotalTasks, listed.TotalMinutes, listed.SafetyMarginPct, listed.ShiftCount));

            var saved = service.GetPlan(id);
            var savedOrder = Assert.Single(saved.Orders);
            // The saved order spans from the start of the first task (Mezcla) to the end of the
            // last one (Horneado).
            Assert.Equal(("OP-7781", tasks[0].StartDate, tasks[1].EndDate), (savedOrder.OrderCode, savedOrder.PlanStartDate, savedOrder.PlanEndDate));
            // The last task ends at 22:00 on the day before delivery: on time.
            Assert.True(savedOrder.IsOnTime);
            // An id with no plan gives null, not an exception.
            Assert.Null(service.GetPlan(id + 100));

            // Turns the saved plan back into orders and Gantt tasks that the PDF generator
            // accepts.
            var (rOrders, rTasks) = service.ConvertForReprint(saved);
            var rOrder = Assert.Single(rOrders);
            Assert.Equal((100m, new DateTime(2030, 4, 11), "Panadería Sol"), (rOrder.Quantity, rOrder.DeliveryDate, rOrder.CustomerName));
            Assert.Equal(tasks.Select(t => (t.OrderCode, t.Sequence, t.StartDate, t.EndDate, t.DurationMinutes, t.CalculationFormula)),
                rTasks.Select(t => (t.OrderCode, t.Sequence, t.StartDate, t.EndDate, t.DurationMinutes, t.CalculationFormula)));
            // The rebuilt tasks are also attached to their order.
            Assert.Equal(rTasks, rOrder.Tasks);

            // A reprint passes no material lines and puts the plan code in the method text.
            // Non-work days are worked out again for the saved date range.
            var text = PdfText(() => new PlanningPdfGenerator().GenerateAndOpen(rOrders, new List<PlanningMaterialLine>(), rTasks,
                saved.DateFrom, saved.DateTo, saved.Method + " (Reimpresión " + saved.PlanCode + ")", _planning.GetNonWorkDays(saved.DateFrom, saved.DateTo)));
            Assert.Contains("ORDEN: OP-7781", text);
            // The accented text is matched after PdfText has decoded the page content as Latin1.
            Assert.Contains("Reimpresi\u00f3n " + saved.PlanCode, text);
        }

        [Fact]
        public void SettingsHolidaysAndMaintenanceStoredAndReadBack()
        {
            // The values written by the fixture's Settings call come back as strings under their
            // keys.
            var config = Config(_data.Cs).GetAllAsDictionary();
            Assert.Equal(("0", "2", "14:00", "25"), (config["WorkDay_Saturday"], config["ShiftCount"], config["Shift2Start"], config["SafetyMargin"]));
            // The second Upsert on the same key replaces the value, so the last write wins.
            Settings(_data.Cs, ("WarehouseCode", "02"));
            Settings(_data.Cs, ("WarehouseCode", "03"));
            Assert.Equal("03", Config(_data.Cs).GetAllAsDictionary()["WarehouseCode"]);

            var holidays = Holidays(_data.Cs);
            holidays.Add(new PlanningHoliday { HolidayDate = new DateTime(2030, 12, 25), DayOfWeek = "miércoles", Description = "Navidad" });
            // The new row's Id is only known through GetAll, and the Delete calls below need it.
            var added = holidays.GetAll().Single(h => h.Description == "Navidad");
            Assert.Equal((new DateTime(2030, 12, 25), "miércoles"), (added.HolidayDate, added.DayOfWeek));
            var maintenance = Maintenance(_data.Cs);
            maintenance.Add(new PlanningMaintenance { ResourceName = "MEZCLA", StartDate = new DateTime(2030, 6, 1), EndDate = new DateTime(2030, 6, 3), Description = "Motor" });
            var period = maintenance.GetAll().Single(m => m.ResourceName == "MEZCLA");
            Assert.Equal((new DateTime(2030, 6, 1), new DateTime(2030, 6, 3), "Motor"), (period.StartDate, period.EndDate, period.Description));

            // The planning service reads them all when it is built.
            var planning = Planning(_data.Cs);
            // WorkDay_Saturday 0 and no Sunday setting leave Monday to Friday.
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday }, planning.WorkDays.OrderBy(d => d));
            // 960 comes from two 480-minute shifts.
            Assert.Equal((2, 960m, 25m), (planning.ShiftCount, planning.TotalMinutesPerDay, planning.SafetyMarginPercent));
            Assert.Contains(new DateTime(2030, 12, 25), planning.Holidays);
            // HORNO from the fixture plus MEZCLA, just added.
            Assert.Equal(2, planning.Maintenances.Count);

            // Deleting both restores the fixture's holidays and maintenance for the other facts on
            // this database; the WarehouseCode setting stays.
            holidays.Delete(added.Id);
            maintenance.Delete(period.Id);
            Assert.DoesNotContain(holidays.GetAll(), h => h.Description == "Navidad");
            Assert.Equal("HORNO", Assert.Single(maintenance.GetAll()).ResourceName);
        }

        [Fact]
        public void StepTimeByFixedBatchAndPerUnit_OrderWithoutRouteHasNoTasks()
        {
            // 250 units: fixed batch of 100 -> 3 batches x 256 = 768 min (960 with the margin, the
            // whole day); per unit 30 + 0.5 x 250 = 155 min.
            Route(_data.Db, "TARTA", (10, "Horneado", 0, 256, 100, 0, "HORNO2"), (20, "Empaque", 1, 30, 0, 0.5m, "EMPAQUE"));
            // OP-1 has 250 units of TARTA, whose route was just added and stays in the shared
            // database. OP-2's item SIN-RUTA has no route rows.
            var withRoute = new PlanningOrder { OrderCode = "OP-1", Quantity = 250, items = new List<DocumentItems> { new DocumentItems { Code = "TARTA" } } };
            var noRoute = new PlanningOrder { OrderCode = "OP-2", Quantity = 10, items = new List<DocumentItems> { new DocumentItems { Code = "SIN-RUTA" } } };

            // false plans forward. Both orders go in together to show that the one without a route
            // adds nothing.
            var tasks = _planning.CalculateGantt(new List<PlanningOrder> { withRoute, noRoute }, false);

            // Only OP-1's two steps appear. Fixed batch: 250 / 100 rounded up gives 3 batches; 3 x
            // 256 = 768, and x 1.25 = 960. Per unit: reports 0 batches; 30 + 0.5 x 250 = 155, and
            // x 1.25 = 193.75.
            Assert.Equal(new[] { ("LOTE FIJO", 3m, 768m, 960m), ("POR UNIDAD", 0m, 155m, 193.75m) },
                tasks.Select(t => (t.ProcessTypeName, t.Batches, t.RawDurationMinutes, t.DurationMinutes)));
            // The fixed step fills both shifts of its day; the next one starts on the next working day.
            Assert.Equal((new TimeSpan(6, 0, 0), new TimeSpan(22, 0, 0)), (tasks[0].StartDate.TimeOfDay, tasks[0].EndDate.TimeOfDay));
            Assert.True(tasks[1].StartDate > tasks[0].EndDate);
            Assert.Equal(new TimeSpan(6, 0, 0), tasks[1].StartDate.TimeOfDay);
            // The tasks are attached to their own order; the order without a route keeps Tasks
            // null.
            Assert.Equal(tasks, withRoute.Tasks);
            Assert.Null(noRoute.Tasks);
        }

        [Fact]
        public void NightShiftCrossingMidnight()
        {
            // A separate database, so these shift settings leave the shared fixture alone.
            using var db = new TestDatabase();
            // Every day is a working day, with one shift from 22:00 to 06:00 the next morning and
            // no margin.
            Settings(db.ConnectionString, ("WorkDay_Saturday", "1"), ("WorkDay_Sunday", "1"), ("ShiftCount", "1"),
                ("Shift1Start", "22:00"), ("Shift1End", "06:00"), ("SafetyMargin", "0"));
            // Per unit, 6 min x 100 = 600 min for each step, more than one 480-minute shift.
            Route(db, "PAN", (10, "Amasado", 1, 0, 0, 6, "A"), (20, "Horneado", 1, 0, 0, 6, "B"));
            var planning = Planning(db.ConnectionString);
            // The shift from 22:00 to 06:00 counts 480 minutes across midnight.
            Assert.Equal(480m, planning.TotalMinutesPerDay);
            // A fresh list for each call. Backward trace: Horneado takes 22:00 on the 10th to
            // 06:00 on the 11th (480), then 04:00–06:00 on the 10th (120). Amasado then takes
            // 22:00 on the 9th to 04:00 on the 10th (360), then 02:00–06:00 on the 9th (240).
            List<PlanningOrder> NightOrder() => new List<PlanningOrder> { new PlanningOrder { OrderCode = "OP-9", Quantity = 100,
                DeliveryDate = new DateTime(2030, 4, 11), items = new List<DocumentItems> { new DocumentItems { Code = "PAN" } } } };

            // Backward from the shift that ends at 06:00 on the delivery date; 600 min each.
            Assert.Equal(new[] { (At(9, 2), At(10, 4)), (At(10, 4), At(11, 6)) },
                planning.CalculateGantt(NightOrder(), true).Select(t => (t.StartDate, t.EndDate)));

            // Forward from tonight at 22:00: 480 + 120 min, then 360 + 240 min.
            var today = DateTime.Today;
            // Amasado runs from 22:00 tonight to 06:00 tomorrow, then 22:00–24:00 tomorrow.
            // Horneado starts at that midnight, runs 00:00–06:00, then 22:00 to 02:00, three days
            // from today.
            Assert.Equal(new[] { (today.AddHours(22), today.AddDays(2)), (today.AddDays(2), today.AddDays(3).AddHours(2)) },
                planning.CalculateGantt(NightOrder(), false).Select(t => (t.StartDate, t.EndDate)));
        }

        [Fact]
        public void BackwardPlanToAWorkingDeliveryDayIsOnTime()
        {
            // Default settings (Mon-Sat, one shift 06:00-14:00): the step ends at 14:00 on Thu 11, the delivery day.
            using var db = new TestDatabase();
            // A per-unit step with BaseTime 60 and TimePerUnit 0, so it lasts 60 raw minutes
            // whatever the quantity.
            Route(db, "PAN", (10, "Horneado", 1, 60, 0, 0, "HORNO"));
            var orders = PanDueThe11th();
            var tasks = Planning(db.ConnectionString).CalculateGantt(orders, true);
            Assert.Equal(At(11, 14), Assert.Single(tasks).EndDate);

            var service = new ProductionPlanService(db.ConnectionString);
            // The margin of 10 and one shift are simply passed in. IsOnTime holds although the
            // step ends on the delivery day itself.
            int id = service.SavePlan(orders, tasks, At(1, 0), At(30, 0), "Backward", "/tmp/plan.pdf", 10, 1);
            Assert.True(Assert.Single(service.GetPlan(id).Orders).IsOnTime);
            // This call passes no non-work days.
            var text = PdfText(() => new PlanningPdfGenerator().GenerateAndOpen(orders, new List<PlanningMaterialLine>(), tasks,
                At(1, 0), At(30, 0), "Backward"));
            // ✓ drawn in ZapfDingbats, where it is "3", before the status.
            Assert.Contains("(   3)Tj", text);
            Assert.Contains("A TIEMPO", text);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void BreakBetweenShifts_NextStepInTheOtherShiftTheSameDay(bool backward)
        {
            using var db = new TestDatabase();
            // Sunday is enabled too, so whatever day the fact runs on is a working day. The shifts
            // are 08:00-12:00 (240 min) and 13:00-14:30 (90 min), with no margin.
            Settings(db.ConnectionString, ("WorkDay_Sunday", "1"), ("ShiftCount", "2"), ("Shift1Start", "08:00"), ("Shift1End", "12:00"),
                ("Shift2Start", "13:00"), ("Shift2End", "14:30"), ("SafetyMargin", "0"));
            // Per-unit steps with only a BaseTime, so Amasado takes 240 minutes and Horneado 90,
            // each exactly one shift.
            Route(db, "PAN", (10, "Amasado", 1, 240, 0, 0, "A"), (20, "Horneado", 1, 90, 0, 0, "B"));

            // Forward from today at 08:00, backward from 14:30 on the delivery day: Amasado fills the
            // morning shift and Horneado the afternoon one, past the break.
            var day = backward ? new DateTime(2030, 4, 11) : DateTime.Today;
            Assert.Equal(new[] { (day.AddHours(8), day.AddHours(12)), (day.AddHours(13), day.AddHours(14.5)) },
                Planning(db.ConnectionString).CalculateGantt(PanDueThe11th(), backward).Select(t => (t.StartDate, t.EndDate)));
        }

        /// <summary>
        /// A fresh list on each call, since CalculateGantt sets Tasks on the order objects it
        /// receives.
        /// </summary>
        static List<PlanningOrder> PanDueThe11th() => new List<PlanningOrder> { new PlanningOrder { OrderCode = "OP-9", Quantity = 100,
            DeliveryDate = new DateTime(2030, 4, 11), items = new List<DocumentItems> { new DocumentItems { Code = "PAN" } } } };

        /// <summary>
        /// A whole hour on a day of April 2030.
        /// </summary>
        static DateTime At(int day, int hour) => new DateTime(2030, 4, day, hour, 0, 0);

        /// <summary>
        /// The April orders the way the planning view selects them; with the seeded rows this is
        /// only OP-7781.
        /// </summary>
        List<PlanningOrder> Selected() => _planning.LoadOrdersByDateRange(new DateTime(2030, 4, 1), new DateTime(2030, 4, 30));

        // ── The services as ProductionPlanningView and ProductionPlanningConfigView build them ──

        internal static ProductionPlanningService Planning(string cs) => new ProductionPlanningService(cs,
            new DocumentService(new DocumentRepository(new DocumentDao(cs))),
            new ItemBomService(new ItemBOMRepository(new ItemBOMDao(cs))),
            new StepService(new StepRepository(new StepDao(cs))),
            new InventoryService(new InventoryRepository(new InventoryDao(cs))));

        internal static PlanningConfigService Config(string cs) => new PlanningConfigService(new PlanningConfigRepository(new PlanningConfigDao(cs)));
        internal static PlanningHolidayService Holidays(string cs) => new PlanningHolidayService(new PlanningHolidayRepository(new PlanningHolidayDao(cs)));
        internal static PlanningMaintenanceService Maintenance(string cs) => new PlanningMaintenanceService(new PlanningMaintenanceRepository(new PlanningMaintenanceDao(cs)));

        /// <summary>
        /// Each pair goes through a new config service with group "General" and its key as
        /// description; a key that already exists is overwritten.
        /// </summary>
        internal static void Settings(string cs, params (string Key, string Value)[] values)
        {
            foreach (var (key, value) in values) Config(cs).Upsert(key, value, "General", key);
        }

        // ── Rows ──

        internal static void Order(TestDatabase db, string number, string created, string due, string item, decimal qty) => db.Run(
            FormattableString.Invariant($@"INSERT INTO SAOPEI (CodSucu, TipoOpI, NumeroD, CodClie, FechaE, FechaV, IsClose) VALUES ('00000', 'S', '{number}', 'C1', '{created} 08:00:00', '{due}', 0);
               INSERT INTO SAITEMOPI (TipoOpI, NumeroD, NroLinea, CodItem, Descrip1, Cantidad, CantidadA) VALUES ('S', '{number}', 1, '{item}', '{item}', {qty}, 0);"));

        /// <summary>An active route for the item with one step per tuple (ProcessType 0 = fixed batch, 1 = per unit).</summary>
        internal static void Route(TestDatabase db, string item, params (int Seq, string Name, int Type, decimal BaseTime, int Batch, decimal PerUnit, string WorkCenter)[] steps)
        {
            // Creates the route and maps the item to it with priority 1, finding the route again
            // by its code R-{item}.
            db.Run($@"INSERT INTO Delta.Routes (RouteCode, ItemCode, IsActive) VALUES ('R-{item}', '{item}', 1);
                INSERT INTO Delta.ProductRouteMapping (ItemCode, RouteId, Priority, IsActive) SELECT '{item}', RouteId, 1, 1 FROM Delta.Routes WHERE RouteCode = 'R-{item}';");
            // Each step's code is item-sequence, which the RouteSteps insert uses to find it.
            // Invariant writes decimals such as 19.2 and 0.5 with a dot whatever the culture.
            foreach (var s in steps)
                db.Run(FormattableString.Invariant($@"INSERT INTO Delta.Steps (Code, Description, ProcessType, BaseTime, BatchCapacity, TimePerUnit, WorkCenter)
                        VALUES ('{item}-{s.Seq}', '{s.Name}', {s.Type}, {s.BaseTime}, {s.Batch}, {s.PerUnit}, '{s.WorkCenter}');
                    INSERT INTO Delta.RouteSteps (RouteId, StepId, Sequence, Description, IsActive)
                        SELECT r.RouteId, s.Id, {s.Seq}, '{s.Name}', 1 FROM Delta.Routes r, Delta.Steps s WHERE r.RouteCode = 'R-{item}' AND s.Code = '{item}-{s.Seq}';"));
        }

        // ── PDF: opened with the msedge stand-in (stubs/msedge first on PATH), then read back ──

        static string PdfText(Func<string> generate)
        {
            // A unique log path for each call, so separate PDFs don't share a log.
            string log = Path.Combine(Path.GetTempPath(), $"msedge-{Guid.NewGuid():N}.log");
            // Set before generate runs, so the process that opens the PDF gets it through the
            // environment.
            Environment.SetEnvironmentVariable("MSEDGE_LOG", log);
            // generate runs before the try, so the finally below only cleans up once a path
            // exists.
            string path = generate();
            try
            {
                // The log may still be empty when generate returns. The loop polls every 100 ms
                // for up to 10 seconds; if time runs out, the next assertion fails.
                var deadline = DateTime.Now.AddSeconds(10);
                while ((!File.Exists(log) || new FileInfo(log).Length == 0) && DateTime.Now < deadline) Thread.Sleep(100);
                // The log must hold exactly one line, the returned path: the PDF was opened once.
                Assert.Equal(new[] { path }, File.ReadAllLines(log));
                var reader = new PdfReader(path);
                var text = new StringBuilder();
                // Reads the raw content streams, operators such as Tj included, not extracted
                // text, decoding one byte per character as Latin1.
                for (int page = 1; page <= reader.NumberOfPages; page++) text.Append(Encoding.Latin1.GetString(reader.GetPageContent(page)));
                reader.Close();
                return text.ToString();
            }
            finally { File.Delete(path); File.Delete(log); }
        }

        /// <summary>
        /// Runs once before the first fact. It walks up from the output folder to the folder
        /// holding Ralvenor.csproj and puts that folder's stubs/msedge first on this process's
        /// PATH.
        /// </summary>
        static PlanningTests()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Ralvenor.csproj"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "msedge") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }
    }
}
