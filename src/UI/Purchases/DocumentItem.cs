/*
 * Wraps a Document with a status string that tells bound views when it changes, so a list can show
 * each document's state next to its data.
 */
using System.ComponentModel;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.UI.Purchases
{
    public class DocumentItem : INotifyPropertyChanged
    {
        public Document Info { get; set; }
        private string _status = "Pendiente";
        public string Status
        {
            get => _status;
            set
            {
                // Assigning the current value again raises no event; only a real change notifies
                // bindings.
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
