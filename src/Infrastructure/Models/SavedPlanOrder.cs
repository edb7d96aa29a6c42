/*
 * Maps one order stored under a saved production plan, linked by PlanId, with its quantity,
 * customer, delivery date and planned start and end.
 */
namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Orden de un plan guardado (Delta.ProductionPlanOrder).
    /// </summary>
    public class SavedPlanOrder
    {
        public int PlanId { get; set; }
        public string OrderCode { get; set; }
        public decimal Quantity { get; set; }
        public System.DateTime DeliveryDate { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public System.DateTime PlanStartDate { get; set; }
        public System.DateTime PlanEndDate { get; set; }
        /// <summary>
        /// IsOnTime is stored as given; nothing in this class compares PlanEndDate with
        /// DeliveryDate.
        /// </summary>
        public bool IsOnTime { get; set; }
    }
}
