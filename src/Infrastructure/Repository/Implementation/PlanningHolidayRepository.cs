/*
 * Implements IPlanningHolidayRepository by forwarding list, add and delete-by-id calls unchanged
 * to the IPlanningHolidayDao given at construction, adding no checks of its own.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class PlanningHolidayRepository : IPlanningHolidayRepository
    {
        private readonly IPlanningHolidayDao _dao;

        public PlanningHolidayRepository(IPlanningHolidayDao dao) { _dao = dao; }
        public List<PlanningHoliday> GetAll() => _dao.GetAll();
        public void Add(PlanningHoliday holiday) => _dao.Add(holiday);
        public void Delete(int id) => _dao.Delete(id);
    }
}
