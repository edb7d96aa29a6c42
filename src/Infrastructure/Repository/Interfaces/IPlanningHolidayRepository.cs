/*
 * Declares holiday storage with a full read, an add, and deletion by int id; the contract has no
 * update.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IPlanningHolidayRepository
    {
        List<PlanningHoliday> GetAll();
        void Add(PlanningHoliday holiday);
        void Delete(int id);
    }
}
