/*
 * Hosts two report buttons. Each one creates a ReportManager and asks it to show the parameter
 * prompt for a fixed report definition path and title, passing an empty third argument.
 */
using System.Windows;
using System.Windows.Controls;
using Ralvenor.Helpers;

namespace Ralvenor.UI.Reports
{
    public partial class InventoryReports : UserControl
    {
        public InventoryReports()
        {
            InitializeComponent();
        }
        
        private void btnReportInventory_Click(object sender, RoutedEventArgs e)
        {
  
            var report = new ReportManager();
            string reportPath = "reports/inventory.frx";
            report.ShowReportParameters(reportPath, "Reporte de inventario", "");
            
     

        }
        
        private void btnReportItems_Click(object sender, RoutedEventArgs e)
        {
            // A new manager is created on every click, so no instance state carries over from the
            // other button.
            var report = new ReportManager();
            string reportPath = "reports/items.frx";
            report.ShowReportParameters(reportPath, "Reporte de artículos", "");
            
         
        }
    }
}
