using System.Collections.Generic;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Ruta con sus pasos activos.
    /// </summary>
    public class RouteDetailResult
    {
        public RouteDetail Route { get; set; }
        public List<RouteStepDetail> Steps { get; set; }
    }
}
