/*
 * Compares the quantity of one material that an order needs with the quantity available.
 */
namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Material que necesita una orden frente a su existencia.
    /// </summary>
    public class PlanningMaterialLine
    {
        public string OrderCode { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialDescription { get; set; }
        public string UnitOfMeasure { get; set; }
        public decimal QuantityNeeded { get; set; }
        public decimal QuantityAvailable { get; set; }
        /// <summary>
        /// Negative when stock exceeds need: needed 10 and available 12 give -2 while HasShortage
        /// is false. Equal amounts give 0 and false.
        /// </summary>
        public decimal Shortage => QuantityNeeded - QuantityAvailable;
        public bool HasShortage => QuantityAvailable < QuantityNeeded;
    }
}
