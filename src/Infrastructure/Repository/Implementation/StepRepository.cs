/*
 * Implements IStep by forwarding each call unchanged to the IStepDao given at construction;
 * updates and deletes report success with the DAO's bool.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class StepRepository : IStep
    {
        private readonly IStepDao _dao;

        public StepRepository(IStepDao dao) { _dao = dao; }
        public List<Step> GetAllSteps() => _dao.GetAllSteps();
        public Step GetStepById(int stepId) => _dao.GetStepById(stepId);
        public int InsertStep(Step step) => _dao.InsertStep(step);
        public bool UpdateStep(Step step) => _dao.UpdateStep(step);
        /// <summary>
        /// DeleteStep here takes the step's string Code, whereas RouteStepRepository.DeleteStep
        /// takes an int.
        /// </summary>
        public bool DeleteStep(string Code) => _dao.DeleteStep(Code);
        public List<Step> SearchSteps(string searchTerm) => _dao.SearchSteps(searchTerm);
    }
}
