/*
 * Manages process steps in Delta.Steps through DatabaseOperations, and reads map columns by name
 * onto Step via SELECT *. Lookup by id uses the Id column, while update and delete match rows on
 * Code. Update and delete report success as whether at least one row was affected.
 */
using Dapper;
using System.Collections.Generic;
using System.Data.SqlClient;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class StepDao : IStepDao
    {
        private readonly string _connStr;
        private readonly DatabaseOperations _dbOps = new DatabaseOperations();

        public StepDao(string connStr)
        {
            _connStr = connStr;
        }

        public List<Step> GetAllSteps()
        {
            string sql = @"SELECT * FROM Delta.Steps";
            return _dbOps.ExecuteList<Step>(_connStr, sql);
        }

        public Step GetStepById(int stepId)
        {
            string sql = @"SELECT * FROM Delta.Steps WHERE Id = @id";
            return _dbOps.ExecuteObject<Step>(_connStr, sql, new { id = stepId });
        }

        public int InsertStep(Step step)
        {
            // The helper's success flag is turned into 1 or 0; this value is not the new row's id.
            return _dbOps.InsertObject<Step>(_connStr, "Delta.Steps", step) ? 1 : 0;
        }

        public bool UpdateStep(Step step)
        {
            // IsActive is sent to the database as the integer 1 or 0.
            int isActive = step.IsActive ? 1 : 0;

            string sql = @"UPDATE Delta.Steps SET 
                    [Description] =  @Description, [ShortName] =  @ShortName, 
                    [ProcessType] =  @ProcessType, [BaseTime] =  @BaseTime, 
                    [BatchCapacity] = @BatchCapacity, [TimePerUnit] = @TimePerUnit,
                    [UnitOfMeasure] = @UnitOfMeasure, [WorkCenter] = @WorkCenter, 
                    [RequiredOperators] = @RequiredOperators, [IsActive] = @IsActive, 
                    [Notes] = @Notes,  [ModifiedAt] = getdate() WHERE [Code] = @Code";

            // Null text fields are sent as empty strings, and ModifiedAt is stamped by the
            // server's getdate(). A null Code targets rows whose Code is empty, and an unknown
            // Code updates nothing and yields false.
            int result = _dbOps.ExecuteNonQuery(_connStr, sql, new
            {
                Description = step.Description ?? "",
                ShortName = step.ShortName ?? "",
                step.ProcessType,
                step.BaseTime,
                step.BatchCapacity,
                step.TimePerUnit,
                UnitOfMeasure = step.UnitOfMeasure ?? "",
                WorkCenter = step.WorkCenter ?? "",
                step.RequiredOperators,
                IsActive = isActive,
                Notes = step.Notes ?? "",
                Code = step.Code ?? ""
            });
            return result > 0;
        }

        public List<Step> SearchSteps(string searchTerm)
        {
            // A step matches when the term occurs anywhere in its Description or Code; for
            // example, "01" finds every step whose code contains 01.
            string sql = @"SELECT * FROM Delta.Steps WHERE Description LIKE '%' + @search + '%' OR Code LIKE '%' + @search + '%'";

            return _dbOps.ExecuteList<Step>(_connStr, sql, new { search = searchTerm });
        }
        public bool DeleteStep(string Code)
        {
            string sql = "DELETE FROM Delta.Steps WHERE Code = @code";
            // A null Code is sent as an empty string, so it deletes only steps with an empty Code;
            // false means no row matched.
            int result = _dbOps.ExecuteNonQuery(_connStr, sql, new { code = Code ?? "" });
            return result > 0;
        }
    }
} 
