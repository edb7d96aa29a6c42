/*
 * Maps a saved production plan header, with its method, date range, totals and settings, and holds
 * its orders and tasks in two lists.
 */
using System.Collections.Generic;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Plan de producción guardado (Delta.ProductionPlan).
    /// </summary>
    public class SavedProductionPlan
    {
        public int PlanId { get; set; }
        public string PlanCode { get; set; }
        public string Method { get; set; }
        public System.DateTime DateFrom { get; set; }
        public System.DateTime DateTo { get; set; }
        public int TotalOrders { get; set; }
        public int TotalTasks { get; set; }
        public decimal TotalMinutes { get; set; }
        public decimal SafetyMarginPct { get; set; }
        public int ShiftCount { get; set; }
        public string PdfFilePath { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime CreatedAt { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Orders and Tasks start as empty lists, so a newly built plan has no null collections
        /// unless a caller assigns null.
        /// </summary>
        public List<SavedPlanOrder> Orders { get; set; } = new List<SavedPlanOrder>();
        public List<SavedPlanTask> Tasks { get; set; } = new List<SavedPlanTask>();
        /// <summary>
        /// Joins the plan code, the creation time as day/month/year with 24-hour hours and minutes,
        /// and the order count; a plan with 12 orders ends in "(12 órdenes)".
        /// </summary>
        public string DisplayText => $"{PlanCode} - {CreatedAt:dd/MM/yyyy HH:mm} ({TotalOrders} órdenes)";
    }
}
