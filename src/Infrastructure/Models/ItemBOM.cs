/*
 * Holds one bill-of-materials line that links a parent item code to a component, with quantity,
 * unit, sequence, scrap and notes.
 */
using System.ComponentModel.DataAnnotations;
using Ralvenor.Helpers;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Línea de lista de materiales (Delta.ProductBillOfMaterials).
    /// </summary>
    public class ItemBOM
    {
        /// <summary>
        /// ItemBOMId is the only property carrying the Key and Identity attributes.
        /// </summary>
        [Key, Identity] public int ItemBOMId { get; set; }
        public string ParentItemCode { get; set; }
        public string ComponentItemCode { get; set; }
        public string ComponentDescription { get; set; }
        public decimal Quantity { get; set; }
        public string Unit { get; set; }
        public int Sequence { get; set; }
        public decimal Scrap { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Nullable, so an unknown state stays distinct from false.
        /// </summary>
        public bool? IsActive { get; set; }
    }
}
