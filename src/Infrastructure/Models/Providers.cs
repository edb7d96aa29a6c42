/*
 * Maps a row of the Providers table; ProviderCode is the key, required and at most 50 characters,
 * while the other four strings carry no constraints.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Proveedor (tabla Providers).
    /// </summary>
    [Table("Providers")]
    public class Providers
    {
        [Key, Required, MaxLength(50)] public string ProviderCode { get; set; }
        public string Rif { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
    }
}
