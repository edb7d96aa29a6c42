/*
 * Lists, adds and removes non-working days in Delta.PlanningHoliday; reads come back in date
 * order.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Helpers;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class PlanningHolidayDao : IPlanningHolidayDao
    {
        private readonly string _connStr;
        DatabaseOperations _dbOps = new DatabaseOperations();

        public PlanningHolidayDao(string connStr) { _connStr = connStr; }

        public List<PlanningHoliday> GetAll()
        {
            return _dbOps.ExecuteList<PlanningHoliday>(_connStr, @"SELECT Id, HolidayDate, DayOfWeek, Description 
                         FROM Delta.PlanningHoliday ORDER BY HolidayDate", null);
        }

        public void Add(PlanningHoliday holiday)
        {
            // The date is written into the SQL text as yyyy-MM-dd, so any time of day is dropped
            // and only the calendar day is stored. DayOfWeek is stored as its Convert.ToString
            // text, and the description is bound as a parameter.
            _dbOps.ExecuteNonQuery(_connStr, $@"
                    INSERT INTO Delta.PlanningHoliday (HolidayDate, DayOfWeek, Description)
                    VALUES ('{holiday.HolidayDate:yyyy-MM-dd}', @dayOfWeek, @description)",
                    new { dayOfWeek = Convert.ToString(holiday.DayOfWeek), description = holiday.Description });
        }

        public void Delete(int id)
        {
            // The int id goes straight into the SQL text. An id with no matching row deletes
            // nothing.
            _dbOps.ExecuteNonQuery(_connStr, $"DELETE FROM Delta.PlanningHoliday WHERE Id = {id}");
        }



    }
}
