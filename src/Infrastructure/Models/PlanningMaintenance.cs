namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Período de mantenimiento de un recurso (Delta.PlanningMaintenance).
    /// </summary>
    public class PlanningMaintenance
    {
        public int Id { get; set; }
        public string ResourceName { get; set; }
        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }
        public string Description { get; set; }
    }
}
