/*
 * Reads instance records from SAINSTA and product references from SAPROD through a
 * DatabaseOperations helper, using a connection string given once at construction. Each instance
 * query aliases CodInst, Descrip and InsPadre to IdInstance, NameInstance and ParentInstance so
 * the rows come back as Instances objects. The reference lookups return plain strings instead.
 */
using System;
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;
using Ralvenor.Infrastructure.Persistence.Interfaces;
using Ralvenor.Helpers;

namespace Ralvenor.Infrastructure.Persistence.Implementation
{
    public class InstanceDao : IinstanceDao
    {
        private readonly string _connStr;
        private DatabaseOperations _dbOps = new DatabaseOperations();
        public InstanceDao(string connStr)
        {
            _connStr = connStr;
        }
        public void AddInstance(Instances instance)
        {
            throw new NotSupportedException();
        }

        public void DeleteInstance(string code)
        {
            throw new NotSupportedException();
        }

        public List<Instances> GetAllInstances()
        {
            return _dbOps.ExecuteList<Instances>(_connStr,
                                                        @"SELECT CodInst AS IdInstance, Descrip AS NameInstance, InsPadre AS ParentInstance " +
                                                        " FROM SAINSTA ",
                                                        new { });
        }

        /// <summary>
        /// Returns each non-empty reference once. LEN ignores trailing spaces, so a reference made
        /// only of spaces is left out, and a NULL reference fails the LEN test too.
        /// </summary>
        public List<string> GetAllRef()
        {
            return _dbOps.ExecuteList<string>(_connStr,
                                                        @"SELECT  DISTINCT REFERE FROM SAPROD WHERE LEN(REFERE)>0",
                                                        new { });
        }

        /// <summary>
        /// Exact match on CodInst. Passing asList false asks the helper for a single object, which
        /// is cast to Instances here.
        /// </summary>
        public Instances GetInstanceByCode(string code)
        {
            return (Instances)_dbOps.ExecuteObject<Instances>(_connStr,
                                                        @"SELECT CodInst AS IdInstance, Descrip AS NameInstance, InsPadre AS ParentInstance " +
                                                        " FROM SAINSTA " +
                                                        " WHERE CodInst = @ID ",
                                                        new { ID = code }, asList: false);
        }

        /// <summary>
        /// Matches Descrip exactly, unlike the substring search in GetRefByName. Several instances
        /// may share a description, which is why this returns a list.
        /// </summary>
        public List<Instances> GetInstancesByName(string name)
        {
            return _dbOps.ExecuteList<Instances>(_connStr,
                                                      @"SELECT CodInst AS IdInstance, Descrip AS NameInstance, InsPadre AS ParentInstance " +
                                                      " FROM SAINSTA WHERE Descrip = @Name ",
                                                      new { Name = name });
        }

        /// <summary>
        /// Substring search, so a name of "12" matches both "A123" and "120". An empty name gives
        /// the pattern '%%', which matches every non-null reference.
        /// </summary>
        public List<string> GetRefByName(string name)
        {
            return _dbOps.ExecuteList<string>(_connStr,
                                                      @" SELECT DISTINCT REFERE FROM SAPROD WHERE refere like '%' + @Name + '%' ",
                                                      new { Name = name });
        }

        public void UpdateInstance(Instances instance)
        {
            throw new NotSupportedException();
        }
    }
}
