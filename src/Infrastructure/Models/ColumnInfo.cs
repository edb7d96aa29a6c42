/*
 * Plain description of one table column, which the migrator reads; MaxLength is nullable, so a
 * column can have no length at all.
 */
namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Columna de una tabla para DatabaseMigrator.
    /// </summary>
    public class ColumnInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string DefaultValue { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNullable { get; set; }
        public int? MaxLength { get; set; }
    }
}
