using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralvenor.Infrastructure.Interfaces;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;
using Ralvenor.Helpers;

namespace Ralvenor.UI.Master
{
    /// <summary>
    /// Interaction logic for InvoiceSearchWindow.xaml
    /// </summary>
    public partial class InvoiceSearchWindow : Window, ISearchWindow
    {
        /// <summary>
        /// Holds the last document shown in the detail area. It changes only when a lookup returns
        /// a document with a number.
        /// </summary>
        private Document _Document;
        public ObservableCollection<Document> DocumentList { get; set; }
        public ObservableCollection<DtoDocItems> ItemsList { get; set; }

        public string SelectedCode { get; set; }
        public string SelectedDescription { get; set; }

        private DocumentDao DocDao;
        private DocumentRepository DocRepo;
        private DocumentService DocService;
        Helpers.DataBaseConnection dbcnn;
        Helpers.DatabaseOperations dbop;
        string connStr;
        private object _callback;

        /// <summary>
        /// An empty mode means the general search by issue date.
        /// </summary>
        public InvoiceSearchWindow(object callback) : this(callback, "") { }

        private string _searchMode = "";

        public InvoiceSearchWindow(object callback, string mode)
        {
            InitializeComponent();
            dbcnn = new Helpers.DataBaseConnection();
            dbop = new Helpers.DatabaseOperations();
            connStr = dbcnn.GetSQLConnectionString();
            DocDao = new DocumentDao(connStr);
            DocRepo = new DocumentRepository(DocDao);
            DocService = new DocumentService(DocRepo);
            _callback = callback;
            // A null mode is normalised to "" so the "CIE" comparisons never see null.
            _searchMode = mode ?? "";

            DocumentList = new ObservableCollection<Document>();
            ItemsList = new ObservableCollection<DtoDocItems>();
            // The collections are created before DataContext is set, so the XAML bindings to
            // DocumentList and ItemsList get live instances from the start.
            this.DataContext = this;

            // Rango por defecto según la pantalla: CIE por fechas de SALIDA de bodega (hasta 3 meses),
            // el resto por fecha de EMISIÓN como siempre.
            if (_searchMode == "CIE")
            {
                Title = "Búsqueda de Órdenes Pendientes de Cierre";
                // CIE opens with the last 90 days; every other mode opens with the last 7.
                DpFrom.SelectedDate = DateTime.Now.AddDays(-90);
            }
            else
            {
                DpFrom.SelectedDate = DateTime.Now.AddDays(-7);
            }
            DpTo.SelectedDate = DateTime.Now;

            // Runs after both dates are set, because LoadDocuments returns without loading when
            // either date is missing.
            LoadDocuments("");
            DgDocuments.Focus();
        }

        private void DgDocuments_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                e.Handled = true;
                Document selectedDoc = DgDocuments.SelectedItem as Document;
                if (selectedDoc != null)
                {
                    DgDocuments.SelectedItem = true;
                    Document document = DgDocuments.SelectedItem as Document;
                    if (document != null)
                    {
                        ProcessDocumentSelection(document);
                    }
                }
            }
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DgDocuments.SelectedItem == null)
                return;
            Document d = DgDocuments.SelectedItem as Document;

            if (d != null)
            {
                string num = d.DocumentNumber;
                string code = d.Type;

                // Modo CIE: solo se listan documentos con ítems pendientes. Si el documento
                // de la lista no trae ítems, se recarga con las órdenes pendientes del rango.
                Document doc;
                if (_searchMode == "CIE")
                {
                    doc = d;
                    // In CIE a list entry may come without items. It is then reloaded from the
                    // pending orders and matched on exact number. If the dates are cleared, the
                    // fallback range matches the constructor's 90 days. FirstOrDefault can return
                    // null, which leaves the detail area unchanged.
                    if (doc.items == null || doc.items.Count == 0)
                    {
                        DateTime pendFrom = DpFrom.SelectedDate ?? DateTime.Now.AddDays(-90);
                        DateTime pendTo = DpTo.SelectedDate ?? DateTime.Now;
                        doc = DocService.FindPendingOrders(num, pendFrom, pendTo)
                                        .FirstOrDefault(x => x.DocumentNumber == num);
                    }
                }
                else
                {
                    doc = DocService.GetDocumentById(num, code);
                }

                // When the lookup finds nothing, the previously shown number, client, date and
                // items stay on screen.
                if (doc != null && doc.DocumentNumber != null)
                {
                    TxtInvoiceNumber.Text = doc.DocumentNumber;
                    TxtClient.Text = doc.Descrip;
                    TxtDate.Text = doc.date.ToShortDateString();

                    CultureInfo culture = new CultureInfo("es-EC");
                    LoadDto(doc.items);
                    _Document = doc;
                }
            }
        }

        private void dgDocument_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DgDocuments.SelectedItem == null)
                return;

            // Verifica si el elemento seleccionado es de tipo Document
            Document selectedDoc = DgDocuments.SelectedItem as Document;
            if (selectedDoc != null)
            {
                ProcessDocumentSelection(selectedDoc);
            }
        }

        /// <summary>
        /// Both a null and an empty list leave the items grid empty. Items are rebuilt from scratch
        /// on every selection.
        /// </summary>
        private void LoadDto(List<DocumentItems> items)
        {
            if (items == null)
            {

                ItemsList.Clear(); // Limpia el DataGrid si no hay items
            }
            else
            {
                ItemsList.Clear();

                // Itera a través de la lista de items y agrega cada ítem al ObservableCollection
                foreach (DocumentItems item in items)
                {
                    //aqui se crea el documentitems para pasar a detalle items

                    DtoDocItems itemToAdd = new DtoDocItems
                    {
                        Code = item.Code,
                        Descrip1 = item.Descrip1,
                        Quantity = item.Quantity,
                        Price = item.Price,
                    };

                    // Modo CIE: llevar también lo ya cerrado y lo original del ítem, para
                    // que el grid muestre el avance.
                    if (_searchMode == "CIE")
                    {
                        // The original and closed quantities are copied only in CIE, so other
                        // modes leave them at their defaults.
                        itemToAdd.OriginalQuantity = item.OriginalQuantity;
                        itemToAdd.ClosedQuantity = item.ClosedQuantity;
                    }

                    ItemsList.Add(itemToAdd);
                }
            }
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            LoadDocuments(TxtQuickSearch.Text);
        }

        /// <summary>
        /// Buscar presionando Enter en la caja de búsqueda además de clic en Buscar.
        /// </summary>
        private void TxtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                LoadDocuments(TxtQuickSearch.Text);
        }

        /// <summary>
        /// The return value is built from the row passed in, not the reloaded copy. For example,
        /// Type "FAC" and number "001" give SelectedCode "FAC001".
        /// </summary>
        private void ProcessDocumentSelection(Document doc)
        {

            Document d = doc;

            if (_searchMode == "CIE")
            {
                // CIE: si la orden ya no tiene pendientes no hay nada que cerrar; no se abre
                // la edición y se avisa en lugar de silenciar la selección.
                d = DocService.FindPendingOrders(doc.DocumentNumber, doc.date.Date, doc.date.Date.AddDays(1))
                                .FirstOrDefault(x => x.DocumentNumber == doc.DocumentNumber);
                if (d == null)
                {
                    System.Windows.MessageBox.Show("Esta orden ya no tiene ítems pendientes de cierre.",
                        "Sin pendientes", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            else
            {
                // El resto de flujos recarga el documento vía el servicio
                d = DocService.GetDocumentById(doc.DocumentNumber, doc.Type);
            }
            // The reloaded document is handed on only through the callback.
            SelectedCode = doc.Type + doc.DocumentNumber;
            SelectedDescription = doc.Descrip;
            // Without a callback the caller reads the result through DialogResult. With one, the
            // window just closes, and a callback that is not a Search receives nothing.
            if (_callback == null)
            {
                DialogResult = true;
                Close();
                return;
            }
            else
            {
                if (_callback is Search callback)
                {
                    callback.SetDocument(d);
                }
                Close();
            }
        }

        //*****************DOCUMENT LIST *********************** */
        private void DgDocuments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DgDocuments.SelectedItem is Document doc)
            {
                ProcessDocumentSelection(doc);
            }
        }

        private void DgDocuments_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Obtiene el elemento seleccionado
                object selectedItem = (DgDocuments.SelectedItem ?? DgDocuments.CurrentItem);

                if (selectedItem is Document selectedDoc)
                {
                    ProcessDocumentSelection(selectedDoc);
                    // Enter is marked handled only when a document was found, so other keys and
                    // empty rows keep their default handling.
                    e.Handled = true; // Evita que el evento se propague a otros controles
                }
            }
        }


        /// <summary>
        /// llista documentos que conincidan con el texto buscado para pintar en pantalla
        /// </summary>
        private void LoadDocuments(string search)
        {
            // The list is cleared before the date check, so a missing date leaves the grid empty
            // instead of showing stale results.
            DocumentList.Clear();
            List<Document> docs = new List<Document>();

            // Validar que las fechas no sean nulas para evitar crashes
            if (!DpFrom.SelectedDate.HasValue || !DpTo.SelectedDate.HasValue)
                return;

            // Ajustar rango de fechas: inicio del día y fin del día
            DateTime startDate = new DateTime(DpFrom.SelectedDate.Value.Year, DpFrom.SelectedDate.Value.Month, DpFrom.SelectedDate.Value.Day, 0, 0, 0);
            // Widens the range to whole days. "From 3" and "To 5" become 3 00:00:00 through 5
            // 23:59:59, so the entire last day is included except its final fractional second.
            DateTime endDate = new DateTime(DpTo.SelectedDate.Value.Year, DpTo.SelectedDate.Value.Month, DpTo.SelectedDate.Value.Day, 23, 59, 59);

            if (_searchMode == "CIE")
            {
                // CIE: órdenes con ítems pendientes de cierre en el rango
                docs = DocService.FindPendingOrders(search, startDate, endDate);
            }
            else
            {
                // Documentos que coinciden con el texto en el rango de fechas
                docs = DocService.GetDocumentsByName(search, startDate, endDate);
            }

            // Añadir los documentos a la lista
            foreach (var doc in docs)
            {
                DocumentList.Add(doc);
            }
        }

    }
}
