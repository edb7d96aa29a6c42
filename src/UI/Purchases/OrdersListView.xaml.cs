/*
 * Shows pending orders for a date range and lets the user act on each one by changing its Status.
 * LoadDocuments fetches documents through DocumentService, wraps each one as a "Pendiente"
 * DocumentItem and subscribes to its PropertyChanged event. When Status changes to "Cerrado",
 * ProcesarCambio opens VerifyQuantitiesView and passes it this view so it can reload the list
 * after saving. When Status changes to "Cancelado", the user is asked to confirm, one SQL batch
 * closes the order, and the list reloads. The connection string in _cnStr is read once and used by
 * the cancel batch.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI.Purchases
{
    /// <summary>
    /// Interaction logic for OrdersListView.xaml
    /// </summary>
    public partial class OrdersListView : UserControl
    {
        DataBaseConnection _dbCnn = new DataBaseConnection();
        private DocumentListViewModel _vm;
        private DocumentService _docService;
        private string _cnStr = "";
        public OrdersListView()
        {
            InitializeComponent();
            // Stored so that CancelDocument can reuse it without reading the connection again.
            _cnStr = _dbCnn.GetSQLConnectionString();
            _docService = new DocumentService(new DocumentRepository(new Infrastructure.Persistence.Implementation.DocumentDao(_cnStr)));
            _vm = new DocumentListViewModel();
            this.DataContext = _vm;
            // Rebuilds _docService from a newly read connection string, replacing the instance
            // created two lines above.
            InitializeService();
            // Loading in the constructor means the list first shows the default range, because the
            // view model's dates are still unset here.
            LoadDocuments();         
        }

        private void InitializeService()
        {
            string cnStr = _dbCnn.GetSQLConnectionString();
            _docService = new DocumentService(new DocumentRepository(new Infrastructure.Persistence.Implementation.DocumentDao(cnStr)));
        }

        public void LoadDocuments()
        {
            try
            {
                // With no dates chosen, the range runs from one month before today through the end
                // of today.
                DateTime from = _vm.FromDate ?? DateTime.Today.AddMonths(-1);
                DateTime to = _vm.ToDate ?? DateTime.Today;
                // Widened to 23:59:59 of that day, as orders are saved with the time of day.
                to = new DateTime(to.Year, to.Month, to.Day, 23, 59, 59);
                var docs = _docService.FindPendingOrders("", from, to);

                // Every fetched order starts as "Pendiente"; only later changes to Status trigger
                // any action.
                var lstDocs = docs.Select(d => new DocumentItem
                {
                    Info = d,
                    Status = "Pendiente"
                }).ToList();

                // A new collection replaces the old one on each load, so items from a previous
                // load are no longer shown or processed.
                _vm.Documents = new System.Collections.ObjectModel.ObservableCollection<DocumentItem>(lstDocs);

                // ← Aquí se asigna el PropertyChanged después de inicializar
                foreach (var item in _vm.Documents)
                {
                    item.PropertyChanged += (s, e) =>
                    {
                        // Only Status changes lead to an action; changes to any other property are
                        // ignored.
                        if (e.PropertyName == nameof(item.Status))
                        {
                            ProcesarCambio(item);
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                // If an exception is thrown before the assignment above, _vm.Documents keeps its
                // previous contents.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only "Cerrado" and "Cancelado" are handled; any other status value does nothing.
        /// </summary>
        private void ProcesarCambio(DocumentItem item)
        {
            switch (item.Status)
            {
                case "Cerrado":
                    // Passing this lets the dialog call LoadDocuments after it saves.
                    var view = new VerifyQuantitiesView(item, this);
                    view.ShowDialog();
                    break;
                case "Cancelado":
                    CancelDocument(item);
                    // The reload runs even if the user answered No, so the item returns to
                    // "Pendiente" because every item is recreated.
                    LoadDocuments();
                    break;
            }
        }

        /// <summary>
        /// Converts the value to text and doubles each single quote so it can sit inside a quoted
        /// SQL literal; for example, A'1 becomes A''1.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }

        private void CancelDocument(DocumentItem item)
        {
            string caption = "Confirmar";
            string message = "¿Está seguro que desea cancelar la orden " + item.Info.DocumentNumber + " ?";
            MessageBoxResult result = MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

            // Any answer other than Yes leaves the database unchanged.
            if (result == MessageBoxResult.Yes)
            {
                // The batch sums Cantidad per CodUbic2 and bill-of-materials component over the
                // order's lines and subtracts that sum from CantCom in the matching SAEXIS rows.
                // For example, lines of 2 and 5 that share component X at one location lower X's
                // CantCom by 7. It then sets IsClose on the header and copies cantidad into
                // cantidado on the lines.
                string docNumber = SqlText(item.Info.DocumentNumber);
                DatabaseOperations dbOps = new DatabaseOperations();
                // One batch in one transaction: if any statement fails (or times out), XACT_ABORT
                // rolls all back, so committed stock is never released without closing the order.
                dbOps.ExecuteNonQuery(_cnStr, @"
                        SET XACT_ABORT ON;
                        BEGIN TRANSACTION;
                        WITH
	                        DOCS AS (
                        SELECT L.ComponentItemCode, SUM(I.Cantidad) AS Cnt, P.CodUbic2 FROM SAITEMOPI I
                        INNER JOIN SAOPEI P ON P.NumeroD = I.NumeroD AND P.TipoOpI = I.TipoOpI
                        INNER JOIN DELTA.ProductBillOfMaterials L ON L.ParentItemCode = I.CodItem
                        WHERE P.NumeroD = '" + docNumber + @"' AND P.TipoOpI = 'S'
                        GROUP BY P.CodUbic2, L.ComponentItemCode)
                        UPDATE SX
                        SET SX.CantCom = CantCom - Cnt
                        FROM SAEXIS SX
                        INNER JOIN DOCS D ON D.CODUBIC2 = SX.CodUbic AND SX.CodProd = D.ComponentItemCode;
                        update SAOPEI set IsClose=1, UpdatedAt=getdate() WHERE NUMEROD = '" + docNumber + @"' AND TIPOOPI = 'S'
                        update saitemopi set cantidado = cantidad WHERE NUMEROD = '" + docNumber + @"' AND TIPOOPI = 'S'                            
                        COMMIT TRANSACTION;
");
            }
        }

        /// <summary>
        /// Reruns the load using whatever FromDate and ToDate the view model holds at the time of
        /// the click.
        /// </summary>
        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            LoadDocuments();
        }
    }
}
