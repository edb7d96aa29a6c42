/*
 * Forwards report menu reads and writes to an IReports repository given in the constructor.
 */
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Repository.Interfaces;

namespace Ralvenor.Infrastructure.Services
{
    /// <summary>
    /// Passes report menu calls to the repository.
    /// </summary>
    public class ReportsService
    {
        private readonly IReports _repo;

        public ReportsService(IReports repo)
        {
            _repo = repo;
        }

        public List<ReportMenu> GetReportMenusByUserCode(string userCode)
        {
            return _repo.GetReportMenusByUserCode(userCode);
        }

        /// <summary>
        /// Adding takes the user code separately from the ReportMenu. Deleting uses only the menu's
        /// int id and no user code.
        /// </summary>
        public void AddReportMenu(string userCode, ReportMenu reportMenu)
        {
            _repo.AddReportMenu(userCode, reportMenu);
        }

        public void DeleteReportMenu(int id)
        {
            _repo.DeleteReportMenu(id);
        }
    }
}
