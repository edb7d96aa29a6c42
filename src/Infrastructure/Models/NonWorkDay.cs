namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Día no laborable del calendario de planificación.
    /// </summary>
    public class NonWorkDay
    {
        public System.DateTime Date { get; set; }
        public string Reason { get; set; }
        public NonWorkDayType Type { get; set; }
    }
}
