/*
 * Declares storage of report menu entries per user: reads and writes take a user code, while
 * deletion addresses a single entry by its int id.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
namespace Ralvenor.Infrastructure.Persistence.Interfaces
{
    public interface IReportsDao
    {
        List<ReportMenu> GetReportMenusByUserCode(string userCode);
        void DeleteReportMenu(int id);
        void AddReportMenu(String userCode, ReportMenu reportMenu);
        void UpdateReportMenu(String userCode, ReportMenu reportMenu);
    }
}
