/*
 * Grid row for a document line in which only Quantity and Price raise change notifications. Each
 * of those changes also announces Total, so a bound line total refreshes whenever either input
 * changes. The other properties are plain and do not notify.
 */
using System.ComponentModel;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Línea editable de la grilla de un documento.
    /// </summary>
    public class DtoDocItems : INotifyPropertyChanged
    {
        public string Code { get; set; }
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
        public decimal ClosedQuantity { get; set; }
        public decimal OriginalQuantity { get; set; }
        public decimal Exists { get; set; }
        public bool IsService { get; set; }
        public bool IsTax { get; set; }
        public bool IsVehicle { get; set; }
        private decimal _quantity;
        private decimal _price;

        public decimal Quantity { get => _quantity; set { _quantity = value; OnPropertyChanged(nameof(Quantity)); } }
        public decimal Price { get => _price; set { _price = value; OnPropertyChanged(nameof(Price)); } }
        /// <summary>
        /// Computed on each read; for example, Price 2.50 and Quantity 4 give 10.00. It has no
        /// field, so only the extra notification makes bindings read it again.
        /// </summary>
        public decimal Total => Price * Quantity;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // Both events fire on every set, even when the value is unchanged.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Total)));
        }
    }
}
