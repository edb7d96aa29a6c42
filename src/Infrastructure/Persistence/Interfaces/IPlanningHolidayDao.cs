using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    /// <summary>
    /// Planning holidays: list, add and delete by id.
    /// </summary>
    public interface IPlanningHolidayDao
    {
        List<PlanningHoliday> GetAll();
        void Add(PlanningHoliday holiday);
        void Delete(int id);
    }
}
