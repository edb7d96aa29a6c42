/*
 * Declares step storage where a single lookup takes an int step id but deletion takes a string
 * code, so callers need both identifiers.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface IStepDao
    {
        List<Step> GetAllSteps();
        Step GetStepById(int stepId);

        int InsertStep(Step step);

        bool UpdateStep(Step step);

        bool DeleteStep(string Code);
        List<Step> SearchSteps(string searchTerm);
    }
}
