/*
 * Holds one stock line of the Inventory table: the quantity and reserved quantity of an item in
 * one warehouse, with the warehouse name carried alongside its code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Existencia de un producto en un depósito (Inventory / SAEXIS).
    /// </summary>
    [Table("Inventory")]
    public class QuantitiesItems
    {
        /// <summary>
        /// Both ItemCode and WarehouseCode are marked as keys, so a row is identified by the pair
        /// and not by either code alone.
        /// </summary>
        [Key, Required, MaxLength(50)] public string ItemCode { get; set; }
        [Key, Required, MaxLength(50)] public string WarehouseCode { get; set; }
        public string WarehouseName { get; set; }
        public decimal Quantity { get; set; }
        public decimal ReservedQuantity { get; set; }
    }
}
