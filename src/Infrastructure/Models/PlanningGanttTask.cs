/*
 * Holds one scheduled step of an order with its dates and resource. It also keeps the inputs
 * behind its duration: base time, batch capacity, time per unit, quantity, batches, safety margin
 * and the formula text.
 */
namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Tarea programada de un paso de una orden.
    /// </summary>
    public class PlanningGanttTask
    {
        public string OrderCode { get; set; }
        public string StepDescription { get; set; }
        public string WorkCenter { get; set; }
        public string ResourceCode { get; set; }
        public string ResourceDescription { get; set; }
        public int Sequence { get; set; }
        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }
        public decimal DurationMinutes { get; set; }
        public decimal RawDurationMinutes { get; set; }
        public string ProcessTypeName { get; set; }
        public decimal BaseTimeMin { get; set; }
        public int BatchCapacity { get; set; }
        public decimal TimePerUnitMin { get; set; }
        public decimal OrderQuantity { get; set; }
        public decimal Batches { get; set; }
        public decimal SafetyMarginPct { get; set; }
        public string CalculationFormula { get; set; }
        /// <summary>
        /// Converts minutes to hours with decimal division; for example, 90 minutes gives 1.5. It
        /// reads DurationMinutes, not RawDurationMinutes.
        /// </summary>
        public decimal DurationHours => DurationMinutes / 60;
    }
}
