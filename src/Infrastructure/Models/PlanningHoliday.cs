/*
 * Holds one holiday date with its description.
 */
namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Feriado (Delta.PlanningHoliday).
    /// </summary>
    public class PlanningHoliday
    {
        public int Id { get; set; }
        public System.DateTime HolidayDate { get; set; }
        /// <summary>
        /// Stored text, not computed from HolidayDate.
        /// </summary>
        public string DayOfWeek { get; set; }
        public string Description { get; set; }
    }
}
