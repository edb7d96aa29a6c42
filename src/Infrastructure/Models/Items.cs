/*
 * Maps a product row to the Items table, with three price levels and tax and service flags.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Producto: se lee de SAPROD y se crea en Items.
    /// </summary>
    [Table("Items")]
    public class Items
    {
        /// <summary>
        /// Code is the only annotated property: it is the key, it is required and it holds at most
        /// 50 characters. The other properties carry no attributes.
        /// </summary>
        [Key, Required, MaxLength(50)] public string Code { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string Description3 { get; set; }
        public string Refere { get; set; }
        public string Tipo { get; set; }
        public decimal Cost { get; set; }
        public decimal Price1 { get; set; }
        public decimal Price2 { get; set; }
        public decimal Price3 { get; set; }
        public bool IsTax { get; set; }
        public bool IsService { get; set; }
    }
}
