/*
 * Matches IStepDao: a step is read by int id but deleted by string code, and update and delete
 * report a bool.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IStep
    {
        List<Step> GetAllSteps();
        Step GetStepById(int stepId);

        int InsertStep(Step step);

        bool UpdateStep(Step step);

        bool DeleteStep(string Code);
        List<Step> SearchSteps(string searchTerm);
    }
}
