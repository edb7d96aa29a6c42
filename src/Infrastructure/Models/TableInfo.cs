using System.Collections.Generic;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Estructura de una tabla, esperada o actual, para DatabaseMigrator.
    /// </summary>
    public class TableInfo
    {
        public string Name { get; set; }
        public List<ColumnInfo> Columns { get; set; } = new List<ColumnInfo>();
    }
}
