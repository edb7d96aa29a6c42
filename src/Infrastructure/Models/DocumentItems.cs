/*
 * Holds one document line: the product code, up to ten description texts, cost, price, quantities
 * and item flags. Every property is public and settable, so a line can be filled through the
 * constructor or one property at a time.
 */
namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Línea de un documento.
    /// </summary>
    public class DocumentItems
    {
        /// <summary>
        /// Declaration order matters here: inserting a property before Quantity would make a
        /// different property the fourth generated column.
        /// </summary>
        public string DocumentNumber { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        // Cuarta propiedad: VerifyQuantitiesView edita la cuarta columna generada (Columns[3]).
        public decimal Quantity { get; set; }
        public int Id { get; set; }
        public string Descrip1 { get; set; }
        public string Descrip2 { get; set; }
        public string Descrip3 { get; set; }
        public string Descrip4 { get; set; }
        public string Descrip5 { get; set; }
        public string Descrip6 { get; set; }
        public string Descrip7 { get; set; }
        public string Descrip8 { get; set; }
        public string Descrip9 { get; set; }
        public string Descrip10 { get; set; }
        public decimal Cost { get; set; }
        public decimal Price { get; set; }
        public decimal ClosedQuantity { get; set; }
        public decimal OriginalQuantity { get; set; }
        public bool IsService { get; set; }
        public bool IsTax { get; set; }
        public bool IsVehicle { get; set; }

        /// <summary>
        /// Lets callers set only the properties they need after construction.
        /// </summary>
        public DocumentItems() { }

        /// <summary>
        /// Parameter order differs from property order: id comes right after code and quantity
        /// after price, so positional arguments must follow this signature. ClosedQuantity and
        /// OriginalQuantity are not parameters and stay 0.
        /// </summary>
        public DocumentItems(string documentNumber, string type, string code, int id, string descrip1, string descrip2, string descrip3,
            string descrip4, string descrip5, string descrip6, string descrip7, string descrip8, string descrip9, string descrip10,
            decimal cost, decimal price, decimal quantity, bool isService, bool isTax, bool isVehicle)
        {
            DocumentNumber = documentNumber;
            Type = type;
            Code = code;
            Id = id;
            Descrip1 = descrip1;
            Descrip2 = descrip2;
            Descrip3 = descrip3;
            Descrip4 = descrip4;
            Descrip5 = descrip5;
            Descrip6 = descrip6;
            Descrip7 = descrip7;
            Descrip8 = descrip8;
            Descrip9 = descrip9;
            Descrip10 = descrip10;
            Cost = cost;
            Price = price;
            Quantity = quantity;
            IsService = isService;
            IsTax = isTax;
            IsVehicle = isVehicle;
        }
    }
}
