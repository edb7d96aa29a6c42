/*
 * Maps a row of the Sellers table; SellerCode is the key, required and at most 50 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Vendedor (tabla Sellers).
    /// </summary>
    [Table("Sellers")]
    public class Seller
    {
        [Key, Required, MaxLength(50)] public string SellerCode { get; set; }
        public string Name { get; set; }
    }
}
