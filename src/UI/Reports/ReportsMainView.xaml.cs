/*
 * Shows the report menus a user may open and launches the chosen report. The constructor builds
 * the DAO, repository and service chain on one connection string, loads that user's menus and
 * groups them by Menu for ReportsItemsControl. A card click sends JSON and XML reports to
 * ShowExcelReport with a connection string and every other report to ShowReportParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FastReport;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Implementation;
using Ralvenor.Infrastructure.Repository.Implementation;
using Ralvenor.Infrastructure.Services;

namespace Ralvenor.UI.Reports
{
    public partial class ReportsMainView : UserControl
    {
        private ReportsDao dao;
        private ReportsRepository repo;
        private ReportsService service;
        private List<ReportMenu> menus = new List<ReportMenu>();
        private ReportManager reportManager = new ReportManager();
        public ReportsMainView(string user)
        {
            InitializeComponent();
            var cs = new DataBaseConnection();
            var cn = cs.GetSQLConnectionString();
            dao = new ReportsDao(cn);
            repo = new ReportsRepository(dao);
            service = new ReportsService(repo);


            menus = service.GetReportMenusByUserCode(user);
            LoadReports();
        }

        private void LoadReports()
        {
            // Groups keep the order in which each Menu value first appears: three reports under
            // "Sales" and one under "Stock" become two groups, of three and one.
            var grouped = menus
                    .GroupBy(m => m.Menu)
                    .Select(g => new { Menu = g.Key, Reports = g.ToList() });

            ReportsItemsControl.ItemsSource = grouped;
        }

        private void ReportCard_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            // Each card's DataContext is the ReportMenu item taken from its group's Reports list.
            var report = button.DataContext as ReportMenu;
            string reportPath = report.Path;
            string reportName = report.Name;
            string reportDescription = report.Description;

            // The dot is removed and the case is kept, so "report.JSON" does not match below and
            // goes to ShowReportParameters.
            var extension = System.IO.Path.GetExtension(reportPath).TrimStart('.');
            try
            {
                if (extension == "json" || extension == "xml")
                {
                    var cs = new DataBaseConnection();
                    var cn = cs.GetSQLConnectionString();
                    reportManager.ShowExcelReport(
                        reportPath,
                        reportName,
                        reportDescription,
                        cn);
                    return;
                }

                reportManager.ShowReportParameters(
                    reportPath,
                    reportName,
                    reportDescription);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading report parameters: {ex.Message}",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
