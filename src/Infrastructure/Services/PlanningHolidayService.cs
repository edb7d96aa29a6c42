/*
 * Lists, adds and deletes planning holidays by forwarding each call unchanged to the injected
 * repository, which is exposed as a public field.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    public class PlanningHolidayService
    {
        public IPlanningHolidayRepository _repo;

        public PlanningHolidayService(IPlanningHolidayRepository repo)
        {
            _repo = repo;
        }

        public List<PlanningHoliday> GetAll() => _repo.GetAll();
        public void Add(PlanningHoliday holiday) => _repo.Add(holiday);
        public void Delete(int id) => _repo.Delete(id);
    }
}
