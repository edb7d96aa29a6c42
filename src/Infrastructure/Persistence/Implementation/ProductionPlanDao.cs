/*
 * Saves and reads production plans across three tables: a plan header in Delta.ProductionPlan, its
 * orders in Delta.ProductionPlanOrder and its scheduled tasks in Delta.ProductionPlanTask. Order
 * and task rows refer to their plan only through the PlanId the caller sets on them, so the id
 * returned by InsertPlan has to be known before InsertOrder and InsertTask run. Each call runs as
 * its own command. GetPlanById reassembles the three parts, while GetAllPlans lists active headers
 * only. Removal is a soft delete through the IsActive flag, and GenerateNextPlanCode numbers plans
 * per day.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class ProductionPlanDao
    {
        private readonly string _connStr;
        private readonly DatabaseOperations _db = new DatabaseOperations();

        public ProductionPlanDao(string connStr)
        {
            _connStr = connStr;
        }

        #region INSERT

        /// <summary>
        /// Inserta el plan y retorna el PlanId generado
        /// </summary>
        public int InsertPlan(SavedProductionPlan plan)
        {
            // The INSERT and SELECT SCOPE_IDENTITY() run as one batch in the same scope, so the id
            // read back is the identity generated by this insert and not one produced elsewhere.
            var result = _db.ExecuteObject<object>(_connStr,
                @"INSERT INTO Delta.ProductionPlan 
                    (PlanCode, Method, DateFrom, DateTo, TotalOrders, TotalTasks, TotalMinutes,
                     SafetyMarginPct, ShiftCount, PdfFilePath, CreatedBy, Notes)
                  VALUES 
                    (@PlanCode, @Method, @DateFrom, @DateTo, @TotalOrders, @TotalTasks, @TotalMinutes,
                     @SafetyMarginPct, @ShiftCount, @PdfFilePath, @CreatedBy, @Notes);
                  SELECT SCOPE_IDENTITY() AS Id;",
                new
                {
                    plan.PlanCode,
                    plan.Method,
                    plan.DateFrom,
                    plan.DateTo,
                    plan.TotalOrders,
                    plan.TotalTasks,
                    plan.TotalMinutes,
                    plan.SafetyMarginPct,
                    plan.ShiftCount,
                    plan.PdfFilePath,
                    plan.CreatedBy,
                    plan.Notes
                });

            // SCOPE_IDENTITY yields a numeric value rather than an int, so it is converted here.
            return Convert.ToInt32(result.Id);
        }

        /// <summary>
        /// Inserta una orden del plan
        /// </summary>
        public void InsertOrder(SavedPlanOrder order)
        {
            // Writes one order row exactly as given; GetPlanById finds it later only if PlanId
            // holds the id that InsertPlan returned.
            _db.ExecuteNonQuery(_connStr,
                @"INSERT INTO Delta.ProductionPlanOrder 
                    (PlanId, OrderCode, Quantity, DeliveryDate, CustomerCode, CustomerName,
                     PlanStartDate, PlanEndDate, IsOnTime)
                  VALUES 
                    (@PlanId, @OrderCode, @Quantity, @DeliveryDate, @CustomerCode, @CustomerName,
                     @PlanStartDate, @PlanEndDate, @IsOnTime)",
                new
                {
                    order.PlanId,
                    order.OrderCode,
                    order.Quantity,
                    order.DeliveryDate,
                    order.CustomerCode,
                    order.CustomerName,
                    order.PlanStartDate,
                    order.PlanEndDate,
                    order.IsOnTime
                });
        }

        /// <summary>
        /// Inserta una tarea del plan
        /// </summary>
        public void InsertTask(SavedPlanTask task)
        {
            // Stores DurationMinutes and RawDurationMinutes together with their inputs (base time,
            // batch capacity, time per unit, order quantity, batches, safety margin) and the
            // CalculationFormula text, so a saved task keeps the figures its duration came from.
            _db.ExecuteNonQuery(_connStr,
                @"INSERT INTO Delta.ProductionPlanTask 
                    (PlanId, OrderCode, StepDescription, WorkCenter, ResourceCode, ResourceDescription,
                     Sequence, StartDate, EndDate, DurationMinutes, RawDurationMinutes,
                     ProcessTypeName, BaseTimeMin, BatchCapacity, TimePerUnitMin,
                     OrderQuantity, Batches, SafetyMarginPct, CalculationFormula)
                  VALUES 
                    (@PlanId, @OrderCode, @StepDescription, @WorkCenter, @ResourceCode, @ResourceDescription,
                     @Sequence, @StartDate, @EndDate, @DurationMinutes, @RawDurationMinutes,
                     @ProcessTypeName, @BaseTimeMin, @BatchCapacity, @TimePerUnitMin,
                     @OrderQuantity, @Batches, @SafetyMarginPct, @CalculationFormula)",
                new
                {
                    task.PlanId,
                    task.OrderCode,
                    task.StepDescription,
                    task.WorkCenter,
                    task.ResourceCode,
                    task.ResourceDescription,
                    task.Sequence,
                    task.StartDate,
                    task.EndDate,
                    task.DurationMinutes,
                    task.RawDurationMinutes,
                    task.ProcessTypeName,
                    task.BaseTimeMin,
                    task.BatchCapacity,
                    task.TimePerUnitMin,
                    task.OrderQuantity,
                    task.Batches,
                    task.SafetyMarginPct,
                    task.CalculationFormula
                });
        }

        #endregion

        #region QUERIES

        /// <summary>
        /// Obtiene todos los planes con resumen
        /// </summary>
        public List<SavedProductionPlan> GetAllPlans()
        {
            // Only active plans are listed, newest CreatedAt first, and Orders and Tasks are not
            // loaded. A null result from the helper becomes an empty list, so callers can iterate
            // without a null check.
            return _db.ExecuteList<SavedProductionPlan>(_connStr,
                @"SELECT PlanId, PlanCode, Method, DateFrom, DateTo, TotalOrders, TotalTasks,
                         TotalMinutes, SafetyMarginPct, ShiftCount, PdfFilePath, CreatedBy, CreatedAt, Notes, IsActive
                  FROM Delta.ProductionPlan WHERE IsActive = 1 
                  ORDER BY CreatedAt DESC",
                new { })
                ?? new List<SavedProductionPlan>();
        }

        /// <summary>
        /// Obtiene un plan completo con sus órdenes y tareas
        /// </summary>
        public SavedProductionPlan GetPlanById(int planId)
        {
            // No IsActive filter is applied here, so a deactivated plan still loads by its id.
            var plan = _db.ExecuteObject<SavedProductionPlan>(_connStr,
                @"SELECT PlanId, PlanCode, Method, DateFrom, DateTo, TotalOrders, TotalTasks,
                         TotalMinutes, SafetyMarginPct, ShiftCount, PdfFilePath, CreatedBy, CreatedAt, Notes, IsActive
                  FROM Delta.ProductionPlan WHERE PlanId = @planId",
                new { planId });

            // An unknown id returns null and skips the order and task queries (no row gives a new,
            // empty plan).
            if (plan == null || plan.PlanId == 0) return null;

            // Órdenes
            plan.Orders = _db.ExecuteList<SavedPlanOrder>(_connStr,
                @"SELECT PlanOrderId, PlanId, OrderCode, Quantity, DeliveryDate, CustomerCode, CustomerName,
                         PlanStartDate, PlanEndDate, IsOnTime
                  FROM Delta.ProductionPlanOrder WHERE PlanId = @planId ORDER BY OrderCode",
                new { planId })
                ?? new List<SavedPlanOrder>();

            // Tareas
            plan.Tasks = _db.ExecuteList<SavedPlanTask>(_connStr,
                @"SELECT PlanTaskId, PlanId, OrderCode, StepDescription, WorkCenter, ResourceCode, ResourceDescription,
                         Sequence, StartDate, EndDate, DurationMinutes, RawDurationMinutes,
                         ProcessTypeName, BaseTimeMin, BatchCapacity, TimePerUnitMin,
                         OrderQuantity, Batches, SafetyMarginPct, CalculationFormula
                  FROM Delta.ProductionPlanTask WHERE PlanId = @planId 
                  ORDER BY StartDate, OrderCode, Sequence",
                new { planId })
                ?? new List<SavedPlanTask>();

            // The returned plan has Orders sorted by OrderCode and Tasks sorted by StartDate, then
            // OrderCode, then Sequence, and neither list is null.
            return plan;
        }

        /// <summary>
        /// Genera el próximo PlanCode disponible para hoy: PLAN-YYYYMMDD-NNN
        /// </summary>
        public string GenerateNextPlanCode()
        {
            // Numbering is per day: the prefix holds today's date as yyyyMMdd, so the first plan
            // of each day gets suffix 001.
            string prefix = $"PLAN-{DateTime.Today:yyyyMMdd}-";
            // Takes the highest code for today in string order. The query ignores IsActive, so
            // codes of deactivated plans still count and are not handed out again.
            var lastCode = _db.ExecuteScalar<string>(_connStr,
                @"SELECT TOP 1 PlanCode FROM Delta.ProductionPlan 
          WHERE PlanCode LIKE @prefix + '%' ORDER BY PlanCode DESC",
                new { prefix });

            if (!string.IsNullOrEmpty(lastCode))
            {
                // A code no longer than the prefix counts as number 0. Example: a last code ending
                // in -007 gives numPart "007", which parses as 7, so the result ends in -008
                // because D3 pads to three digits.
                string numPart = lastCode.Length > prefix.Length
                    ? lastCode.Substring(prefix.Length)
                    : "0";
                if (int.TryParse(numPart, out int lastNum))
                    return $"{prefix}{(lastNum + 1):D3}";
            }
            // Reached when today has no code yet, or when the last code's suffix failed to parse.
            return $"{prefix}001";
        }

        /// <summary>
        /// Elimina (desactiva) un plan
        /// </summary>
        public void DeactivatePlan(int planId)
        {
            // Soft delete: the plan and its order and task rows stay in place, and an unknown id
            // changes nothing. GetAllPlans stops listing the plan, while GetPlanById still returns
            // it.
            _db.ExecuteNonQuery(_connStr,
                "UPDATE Delta.ProductionPlan SET IsActive = 0 WHERE PlanId = @planId",
                new { planId });
        }

        #endregion
    }
}
