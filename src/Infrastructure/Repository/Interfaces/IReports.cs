/*
 * Mirrors IReportsDao member for member: per-user report menus read and written by user code, with
 * deletion by the entry's int id.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
namespace Ralvenor.Infrastructure.Repository.Interfaces
{
    public interface IReports
    {
        List<ReportMenu> GetReportMenusByUserCode(string userCode);
        void DeleteReportMenu(int id);
        void AddReportMenu(String userCode, ReportMenu reportMenu);
        void UpdateReportMenu(String userCode, ReportMenu reportMenu);
    }
}
