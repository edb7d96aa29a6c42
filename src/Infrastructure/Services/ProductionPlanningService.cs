/*
 * Plans production for pending orders against a working calendar read from the database when the
 * service is constructed: work days, up to three shifts, a safety margin, holidays and
 * per-resource maintenance windows. Orders for a date range are loaded, and their bills of
 * materials are expanded into material lines with the stock on hand. Each order's route steps are
 * then scheduled into Gantt tasks, either forward from today or backward from the delivery date.
 * The scheduler walks through shift minutes and skips days that are not working days. The calendar
 * fields are shared state, read by the work-day test, the shift lookups and both schedulers.
 * ExplodeBOM and CalculateGantt also write Materials and Tasks back onto the orders passed in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Dapper;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Persistence.Implementation;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Holds one snapshot of the planning calendar, loaded in the constructor and never reloaded,
    /// so configuration changes only take effect in a new instance.
    /// </summary>
    public class ProductionPlanningService
    {
        private readonly DocumentService _docService;
        private readonly ItemBomService _bomService;
        private readonly StepService _stepService;
        private readonly InventoryService _inventoryService;
        /// <summary>
        /// Used both to build the configuration, holiday and maintenance services and for the raw
        /// queries run through _dbOps.
        /// </summary>
        private readonly string _connStr;

        // ══ Config ══
        private HashSet<DayOfWeek> _workDays;
        /// <summary>
        /// Holds date-only values, so lookups must use the Date part of a DateTime to match.
        /// </summary>
        private HashSet<DateTime> _holidays;
        /// <summary>
        /// Maintenance windows keyed by resource name; GetNonWorkDays counts a window for any
        /// resource, while IsWorkDay counts it only for the resource being scheduled.
        /// </summary>
        private List<Ralvenor.Infrastructure.Models.PlanningMaintenance> _maintenances;
        /// <summary>
        /// Clamped to 1..3 when read; it is the number of shifts attempted, not the number that
        /// loaded.
        /// </summary>
        private int _shiftCount;
        /// <summary>
        /// Shifts in configured number order; the schedulers treat list index order as the order of
        /// shifts within a day.
        /// </summary>
        private List<ShiftDef> _shifts;
        /// <summary>
        /// Sum of the Minutes of the loaded shifts, e.g. two 8-hour shifts give 960.
        /// </summary>
        private decimal _totalMinutesPerDay;
        /// <summary>
        /// A percentage: 10 means every step's calculated minutes are multiplied by 1.10.
        /// </summary>
        private decimal _safetyMarginPct;

        // Properties para el DialogView
        public HashSet<DateTime> Holidays => _holidays;
        /// <summary>
        /// These return the live collections rather than copies, so a caller that mutates them
        /// changes what the scheduler sees.
        /// </summary>
        public HashSet<DayOfWeek> WorkDays => _workDays;
        public List<Ralvenor.Infrastructure.Models.PlanningMaintenance> Maintenances => _maintenances;
        public decimal TotalMinutesPerDay => _totalMinutesPerDay;
        public decimal SafetyMarginPercent => _safetyMarginPct;
        public int ShiftCount => _shiftCount;

        /// <summary>
        /// Lists each day in the inclusive range that is not a working day, with at most one entry
        /// per date. The weekly calendar and holidays are checked first; maintenance days are then
        /// added only for dates not already listed. Maintenance for any resource counts here.
        /// </summary>
        public List<NonWorkDay> GetNonWorkDays(DateTime from, DateTime to)
        {
            var nonWork = new List<NonWorkDay>();

            // Feriados
            for (var d = from.Date; d <= to.Date; d = d.AddDays(1))
            {
                // Holidays are tested before the weekday, so a holiday falling on an off day is
                // reported as a holiday.
                if (_holidays.Contains(d.Date))
                    nonWork.Add(new NonWorkDay { Date = d, Reason = "Feriado", Type = NonWorkDayType.Holiday });
                else if (!_workDays.Contains(d.DayOfWeek))
                    nonWork.Add(new NonWorkDay { Date = d, Reason = d.DayOfWeek == DayOfWeek.Sunday ? "Domingo" : "No laboral", Type = NonWorkDayType.Weekend });
            }

            // Mantenimientos (solo si no está ya como feriado)
            foreach (var m in _maintenances)
            {
                // Walks the whole maintenance window; the next line clips it to the requested
                // range.
                for (var d = m.StartDate.Date; d <= m.EndDate.Date; d = d.AddDays(1))
                {
                    if (d < from.Date || d > to.Date) continue;
                    // Linear duplicate check; where windows overlap, the first maintenance in list
                    // order supplies the reason.
                    if (!nonWork.Any(r => r.Date == d))
                        nonWork.Add(new NonWorkDay { Date = d, Reason = "Mant. " + m.ResourceName, Type = NonWorkDayType.Maintenance });
                }
            }

            // Sorting is needed because maintenance days were appended after the calendar days.
            return nonWork.OrderBy(r => r.Date).ToList();
        }

        /// <summary>
        /// Construction performs the configuration database reads synchronously.
        /// </summary>
        public ProductionPlanningService(string connStr,
            DocumentService docService,
            ItemBomService bomService,
            StepService stepService,
            InventoryService inventoryService)
        {
            _connStr = connStr;
            _docService = docService;
            _bomService = bomService;
            _stepService = stepService;
            _inventoryService = inventoryService;
            // Must run after _connStr is assigned, because every configuration service is built
            // from it.
            LoadPlanningConfig();
        }

        /// <summary>
        /// Shared helper for the route, resource, customer and item queries below.
        /// </summary>
        private readonly Ralvenor.Helpers.DatabaseOperations _dbOps = new Ralvenor.Helpers.DatabaseOperations();

        /// <summary>
        /// Assigns defaults first and then overwrites them from the database. If any read throws,
        /// loading stops there: values read before the failure stay, and those after it keep their
        /// defaults.
        /// </summary>
        private void LoadPlanningConfig()
        {
            // Default calendar is Monday through Saturday.
            _workDays  = new HashSet<DayOfWeek>{DayOfWeek.Monday,DayOfWeek.Tuesday,DayOfWeek.Wednesday,DayOfWeek.Thursday,DayOfWeek.Friday,DayOfWeek.Saturday};
            _holidays  = new HashSet<DateTime>();
            _maintenances = new List<Ralvenor.Infrastructure.Models.PlanningMaintenance>();
            _shiftCount = 1;
            _shifts = new List<ShiftDef>();
            // Default of 480 minutes is one 8-hour shift.
            _totalMinutesPerDay = 480;
            _safetyMarginPct    = 10;

            try
            {
                var configService = new PlanningConfigService(
                    new PlanningConfigRepository(
                        new PlanningConfigDao(_connStr)));
                // Keys are looked up by name, and a missing key leaves the corresponding default
                // in effect.
                var cfg = configService.GetAllAsDictionary();

                // Work days
                _workDays.Clear();
                // A missing key uses the given default, only Sunday defaulting to off; a present
                // key is on only for the values GetBool accepts.
                if (GetBool(cfg, "WorkDay_Monday",    true))  _workDays.Add(DayOfWeek.Monday);
                if (GetBool(cfg, "WorkDay_Tuesday",   true))  _workDays.Add(DayOfWeek.Tuesday);
                if (GetBool(cfg, "WorkDay_Wednesday", true))  _workDays.Add(DayOfWeek.Wednesday);
                if (GetBool(cfg, "WorkDay_Thursday",  true))  _workDays.Add(DayOfWeek.Thursday);
                if (GetBool(cfg, "WorkDay_Friday",    true))  _workDays.Add(DayOfWeek.Friday);
                if (GetBool(cfg, "WorkDay_Saturday",  true))  _workDays.Add(DayOfWeek.Saturday);
                if (GetBool(cfg, "WorkDay_Sunday",    false)) _workDays.Add(DayOfWeek.Sunday);

                // Shift count
                if (cfg.TryGetValue("ShiftCount", out string scStr) && int.TryParse(scStr, out int sc))
                    _shiftCount = Math.Max(1, Math.Min(3, sc));

                // Per-shift times
                _shifts.Clear();
                // Reset because the daily total is rebuilt from the shifts that load successfully.
                _totalMinutesPerDay = 0;
                // A shift is kept only if both its start and end keys exist and parse. Otherwise
                // it is skipped, so _shifts can hold fewer than _shiftCount entries and Number can
                // have gaps.
                for (int i = 1; i <= _shiftCount; i++)
                {
                    if (cfg.TryGetValue($"Shift{i}Start", out string ss) &&
                        cfg.TryGetValue($"Shift{i}End",   out string se) &&
                        TimeSpan.TryParse(ss, out var start) && TimeSpan.TryParse(se, out var end))
                    {
                        // An end not after the start means the shift crosses midnight. For
                        // example, 22:00–06:00 gives (24:00 − 22:00) + 06:00 = 480 minutes, and an
                        // equal start and end gives a full 1440.
                        decimal mins = end > start
                            ? (decimal)(end - start).TotalMinutes
                            : (decimal)((TimeSpan.FromHours(24) - start) + end).TotalMinutes;
                        // A non-positive length falls back to 480 minutes.
                        if (mins <= 0) mins = 480;
                        _shifts.Add(new ShiftDef { Number = i, Start = start, End = end, Minutes = mins });
                        _totalMinutesPerDay += mins;
                    }
                }
                // Fallback: if no shifts configured
                if (_shifts.Count == 0)
                {
                    // Used when no shift parsed: a single 06:00–14:00 shift of 480 minutes,
                    // whatever ShiftCount says.
                    _shifts.Add(new ShiftDef { Number = 1, Start = TimeSpan.FromHours(6), End = TimeSpan.FromHours(14), Minutes = 480 });
                    _totalMinutesPerDay = 480;
                }

                // Safety margin
                if (cfg.TryGetValue("SafetyMargin", out string safStr) && decimal.TryParse(safStr, out decimal safVal))
                    _safetyMarginPct = safVal;

                // Holidays
                var holidayService = new PlanningHolidayService(
                    new PlanningHolidayRepository(
                        new PlanningHolidayDao(_connStr)));
                // Holiday dates are stored without their time part, so they match IsWorkDay's Date
                // lookups.
                var holidays = holidayService.GetAll();
                if (holidays != null)
                    foreach (var h in holidays)
                        _holidays.Add(h.HolidayDate.Date);

                // Maintenances
                var maintService = new PlanningMaintenanceService(
                    new PlanningMaintenanceRepository(
                        new PlanningMaintenanceDao(_connStr)));
                // A null result becomes an empty list so the loops over _maintenances need no null
                // check.
                _maintenances = maintService.GetAll() ?? new List<Ralvenor.Infrastructure.Models.PlanningMaintenance>();
            }
            catch (Exception ex)
            {
                // The error goes only to debug output, and the service carries on with whatever
                // was loaded.
                System.Diagnostics.Debug.WriteLine("Config error: " + ex.Message);
            }
        }

        public List<PlanningOrder> LoadOrdersByDateRange(DateTime from, DateTime to)
        {
            // "to" is widened to 23:59:59 of its day, as orders are saved with the time of day.
            var sourceDocs = _docService.FindPendingOrders("", from, new DateTime(to.Year, to.Month, to.Day, 23, 59, 59));
            // Each order's customer name costs one extra query.
            var orders = new List<PlanningOrder>();

            // Quantity is the sum of all item quantities. Items of 3 and 5 give 8; no items, or a
            // non-positive sum, give 1.
            foreach (var doc in sourceDocs)
            {
                // Quantity = suma de cantidades de los ítems del pedido (para calcular cantidad de lotes)
                decimal totalQty = (doc.items != null && doc.items.Count > 0)
                    ? doc.items.Sum(i => i.Quantity)
                    : 1m;

                // Empty lists and strings replace nulls, so later code can iterate items and read
                // text without null checks.
                orders.Add(new PlanningOrder
                {
                    OrderCode    = doc.DocumentNumber,
                    Type         = doc.Type,
                    Quantity     = totalQty > 0 ? totalQty : 1m,   // cantidades de ítems, no conteo de líneas
                    CreationDate = doc.date,
                    DeliveryDate = doc.ExpirationDate,
                    CustomerCode = doc.CustomerCode ?? "",
                    CustomerName = GetCustomerName(doc.CustomerCode),
                    Notes        = doc.Notes ?? "",
                    items        = doc.items ?? new List<DocumentItems>()
                });
            }

            // Earliest delivery first.
            return orders.OrderBy(o => o.DeliveryDate).ToList();
        }

        /// <summary>
        /// For each order, collects the BOM rows of all its items. If none of its items has a BOM,
        /// the items themselves become material lines. Otherwise each BOM row becomes a line sized
        /// by the order's total quantity, not by the quantity of the item that owns the row. Lines
        /// are not merged, so a component can appear several times.
        /// </summary>
        public List<PlanningMaterialLine> ExplodeBOM(List<PlanningOrder> selectedOrders)
        {
            var lines = new List<PlanningMaterialLine>();

            foreach (var order in selectedOrders)
            {
                // Recolectamos cualquier BOM en las líneas (ahora estamos obteniendo varias líneas por ItemBOM)
                var orderBom = new List<ItemBOM>();
                
                foreach (var item in order.items)
                {
                    // One BOM query per item, plus one inventory query per produced line.
                    var itemBom = _bomService.GetItemBOM(item.Code);
                    if (itemBom != null && itemBom.Count > 0)
                    {
                        orderBom.AddRange(itemBom);
                    }
                }

                // All-or-nothing: as soon as one item has a BOM, items without one contribute no
                // material line.
                if (orderBom.Count == 0)
                {
                    // Si no hay BOM
                    foreach (var item in order.items)
                    {
                        // Available stock is the sum of every inventory row returned for the code,
                        // or 0 if there are none.
                        var inv = _inventoryService.GetInventoryByItemCode(item.Code);
                        lines.Add(new PlanningMaterialLine
                        {
                            OrderCode           = order.OrderCode,
                            MaterialCode        = item.Code,
                            MaterialDescription = item.Descrip1 ?? "",
                            QuantityNeeded      = item.Quantity,
                            QuantityAvailable   = inv != null ? inv.Sum(i => i.Quantity) : 0,
                            UnitOfMeasure       = "UN"
                        });
                    }
                }
                else
                {
                    foreach (var bomLine in orderBom)
                    {
                        // For example, a BOM quantity of 2 with an order quantity of 8 (items 3 +
                        // 5) needs 16.
                        decimal needed       = bomLine.Quantity * order.Quantity;
                        var     inv          = _inventoryService.GetInventoryByItemCode(bomLine.ComponentItemCode);
                        // Falls back to the component code when no description is found.
                        string  description  = GetItemDescription(bomLine.ComponentItemCode);
                        
                        lines.Add(new PlanningMaterialLine
                        {
                            OrderCode           = order.OrderCode,
                            MaterialCode        = bomLine.ComponentItemCode,
                            MaterialDescription = description,
                            QuantityNeeded      = needed,
                            QuantityAvailable   = inv != null ? inv.Sum(i => i.Quantity) : 0,
                            UnitOfMeasure       = bomLine.Unit ?? "UN"
                        });
                    }
                    // Picks this order's lines from the shared list by order code; it is set only
                    // in the BOM branch, so an order without a BOM keeps whatever Materials it
                    // already had.
                    order.Materials = lines.Where(m => m.OrderCode == order.OrderCode).ToList();
                }
            }
            // Lines for all orders, in processing order.
            return lines;
        }

        // ═══════════════════════════════════════════════════════════════════
        //  GANTT CALCULATION
        // ═══════════════════════════════════════════════════════════════════

        public List<PlanningGanttTask> CalculateGantt(
            List<PlanningOrder> selectedOrders,
            bool isBackward)
        {
            // Orders are scheduled independently. Each starts from today or from its own delivery
            // date, and no work-center capacity is shared between orders, so tasks of different
            // orders can overlap on one resource. Steps from all items of an order are merged and
            // chained by Sequence.
            var tasks = new List<PlanningGanttTask>();
            // Resource descriptions are loaded once per call and used only for display.
            var resourceMap = LoadResourceMap();

            foreach (var order in selectedOrders)
            {
                // Recolectamos TODOS los steps de las rutas para todos los ítems del pedido
                var steps = new List<RouteStep>();
                foreach (var item in order.items)
                {
                    var itemSteps = GetRouteStepsByItem(item.Code);
                    if (itemSteps != null && itemSteps.Count > 0)
                    {
                        steps.AddRange(itemSteps);
                    }
                }

                // An order with no route steps gets no tasks, and its Tasks property is left
                // untouched.
                if (steps.Count == 0) continue;

                // Ordenar todas las etapas por secuencia
                steps = steps.OrderBy(s => s.Sequence).ToList();

                // Backward: the last step is placed to end at the end of the last shift on the
                // delivery date, or on the nearest earlier working day for that work center.
                if (isBackward)
                {
                    // Hacia atrás: del paso N al paso 1
                    DateTime currentEnd = order.DeliveryDate.Date;
                    // The end of the last shift in list order is the latest boundary of a working
                    // day.
                    TimeSpan shiftBoundary = _shifts.Last().End;

                    // Steps are walked from the highest Sequence down, so each one ends where the
                    // later step started.
                    for (int i = steps.Count - 1; i >= 0; i--)
                    {
                        var step    = steps[i];
                        var result  = CalcStepWithBreakdown(step, order.Quantity);
                        decimal calcMin   = result.CalcMin;
                        string  formula   = result.Formula;
                        decimal batches   = result.Batches;
                        string  procName  = result.ProcNameDesc;
                        // For example, 100 calculated minutes with a 10% margin give 110.
                        decimal totalMin  = calcMin * (1 + _safetyMarginPct / 100);
                        var (start, end) = ScheduleBackward(currentEnd, shiftBoundary, totalMin, step.WorkCenter);

                        string resDesc = "";
                        if (!string.IsNullOrEmpty(step.WorkCenter))
                            resourceMap.TryGetValue(step.WorkCenter, out resDesc);

                        tasks.Add(BuildTask(order, step, start, end, totalMin, calcMin, formula, batches, procName, resDesc));
                        // Splitting the start into a date and a time of day lets the scheduler
                        // resume exactly at that point.
                        currentEnd    = start.Date;
                        shiftBoundary = start.TimeOfDay;
                    }
                }
                else
                {
                    // Hacia adelante: del paso 1 al paso N
                    DateTime currentStart = DateTime.Today;
                    // Forward scheduling always anchors at today's first shift start, even if that
                    // time has already passed today.
                    TimeSpan shiftBoundary = _shifts.First().Start;

                    foreach (var step in steps)
                    {
                        var result  = CalcStepWithBreakdown(step, order.Quantity);
                        decimal calcMin   = result.CalcMin;
                        string  formula   = result.Formula;
                        decimal batches   = result.Batches;
                        string  procName  = result.ProcNameDesc;
                        decimal totalMin  = calcMin * (1 + _safetyMarginPct / 100);
                        var (start, end) = ScheduleForward(currentStart, shiftBoundary, totalMin, step.WorkCenter);

                        string resDesc = "";
                        if (!string.IsNullOrEmpty(step.WorkCenter))
                            resourceMap.TryGetValue(step.WorkCenter, out resDesc);

                        tasks.Add(BuildTask(order, step, start, end, totalMin, calcMin, formula, batches, procName, resDesc));
                        // The next step begins where this one ended, as a date plus a time of day.
                        currentStart  = end.Date;
                        shiftBoundary = end.TimeOfDay;
                    }
                }

                // Selects this order's tasks from the shared list by order code.
                order.Tasks = tasks.Where(t => t.OrderCode == order.OrderCode).ToList();
            }

            // Chronological across all orders, with ties broken by order code.
            return tasks.OrderBy(t => t.StartDate).ThenBy(t => t.OrderCode).ToList();
        }

        /// <summary>
        /// When the work center is not in the resource map, TryGetValue sets resDesc to null, so
        /// the ?? falls back to the work center code; when the work center is empty, resDesc stays
        /// "" and the description is empty.
        /// </summary>
        private PlanningGanttTask BuildTask(
            PlanningOrder order, RouteStep step,
            DateTime startDt, DateTime endDt,
            decimal totalMin, decimal rawMin,
            string formula, decimal batches, string procName,
            string resDesc)
        {
            return new PlanningGanttTask
            {
                OrderCode          = order.OrderCode,
                StepDescription    = step.Description,
                WorkCenter         = step.WorkCenter ?? "",
                ResourceCode       = step.WorkCenter ?? "",
                ResourceDescription= resDesc ?? step.WorkCenter ?? "",
                Sequence           = step.Sequence,
                StartDate          = startDt,
                EndDate            = endDt,
                DurationMinutes    = totalMin,
                RawDurationMinutes = rawMin,
                ProcessTypeName    = procName,
                BaseTimeMin        = step.BaseTime,
                BatchCapacity      = step.BatchCapacity,
                TimePerUnitMin     = step.TimePerUnit,
                OrderQuantity      = order.Quantity,
                Batches            = batches,
                SafetyMarginPct    = _safetyMarginPct,
                CalculationFormula = formula
            };
        }

        /// <summary>
        /// Calcula los tiempos de un step y devuelve también la fórmula y sus componentes
        /// </summary>
        private (decimal CalcMin, string Formula, decimal Batches, string ProcNameDesc) 
            CalcStepWithBreakdown(RouteStep step, decimal qty)
        {
            // A null process type becomes "" and falls through to the default case.
            string raw = step.ProcessType?.Trim() ?? "";
            decimal calcMin, batches = 0;
            string formula, procNameDesc;

            // Each process type is accepted in three spellings: upper-case constant, camel case
            // and a numeric code.
            switch (raw)
            {
                case "LOTE_FIJO":
                case "LoteFijo":
                case "0":
                    procNameDesc = "LOTE FIJO";
                    if (step.BatchCapacity > 0)
                    {
                        // For example, qty 250 with capacity 100 gives ceil(2.5) = 3 batches, and
                        // at a BaseTime of 30 that is 90 minutes.
                        batches = Math.Ceiling(qty / step.BatchCapacity);
                        calcMin = batches * step.BaseTime;
                        formula = $"ceil({qty:N0} / {step.BatchCapacity}) = {batches:N0} lotes × {step.BaseTime:N0} min = {calcMin:N0} min";
                    }
                    else
                    {
                        // Without a batch capacity the step takes BaseTime once and batches stays
                        // 0.
                        calcMin = step.BaseTime;
                        formula = $"{step.BaseTime:N0} min (fijo)";
                    }
                    break;

                case "POR_UNIDAD":
                case "PorUnidad":
                case "1":
                    procNameDesc = "POR UNIDAD";
                    // For example, BaseTime 10 + TimePerUnit 1.5 × qty 8 = 22 minutes.
                    calcMin = step.BaseTime + (step.TimePerUnit * qty);
                    formula = step.BaseTime > 0
                        ? $"{step.BaseTime:N0} + {step.TimePerUnit:N2} × {qty:N0} = {calcMin:N0} min"
                        : $"{step.TimePerUnit:N2} min/un × {qty:N0} un = {calcMin:N0} min";
                    break;

                case "LOTE_VARIABLE":
                case "LoteVariable":
                case "2":
                    procNameDesc = "LOTE VARIABLE";
                    if (step.BatchCapacity > 0)
                    {
                        // Same arithmetic as the fixed batch case; only the label and the formula
                        // text differ.
                        batches = Math.Ceiling(qty / step.BatchCapacity);
                        calcMin = batches * step.BaseTime;
                        formula = $"ceil({qty:N0} / {step.BatchCapacity}) = {batches:N0} × {step.BaseTime:N0} = {calcMin:N0} min";
                    }
                    else
                    {
                        calcMin = step.BaseTime;
                        formula = $"{step.BaseTime:N0} min";
                    }
                    break;

                default:
                    // Any unrecognised value is timed per unit, and its raw text is shown as the
                    // process name.
                    procNameDesc = raw;
                    calcMin = step.BaseTime + (step.TimePerUnit * qty);
                    formula = $"{step.BaseTime:N0} + {step.TimePerUnit:N2} × {qty:N0} = {calcMin:N0} min";
                    break;
            }

            return (calcMin, formula, batches, procNameDesc);
        }

        /// <summary>
        /// Fills the required minutes shift by shift from the starting point: the rest of the
        /// current shift, then the following shifts, then the first shift of the next working day
        /// for this resource. The start is fixed before any minutes are consumed, and the end is
        /// the point reached by the last slice.
        /// </summary>
        private (DateTime Start, DateTime End) ScheduleForward(
            DateTime startDay, TimeSpan startTime, decimal remainingMin, string resource)
        {
            // Moves onto the first day that is a working day for this resource, skipping holidays,
            // off weekdays and its maintenance windows.
            var currentDay  = FindNextWorkDay(startDay, resource);
            // A start time outside every shift snaps to the start of the next shift that starts
            // later on the chosen day; after the last shift, to the first shift of the next working day.
            int shiftIdx    = FindShiftIdx(startTime);
            TimeSpan curSlot = startTime;
            if (shiftIdx < 0)
            {
                // Takes the first shift in list order whose start is later than the requested
                // time.
                shiftIdx = _shifts.FindIndex(s => s.Start > startTime);
                // For example, with 06–14 and 14–22 shifts, 23:00 matches no shift and no later
                // start, so work begins at 06:00 on the next working day.
                if (shiftIdx < 0) { shiftIdx = 0; currentDay = FindNextWorkDay(currentDay.AddDays(1), resource); }
                curSlot = _shifts[shiftIdx].Start;
            }
            // After midnight inside a shift that crosses it, the shift belongs to the day before.
            else if (curSlot < _shifts[shiftIdx].Start) { currentDay = currentDay.AddDays(-1); curSlot += TimeSpan.FromDays(1); }

            // A shift crossing midnight has curSlot past 24 hours here, so adding it to the
            // previous day lands on the correct clock time.
            var startDateTime = currentDay + curSlot;
            var lastEnd       = startDateTime;
            // Caps the loop at 50000 iterations; if the cap is reached, the end returned is the
            // last point scheduled.
            var safe          = 50000;
            decimal rem       = remainingMin;

            while (rem > 0 && safe-- > 0)
            {
                // Covers a day reached without the working-day search, such as the previous day
                // chosen for a shift crossing midnight; the loop moves one day on and restarts at
                // the first shift.
                if (!IsWorkDay(currentDay, resource))
                {
                    currentDay = currentDay.AddDays(1);
                    shiftIdx   = 0;
                    curSlot    = _shifts[0].Start;
                    continue;
                }

                var shift        = _shifts[shiftIdx];
                // For example, in a 06:00–14:00 shift with curSlot at 10:30, 270 minutes are used
                // and 210 remain.
                decimal usedMin  = (decimal)(curSlot - shift.Start).TotalMinutes;
                decimal avail    = shift.Minutes - usedMin;

                // At or past the shift's end, so work continues at the next shift's start.
                if (avail <= 0)
                {
                    shiftIdx++;
                    if (shiftIdx >= _shifts.Count) { currentDay = FindNextWorkDay(currentDay.AddDays(1), resource); shiftIdx = 0; }
                    curSlot = _shifts[Math.Min(shiftIdx, _shifts.Count - 1)].Start;
                    continue;
                }

                decimal slice = Math.Min(rem, avail);
                rem          -= slice;
                // End of the slice just placed; this becomes the task end once nothing remains.
                lastEnd       = currentDay + curSlot + TimeSpan.FromMinutes((double)slice);

                // The shift is full, so the remainder resumes at the next shift's start; any gap
                // between shifts is not worked.
                if (rem > 0)
                {
                    shiftIdx++;
                    if (shiftIdx >= _shifts.Count) { currentDay = FindNextWorkDay(currentDay.AddDays(1), resource); shiftIdx = 0; }
                    curSlot = _shifts[Math.Min(shiftIdx, _shifts.Count - 1)].Start;
                }
            }

            return (startDateTime, lastEnd);
        }

        /// <summary>
        /// Mirror of ScheduleForward: consumes minutes backward from the end point toward each
        /// shift's start, then through earlier shifts and earlier working days. The end is fixed up
        /// front, and the start is where the last slice begins.
        /// </summary>
        private (DateTime Start, DateTime End) ScheduleBackward(
            DateTime endDay, TimeSpan endTime, decimal remainingMin, string resource)
        {
            // Moves back onto the nearest working day for this resource.
            var currentDay     = FindPrevWorkDay(endDay, resource);
            // Shifts are matched as (Start, End] here, so an end exactly at a shift's end counts
            // as inside that shift.
            int shiftIdx       = FindShiftIdxRev(endTime);
            TimeSpan curSlot   = endTime;
            // An end time outside every shift snaps to the end of the previous shift that ends
            // earlier on the chosen day (the latest end, as a shift crossing midnight ends early);
            // before the first shift, to the last shift of the previous working day.
            if (shiftIdx < 0)
            {
                // Example: with 06–14 and 14–22 shifts, 23:00 matches neither, and the latest end
                // before it is 22:00, giving index 1; when no shift qualifies, LastOrDefault
                // yields null and IndexOf returns −1.
                shiftIdx = _shifts.IndexOf(_shifts.Where(s => s.End < endTime).OrderBy(s => s.End).LastOrDefault());
                // For example, 05:00 comes before every shift end, so work finishes at the end of
                // the last shift of the previous working day.
                if (shiftIdx < 0) { shiftIdx = _shifts.Count - 1; currentDay = FindPrevWorkDay(currentDay.AddDays(-1), resource); }
                curSlot = _shifts[shiftIdx].End;
            }
            // A time before the shift's start belongs to a shift crossing midnight. For example,
            // 04:00 in a 22:00–06:00 shift moves to the previous day at 28:00.
            if (curSlot < _shifts[shiftIdx].Start) { currentDay = currentDay.AddDays(-1); curSlot += TimeSpan.FromDays(1); }

            var endDateTime    = currentDay + curSlot;
            var firstStart     = endDateTime;
            // Same 50000-iteration cap as forward scheduling.
            var safe           = 50000;
            decimal rem        = remainingMin;

            while (rem > 0 && safe-- > 0)
            {
                if (!IsWorkDay(currentDay, resource))
                {
                    currentDay = currentDay.AddDays(-1);
                    shiftIdx   = _shifts.Count - 1;
                    // DayEnd is past 24 hours for a shift crossing midnight, so the subtraction
                    // from its Start still gives the full length.
                    curSlot    = _shifts[shiftIdx].DayEnd;
                    continue;
                }

                var shift = _shifts[shiftIdx];
                // Minutes between the shift's start and the current point. For example, a
                // 14:00–22:00 shift at 20:00 has 360.
                decimal avail = (decimal)(curSlot - shift.Start).TotalMinutes;

                // At or before the shift's start, so work moves to the end of the previous shift.
                if (avail <= 0)
                {
                    shiftIdx--;
                    if (shiftIdx < 0) { currentDay = FindPrevWorkDay(currentDay.AddDays(-1), resource); shiftIdx = _shifts.Count - 1; }
                    curSlot = _shifts[Math.Max(shiftIdx, 0)].DayEnd;
                    continue;
                }

                decimal slice = Math.Min(rem, avail);
                rem          -= slice;
                // Start of the slice just placed; this becomes the task start once nothing
                // remains.
                firstStart    = currentDay + curSlot - TimeSpan.FromMinutes((double)slice);

                // The shift is used up back to its start, so the remainder is taken from the end
                // of the previous shift.
                if (rem > 0)
                {
                    shiftIdx--;
                    if (shiftIdx < 0) { currentDay = FindPrevWorkDay(currentDay.AddDays(-1), resource); shiftIdx = _shifts.Count - 1; }
                    curSlot = _shifts[Math.Max(shiftIdx, 0)].DayEnd;
                }
            }

            return (firstStart, endDateTime);
        }

        /// <summary>
        /// A day is a working day when it is not a holiday, falls on a configured weekday and, if a
        /// resource is given, lies in none of that resource's maintenance windows. Names compare
        /// case-insensitively and window dates are inclusive.
        /// </summary>
        private bool IsWorkDay(DateTime d, string r = null)
        {
            if (_holidays.Contains(d.Date)) return false;
            if (!_workDays.Contains(d.DayOfWeek)) return false;
            if (!string.IsNullOrEmpty(r))
            {
                foreach (var m in _maintenances)
                {
                    if (m.ResourceName != null && m.ResourceName.Equals(r, StringComparison.OrdinalIgnoreCase) &&
                        d.Date >= m.StartDate.Date && d.Date <= m.EndDate.Date)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Steps forward at most 365 times; if no working day turns up, it returns the date
        /// reached, which is not a working day.
        /// </summary>
        private DateTime FindNextWorkDay(DateTime d, string r = null)
        {
            int safe = 365;
            while (!IsWorkDay(d, r) && safe-- > 0) d = d.AddDays(1);
            return d;
        }

        /// <summary>
        /// Same as FindNextWorkDay, stepping backward.
        /// </summary>
        private DateTime FindPrevWorkDay(DateTime d, string r = null)
        {
            int safe = 365;
            while (!IsWorkDay(d, r) && safe-- > 0) d = d.AddDays(-1);
            return d;
        }

        /// <summary>
        /// Shifts are matched as [Start, End), first index wins, and a shift crossing midnight
        /// matches t ≥ Start or t &lt; End. With an equal start and end every time matches,
        /// consistent with its 1440 minutes.
        /// </summary>
        private int FindShiftIdx(TimeSpan t)
        {
            for (int i = 0; i < _shifts.Count; i++)
            {
                var s = _shifts[i];
                if (s.End > s.Start) { if (t >= s.Start && t < s.End) return i; }
                else                { if (t >= s.Start || t < s.End)  return i; }
            }
            return -1;
        }

        /// <summary>
        /// Searches from the last index with (Start, End], so a shared boundary such as 14:00
        /// between 06–14 and 14–22 resolves to the earlier shift's end.
        /// </summary>
        private int FindShiftIdxRev(TimeSpan t)
        {
            for (int i = _shifts.Count - 1; i >= 0; i--)
            {
                var s = _shifts[i];
                if (s.End > s.Start) { if (t > s.Start && t <= s.End) return i; }
                else                { if (t > s.Start || t <= s.End)  return i; }
            }
            return -1;
        }

        /// <summary>
        /// Returns the steps of every active route mapped to the item, ordered by mapping priority
        /// and then step sequence. Timing and process type come from the step master; the
        /// description comes from the route step.
        /// </summary>
        private List<RouteStep> GetRouteStepsByItem(string code)
        {
            if (string.IsNullOrEmpty(code)) return new List<RouteStep>();
            
            try
            {
                return _dbOps.ExecuteList<RouteStep>(_connStr, @"SELECT 
                    rs.RouteStepId,rs.RouteId,rs.StepId,
                    rs.Sequence,rs.Description,s.ProcessType,
                    s.BaseTime,s.BatchCapacity,s.TimePerUnit,
                    s.WorkCenter,rs.Resource,rs.IsActive,s.Code AS StepCode,
                    s.ShortName AS StepShortName 
                    FROM Delta.RouteSteps rs
                    INNER JOIN Delta.Routes r ON rs.RouteId=r.RouteId 
                    INNER JOIN Delta.ProductRouteMapping prm ON prm.RouteId=r.RouteId 
                    INNER JOIN Delta.Steps s ON rs.StepId=s.Id 
                    WHERE prm.ItemCode=@code AND prm.IsActive=1 AND r.IsActive=1 AND rs.IsActive=1 
                    ORDER BY prm.Priority,rs.Sequence",
                    new { code }) ?? new List<RouteStep>();
            }
            catch
            {
                // Any query failure yields no steps, so the order is skipped in CalculateGantt.
                return new List<RouteStep>();
            }
        }

        /// <summary>
        /// Maps resource code to description, case-insensitively; for a duplicate code the first
        /// row wins. Any failure leaves the map empty, and task descriptions then fall back to the
        /// work center code.
        /// </summary>
        private Dictionary<string, string> LoadResourceMap()
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var resultsDynamic = _dbOps.ExecuteList<object>(_connStr,
                    "SELECT Code,Description FROM Delta.Resources WHERE Active=1", new { });
                
                if (resultsDynamic != null)
                {
                    foreach (dynamic row in resultsDynamic)
                    {
                        string code = row.Code?.ToString() ?? "";
                        string desc = row.Description?.ToString() ?? "";
                        if (!string.IsNullOrEmpty(code) && !map.ContainsKey(code))
                            map[code] = desc;
                    }
                }
            }
            catch { }
            return map;
        }

        private static bool GetBool(Dictionary<string, string> c, string k, bool def)
        {
            // Only "1" or "true" in any case count as true; any other present value, such as
            // "yes", is false.
            return c.TryGetValue(k, out string v) ? (v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase)) : def;
        }

        private string GetCustomerName(string c)
        {
            // Falls back to the code itself when no row is found, the description is null, or the
            // query throws.
            if (string.IsNullOrEmpty(c)) return "";
            try
            {
                dynamic row = _dbOps.ExecuteObject<object>(_connStr, "SELECT TOP 1 Descrip FROM SACLIE WHERE CodClie=@code", new { code = c }, false);
                return (string)(row?.Descrip ?? c);
            }
            catch { return c; }
        }

        private string GetItemDescription(string c)
        {
            // Same fallback rules as GetCustomerName, applied to item descriptions.
            if (string.IsNullOrEmpty(c)) return "";
            try
            {
                dynamic row = _dbOps.ExecuteObject<object>(_connStr, "SELECT TOP 1 Descrip FROM SAPROD WHERE CodProd=@code", new { code = c }, false);
                return (string)(row?.Descrip ?? c);
            }
            catch { return c; }
        }

        /// <summary>
        /// Minutes is worked out once when loading, including the midnight-crossing case, so the
        /// schedulers never recompute a shift's length.
        /// </summary>
        private class ShiftDef
        {
            public int      Number  { get; set; }
            public TimeSpan Start   { get; set; }
            public TimeSpan End     { get; set; }
            public decimal  Minutes { get; set; }
            // End counted from the start of the shift's own day (past 24:00 when it crosses midnight).
            public TimeSpan DayEnd  => End > Start ? End : End + TimeSpan.FromDays(1);
        }
    }
}
