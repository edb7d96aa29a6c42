/*
 * Dialog that closes a pending order after the user checks its quantities. The order's lines
 * appear in a grid; editing starts on the first row, and Enter moves to the next row and finally
 * to the save button. Saving runs several statements in one TransactionScope: it copies CANTIDAD
 * into CANTIDADA, releases committed component stock, updates inventory for each line, and retypes
 * the order from 'S' to 'O'. It then reloads the owning list and closes.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI.Purchases
{
    /// <summary>
    /// Interaction logic for VerifyQuantitiesView.xaml
    /// </summary>
    public partial class VerifyQuantitiesView : Window
    {
        /// <summary>
        /// Refers to item.Info.items; Click_Save reads each element's Code and Quantity from it.
        /// </summary>
        private List<DocumentItems> Items;
        private DocumentItem _documentItem;
        private OrdersListView _view;
        public VerifyQuantitiesView(DocumentItem item, OrdersListView view)
        {
            InitializeComponent();
            Items = item.Info.items;
            this.DataContext = item.Info;
            this._documentItem = item;
            this._view = view;


            // Focus is set at Background priority after Loaded, so the grid has produced its rows
            // before FocusRow selects one and starts editing it.
            this.Loaded += (s, e) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    FocusRow(0);
                }), System.Windows.Threading.DispatcherPriority.Background);
            };
        }

        private void Click_Save(object sender, RoutedEventArgs e)
        {
            DataBaseConnection dbCnn = new DataBaseConnection();
            DatabaseOperations dbOps = new DatabaseOperations();
            InventoryService inventoryService = new InventoryService(
                new InventoryRepository(
                    new Infrastructure.Persistence.Implementation.InventoryDao(dbCnn.GetSQLConnectionString())
                    )
                );

            // Doubles single quotes in the same way as OrdersListView.SqlText.
            string docNumber = Convert.ToString(_documentItem.Info.DocumentNumber)?.Replace("'", "''");

            // Todo el guardado va en una sola transacción: si algo falla, nada queda aplicado y la
            // orden sigue pendiente, así que guardarla otra vez no descuenta dos veces.
            using (var scope = new TransactionScope())
            {
                // Copies CANTIDAD into CANTIDADA on every line of the order.
                dbOps.ExecuteNonQuery(dbCnn.GetSQLConnectionString(), "UPDATE SAITEMOPI SET CANTIDADA = CANTIDAD WHERE NumeroD = '"+ docNumber + "' AND TipoOpI ='S'");

                // Uses the same component-stock release as the cancel batch in OrdersListView: the
                // summed Cantidad for each location and component is subtracted from CantCom.
                dbOps.ExecuteNonQuery(dbCnn.GetSQLConnectionString(), @"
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
                        INNER JOIN DOCS D ON D.CODUBIC2 = SX.CodUbic AND SX.CodProd = D.ComponentItemCode
");

                foreach( DocumentItems item in this.Items)
                {
                    // Passes each line's code, the order's warehouse and the line's Quantity.
                    inventoryService.UpdateInventoryQuantity(item.Code, _documentItem.Info.WarehouseCode, item.Quantity);
                }


                // Every statement above filters on TipoOpI = 'S', so once the order is retyped to
                // 'O' those statements no longer match it.
                dbOps.ExecuteNonQuery(dbCnn.GetSQLConnectionString(), "UPDATE SAOPEI SET TipoOpI = 'O' WHERE NumeroD = '" + docNumber + "' AND TipoOpI = 'S'; UPDATE SAITEMOPI SET TipoOpI = 'O' WHERE NumeroD = '" + docNumber + "' AND TipoOpI = 'S'; ");
                // Without Complete, disposing the scope rolls back the work that enlisted in it.
                scope.Complete();
            }

            // The reload runs after the scope is disposed, so the list reflects the committed
            // state.
            _view.LoadDocuments();
            this.Close();
        }

        private void dgVerification_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key as handled stops the grid's own Enter navigation from moving the
                // row a second time.
                e.Handled = true;

                int currentIndex = dgVerification.SelectedIndex;
                int totalRows = dgVerification.Items.Count;

                // With 4 rows, Enter on index 2 moves to index 3, and Enter on index 3 moves focus
                // to BtnConfirm.
                if (currentIndex < totalRows - 1)
                {
                    FocusRow(currentIndex + 1);
                }
                else
                {
                    // En la última fila, ir al botón guardar
                    BtnConfirm.Focus();
                }
            }
        }

        private void FocusRow(int index)
        {
            // An index at or beyond the row count does nothing, so calling FocusRow(0) on an empty
            // grid has no effect.
            if (dgVerification.Items.Count > index)
            {
                dgVerification.SelectedIndex = index;
                dgVerification.CurrentItem = dgVerification.Items[index];

                // Comenzar edición en la columna "Cantidad"
                var columna = dgVerification.Columns[3]; // Cantidad Verificada
                dgVerification.CurrentCell = new DataGridCellInfo(dgVerification.Items[index], columna);

                // Starts editing the cell set above, so the user can type into the fourth column
                // at once.
                dgVerification.BeginEdit();
            }
        }
    }
}
