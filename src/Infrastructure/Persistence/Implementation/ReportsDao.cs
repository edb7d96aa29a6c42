/*
 * Stores per-user report menu entries in UserReportAccess; each row ties a user code to a menu,
 * name, type, path and description. Add and Update build the row from a ReportMenu plus a separate
 * userCode, and Update finds the row by reportMenu.Id. Reads and the delete go through the
 * DatabaseOperations helper, while inserts and updates run Dapper's Execute on their own
 * SqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class ReportsDao : IReportsDao
    {
        private readonly string _connStr;
        private DatabaseOperations _dbOps = new DatabaseOperations();
        public ReportsDao(string connStr)
        {
            _connStr = connStr;
        }

        public void AddReportMenu(string userCode, ReportMenu reportMenu)
        {
            using (var conn = new SqlConnection(_connStr))
            {
                // IsDb is written as the literal 0 for every entry added here, and
                // UpdateReportMenu never changes it.
                conn.Execute(@"
            INSERT INTO delta.UserReportAccess(usercode, Menu, Name, Type, Path, IsDb, Description)
            VALUES (@UserCode, @Menu, @Name, @Type, @Path, 0, @Description)",
                    new
                    {
                        UserCode = userCode,
                        reportMenu.Menu,
                        reportMenu.Name,
                        reportMenu.Type,
                        reportMenu.Path,
                        reportMenu.Description
                    });
            }
        }

        public void DeleteReportMenu(int id)
        {
            // Removes one entry by its id, whichever user owns it.
            _dbOps.ExecuteNonQuery(_connStr,
                    $"DELETE FROM Delta.UserReportAccess WHERE id = {id} ");
        }

        public List<ReportMenu> GetReportMenusByUserCode(string userCode)
        {
            // Returns every column of each entry owned by userCode. An unknown code gives whatever
            // the helper returns for zero rows.
            return _dbOps.ExecuteList<ReportMenu>(_connStr,
                        "SELECT * FROM Delta.UserReportAccess WHERE UserCode = @code ",
                        new { code = userCode });
        }

        public void UpdateReportMenu(string userCode, ReportMenu reportMenu)
        {
            using (var conn = new SqlConnection(_connStr))
            {
                // userCode overwrites the stored owner, so this call can move an entry to another
                // user. An Id with no matching row updates nothing.
                conn.Execute(@"
                        UPDATE delta.UserReportAccess
                        SET usercode = @UserCode, Menu = @Menu,
                            Name = @Name, Type = @Type, 
                            Path = @Path, Description = @Description
                        WHERE id = @Id",
                    new
                    {
                        UserCode = userCode,
                        reportMenu.Menu,
                        reportMenu.Name,
                        reportMenu.Type,
                        reportMenu.Path,
                        reportMenu.Description,
                        reportMenu.Id
                    });
            }
        }
    }
}
