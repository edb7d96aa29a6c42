using System;
using System.Collections.Generic;
using System.Linq;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Guarda los planes generados (plan, órdenes y tareas), los lista y los vuelve a convertir
    /// para reimprimir su PDF.
    /// </summary>
    public class ProductionPlanService
    {
        private readonly ProductionPlanDao _dao;

        public ProductionPlanService(string connStr)
        {
            _dao = new ProductionPlanDao(connStr);
        }

        public List<SavedProductionPlan> GetAllPlans() => _dao.GetAllPlans();

        public SavedProductionPlan GetPlan(int planId) => _dao.GetPlanById(planId);

        public int SavePlan(List<PlanningOrder> orders, List<PlanningGanttTask> tasks, DateTime dateFrom, DateTime dateTo,
            string method, string pdfPath, decimal safetyMarginPct, int shiftCount)
        {
            int planId = _dao.InsertPlan(new SavedProductionPlan
            {
                PlanCode = _dao.GenerateNextPlanCode(),
                Method = method,
                DateFrom = dateFrom,
                DateTo = dateTo,
                TotalOrders = orders.Count,
                TotalTasks = tasks.Count,
                TotalMinutes = tasks.Sum(t => t.DurationMinutes),
                SafetyMarginPct = safetyMarginPct,
                ShiftCount = shiftCount,
                PdfFilePath = pdfPath,
                CreatedBy = Environment.UserName
            });

            foreach (var o in orders)
            {
                // Una orden sin tareas (sin ruta) queda con su fecha de entrega como inicio y fin.
                var own = tasks.Where(t => t.OrderCode == o.OrderCode).ToList();
                var saved = CopyAs<SavedPlanOrder>(o);
                saved.PlanId = planId;
                saved.PlanStartDate = own.Count > 0 ? own.Min(t => t.StartDate) : o.DeliveryDate;
                saved.PlanEndDate = own.Count > 0 ? own.Max(t => t.EndDate) : o.DeliveryDate;
                // A tiempo con la misma regla del PDF: la última tarea termina a más tardar al final
                // del día de entrega.
                saved.IsOnTime = saved.PlanEndDate <= o.DeliveryDate.Date.AddDays(1);
                _dao.InsertOrder(saved);
            }

            foreach (var t in tasks)
            {
                var saved = CopyAs<SavedPlanTask>(t);
                saved.PlanId = planId;
                _dao.InsertTask(saved);
            }
            return planId;
        }

        /// <summary>
        /// Rehace las listas de órdenes y tareas que recibe PlanningPdfGenerator a partir de un
        /// plan guardado; las órdenes no traen ítems ni materiales.
        /// </summary>
        public (List<PlanningOrder> Orders, List<PlanningGanttTask> Tasks) ConvertForReprint(SavedProductionPlan saved)
        {
            var tasks = saved.Tasks.Select(CopyAs<PlanningGanttTask>).ToList();
            var orders = saved.Orders.Select(so =>
            {
                var o = CopyAs<PlanningOrder>(so);
                o.items = new List<DocumentItems>();
                o.Tasks = tasks.Where(t => t.OrderCode == o.OrderCode).ToList();
                return o;
            }).ToList();
            return (orders, tasks);
        }

        /// <summary>
        /// Copia las propiedades del mismo nombre y tipo de un objeto a uno nuevo de tipo T.
        /// </summary>
        private static T CopyAs<T>(object source) where T : new()
        {
            var target = new T();
            foreach (var p in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                var sp = source.GetType().GetProperty(p.Name);
                if (sp != null && sp.PropertyType == p.PropertyType) p.SetValue(target, sp.GetValue(source));
            }
            return target;
        }
    }
}
