/*
 * Holds a pending order for planning, with its lines, material needs and scheduled tasks, and
 * derives urgency from the delivery date. Only IsSelected raises change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Orden de producción pendiente que se planifica.
    /// </summary>
    public class PlanningOrder : INotifyPropertyChanged
    {
        public string OrderCode { get; set; }
        public string Type { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public string Notes { get; set; }
        public decimal Quantity { get; set; }
        public System.DateTime CreationDate { get; set; }
        public System.DateTime DeliveryDate { get; set; }
        public List<DocumentItems> items { get; set; }
        public List<PlanningMaterialLine> Materials { get; set; }
        public List<PlanningGanttTask> Tasks { get; set; }
        /// <summary>
        /// Counts whole days from today to the delivery date, ignoring the time of day; a past date
        /// gives a negative number.
        /// </summary>
        public int DaysUntilDelivery => (DeliveryDate.Date - DateTime.Today).Days;
        /// <summary>
        /// More than 7 days is "A tiempo", 4 to 7 is "Próxima", 0 to 3 is "Urgente" and below 0 is
        /// "Vencida". For example, delivery in 5 days gives "Próxima".
        /// </summary>
        public string StatusText => DaysUntilDelivery < 0 ? "Vencida" : DaysUntilDelivery <= 3 ? "Urgente" : DaysUntilDelivery <= 7 ? "Próxima" : "A tiempo";

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            // Notifies even when the value is unchanged. The derived properties raise no
            // notifications, so bindings see a new day only when they read them again.
            set { _isSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected))); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
