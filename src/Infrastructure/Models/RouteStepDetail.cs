namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Paso de una ruta leído junto al paso del catálogo.
    /// </summary>
    public class RouteStepDetail
    {
    }
}
