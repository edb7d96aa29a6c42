/*
 * Passes per-user report menu operations to an injected IReportsDao. Menus are read, added and
 * updated by user code, and deleted by their numeric id alone.
 */
using Ralvenor.Infrastructure.Repository.Interfaces;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Models;
using System.Collections.Generic;

namespace Ralvenor.Infrastructure.Repository.Implementation
{
    public class ReportsRepository : IReports
    {
        /// <summary>
        /// Assigned only by the constructor; every method depends on it not being null.
        /// </summary>
        private IReportsDao _dao;
        public ReportsRepository(IReportsDao dao) { _dao = dao; }


        public void AddReportMenu(string userCode, ReportMenu reportMenu) => _dao.AddReportMenu(userCode, reportMenu);


        public void DeleteReportMenu(int id) => _dao.DeleteReportMenu(id);
       

        public List<ReportMenu> GetReportMenusByUserCode(string userCode) => _dao.GetReportMenusByUserCode(userCode);


        public void UpdateReportMenu(string userCode, ReportMenu reportMenu) => _dao.UpdateReportMenu(userCode, reportMenu);

    }
}
