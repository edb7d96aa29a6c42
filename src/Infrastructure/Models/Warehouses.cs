namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Depósito (SADEPO).
    /// </summary>
    public class Warehouses
    {
        /// <summary>
        /// No key attributes. WarehouseDao fills it by aliasing host columns to these names.
        /// </summary>
        public string WarehouseCode { get; set; }
        public string Description { get; set; }
    }
}
