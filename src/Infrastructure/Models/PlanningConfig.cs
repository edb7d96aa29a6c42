namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Parámetro de planificación (Delta.PlanningConfig).
    /// </summary>
    public class PlanningConfig
    {
        public string ConfigKey { get; set; }
        public string ConfigValue { get; set; }
    }
}
