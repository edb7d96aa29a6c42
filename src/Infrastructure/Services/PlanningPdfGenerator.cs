/*
 * Builds a landscape A4 production-planning PDF with iTextSharp, saves it under a timestamped name
 * in the user's personal folder and opens it in a viewer. GenerateAndOpen indexes the non-work
 * days by date, opens a document whose page event receives the period and method, and then writes
 * three sections in a fixed order: a per-order master plan with its materials, a day-by-day Gantt
 * grid, and a per-order breakdown of step durations. Each section draws with the fonts built in
 * the constructor and the static palette. Small helpers (AddSectionTitle, AddH, AddD, the badge
 * and result-box builders) append styled PdfPCells to the tables the sections create. The document
 * has to be opened before anything is added and closed before the file is launched. The remaining
 * Add methods draw alternative layouts from the same inputs.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Each GenerateAndOpen call creates its own Document, writer and file stream; the instance
    /// itself carries only the fonts.
    /// </summary>
    public class PlanningPdfGenerator
    {
        /// <summary>
        /// Fonts are built once in the constructor and shared by all sections. Most code that needs
        /// another size or color builds a new Font from one of their BaseFonts rather than using
        /// these directly.
        /// </summary>
        private Font _sectionFont, _headerFont, _normalFont, _boldFont, _smallFont, _smallBoldFont, _tinyFont;
        private Font _subtitleFont, _recipeLabelFont, _recipeTypeFont, _recipeFormulaFont, _recipeResultFont, _symbolFont;

        /// <summary>
        /// Derives every text style from one regular and one bold Helvetica BaseFont. The style
        /// argument 0 means normal, so boldness comes from the bold BaseFont and not from a style
        /// flag.
        /// </summary>
        public PlanningPdfGenerator()
        {
            // CP1252 covers the Spanish accented letters and ñ used in the labels. The false
            // argument references the standard Helvetica without embedding it.
            var bf = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
            var bb = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, false);
            // The colors used here are static readonly fields declared at the end of the class.
            // Static initialization finishes before any instance constructor runs, so they are
            // already set at this point.
            _subtitleFont = new Font(bf, 10, 0, MutedText);
            _sectionFont = new Font(bb, 14, 0, PrimaryBlue);
            _headerFont = new Font(bb, 8.5f, 0, new BaseColor(71, 85, 105));
            _normalFont = new Font(bf, 9, 0, DarkText);
            _boldFont = new Font(bb, 9, 0, DarkText);
            _smallFont = new Font(bf, 8, 0, MutedText);
            _smallBoldFont = new Font(bb, 8, 0, DarkText);
            _tinyFont = new Font(bf, 6.5f, 0, White);
            _recipeLabelFont = new Font(bf, 8.5f, 0, MutedText);
            _recipeTypeFont = new Font(bb, 9, 0, MutedText);
            _recipeFormulaFont = new Font(bf, 10, 0, FormulaBlue);
            _recipeResultFont = new Font(bb, 10, 0, DarkText);
            // ■, ✓ and ✗ are not in CP1252: they are drawn with the standard ZapfDingbats font.
            _symbolFont = new Font(BaseFont.CreateFont(BaseFont.ZAPFDINGBATS, "ZapfDingbats", false), 9, 0, DarkText);
        }

        /// <summary>
        /// Writes the report to a new file, launches a viewer on it and returns the full path.
        /// nonWorkDays is optional and is treated as an empty list when null. fromDate and toDate
        /// appear in the first section's subtitle and, together with method, go to the page event.
        /// </summary>
        public string GenerateAndOpen(List<PlanningOrder> orders, List<PlanningMaterialLine> materials,
            List<PlanningGanttTask> tasks, DateTime fromDate, DateTime toDate, string method,
            List<NonWorkDay> nonWorkDays = null)
        {
            // The name carries local time down to the second. FileMode.Create replaces an existing
            // file, so two runs within the same second write to the same path.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                $"PlanProduccion_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
            if (nonWorkDays == null) nonWorkDays = new List<NonWorkDay>();
            // Keys have their time stripped so that the Gantt lookups, which use midnight dates,
            // match them. When two entries share a date, the first one in the list is kept and
            // later ones are skipped.
            var nwdSet = new Dictionary<DateTime, NonWorkDay>();
            foreach (var n in nonWorkDays) if (!nwdSet.ContainsKey(n.Date.Date)) nwdSet[n.Date.Date] = n;
            // The using block disposes the stream before the viewer is started, so the file is
            // complete on disk when it is opened.
            using (var fs = new FileStream(path, FileMode.Create))
            {
                // Landscape A4 with 36-point left and right margins and 40-point top and bottom
                // margins.
                var doc = new iTextSharp.text.Document(PageSize.A4.Rotate(), 36, 36, 40, 40);
                var writer = PdfWriter.GetInstance(doc, fs);
                // The handler is assigned before Open so it is attached from the first page
                // onward. It receives the period and the method string.
                writer.PageEvent = new PlanningPageEvent(fromDate, toDate, method);
                doc.Open();
                // Sections are written in this order, and their numbers (1, 3, 4) are fixed
                // strings in each method, so reordering these calls does not renumber them.
                AddUnifiedProductionReport(doc, orders, materials, fromDate, toDate);
                AddGanttReport(doc, tasks, orders, nwdSet);
                // When tasks is empty, AddGanttReport returns without adding anything, and this
                // break is what separates the recipe section from the production plan. Otherwise
                // the Gantt section has already ended on a fresh page.
                doc.NewPage();
                AddRecipeReport(doc, tasks, orders);
                doc.Close();
            }
            // Shell execution is used for both attempts. If starting msedge throws, the catch
            // hands the file to the default handler instead.
            try
            {
                // The path is quoted so that folders containing spaces reach the browser as a
                // single argument.
                Process.Start(new ProcessStartInfo { FileName = "msedge", Arguments = $"\"{path}\"", UseShellExecute = true });
            }
            catch
            {
                // Opens the PDF through the program associated with its extension. An exception
                // here is not caught, so it reaches the caller after the file has already been
                // written.
                Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
            }
            return path;
        }

        /// <summary>
        /// Lays out the orders as a row of three summary badges followed by a seven-column table
        /// sorted by delivery date. It takes the same inputs as the first part of
        /// AddUnifiedProductionReport but lists orders without their materials.
        /// </summary>
        private void AddOrdersReport(iTextSharp.text.Document doc, List<PlanningOrder> orders, DateTime from, DateTime to)
        {
            AddSectionTitle(doc, "1. Órdenes de Producción", $"{orders.Count} órdenes · {from:dd/MM/yyyy} — {to:dd/MM/yyyy}");
            var summary = new PdfPTable(3) { WidthPercentage = 50, HorizontalAlignment = Element.ALIGN_LEFT };
            summary.SetWidths(new float[] { 1, 1, 1 });
            AddBadgeCell(summary, $"{orders.Count}", "ÓRDENES", PrimaryBlue);
            // Clients are counted by distinct CustomerCode, so several orders from one customer
            // count once.
            AddBadgeCell(summary, $"{orders.Select(o => o.CustomerCode).Distinct().Count()}", "CLIENTES", new BaseColor(99, 102, 241));
            // Urgent means seven days or fewer until delivery, which also includes overdue orders
            // whose day count is negative.
            AddBadgeCell(summary, $"{orders.Count(o => o.DaysUntilDelivery <= 7)}", "URGENTES", DangerRed);
            doc.Add(summary);
            doc.Add(new Paragraph(" ") { SpacingAfter = 8 });
            var table = new PdfPTable(7) { WidthPercentage = 100 };
            // These are relative widths: PdfPTable scales them to the table width, so only their
            // ratios matter.
            table.SetWidths(new float[] { 11, 9, 11, 11, 18, 9, 9 });
            AddH(table, "Orden"); AddH(table, "Cantidad"); AddH(table, "Creación"); AddH(table, "Entrega"); AddH(table, "Cliente"); AddH(table, "Días"); AddH(table, "Estado");
            // alt flips after each row, striping the rows White, StepBg, White and so on.
            bool alt = false;
            // Sorting by delivery date puts the nearest deadlines first. Orders with equal dates
            // keep their list order because OrderBy is stable.
            foreach (var o in orders.OrderBy(x => x.DeliveryDate))
            {
                var bg = alt ? StepBg : White;
                AddD(table, o.OrderCode, _boldFont, bg);
                AddD(table, o.Quantity.ToString("N0"), _boldFont, bg, Element.ALIGN_RIGHT);
                AddD(table, o.CreationDate.ToString("dd/MM/yyyy"), _normalFont, bg);
                AddD(table, o.DeliveryDate.ToString("dd/MM/yyyy"), _normalFont, bg);
                AddD(table, o.CustomerName, _normalFont, bg);
                AddD(table, o.DaysUntilDelivery.ToString(), _boldFont, bg, Element.ALIGN_CENTER);
                // Color by days left: 3 or fewer (negatives included) is red, 4 to 7 is amber,
                // above 7 is green. For example, 5 days gives amber.
                var sc = o.DaysUntilDelivery < 0 ? DangerRed : o.DaysUntilDelivery <= 3 ? DangerRed : o.DaysUntilDelivery <= 7 ? WarningAmber : SuccessGreen;
                AddStatusBadge(table, o.StatusText, sc, bg); alt = !alt;
            }
            doc.Add(table);
        }

        /// <summary>
        /// Prints one block per order code found in materials, in the order the codes first appear.
        /// Each block is a header bar followed by a six-column material table.
        /// </summary>
        private void AddMaterialsReport(iTextSharp.text.Document doc, List<PlanningMaterialLine> materials, List<PlanningOrder> orders)
        {
            AddSectionTitle(doc, "2. Resumen de Materiales", $"{materials.Select(m => m.MaterialCode).Distinct().Count()} materiales únicos");
            foreach (var grp in materials.GroupBy(m => m.OrderCode))
            {
                // A material whose order code is missing from orders still gets a block. order is
                // then null, and the header quantity prints as empty text, because interpolating a
                // null nullable yields an empty string.
                var order = orders.FirstOrDefault(x => x.OrderCode == grp.Key);
                var hdr = new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 10 };
                hdr.AddCell(new PdfPCell(new Phrase($"Orden {grp.Key} — {order?.Quantity:N0} un.", _boldFont)) { BackgroundColor = LightBlue, Padding = 7, BorderWidth = 0, BorderWidthBottom = 1.5f, BorderColorBottom = PrimaryBlue });
                doc.Add(hdr);
                var t = new PdfPTable(6) { WidthPercentage = 100 };
                t.SetWidths(new float[] { 12, 28, 12, 12, 12, 10 });
                AddH(t, "Código"); AddH(t, "Material"); AddH(t, "Necesario"); AddH(t, "Disponible"); AddH(t, "Faltante"); AddH(t, "Estado");
                bool alt = false;
                foreach (var m in grp)
                {
                    var bg = alt ? StepBg : White;
                    AddD(t, m.MaterialCode, _smallBoldFont, bg);
                    AddD(t, m.MaterialDescription, _normalFont, bg);
                    AddD(t, m.QuantityNeeded.ToString("N2"), _boldFont, bg, Element.ALIGN_RIGHT);
                    AddD(t, m.QuantityAvailable.ToString("N2"), _normalFont, bg, Element.ALIGN_RIGHT);
                    // The shortage number is shown only when it is positive; zero or a negative
                    // value prints a dash. The badge reads HasShortage separately, so it follows
                    // that flag rather than this number.
                    AddD(t, m.Shortage > 0 ? m.Shortage.ToString("N2") : "—", _boldFont, bg, Element.ALIGN_RIGHT);
                    AddStatusBadge(t, m.HasShortage ? "Faltante" : "OK", m.HasShortage ? DangerRed : SuccessGreen, bg); alt = !alt;
                }
                doc.Add(t);
            }
        }

        /// <summary>
        /// Section 1. It starts with the summary badges. Then, for every order sorted by delivery
        /// date, it adds a colored header bar and that order's material table, or a one-line
        /// placeholder when the order has none. Materials are matched to orders by OrderCode, so a
        /// material line whose code matches no order is not printed here.
        /// </summary>
        private void AddUnifiedProductionReport(iTextSharp.text.Document doc, List<PlanningOrder> orders, List<PlanningMaterialLine> materials, DateTime from, DateTime to)
        {
            AddSectionTitle(doc, "1. Plan Maestro de Producción", $"{orders.Count} órdenes activas del {from:dd/MM} al {to:dd/MM}");

            // Resumen Rápido (Badges)
            var summary = new PdfPTable(3) { WidthPercentage = 50, HorizontalAlignment = Element.ALIGN_LEFT };
            summary.SetWidths(new float[] { 1, 1, 1 });
            AddBadgeCell(summary, orders.Count.ToString(), "ÓRDENES", PrimaryBlue);
            AddBadgeCell(summary, orders.Select(o => o.CustomerCode).Distinct().Count().ToString(), "CLIENTES", new BaseColor(99, 102, 241));
            // Same urgency rule as the orders table: seven days or fewer, overdue included.
            AddBadgeCell(summary, orders.Count(o => o.DaysUntilDelivery <= 7).ToString(), "URGENTES", DangerRed);
            doc.Add(summary);
            doc.Add(new Paragraph(" ") { SpacingAfter = 10 });

            // Recorrer órdenes
            foreach (var o in orders.OrderBy(x => x.DeliveryDate))
            {
                // Header Orden
                var ordHdr = new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 15 };
                // Red when three days or fewer remain (overdue included), otherwise blue. Unlike
                // the status badges, there is no amber band.
                var ordColor = o.DaysUntilDelivery < 0 ? DangerRed : (o.DaysUntilDelivery <= 3 ? DangerRed : PrimaryBlue);
                // A null customer name prints as S/N.
                var title = $"ORDEN: {o.OrderCode}   |   CANTIDAD: {o.Quantity:N0}   |   CLIENTE: {o.CustomerName ?? "S/N"}   |   ENTREGA: {o.DeliveryDate:dd/MM/yyyy}";
                // A new Font is built for white text on the colored bar, which leaves the shared
                // _boldFont with its dark color.
                var cell = new PdfPCell(new Phrase(title, new Font(_boldFont.BaseFont, 10, Font.BOLD, White)))
                {
                    BackgroundColor = ordColor,
                    Padding = 8,
                    BorderWidth = 0
                };
                ordHdr.AddCell(cell);
                doc.Add(ordHdr);

                // Materiales de esta orden
                var ordMats = materials.Where(m => m.OrderCode == o.OrderCode).ToList();
                // The table is created only when the order has lines; otherwise the placeholder
                // keeps the block from ending at its header.
                if (ordMats.Count > 0)
                {
                    var t = new PdfPTable(6) { WidthPercentage = 100 };
                    t.SetWidths(new float[] { 12, 28, 12, 12, 12, 10 });
                    AddH(t, "Código"); AddH(t, "Material"); AddH(t, "Necesario"); AddH(t, "Disponible"); AddH(t, "Faltante"); AddH(t, "Estado");

                    bool alt = false;
                    foreach (var m in ordMats)
                    {
                        var bg = alt ? StepBg : White;
                        AddD(t, m.MaterialCode, _smallBoldFont, bg);
                        AddD(t, m.MaterialDescription, _normalFont, bg);
                        AddD(t, m.QuantityNeeded.ToString("N2"), _boldFont, bg, Element.ALIGN_RIGHT);
                        AddD(t, m.QuantityAvailable.ToString("N2"), _normalFont, bg, Element.ALIGN_RIGHT);
                        var shortageText = m.Shortage > 0 ? m.Shortage.ToString("N2") : "—";
                        // Positive shortages are set in bold; everything else appears in regular
                        // weight with a dash.
                        AddD(t, shortageText, m.Shortage > 0 ? _boldFont : _normalFont, bg, Element.ALIGN_RIGHT);
                        AddStatusBadge(t, m.HasShortage ? "Faltante" : "OK", m.HasShortage ? DangerRed : SuccessGreen, bg);
                        alt = !alt;
                    }
                    doc.Add(t);
                }
                else
                {
                    // Tabla vacía simulada
                    var empty = new PdfPTable(1) { WidthPercentage = 100 };
                    // A single full-width cell, so the placeholder spans the same width as a
                    // material table would.
                    empty.AddCell(new PdfPCell(new Phrase("Sin materiales definidos en el BOM", _normalFont)) { Padding = 5, BorderColor = BorderColor });
                    doc.Add(empty);
                }

                // Spacer that separates one order block from the next.
                doc.Add(new Paragraph(" ") { SpacingAfter = 5 });
            }
        }

        /// <summary>
        /// Section 3. It builds a grid with one row per task and one column per calendar day,
        /// starting from the earliest task start. Each task's days are painted in its order's
        /// color, and non-work days get their own shades. The grid covers at most 45 days; longer
        /// periods get a note, and the method leaves the document on a new page.
        /// </summary>
        private void AddGanttReport(iTextSharp.text.Document doc, List<PlanningGanttTask> tasks, List<PlanningOrder> orders, Dictionary<DateTime, NonWorkDay> nwdSet)
        {
            // With no tasks nothing is written at all, not even the section title.
            if (tasks.Count == 0) return;
            
            var gMinDate = tasks.Min(t => t.StartDate).Date;
            var gMaxDate = tasks.Max(t => t.EndDate).Date;
            // Inclusive day count on dates only. A first start on day 1 at 14:00 and a last end on
            // day 3 at 09:00 give 3 days.
            int numDaysTimeline = (gMaxDate - gMinDate).Days + 1;
            // Beyond this many days the section starts on its own landscape page with the extended
            // title. It does not change how many day columns are drawn.
            int DAYS_PER_PAGE = 30;

            if (numDaysTimeline > DAYS_PER_PAGE)
            {
                // Si hay más de 30 días, mostrar en una página extendida
                doc.NewPage();
                doc.SetPageSize(PageSize.A4.Rotate());
                AddSectionTitle(doc, "3. Diagrama de Gantt (Vista Extendida)", $"{numDaysTimeline} días de planificación");
            }
            else
            {
                AddSectionTitle(doc, "3. Diagrama de Gantt", $"{tasks.Count} tareas");
            }

            // The legend names the holiday and weekend shades only.
            var legend = new Paragraph();
            legend.Add(new Chunk("  ■", new Font(_symbolFont.BaseFont, 9, 0, HolidayHeader)));
            legend.Add(new Chunk(" Feriado    ", _smallFont));
            legend.Add(new Chunk("  ■", new Font(_symbolFont.BaseFont, 9, 0, WeekendHeader)));
            legend.Add(new Chunk(" No laboral    ", _smallFont));
            legend.SpacingAfter = 8;
            doc.Add(legend);

            // Recalculate number of days for layout
            int numDays = Math.Min(numDaysTimeline, 45); // Limit to 45 days just in case
            // One label column plus one column per day.
            float[] colWidths = new float[numDays + 1];
            colWidths[0] = 25;
            // Relative widths: 25 goes to the label column and 75 is shared by the days, so labels
            // take a quarter of the row. With 10 days, each day column gets 7.5.
            float remainingWidth = 75f / numDays;
            for (int i = 1; i <= numDays; i++) colWidths[i] = remainingWidth;

            // PdfPTable renders only complete rows, so every row below has to add exactly numDays
            // + 1 cells: one label plus one per day.
            var gt = new PdfPTable(numDays + 1) { WidthPercentage = 100 };
            gt.SetWidths(colWidths);

            // Fila encabezado del gráfico (Días)
            var headerCell = new PdfPCell(new Phrase("Orden / Proceso / Horario", _headerFont)) { BackgroundColor = TableHeader, VerticalAlignment = Element.ALIGN_MIDDLE, Padding = 4 };
            gt.AddCell(headerCell);

            for (int d = 0; d < numDays; d++)
            {
                // gMinDate has no time part, so cd matches the date keys in nwdSet.
                DateTime cd = gMinDate.AddDays(d);
                BaseColor bgColor = TableHeader;
                BaseColor textColor = MutedText;
                // Two lines: the day number and the month abbreviation in the current culture.
                string dayText = cd.ToString("dd\nMMM");

                // A non-work day shows only its day number, in white. Holidays and weekends change
                // the background; any other type keeps the normal header background.
                if (nwdSet.TryGetValue(cd, out var nwd))
                {
                    textColor = White;
                    if (nwd.Type == NonWorkDayType.Holiday) { bgColor = HolidayHeader; }
                    else if (nwd.Type == NonWorkDayType.Weekend) { bgColor = WeekendHeader; }
                    dayText = cd.Day.ToString();
                }

                var dCell = new PdfPCell(new Phrase(dayText, new Font(_tinyFont.BaseFont, 5.5f, 0, textColor))) { BackgroundColor = bgColor, HorizontalAlignment = Element.ALIGN_CENTER, Padding = 2 };
                gt.AddCell(dCell);
            }

            // Colors are assigned per order code, in the order the codes first appear among the
            // tasks. They cycle through the seven GanttColors, so the eighth distinct order reuses
            // the first color.
            var taskColors = new Dictionary<string, BaseColor>();
            int ci = 0;
            // Each task gets its own row, so an order with several steps or batches spans several
            // consecutive rows in task order.
            foreach (var t in tasks)
            {
                if (!taskColors.ContainsKey(t.OrderCode))
                {
                    taskColors[t.OrderCode] = GanttColors[ci % GanttColors.Length];
                    ci++;
                }

                // Row label with the order code, the step and the start and end times.
                var hText = $"{t.OrderCode}\n{t.StepDescription}\n({t.StartDate:dd/MM HH:mm} - {t.EndDate:dd/MM HH:mm})";
                var rowHeader = new PdfPCell(new Phrase(hText, new Font(_tinyFont.BaseFont, 6, 0, DarkText))) { BackgroundColor = White, Padding = 3, BorderWidth = 0.5f, BorderColor = BorderColor };
                gt.AddCell(rowHeader);

                // Offsets use dates only, so any overlap with a day marks the whole day. A task
                // ending exactly at 00:00 still colors that day.
                int startOffset = (t.StartDate.Date - gMinDate).Days;
                int endOffset = (t.EndDate.Date - gMinDate).Days;

                for (int d = 0; d < numDays; d++)
                {
                    DateTime cd = gMinDate.AddDays(d);
                    // Inclusive at both ends. Days past numDays - 1 have no column and are simply
                    // not drawn.
                    bool isInTaskRange = d >= startOffset && d <= endOffset;
                    bool isNonWorkDay = nwdSet.ContainsKey(cd);

                    BaseColor cellColor = White;
                    // Non-work days take precedence over the task color, so a task spanning a
                    // weekend shows the weekend shade there. Every type other than Holiday uses
                    // WeekendBg.
                    if (isNonWorkDay)
                    {
                        var n = nwdSet[cd];
                        cellColor = n.Type == NonWorkDayType.Holiday ? HolidayBg : WeekendBg;
                    }
                    else if (isInTaskRange)
                    {
                        cellColor = taskColors[t.OrderCode];
                    }

                    // The space keeps the phrase non-empty, and MinimumHeight holds each bar at 14
                    // points.
                    var bCell = new PdfPCell(new Phrase(" ", _tinyFont)) { BackgroundColor = cellColor, BorderWidth = 0.5f, BorderColor = BorderColor, MinimumHeight = 14 };
                    gt.AddCell(bCell);
                }
            }
            doc.Add(gt);

            // Only periods longer than 45 days are cut. Periods of 31 to 45 days fit in full on
            // the extended page.
            if (numDaysTimeline > 45)
            {
                var warning = new Paragraph($"* El gráfico se truncó en 45 días por legibilidad. Periodo total: {numDaysTimeline} días.", _smallFont);
                warning.Font.SetColor(255, 0, 0);
                doc.Add(warning);
            }
            
            // Ends the section on a fresh page and requests portrait A4. iText applies a new page
            // size when a later page is begun, not to the page just opened by NewPage.
            doc.NewPage();
            doc.SetPageSize(PageSize.A4);
        }

        /// <summary>
        /// Section 3 in table form. It shows a task list, a per-order summary of the plan against
        /// delivery, the holidays, a timeline grid capped at 30 days and a legend of order colors.
        /// Unlike AddGanttReport, it writes its title and a message when there are no tasks, and it
        /// gives maintenance days their own shade.
        /// </summary>
        private void AddGanttReportBak(iTextSharp.text.Document doc, List<PlanningGanttTask> tasks, List<PlanningOrder> orders, Dictionary<DateTime, NonWorkDay> nwdSet)
        {
            AddSectionTitle(doc, "3. Diagrama de Gantt", $"{tasks.Count} tareas");
            if (tasks.Count == 0) { doc.Add(new Paragraph("Sin rutas.", _normalFont)); return; }
            var ganttTable = new PdfPTable(8) { WidthPercentage = 100 };
            ganttTable.SetWidths(new float[] { 9, 16, 10, 12, 12, 10, 10, 5 });
            AddH(ganttTable, "Orden"); AddH(ganttTable, "Paso"); AddH(ganttTable, "Recurso");
            AddH(ganttTable, "Inicio"); AddH(ganttTable, "Fin"); AddH(ganttTable, "Duración"); AddH(ganttTable, "Días Lab."); AddH(ganttTable, "Seq.");
            bool alt = false;
            foreach (var t in tasks)
            {
                var bg = alt ? StepBg : White;
                AddD(ganttTable, t.OrderCode, _boldFont, bg);
                AddD(ganttTable, t.StepDescription, _normalFont, bg);
                AddD(ganttTable, t.ResourceDescription, _normalFont, bg);
                AddD(ganttTable, t.StartDate.ToString("dd/MM HH:mm"), _normalFont, bg);
                AddD(ganttTable, t.EndDate.ToString("dd/MM HH:mm"), _normalFont, bg);
                var durH = t.DurationHours;
                // Durations of 24 hours or more print as days plus the remaining hours. For
                // example, 30.5 hours gives 1d 6.5h.
                AddD(ganttTable, durH >= 24 ? $"{Math.Floor(durH / 24):N0}d {(durH % 24):N1}h" : $"{durH:N1}h", _boldFont, bg, Element.ALIGN_RIGHT);
                // Working days are counted as 480-minute (8-hour) blocks rounded up, with a
                // minimum of 1. For example, 500 minutes gives 2 and 0 minutes gives 1.
                AddD(ganttTable, Math.Max(1, (int)Math.Ceiling(t.DurationMinutes / 480)).ToString(), _normalFont, bg, Element.ALIGN_CENTER);
                AddD(ganttTable, t.Sequence.ToString(), _normalFont, bg, Element.ALIGN_CENTER);
                alt = !alt;
            }
            doc.Add(ganttTable);
            doc.Add(new Paragraph(" ") { SpacingAfter = 6 });
            doc.Add(new Paragraph("Resumen por Orden", _sectionFont) { SpacingAfter = 6 });
            var sumTable = new PdfPTable(6) { WidthPercentage = 80, HorizontalAlignment = Element.ALIGN_LEFT };
            sumTable.SetWidths(new float[] { 15, 15, 15, 15, 15, 15 });
            AddH(sumTable, "Orden"); AddH(sumTable, "Inicio Plan"); AddH(sumTable, "Fin Plan"); AddH(sumTable, "Entrega"); AddH(sumTable, "Días"); AddH(sumTable, "Estado");
            // Only orders that carry their own Tasks list are summarized; the flat tasks argument
            // is not consulted here.
            foreach (var o in orders.Where(x => x.Tasks != null && x.Tasks.Count > 0))
            {
                var start = o.Tasks.Min(t => t.StartDate);
                var end = o.Tasks.Max(t => t.EndDate);
                // On time means the last end is not after DeliveryDate itself. The rest of that
                // day gives no allowance.
                bool ok = end <= o.DeliveryDate;
                AddD(sumTable, o.OrderCode, _boldFont, White);
                AddD(sumTable, start.ToString("dd/MM HH:mm"), _normalFont, White);
                AddD(sumTable, end.ToString("dd/MM HH:mm"), _normalFont, White);
                AddD(sumTable, o.DeliveryDate.ToString("dd/MM/yyyy"), _normalFont, White);
                // Inclusive count of calendar days: a start and an end on the same date give 1.
                AddD(sumTable, $"{(end.Date - start.Date).Days + 1}", _boldFont, White, Element.ALIGN_CENTER);
                AddStatusBadge(sumTable, ok ? "A tiempo" : "RETRASO", ok ? SuccessGreen : DangerRed, White);
            }
            doc.Add(sumTable);

            // Nota de feriados del periodo
            var holidaysInPeriod = nwdSet.Values.Where(n => n.Type == NonWorkDayType.Holiday).OrderBy(n => n.Date).ToList();
            if (holidaysInPeriod.Count > 0)
            {
                doc.Add(new Paragraph(" ") { SpacingAfter = 4 });
                doc.Add(new Paragraph("Días Feriados en el Período", _sectionFont) { SpacingAfter = 4 });
                var hol = new PdfPTable(3) { WidthPercentage = 50, HorizontalAlignment = Element.ALIGN_LEFT };
                hol.SetWidths(new float[] { 12, 12, 20 });
                AddH(hol, "Fecha");
                AddH(hol, "Día");
                AddH(hol, "Motivo");
                foreach (var h in holidaysInPeriod)
                {
                    AddD(hol, h.Date.ToString("dd/MM/yyyy"), _boldFont, HolidayBg);
                    // Uses the Spanish weekday name whatever the machine's culture is.
                    AddD(hol, h.Date.ToString("dddd", new System.Globalization.CultureInfo("es-ES")), _normalFont, HolidayBg);
                    AddD(hol, h.Reason, _normalFont, HolidayBg);
                }
                doc.Add(hol);
            }

            // ── Gantt Visual ──
            doc.Add(new Paragraph(" ") { SpacingAfter = 4 });
            doc.Add(new Paragraph("Línea de Tiempo", _sectionFont) { SpacingAfter = 4 });

            // Leyenda
            var legend = new Paragraph();
            legend.Add(new Chunk("  ■", new Font(_boldFont.BaseFont, 9, 0, HolidayHeader)));
            legend.Add(new Chunk(" Feriado   ", _smallFont));
            legend.Add(new Chunk("  ■", new Font(_boldFont.BaseFont, 9, 0, WeekendHeader)));
            legend.Add(new Chunk(" No laboral   ", _smallFont));
            legend.Add(new Chunk("  ■", new Font(_boldFont.BaseFont, 9, 0, MaintHeader)));
            legend.Add(new Chunk(" Mantenimiento", _smallFont));
            legend.SpacingAfter = 6;
            doc.Add(legend);

            var minDate = tasks.Min(t => t.StartDate).Date;
            var maxDate = tasks.Max(t => t.EndDate).Date;
            // Clamped to between 1 and 30 days. Days past the 30th are dropped without a note.
            int numDays = Math.Max(1, Math.Min((maxDate - minDate).Days + 1, 30));

            var colWidths = new float[numDays + 1];
            colWidths[0] = 28;
            for (int d = 1; d <= numDays; d++) colWidths[d] = 72f / numDays;

            var gt = new PdfPTable(numDays + 1) { WidthPercentage = 100 };
            gt.SetWidths(colWidths);

            // Fila encabezado del gráfico
            var gohCell = new PdfPCell(new Phrase("Orden / Paso", _headerFont)) { BackgroundColor = TableHeader, Padding = 4, BorderWidth = 0.5f, BorderColor = BorderColor };
            gt.AddCell(gohCell);

            for (int d = 0; d < numDays; d++)
            {
                var cd = minDate.AddDays(d);
                BaseColor bgColor = TableHeader, fgColor = MutedText;
                string dayText = cd.ToString("dd\nMMM");

                if (nwdSet.TryGetValue(cd, out var nwd))
                {
                    // Each known type gets a mark, its header shade and the day number. An
                    // unrecognized type keeps the default header look.
                    switch (nwd.Type)
                    {
                        case NonWorkDayType.Holiday: bgColor = HolidayHeader; fgColor = White; dayText = "✗\n" + cd.ToString("dd"); break;
                        case NonWorkDayType.Weekend: bgColor = WeekendHeader; fgColor = White; dayText = "—\n" + cd.ToString("dd"); break;
                        case NonWorkDayType.Maintenance: bgColor = MaintHeader; fgColor = White; dayText = "⚙\n" + cd.ToString("dd"); break;
                    }
                }

                var dCell = new PdfPCell(new Phrase(dayText, new Font(_tinyFont.BaseFont, 6f, 0, fgColor))) { BackgroundColor = bgColor, HorizontalAlignment = Element.ALIGN_CENTER, Padding = 2, BorderWidth = 0.5f, BorderColor = BorderColor };
                gt.AddCell(dCell);
            }

            var taskColors = new Dictionary<string, BaseColor>();
            int ci = 0;
            foreach (var t in tasks)
            {
                // Same cycling color assignment as in AddGanttReport: the first appearance of an
                // order code picks the next palette entry.
                if (!taskColors.ContainsKey(t.OrderCode)) { taskColors[t.OrderCode] = GanttColors[ci % GanttColors.Length]; ci++; }

                var hCell = new PdfPCell(new Phrase($"{t.OrderCode}\n{t.StepDescription}", new Font(_tinyFont.BaseFont, 6.5f, 0, DarkText))) { BackgroundColor = White, Padding = 3, BorderWidth = 0.5f, BorderColor = BorderColor, VerticalAlignment = Element.ALIGN_MIDDLE };
                gt.AddCell(hCell);

                int startOffset = (t.StartDate.Date - minDate).Days;
                int endOffset = (t.EndDate.Date - minDate).Days;

                for (int d = 0; d < numDays; d++)
                {
                    var currentDay = minDate.AddDays(d);
                    bool inRange = d >= startOffset && d <= endOffset;
                    bool isNonWorkDay = nwdSet.ContainsKey(currentDay);

                    // Non-work shading takes precedence over the task color, and unknown types
                    // fall back to WeekendBg.
                    BaseColor cellColor;
                    if (isNonWorkDay)
                    {
                        switch (nwdSet[currentDay].Type)
                        {
                            case NonWorkDayType.Holiday: cellColor = HolidayBg; break;
                            case NonWorkDayType.Weekend: cellColor = WeekendBg; break;
                            case NonWorkDayType.Maintenance: cellColor = MaintBg; break;
                            default: cellColor = WeekendBg; break;
                        }
                    }
                    else if (inRange)
                    {
                        cellColor = taskColors[t.OrderCode];
                    }
                    else
                    {
                        cellColor = White;
                    }

                    // Working task days get a space and every other cell an empty phrase.
                    // MinimumHeight keeps both at 12 points.
                    var bCell = new PdfPCell(new Phrase(inRange && !isNonWorkDay ? " " : "", _tinyFont)) { BackgroundColor = cellColor, BorderWidth = 0.5f, BorderColor = BorderColor, MinimumHeight = 12, Padding = 1 };
                    gt.AddCell(bCell);
                }
            }
            doc.Add(gt);

            if (taskColors.Count > 0)
            {
                doc.Add(new Paragraph(" ") { SpacingAfter = 6 });
                // One column per distinct order, so the cells added below fill exactly one row,
                // each painted in that order's timeline color.
                var lt = new PdfPTable(taskColors.Count) { WidthPercentage = 60, HorizontalAlignment = Element.ALIGN_LEFT };
                foreach (var kvp in taskColors)
                {
                    var c = new PdfPCell(new Phrase($" {kvp.Key}", new Font(_smallFont.BaseFont, 7.5f, 0, White)))
                    { BackgroundColor = kvp.Value, Padding = 4, BorderWidth = 0 };
                    lt.AddCell(c);
                }
                doc.Add(lt);
            }
        }

        /// <summary>
        /// Section 4. For each order code found in tasks it prints a header bar and one block per
        /// process step. Each step block shows the step's summed minutes, its batch count and its
        /// time window. A footer gives the order total and, when the order is in orders, an on-time
        /// or late mark.
        /// </summary>
        private void AddRecipeReport(iTextSharp.text.Document doc, List<PlanningGanttTask> tasks, List<PlanningOrder> orders)
        {
            AddSectionTitle(doc, "4. Desglose de Cálculo por Orden", "Tipo de proceso, fórmula, duración y horario");
            foreach (var group in tasks.GroupBy(t => t.OrderCode))
            {
                var order = orders.FirstOrDefault(o => o.OrderCode == group.Key);
                // The quantity comes from the matching order, or from the group's first task when
                // the order code is missing from orders.
                var qty = order?.Quantity ?? group.First().OrderQuantity;

                var ordHdr = new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 12 };
                var titleText = $"ORDEN {group.Key}  ·  {qty:N0} unidades";
                if (order != null) titleText += $"  ·  Entrega: {order.DeliveryDate:dd/MM/yyyy}";
                ordHdr.AddCell(new PdfPCell(new Phrase(titleText, new Font(_boldFont.BaseFont, 12, Font.BOLD, White)))
                { BackgroundColor = PrimaryBlue, Padding = 10, BorderWidth = 0, PaddingBottom = 8 });
                doc.Add(ordHdr);

                // Tasks that share sequence, step, process type and resource are treated as
                // batches of one step and merge into a single block; anonymous-type keys compare
                // by value. Tasks with the same sequence but a different resource form separate
                // blocks that carry the same PASO number. OrderBy is stable, so such ties keep
                // their first-appearance order.
                var stepGroups = group
                    .GroupBy(t => new { t.Sequence, t.StepDescription, t.ProcessTypeName, t.ResourceDescription })
                    .OrderBy(g => g.Key.Sequence);
                decimal orderTotalMin = 0;

                foreach (var step in stepGroups)
                {
                    decimal stepTotalMin = 0;
                    // Sums the batch durations: three batches of 120 minutes give 360. This total
                    // can differ from the span between stepStart and stepEnd when batches overlap
                    // or leave gaps.
                    foreach (var t in step) stepTotalMin += t.DurationMinutes;
                    orderTotalMin += stepTotalMin;
                    // The window runs from the earliest batch start to the latest batch end of the
                    // step.
                    var stepStart = step.Min(t => t.StartDate);
                    var stepEnd = step.Max(t => t.EndDate);

                    var wrap = new PdfPTable(1) { WidthPercentage = 100 };

                    var stepCell = new PdfPCell();
                    var stp = new Phrase();
                    stp.Add(new Chunk($"  PASO {step.Key.Sequence}:  ", new Font(_boldFont.BaseFont, 10, Font.BOLD, PrimaryBlue)));
                    stp.Add(new Chunk(step.Key.StepDescription + " (Lote total)", new Font(_boldFont.BaseFont, 10, Font.BOLD, DarkText)));
                    stepCell.AddElement(stp);
                    stepCell.BackgroundColor = new BaseColor(241, 245, 249);
                    stepCell.Padding = 8; stepCell.BorderWidth = 0; stepCell.BorderWidthLeft = 3; stepCell.BorderColorLeft = PrimaryBlue;
                    wrap.AddCell(stepCell);

                    var dc = new PdfPCell() { BackgroundColor = White, Padding = 10, PaddingLeft = 14, BorderWidth = 0, BorderWidthLeft = 3, BorderColorLeft = new BaseColor(203, 213, 225) };

                    var typePara = new Paragraph();
                    typePara.Add(new Chunk($"Tipo: ", _recipeLabelFont));
                    typePara.Add(new Chunk($"{step.Key.ProcessTypeName ?? ""}", _recipeTypeFont));
                    typePara.Add(new Chunk($"      Recurso: ", _recipeLabelFont));
                    typePara.Add(new Chunk($"{step.Key.ResourceDescription ?? ""}", _recipeTypeFont));
                    dc.AddElement(typePara);

                    // 1500 minutes gives 25 hours, which prints as 1 días 1.0 horas. Under 24
                    // hours only hours are printed, so 90 minutes gives 1.5 horas.
                    var durH = stepTotalMin / 60;
                    var dStr = durH >= 24 ? $"{Math.Floor(durH / 24):N0} días {(durH % 24):N1} horas" : $"{durH:N1} horas";

                    // Three columns with three boxes added below fill exactly one row, which
                    // PdfPTable needs in order to render it.
                    var resTable = new PdfPTable(3) { WidthPercentage = 100, SpacingBefore = 8 };

                    AddResultBox(resTable, $"Duración Total", $"{stepTotalMin:N0} min ({dStr})", PrimaryBlue);
                    // Each task is one batch, so the task count of the step group is the number of
                    // batches.
                    AddResultBox(resTable, $"Lotes", $"{step.Count()}", DarkBlue);
                    AddResultBox(resTable, $"Horario", $"{stepStart:dd/MM HH:mm} al {stepEnd:dd/MM HH:mm}", new BaseColor(99, 102, 241));

                    dc.AddElement(resTable);
                    wrap.AddCell(dc);
                    doc.Add(wrap);
                }

                // The footer closes the order's block and uses the top border as a divider from
                // the last step.
                var totTable = new PdfPTable(1) { WidthPercentage = 100 };
                var totCell = new PdfPCell();
                totCell.BackgroundColor = LightBlue;
                totCell.Padding = 10; totCell.BorderWidth = 0; totCell.BorderWidthTop = 2; totCell.BorderColorTop = PrimaryBlue;

                // Applies the same day and hour split as for the steps to the sum of all step
                // totals.
                var totHours = orderTotalMin / 60;
                var totStr = totHours >= 24 ? $"{Math.Floor(totHours / 24):N0} días {(totHours % 24):N1} horas" : $"{totHours:N1} horas";

                var tp = new Paragraph();
                tp.Add(new Chunk($"TOTAL ORDEN {group.Key}:  ", new Font(_boldFont.BaseFont, 11, Font.BOLD, PrimaryBlue)));
                tp.Add(new Chunk($"{orderTotalMin:N0} min = {totStr}", _recipeResultFont));

                // The delivery check is skipped when the order code is missing from orders,
                // leaving just the total.
                if (order != null)
                {
                    // Lateness is judged on the latest task end of this group, compared with the
                    // end of the delivery day.
                    var end = group.Max(t => t.EndDate);
                    // The bound is inclusive: an end exactly at midnight after the delivery day
                    // still counts as on time.
                    bool onT = end <= order.DeliveryDate.Date.AddDays(1);
                    // The days late count from the start of the delivery day and TimeSpan.Days
                    // truncates, so a task ending on the day after delivery reads 1 day.
                    tp.Add(new Chunk(onT ? "   ✓" : "   ✗", new Font(_symbolFont.BaseFont, 10, 0, onT ? SuccessGreen : DangerRed)));
                    tp.Add(new Chunk(onT ? " A TIEMPO" : $" RETRASO ({(end - order.DeliveryDate).Days} días)", new Font(_boldFont.BaseFont, 10, Font.BOLD, onT ? SuccessGreen : DangerRed)));
                }
                totCell.AddElement(tp);
                totTable.AddCell(totCell);
                doc.Add(totTable);
            }
        }

        /// <summary>
        /// Per-task variant of section 4: one block per task in sequence order, showing its
        /// parameters, formula text and safety margin, instead of merging batches into steps. Its
        /// late check reads the order's own Tasks list rather than the grouped tasks.
        /// </summary>
        private void AddRecipeReportBak(iTextSharp.text.Document doc, List<PlanningGanttTask> tasks, List<PlanningOrder> orders)
        {
            AddSectionTitle(doc, "4. Desglose de Cálculo por Orden", "Tipo de proceso, fórmula, duración y horario");
            foreach (var group in tasks.GroupBy(t => t.OrderCode))
            {
                var order = orders.FirstOrDefault(o => o.OrderCode == group.Key);
                var qty = order?.Quantity ?? group.First().OrderQuantity;

                var ordHdr = new PdfPTable(1) { WidthPercentage = 100, SpacingBefore = 12 };
                var titleText = $"ORDEN {group.Key}  ·  {qty:N0} unidades";
                if (order != null) titleText += $"  ·  Entrega: {order.DeliveryDate:dd/MM/yyyy}";
                ordHdr.AddCell(new PdfPCell(new Phrase(titleText, new Font(_boldFont.BaseFont, 12, Font.BOLD, White)))
                { BackgroundColor = PrimaryBlue, Padding = 10, BorderWidth = 0, PaddingBottom = 8 });
                doc.Add(ordHdr);

                // Sorted by Sequence only; tasks of one step with several batches each get their
                // own block.
                var tasksOrdered = group.OrderBy(t => t.Sequence).ToList();
                decimal orderTotalMin = 0;

                foreach (var t in tasksOrdered)
                {
                    orderTotalMin += t.DurationMinutes;
                    var wrap = new PdfPTable(1) { WidthPercentage = 100 };
                    var stepCell = new PdfPCell();

                    var stp = new Phrase();
                    stp.Add(new Chunk($"  PASO {t.Sequence}:  ", new Font(_boldFont.BaseFont, 10, Font.BOLD, PrimaryBlue)));
                    stp.Add(new Chunk(t.StepDescription ?? "", new Font(_boldFont.BaseFont, 10, Font.BOLD, DarkText)));
                    stepCell.AddElement(stp);
                    stepCell.BackgroundColor = new BaseColor(241, 245, 249);
                    stepCell.Padding = 8; stepCell.BorderWidth = 0;
                    stepCell.BorderWidthLeft = 3; stepCell.BorderColorLeft = PrimaryBlue;
                    wrap.AddCell(stepCell);

                    var dc = new PdfPCell();
                    dc.BackgroundColor = White; dc.Padding = 10; dc.PaddingLeft = 14; dc.BorderWidth = 0;
                    dc.BorderWidthLeft = 3; dc.BorderColorLeft = new BaseColor(203, 213, 225);
                    dc.BorderWidthBottom = 1; dc.BorderColorBottom = BorderColor;

                    // ── TIPO DE PROCESO ──
                    var typePara = new Paragraph();
                    typePara.Add(new Chunk($"Tipo: ", _recipeLabelFont));
                    typePara.Add(new Chunk($"{t.ProcessTypeName ?? ""}", _recipeTypeFont));
                    typePara.Add(new Chunk($"     Recurso: ", _recipeLabelFont));
                    // Falls back to WorkCenter when no resource description is set.
                    typePara.Add(new Chunk($"{t.ResourceDescription ?? t.WorkCenter ?? ""}", _recipeTypeFont));
                    typePara.SpacingAfter = 4;
                    dc.AddElement(typePara);

                    // ── PARÁMETROS DEL PASO ──
                    var paramsPara = new Paragraph();
                    paramsPara.Add(new Chunk("Parámetros: ", _recipeLabelFont));
                    // Only positive parameters are listed. When none is positive, the label stands
                    // alone.
                    var paramStr = "";
                    if (t.BaseTimeMin > 0) paramStr += $"Base={t.BaseTimeMin:N0} min  ";
                    if (t.BatchCapacity > 0) paramStr += $"Cap. Lote={t.BatchCapacity} un  ";
                    if (t.TimePerUnitMin > 0) paramStr += $"T/Unidad={t.TimePerUnitMin:N2} min  ";
                    paramsPara.Add(new Chunk($"{paramStr}", _normalFont));
                    paramsPara.SpacingAfter = 6;
                    dc.AddElement(paramsPara);

                    // ── FÓRMULA ──
                    var formPara = new Paragraph();
                    formPara.Add(new Chunk("Cálculo: ", _recipeLabelFont));
                    formPara.Add(new Chunk($"{t.CalculationFormula ?? ""}", _recipeFormulaFont));
                    formPara.SpacingAfter = 4;
                    dc.AddElement(formPara);

                    // ── SAFETY MARGIN ──
                    if (t.SafetyMarginPct > 0)
                    {
                        var smPara = new Paragraph();
                        smPara.Add(new Chunk($"+ Margen seguridad {t.SafetyMarginPct:N0}%: ", _recipeLabelFont));
                        // DurationMinutes is printed as supplied; nothing here recomputes it from
                        // the raw time and the margin.
                        smPara.Add(new Chunk($"{t.RawDurationMinutes:N0} × {(1 + t.SafetyMarginPct / 100):N2} = {t.DurationMinutes:N0} min", _normalFont));
                        smPara.SpacingAfter = 6;
                        dc.AddElement(smPara);
                    }

                    // ── RESULTADO ──
                    var durH = t.DurationHours;
                    var dStr = durH >= 24 ? $"{Math.Floor(durH / 24):N0} días {(durH % 24):N1} horas" : $"{durH:N1} horas";
                    // Same 480-minute block count as the Gantt table, with a minimum of 1.
                    int workDays = Math.Max(1, (int)Math.Ceiling(t.DurationMinutes / 480));

                    var resTable = new PdfPTable(3) { WidthPercentage = 90 };
                    resTable.SetWidths(new float[] { 1, 1, 1 });

                    // Caja Duración Total
                    AddResultBox(resTable, $"Duración Total", $"{t.DurationMinutes:N0} min ({dStr})", PrimaryBlue);
                    AddResultBox(resTable, $"Días Laborales", $"~{workDays} días", DarkBlue);
                    AddResultBox(resTable, $"Horario", $"{t.StartDate:dd/MM HH:mm} → {t.EndDate:dd/MM HH:mm}", new BaseColor(99, 102, 241));

                    dc.AddElement(resTable);
                    wrap.AddCell(dc);
                    doc.Add(wrap);
                }

                // ── TOTAL DE LA ORDEN ──
                var totTable = new PdfPTable(1) { WidthPercentage = 100 };
                var totCell = new PdfPCell();
                totCell.BackgroundColor = LightBlue;
                totCell.Padding = 10; totCell.BorderWidth = 0; totCell.BorderWidthTop = 2; totCell.BorderColorTop = PrimaryBlue;
                var totHours = orderTotalMin / 60;
                var totStr = totHours >= 24 ? $"{Math.Floor(totHours / 24):N0} días {(totHours % 24):N1} horas" : $"{totHours:N1} horas";

                var tp = new Paragraph();
                tp.Add(new Chunk($"TOTAL ORDEN {group.Key}:  ", new Font(_boldFont.BaseFont, 11, Font.BOLD, PrimaryBlue)));
                tp.Add(new Chunk($"{orderTotalMin:N0} min = {totStr}", _recipeResultFont));

                // Needs the order to exist and to carry tasks. On time again means ending by the
                // end of the delivery day, and the mark and the text share one bold chunk.
                if (order?.Tasks?.Count > 0)
                {
                    var end = order.Tasks.Max(t => t.EndDate);
                    bool onT = end <= order.DeliveryDate.Date.AddDays(1);
                    tp.Add(new Chunk(onT ? "   ✓ A TIEMPO" : $"   ✗ RETRASO ({(end - order.DeliveryDate).Days} días)", new Font(_boldFont.BaseFont, 10, Font.BOLD, onT ? SuccessGreen : DangerRed)));
                }
                totCell.AddElement(tp);
                totTable.AddCell(totCell);
                doc.Add(totTable);
            }
        }

        /// <summary>
        /// Adds one colored box to t as a single cell: a nested one-column table with the label
        /// above the value, both on color c. The borderless outer cell with padding 2 leaves a gap
        /// between neighbouring boxes.
        /// </summary>
        private void AddResultBox(PdfPTable t, string label, string val, BaseColor c)
        {
            var inner = new PdfPTable(1);
            var l = new PdfPCell(new Phrase(label, new Font(_tinyFont.BaseFont, 7, 0, White)))
            { BackgroundColor = c, HorizontalAlignment = Element.ALIGN_CENTER, Padding = 3, PaddingBottom = 1, BorderWidth = 0 };
            inner.AddCell(l);
            var v = new PdfPCell(new Phrase(val, new Font(_smallBoldFont.BaseFont, 8, Font.BOLD, White)))
            { BackgroundColor = c, HorizontalAlignment = Element.ALIGN_CENTER, Padding = 3, PaddingTop = 0, BorderWidth = 0 };
            inner.AddCell(v);
            t.AddCell(new PdfPCell(inner) { Padding = 2, BorderWidth = 0 });
        }

        /// <summary>
        /// Writes the title, then the subtitle unless it is null or empty, then a 2-point blue
        /// rule. The rule is a one-cell table with a fixed height, because a table spans the full
        /// width between the margins.
        /// </summary>
        private void AddSectionTitle(iTextSharp.text.Document d, string t, string s)
        {
            d.Add(new Paragraph(t, _sectionFont) { SpacingBefore = 4 });
            if (!string.IsNullOrEmpty(s)) d.Add(new Paragraph(s, _subtitleFont) { SpacingAfter = 10 });
            var ln = new PdfPTable(1) { WidthPercentage = 100, SpacingAfter = 8 };
            ln.AddCell(new PdfPCell() { FixedHeight = 2, BackgroundColor = PrimaryBlue, BorderWidth = 0 });
            d.Add(ln);
        }

        /// <summary>
        /// Header cell: muted bold text on the header shade with a 1.5-point bottom rule and no
        /// other borders.
        /// </summary>
        private void AddH(PdfPTable t, string x)
        {
            t.AddCell(new PdfPCell(new Phrase(x, _headerFont))
            { BackgroundColor = TableHeader, Padding = 6, BorderWidth = 0, BorderWidthBottom = 1.5f, BorderColorBottom = BorderColor });
        }

        /// <summary>
        /// Appends one body cell. Null text prints empty, alignment defaults to left and the text
        /// is vertically centered.
        /// </summary>
        private void AddD(PdfPTable t, string x, Font f, BaseColor b, int a = Element.ALIGN_LEFT)
        {
            t.AddCell(new PdfPCell(new Phrase(x ?? "", f))
            { BackgroundColor = b, Padding = 5, BorderWidth = 0, BorderWidthBottom = 0.5f, BorderColorBottom = BorderColor, HorizontalAlignment = a, VerticalAlignment = Element.ALIGN_MIDDLE });
        }

        /// <summary>
        /// The badge is a nested table colored c inside an outer cell colored b. The pill therefore
        /// sits on the row's stripe color, and the outer cell keeps the row's bottom rule.
        /// </summary>
        private void AddStatusBadge(PdfPTable t, string x, BaseColor c, BaseColor b)
        {
            var inner = new PdfPTable(1);
            var bc = new PdfPCell(new Phrase(x, new Font(_tinyFont.BaseFont ?? _smallFont.BaseFont, 7.5f, Font.BOLD, White)))
            { BackgroundColor = c, Padding = 3, BorderWidth = 0, HorizontalAlignment = Element.ALIGN_CENTER };
            inner.AddCell(bc);
            // The outer cell counts as one column of t, so callers add exactly one badge per row.
            t.AddCell(new PdfPCell(inner) { BackgroundColor = b, Padding = 3, BorderWidth = 0, BorderWidthBottom = 0.5f, BorderColorBottom = BorderColor, VerticalAlignment = Element.ALIGN_MIDDLE });
        }

        /// <summary>
        /// Summary tile: a large value above a small label, both white on color c. Callers add
        /// three tiles to a three-column table, so the row is complete.
        /// </summary>
        private void AddBadgeCell(PdfPTable t, string v, string l, BaseColor c)
        {
            var inner = new PdfPTable(1);
            var vCell = new PdfPCell(new Phrase(v, new Font(_boldFont.BaseFont, 14, Font.BOLD, White)))
            { BackgroundColor = c, HorizontalAlignment = Element.ALIGN_CENTER, Padding = 4, PaddingBottom = 1, BorderWidth = 0 };
            inner.AddCell(vCell);
            var lCell = new PdfPCell(new Phrase(l, new Font(_tinyFont.BaseFont, 7, 0, White)))
            { BackgroundColor = c, HorizontalAlignment = Element.ALIGN_CENTER, Padding = 2, PaddingTop = 0, BorderWidth = 0 };
            inner.AddCell(lCell);
            t.AddCell(new PdfPCell(inner) { Padding = 3, BorderWidth = 0 });
        }

        /// <summary>
        /// The palette is shared by all sections; as static readonly fields, the same BaseColor
        /// instances serve every generator instance.
        /// </summary>
        private static readonly BaseColor PrimaryBlue = new BaseColor(37, 99, 235);
        private static readonly BaseColor DarkBlue = new BaseColor(30, 64, 175);
        private static readonly BaseColor LightBlue = new BaseColor(239, 246, 255);
        private static readonly BaseColor DarkText = new BaseColor(30, 41, 59);
        private static readonly BaseColor MutedText = new BaseColor(100, 116, 139);
        private static readonly BaseColor TableHeader = new BaseColor(248, 250, 252);
        private static readonly BaseColor BorderColor = new BaseColor(226, 232, 240);
        private static readonly BaseColor SuccessGreen = new BaseColor(16, 185, 129);
        private static readonly BaseColor DangerRed = new BaseColor(239, 68, 68);
        private static readonly BaseColor WarningAmber = new BaseColor(245, 158, 11);
        private static readonly BaseColor White = BaseColor.White;
        private static readonly BaseColor StepBg = new BaseColor(248, 250, 252);
        private static readonly BaseColor FormulaBlue = new BaseColor(30, 64, 175);
        /// <summary>
        /// The light Bg shades fill grid cells, and the matching Header colors fill the day headers
        /// and legend marks.
        /// </summary>
        private static readonly BaseColor HolidayBg = new BaseColor(254, 226, 226);
        private static readonly BaseColor HolidayHeader = new BaseColor(239, 68, 68);
        private static readonly BaseColor WeekendBg = new BaseColor(229, 231, 235);
        private static readonly BaseColor WeekendHeader = new BaseColor(156, 163, 175);
        private static readonly BaseColor MaintBg = new BaseColor(254, 243, 199);
        private static readonly BaseColor MaintHeader = new BaseColor(245, 158, 11);
        /// <summary>
        /// Picked by index modulo the array length, so colors repeat once there are more orders
        /// than the seven entries.
        /// </summary>
        private static readonly BaseColor[] GanttColors = new[] {
            new BaseColor(59, 130, 246), new BaseColor(16, 185, 129), new BaseColor(245, 158, 11), new BaseColor(139, 92, 246),
            new BaseColor(236, 72, 153), new BaseColor(6, 182, 212), new BaseColor(249, 115, 22) };
    }
}
