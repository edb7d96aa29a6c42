/*
 * Maps a production route header with its item, totals and audit fields; unlike the other models
 * it sits in Ralvenor.Models, which RouteRepo imports to use it.
 */
using System.ComponentModel.DataAnnotations;
using Ralvenor.Helpers;

namespace Ralvenor.Models
{
    /// <summary>
    /// Ruta de producción (Delta.Routes).
    /// </summary>
    public class Route
    {
        [Key, Identity] public int RouteId { get; set; }
        public string RouteCode { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// IsActive is nullable here, so a route can be active, inactive or unset, unlike
        /// RouteStep.IsActive, which is a plain bool.
        /// </summary>
        public bool? IsActive { get; set; }
        public int TotalSteps { get; set; }
        public decimal TotalTimeMinutes { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public string Notes { get; set; }
    }
}
