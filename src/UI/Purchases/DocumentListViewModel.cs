/*
 * Holds the state behind a list of purchase documents: the item collection, a date range and a
 * status string. Each property raises PropertyChanged when set, so a bound view refreshes. The
 * constructor seeds a one-month window ending today. The Status here is separate from the Status
 * of each DocumentItem.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace Ralvenor.UI.Purchases
{
    public class DocumentListViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<DocumentItem> _documents;
        private DateTime? _fromDate;
        private DateTime? _toDate;

        public ObservableCollection<DocumentItem> Documents
        {
            get => _documents;
            // Replacing the whole collection raises Documents; items added or removed in place are
            // reported by the ObservableCollection itself.
            set
            {
                _documents = value;
                OnPropertyChanged(nameof(Documents));
            }
        }

        public DateTime? FromDate
        {
            get => _fromDate;
            // Unlike Status, the date setters notify on every assignment, even when the value is
            // unchanged.
            set
            {
                _fromDate = value;
                OnPropertyChanged(nameof(FromDate));
            }
        }

        public DateTime? ToDate
        {
            get => _toDate;
            set
            {
                _toDate = value;
                OnPropertyChanged(nameof(ToDate));
            }
        }

        private string _status = "Pendiente";
        public string Status
        {
            get => _status;
            set
            {
                // Same guard as DocumentItem.Status: setting the current value again raises
                // nothing.
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        private void ProcesarCambioDeEstado(string nuevoEstado)
        {
            switch (nuevoEstado)
            {
                case "Pendiente":
                    break;
                case "Cancelado":
                    break;
                case "Cerrado":
                    break;
            }
        }

        public DocumentListViewModel()
        {
            // These go through the property setters, but no handler can be subscribed yet during
            // construction, so they only seed the values.
            Documents = new ObservableCollection<DocumentItem>();
            // AddMonths keeps the day of the month where it can and clamps otherwise; run on the
            // 31st, it lands on the last day of a shorter previous month.
            FromDate = DateTime.Today.AddMonths(-1);
            // DateTime.Today has no time part; OrdersListView widens it to 23:59:59, so the
            // range takes in the whole of today.
            ToDate = DateTime.Today;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
