namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Encabezado de una ruta con sus pasos.
    /// </summary>
    public class RouteDetail
    {
    }
}
