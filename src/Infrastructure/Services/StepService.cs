/*
 * Manages steps through the injected IStep repository: listing, lookup by id, search, insert,
 * update, and delete by code. Insert and update both set the step's CreatedAt to the current local
 * time before handing it to the repository. Any value the caller put there is replaced.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    public class StepService
    {
        private IStep _repo;

        public StepService(IStep repo)
        {
            _repo = repo;
        }

        public List<Step> GetAllSteps()
        {
            return _repo.GetAllSteps();
        }

        public Step GetStepById(int stepId)
        {
            return _repo.GetStepById(stepId);
        }

        public int InsertStep(Step step)
        {
            // This mutates the caller's Step object, so the caller sees the new timestamp after
            // the call.
            step.CreatedAt = DateTime.Now;
            return _repo.InsertStep(step);
        }

        public List<Step> SearchSteps(string searchTerm)
        {
            return _repo.SearchSteps(searchTerm);
        }

        public bool UpdateStep(Step step)
        {
            step.CreatedAt = DateTime.Now;
            return _repo.UpdateStep(step);
        }

        /// <summary>
        /// Deletion is keyed by the step code string, while lookup uses the int id.
        /// </summary>
        public bool DeleteStep(string Code)
        {
            return _repo.DeleteStep(Code);
        }
    }
}
