using System;

namespace Ralvenor.Infrastructure.Models
{
    /// <summary>
    /// Tipo SQL y valor por defecto explícitos de una columna para DatabaseMigrator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SqlColumnAttribute : Attribute
    {
        public string SqlType { get; set; }
        public string DefaultValue { get; set; }
    }
}
