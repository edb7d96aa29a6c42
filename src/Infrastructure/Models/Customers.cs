/*
 * Maps a customer row to the Customers table through data annotation attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Cliente: se escribe en Customers y se lee de SACLIE.
    /// </summary>
    [Table("Customers")]
    public class Customers
    {
        /// <summary>
        /// CustomerCode is the only annotated property: it is the key, it is required and it holds
        /// at most 50 characters. Every other column carries no attributes.
        /// </summary>
        [Key, Required, MaxLength(50)] public string CustomerCode { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string Municipality { get; set; }
        public string Urbanization { get; set; }
        public string Street { get; set; }
        public string House { get; set; }
    }
}
