namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Ruta asignada a un producto (Delta.ProductRouteMapping).
    /// </summary>
    public class ItemRoute
    {
        public int ItemRouteId { get; set; }
        public int RouteId { get; set; }
        public bool IsDefault { get; set; }
        public string RouteCode { get; set; }
        public string RouteDescription { get; set; }
    }
}
