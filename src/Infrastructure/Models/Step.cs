/*
 * Maps a process step with its timing, unit, work center, operator count and status, and offers an
 * empty constructor plus one that fills every field except Id and CreatedAt.
 */
using System.ComponentModel.DataAnnotations;
using Ralvenor.Helpers;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Paso de proceso (Delta.Steps).
    /// </summary>
    public class Step
    {
        [Key, Identity] public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string ShortName { get; set; }
        /// <summary>
        /// ProcessType is an int here, while RouteStep.ProcessType is a string.
        /// </summary>
        public int ProcessType { get; set; }
        public decimal BaseTime { get; set; }
        public int BatchCapacity { get; set; }
        public decimal TimePerUnit { get; set; }
        public string UnitOfMeasure { get; set; }
        public string WorkCenter { get; set; }
        public int RequiredOperators { get; set; }
        public bool IsActive { get; set; }
        public string Notes { get; set; }
        public System.DateTime CreatedAt { get; set; }

        /// <summary>
        /// Leaves every property at its default so the object can be filled one property at a time.
        /// </summary>
        public Step() { }

        /// <summary>
        /// Copies the twelve arguments into their properties in order; Id stays 0 and CreatedAt
        /// stays DateTime.MinValue, so anything that needs them must set them afterwards.
        /// </summary>
        public Step(string code, string description, string shortName, int processType, decimal baseTime, int batchCapacity,
            decimal timePerUnit, string unitOfMeasure, string workCenter, int requiredOperators, bool isActive, string notes)
        {
            Code = code;
            Description = description;
            ShortName = shortName;
            ProcessType = processType;
            BaseTime = baseTime;
            BatchCapacity = batchCapacity;
            TimePerUnit = timePerUnit;
            UnitOfMeasure = unitOfMeasure;
            WorkCenter = workCenter;
            RequiredOperators = requiredOperators;
            IsActive = isActive;
            Notes = notes;
        }
    }
}
