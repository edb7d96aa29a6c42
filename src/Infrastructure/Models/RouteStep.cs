/*
 * Maps one step within a route, tied to it by RouteId and placed by Sequence, together with its
 * timing figures, work center, resource, and the code and short name of the step it refers to.
 */
using System.ComponentModel.DataAnnotations;
using Ralvenor.Helpers;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Paso dentro de una ruta (Delta.RouteSteps).
    /// </summary>
    public class RouteStep
    {
        [Key, Identity] public int RouteStepId { get; set; }
        public int RouteId { get; set; }
        public int StepId { get; set; }
        public int Sequence { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// ProcessType is a string here, while Step.ProcessType is an int.
        /// </summary>
        public string ProcessType { get; set; }
        public decimal BaseTime { get; set; }
        public int BatchCapacity { get; set; }
        public decimal TimePerUnit { get; set; }
        public string WorkCenter { get; set; }
        public string Resource { get; set; }
        public bool IsActive { get; set; }
        public string StepCode { get; set; }
        public string StepShortName { get; set; }
    }
}
